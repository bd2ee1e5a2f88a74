/*
 * The installer stages, run from the program's start as the installer runs them.
 */
using System;
using System.IO;
using System.Xml.Linq;
using DALVEVIK_Cytometer_EDC.Command;
using DALVEVIK_Cytometer_RDC.HardWare;
using Xunit;
using static DalbeVel.Tests.TestFiles;

namespace DalbeVel.Tests
{
    /// <summary>
    /// Each test runs a stage through Program.Main with the folder names that RunStage passes, then
    /// checks the files on disk. The stage name comes first and the install path second.
    /// </summary>
    public class ProgramStagesTests
    {
        [Fact]
        public void PreMovesInstalledFilesIntoBackup()
        {
            string install = NewFolder();
            WriteCommandSet(Path.Combine(install, CommandFile), "1");
            // Version 1 of the configuration, so the test can tell which copy later ends up in the
            // backup.
            WriteConfig(Path.Combine(install, ConfigFolder), Config(1));
            File.WriteAllText(Path.Combine(install, ExeConfigFile), "<configuration />");
            File.WriteAllText(Path.Combine(install, RuntimeFile), "<configuration />");

            // Pre is run with the install folder holding the current files and no Backup folder
            // yet.
            RunStage("Pre", install);

            string backup = Path.Combine(install, "Backup");
            // Each of the three single files must be moved, not copied: it appears in Backup and
            // is gone from the install folder.
            foreach (string name in new[] { CommandFile, ExeConfigFile, RuntimeFile })
            {
                Assert.True(File.Exists(Path.Combine(backup, name)), name);
                Assert.False(File.Exists(Path.Combine(install, name)), name);
            }
            // The configuration folder moves as a whole, so its version-1 content must load back
            // from inside Backup.
            Assert.Equal(1, ReadConfig(Path.Combine(backup, ConfigFolder)).Version.VersionFieldA);
            Assert.False(Directory.Exists(Path.Combine(install, ConfigFolder)));

            // A second Pre finds nothing to move and keeps the backup.
            RunStage("Pre", install);

            // If the second run had overwritten the backup with empty or new content, this version
            // check would fail.
            Assert.Equal(1, ReadConfig(Path.Combine(backup, ConfigFolder)).Version.VersionFieldA);
        }

        [Fact]
        public void PostMergesBackupWithTempAndPutsResultsBack()
        {
            string install = NewFolder();
            string backup = Path.Combine(install, "Backup");
            string temp = Path.Combine(install, "Temp");
            // Old files go in Backup and new ones in Temp, as Pre and the installer would have
            // left them before Post.
            WriteOldAndNew(backup, temp);
            File.WriteAllText(Path.Combine(backup, ExeConfigFile), "<configuration old=\"1\" />");
            File.WriteAllText(Path.Combine(temp, ExeConfigFile), "<configuration new=\"1\" />");
            File.WriteAllText(Path.Combine(backup, RuntimeFile), "<configuration><MaintenanceSection WashingLimitDays=\"45\" /></configuration>");
            File.WriteAllText(Path.Combine(temp, RuntimeFile), "<configuration><MaintenanceSection WashingLimitDays=\"30\" /></configuration>");
            File.WriteAllText(Path.Combine(install, "RecentExperimentsRecord.xml"), "<record />");

            RunStage("Post", install);

            AssertMergedAndCleanedUp(install);
            // For the exe config, the new file's content wins: the "new" attribute from Temp is
            // the one read back.
            Assert.Equal("1", XDocument.Load(Path.Combine(install, ExeConfigFile)).Root.Attribute("new").Value);
            XElement section = XDocument.Load(Path.Combine(install, RuntimeFile)).Root.Element("MaintenanceSection");
            Assert.Equal("45", section.Attribute("WashingLimitDays").Value);
            // LocalApplicationData resolves under the XDG_DATA_HOME folder that TestFiles sets, so
            // the record file lands in a per-test folder.
            string userFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Oblerel Coulter, Inc", "CytExpert");
            Assert.True(File.Exists(Path.Combine(userFolder, "RecentExperimentsRecord.xml")));
            // The record file is moved out of the install folder, not copied.
            Assert.False(File.Exists(Path.Combine(install, "RecentExperimentsRecord.xml")));
        }

