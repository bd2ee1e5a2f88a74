/*
 * The start-up check that the control software makes from its application folder.
 */
using System.IO;
using DALVEVIK_Cytometer_EDC;
using DALVEVIK_Cytometer_EDC.Command;
using Xunit;
using static DalbeVel.Tests.TestFiles;

namespace DalbeVel.Tests
{
    public class ConfigCheckerTests
    {
        [Fact]
        public void IsMatchReportsEachSideAndUpgradeMergesTheOneThatDiffered()
        {
            string app = NewFolder();
            // The StandardConfig subfolder holds the copies that the checker compares the
            // application's files with and that Upgrade writes merged results into.
            string standard = Path.Combine(app, "StandardConfig");
            // The two command sets differ in version and in the PRIME delay, 1234 against 1000,
            // while both configurations are Config(1), so at first only the command side
            // mismatches.
            WriteCommandSet(Path.Combine(app, CommandFile), "1", Set(ECommand.DALVEVIK_COMMAND_PRIME, Cmd(ECommand.DALVEVIK_COMMAND_DelayOffset, 1234, 1)));
            WriteCommandSet(Path.Combine(standard, CommandFile), "2", Set(ECommand.DALVEVIK_COMMAND_PRIME, Cmd(ECommand.DALVEVIK_COMMAND_DelayOffset, 1000, 1)));
            WriteConfig(Path.Combine(app, "Config"), Config(1));
            WriteConfig(Path.Combine(standard, "Config"), Config(1));
            // A folder value that the checker must hand back unchanged after pointing the
            // deployment paths at the application and standard folders, as the later asserts
            // check.
            DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder = "Shared";
            string currentDirectory = Directory.GetCurrentDirectory();
            // The checker works from the current directory, which the finally block restores for
            // the other tests.
            Directory.SetCurrentDirectory(app);
            try
            {
                IConfigChecker checker = new DALVEVIK_ConfigChecker();
                Assert.False(checker.IsMatch());
                Assert.False(checker.CommandIsMatch);
                Assert.True(checker.DeviceConfigIsMatch);

                // After Upgrade the standard command set keeps its own version 2 but takes the
                // application's delay 1234.
                checker.Upgrade();

                Assert.True(checker.IsMatch());
                DALVEVIK_OperateManage merged = ReadCommandSet(Path.Combine(standard, CommandFile));
                Assert.Equal("2", merged.Version);
                Assert.Equal(1234, Find(merged, ECommand.DALVEVIK_COMMAND_PRIME, ECommand.DALVEVIK_COMMAND_DelayOffset).CmdDelay);

                // Only the standard configuration moves to version 2, so now the command side
                // matches and the device side does not.
                WriteConfig(Path.Combine(standard, "Config"), Config(2));
                DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder = "Shared";
                Assert.False(checker.IsMatch());
                Assert.True(checker.CommandIsMatch);
                Assert.False(checker.DeviceConfigIsMatch);

                // Upgrade writes the merged version 2 configuration into both the application and
                // the standard Config folders.
                checker.Upgrade();

                Assert.Equal("Shared", DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder);
                Assert.True(checker.IsMatch());
                Assert.Equal(2, ReadConfig(Path.Combine(app, "Config")).Version.VersionFieldA);
                Assert.Equal(2, ReadConfig(Path.Combine(standard, "Config")).Version.VersionFieldA);

                // A malformed standard file fails the load; the shared folder is still restored.
                File.WriteAllText(Path.Combine(standard, "Config", "CytometerConfig.xml"), "<DALVEVIK_ControlBoard>");
                DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder = "Shared";
                // Record.Exception lets the load failure pass so that the asserts after it can
                // check that both the folder and its derived paths were put back.
                Record.Exception(() => checker.IsMatch());
                Assert.Equal("Shared", DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder);
                Assert.Equal(Path.Combine("Shared", "CytometerConfig.xml"), DALVEVIK_CytometerConfigDeployment.CytometerConfigFilePath);
            }
            finally
            {
                Directory.SetCurrentDirectory(currentDirectory);
            }
        }
    }
}
