/*
 * How the Post stage carries the user's settings into the new runtime config.
 */
using System.IO;
using System.Xml.Linq;
using Xunit;
using static DalbeVel.Tests.TestFiles;

namespace DalbeVel.Tests
{
    public class ExeConfigMergeTests
    {
        [Fact]
        public void OldRuntimeFileIsReadBeforeOldExeConfigAndWashingLimitTimesIsClamped()
        {
            // The old runtime file's 100 wins over the old exe config's 10 and comes out as 75;
            // without it, the 10 comes out as 20, and the new file's 40 is the result in neither
            // case.
            Assert.Equal("75", MergedWashingLimitTimes(withOldRuntime: true));
            Assert.Equal("20", MergedWashingLimitTimes(withOldRuntime: false));
        }

        /// <summary>
        /// The old exe config says 10 and the old runtime config 100; the new runtime config 40.
        /// </summary>
        private static string MergedWashingLimitTimes(bool withOldRuntime)
        {
            string install = NewFolder();
            string backup = Path.Combine(install, "Backup");
            string temp = Path.Combine(install, "Temp");
            Directory.CreateDirectory(backup);
            Directory.CreateDirectory(temp);
            // The old exe config keeps the setting as an add key and value entry, a different
            // shape from the runtime file's attribute.
            File.WriteAllText(Path.Combine(backup, ExeConfigFile),
                "<configuration><DALVEVIK_Maintenance.SystemConfig><add key=\"WashingLimitTimes\" value=\"10\" /></DALVEVIK_Maintenance.SystemConfig></configuration>");
            if (withOldRuntime)
            {
                // Only this case has an old runtime file, and that alone decides between the two
                // expected results.
                File.WriteAllText(Path.Combine(backup, RuntimeFile), "<configuration><MaintenanceSection WashingLimitTimes=\"100\" /></configuration>");
            }
            File.WriteAllText(Path.Combine(temp, RuntimeFile), "<configuration><MaintenanceSection WashingLimitTimes=\"40\" /></configuration>");

            RunStage("Post", install);

            // The Post stage leaves its result in the install folder's runtime file.
            return XDocument.Load(Path.Combine(install, RuntimeFile)).Root.Element("MaintenanceSection").Attribute("WashingLimitTimes").Value;
        }
    }
}
