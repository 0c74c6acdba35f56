/*
 * Tests check how WaveFormTable reads a CSV of waveform rows keyed by index, and that a missing
 * file makes loading fail.
 */
using System.IO;
using TalnoTec.Trupulse.DataTables;
using Xunit;

namespace Laser.Tests
{
    public class WaveFormTableTests
    {
        [Fact]
        public void RowsLoadByIndexAndBrokenRowsAreSkipped()
        {
            // The file is created and read by relative path while the temporary directory scope is
            // open.
            using (new TempDirectory())
            {
                // Rows: index 0 is valid, with spaces around the field. "x" is not a numeric
                // index. Row 1 has too few fields. Row 2 has an extra field, yet it still loads.
                File.WriteAllText("waveforms.csv", "Index,PRF0,PRFmax\n0, 1000 ,5000\nx,1,2\n1,2000\n2,3000,9000,extra\n");
                var table = new WaveFormTable();

                Assert.True(table.LoadFromFile("waveforms.csv"));
                Assert.Equal(2, table.DataList.Count);
                // The spaces around "1000" are trimmed.
                Assert.Equal("1000", table.GetWaveForm(0).PRF0);
                Assert.Equal("9000", table.GetWaveForm(2).PRFmax);
                // Index 1 was skipped, so looking it up returns null.
                Assert.Null(table.GetWaveForm(1));
                Assert.False(table.LoadFromFile("missing.csv"));
            }
        }
    }
}