        [Fact]
        public void UpdateBacksUpMergesAndPutsResultsBack()
        {
            string install = NewFolder();
            // Here the old files sit directly in the install folder, so Update must back them up
            // itself before it merges.
            WriteOldAndNew(install, Path.Combine(install, "Temp"));

            RunStage("Update", install);

            AssertMergedAndCleanedUp(install);

            // The old files already sit in the backup folder, as an earlier Pre left them.
            string rerun = NewFolder();
            WriteOldAndNew(Path.Combine(rerun, "Backup"), Path.Combine(rerun, "Temp"));

            RunStage("Update", rerun);

            AssertMergedAndCleanedUp(rerun);
        }

        [Fact]
        public void UnknownStageDoesNothing()
        {
            string install = NewFolder();
            WriteCommandSet(Path.Combine(install, CommandFile), "1");

            // "post" differs from "Post" only in case, and it must still change nothing.
            RunStage("post", install);
            // A call with no arguments must also return without touching the folder.
            Program.Main(new string[0]);

            // Only the command file written above may remain, so neither call created Backup, Temp
            // or any other entry.
            Assert.Equal(new[] { Path.Combine(install, CommandFile) }, Directory.GetFileSystemEntries(install));
        }

        /// <summary>
        /// The old files carry a user-tuned DelayOffset delay and PDGain; the new ones a newer
        /// version.
        /// </summary>
        private static void WriteOldAndNew(string oldFolder, string newFolder)
        {
            // The old set has version "1" and a DelayOffset delay of 1234; the new set has version
            // "2" and 1000.
            WriteCommandSet(Path.Combine(oldFolder, CommandFile), "1", Set(ECommand.DALVEVIK_COMMAND_PRIME, Cmd(ECommand.DALVEVIK_COMMAND_DelayOffset, 1234, 1)));
            WriteCommandSet(Path.Combine(newFolder, CommandFile), "2", Set(ECommand.DALVEVIK_COMMAND_PRIME, Cmd(ECommand.DALVEVIK_COMMAND_DelayOffset, 1000, 1)));
            var oldCfg = Config(1);
            // The old laser has PDGain 3 against 2 in the new file, standing for a value a user
            // tuned.
            oldCfg.ControlBoard.ListLasers.Add(new DALVEVIK_Laser { Name = "Blue", QCPowerRange_To = 100, PDGain = 3 });
            WriteConfig(Path.Combine(oldFolder, ConfigFolder), oldCfg);
            var newCfg = Config(2);
            newCfg.ControlBoard.ListLasers.Add(new DALVEVIK_Laser { Name = "Blue", QCPowerRange_To = 100, PDGain = 2 });
            WriteConfig(Path.Combine(newFolder, ConfigFolder), newCfg);
        }

        private static void AssertMergedAndCleanedUp(string install)
        {
            // The merged command set takes the new version "2" but keeps the old delay: 1234, not
            // 1000.
            DALVEVIK_OperateManage commands = ReadCommandSet(Path.Combine(install, CommandFile));
            Assert.Equal("2", commands.Version);
            Assert.Equal(1234, Find(commands, ECommand.DALVEVIK_COMMAND_PRIME, ECommand.DALVEVIK_COMMAND_DelayOffset).CmdDelay);
            var cfg = ReadConfig(Path.Combine(install, ConfigFolder));
            Assert.Equal(2, cfg.Version.VersionFieldA);
            // The configuration comes out at version 2 but with the old PDGain of 3.
            Assert.Equal(3, cfg.ControlBoard.ListLasers[0].PDGain);
            // After the merge, both working folders must be deleted.
            Assert.False(Directory.Exists(Path.Combine(install, "Temp")));
            Assert.False(Directory.Exists(Path.Combine(install, "Backup")));
        }
    }
}
