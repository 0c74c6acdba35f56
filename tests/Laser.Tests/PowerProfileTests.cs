/*
 * Checks the power-profile file edits on TalnoTec.Laser inside a fresh TempDirectory, so the
 * relative PowerProfileTest.json lives only in that directory. Shape reloads the file through
 * LoadPowerProfile and lists how many profiles each list holds, so each assert sees the result of
 * the edits before it. The first test traces adds, copies and deletes through the list counts. The
 * second checks that deletes with an out-of-range index leave the file byte for byte unchanged.
 */
using System.IO;
using System.Linq;
using TalnoTec;
using Xunit;

namespace Laser.Tests
{
    public class PowerProfileTests
    {
        private static int[] Shape(TalnoTec.Laser laser) =>
            laser.LoadPowerProfile().PowerProfilesLists.Select(l => l.PowerProfiles.Count).ToArray();

        [Fact]
        public void ProfilesAreAddedCopiedAndDeletedInTheFile()
        {
            using (new TempDirectory())
            {
                var laser = new TalnoTec.Laser("Laser", true);
                laser.AddPowerProfile();
                laser.AddPowerProfile();
                laser.AddPowerProfileParam(0);
                var root = laser.LoadPowerProfile();
                root.PowerProfilesLists[0].PowerProfiles[0].PowerProfileParams[0].StartPowerPercent = 40;
                // The edited value is written straight into the file, and the copies below carry
                // 40, so the copy methods pick up what is in the file.
                File.WriteAllText("PowerProfileTest.json", Newtonsoft.Json.JsonConvert.SerializeObject(root));
                Assert.Equal(new[] { 2, 1 }, Shape(laser));

                // Two AddPowerProfile calls and one AddPowerProfileParam(0) give counts 2 and 1.
                // CopyProfileParam(0, 0) adds to list 0 for 3 and 1, and CopyPowerProfile(0)
                // appends a copy of list 0 as a third list, giving 3, 1, 3.
                laser.CopyProfileParam(0, 0);
                Assert.Equal(new[] { 3, 1 }, Shape(laser));
                Assert.Equal(40, laser.LoadPowerProfile().PowerProfilesLists[0].PowerProfiles[2].PowerProfileParams[0].StartPowerPercent);

                laser.CopyPowerProfile(0);
                Assert.Equal(new[] { 3, 1, 3 }, Shape(laser));
                Assert.Equal(40, laser.LoadPowerProfile().PowerProfilesLists[2].PowerProfiles[0].PowerProfileParams[0].StartPowerPercent);

                // From 3, 1, 3, DeleteProfileParam(0, 1) takes one profile from list 0 for 2, 1,
                // 3, and DeleteProfiles(1) removes the second list, leaving 2 and 3.
                laser.DeleteProfileParam(0, 1);
                laser.DeleteProfiles(1);
                Assert.Equal(new[] { 2, 3 }, Shape(laser));
            }
        }

        [Fact]
        public void DeletingWithABadIndexLeavesTheFileAsItWas()
        {
            using (new TempDirectory())
            {
                var laser = new TalnoTec.Laser("Laser", true);
                laser.AddPowerProfile();
                string before = File.ReadAllText("PowerProfileTest.json");

                // Index 5 is past the single list and its entries; neither call may throw or
                // change the file.
                laser.DeleteProfiles(5);
                laser.DeleteProfileParam(0, 5);

                Assert.Equal(before, File.ReadAllText("PowerProfileTest.json"));
            }
        }
    }
}
