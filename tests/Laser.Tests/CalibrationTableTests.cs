/*
 * Tests LaserPowerCalibrationParam with two tab-separated tables, one for the center beam (beam 1)
 * and one for the ring (beam 2). Percent and watt convert both ways by linear interpolation
 * between table rows. A generated table is saved over one beam's file and read back by a fresh
 * instance. Inputs outside a table, and an unknown beam, give 0.
 */
using System.Data;
using System.IO;
using TalnoTec;
using Xunit;

namespace Laser.Tests
{
    public class CalibrationTableTests
    {
        /// <summary>
        /// Header plus four rows from 0 % / 0 W to 100 % / 2000 W, with desired and calibrated
        /// power equal, so interpolation is plain proportion.
        /// </summary>
        private const string Table = "Index\tDesiredPower\tCalibratedPower\n0\t0\t0\n50\t1000\t1000\n75\t1500\t1500\n100\t2000\t2000\n";

        [Fact]
        public void TablesLoadConvertAndSaveAsTabSeparatedFiles()
        {
            using (var dir = new TempDirectory())
            {
                // The paths are relative, so the files land in the working directory.
                File.WriteAllText("center.csv", Table);
                File.WriteAllText("ring.csv", Table);
                var param = new LaserPowerCalibrationParam();
                param.Initialize("center.csv", "ring.csv");

                // 62.5 % lies halfway between the 50 and 75 rows: 1000 + 0.5 × 500 = 1250 W.
                Assert.Equal(1250, param.CalibratePercentToWatt(62.5, 1), 6);
                Assert.Equal(62.5, param.CalibrateWattToPercent(1250, 1), 6);

                // 1000 W top in steps of 25 % gives the five rows 0, 25, 50, 75 and 100 %, so row
                // 3 is 75 % at 750 W.
                param.InitializeTable(1000, 25, out DataTable table, 2);
                Assert.Equal(new object[] { 75.0, 750.0, 750.0 }, table.Rows[3].ItemArray);
                // Writes the new table to the ring file only; the center file keeps its 2000 W
                // table.
                param.SaveTable(table, 2);

                var reloaded = new LaserPowerCalibrationParam();
                reloaded.LoadTable("center.csv", "ring.csv");
                Assert.Equal(5, reloaded.RingCalibrationTable.Rows.Count);
                // 60 % gives 600 W on the rewritten ring table, but 1000 + 10/25 × 500 = 1200 W on
                // the untouched center table.
                Assert.Equal(600, reloaded.CalibratePercentToWatt(60, 2), 6);
                Assert.Equal(1200, reloaded.CalibratePercentToWatt(60, 1), 6);
            }
        }

        [Fact]
        public void OutOfRangeInputsAndUnknownBeamsGiveZero()
        {
            using (new TempDirectory())
            {
                File.WriteAllText("center.csv", Table);
                File.WriteAllText("ring.csv", Table);
                var param = new LaserPowerCalibrationParam();
                param.LoadTable("center.csv", "ring.csv");

                // 120 % lies above the table's top row at 100 %, 2500 W above 2000 W, and −1 W
                // below 0 W; beam 3 has no table. Each gives 0.
                Assert.Equal(0, param.CalibratePercentToWatt(120, 1));
                Assert.Equal(0, param.CalibrateWattToPercent(2500, 1));
                Assert.Equal(0, param.CalibrateWattToPercent(-1, 1));
                Assert.Equal(0, param.CalibratePercentToWatt(50, 3));

                // A center path that is not a .csv file is not taken: CenterBeamPath keeps the
                // file loaded before.
                param.LoadTable("center.txt", "ring.csv");
                Assert.Equal("center.csv", param.CenterBeamPath);
            }
        }
    }
}
