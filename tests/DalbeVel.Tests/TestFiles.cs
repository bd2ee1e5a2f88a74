/*
 * Makes the files that the tests feed to the program, each test in a folder of its own, and runs
 * the program's start on them. Tests run one at a time: the current directory, the deployment
 * folder and the merge log are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DALVEVIK_Cytometer_EDC;
using DALVEVIK_Cytometer_EDC.Command;
using DALVEVIK_Cytometer_EDC.HardWare;
using DALVEVIK_Cytometer_RDC.HardWare;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalbeVel.Tests
{
    internal static class TestFiles
    {
        public const string CommandFile = DALVEVIK_OperateManage.OperCmdListFile;
        public const string ConfigFolder = "Configuration";
        public const string ExeConfigFile = "App.exe.config";
        public const string RuntimeFile = "CytExpert.Runtime.config";

        /// <summary>
        /// The Post stage moves record files into the per-user folder; it lies under a test folder.
        /// </summary>
        static TestFiles()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewFolder());
        }

        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "DalbeVel.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static void RunStage(string stage, string installPath)
        {
            Program.Main(new[] { stage, installPath, "Backup", "Temp", CommandFile, ConfigFolder, ExeConfigFile });
        }

        public static DALVEVIK_Command Cmd(ECommand id, int delay, params int[] paras)
        {
            return new DALVEVIK_Command { CmdID = (int)id, CmdDelay = delay, ListPara = new List<int>(paras) };
        }

        public static DALVEVIK_Operate Set(ECommand id, params DALVEVIK_Command[] commands)
        {
            var oper = new DALVEVIK_Operate { OperateID = id };
            oper.CmdList.ListCommand.AddRange(commands);
            return oper;
        }

        public static void WriteCommandSet(string path, string version, params DALVEVIK_Operate[] sets)
        {
            var manage = new DALVEVIK_OperateManage { Version = version };
            manage.ListOperate.AddRange(sets);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            manage.Save(path);
        }

        public static DALVEVIK_OperateManage ReadCommandSet(string path)
        {
            var manage = new DALVEVIK_OperateManage();
            manage.Load(path);
            return manage;
        }

        /// <summary>
        /// The nth command with that ID in the set.
        /// </summary>
        public static DALVEVIK_Command Find(DALVEVIK_OperateManage manage, ECommand set, ECommand cmd, int nth = 0)
        {
            return manage.GetOperate(set).CmdList.ListCommand.FindAll(c => c.CmdID == (int)cmd)[nth];
        }

        /// <summary>
        /// A configuration of that version with one used reference WDM and one channel of it.
        /// </summary>
        public static DALVEVIK_CytometerDeviceConfiguration Config(int versionA, float delay = 2.5f)
        {
            var cfg = new DALVEVIK_CytometerDeviceConfiguration();
            cfg.Version.VersionFieldA = versionA;
            cfg.ControlBoard.ListWDMs.Add(new DALVEVIK_WDM { ID = EnumWDM_ID.WDM1, Use = true, ReferenceFSC = true });
            cfg.ControlBoard.ListChannels.Add(Channel(EnumWDM_ID.WDM1, true, delay, 24));
            return cfg;
        }

        public static DALVEVIK_WDMChannel Channel(EnumWDM_ID id, bool use, float delay, int delta)
        {
            return new DALVEVIK_WDMChannel { WDM_ID = id, Use = use, Delay = delay, Delta = delta };
        }

        public static void WriteConfig(string folder, DALVEVIK_CytometerDeviceConfiguration cfg)
        {
            Directory.CreateDirectory(Path.Combine(folder, "WDM"));
            PointAt(folder);
            cfg.SaveConfigFile();
        }

        public static DALVEVIK_CytometerDeviceConfiguration ReadConfig(string folder)
        {
            PointAt(folder);
            var cfg = new DALVEVIK_CytometerDeviceConfiguration();
            cfg.LoadConfigFile();
            return cfg;
        }

        private static void PointAt(string folder)
        {
            DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder = folder;
            DALVEVIK_CytometerConfigDeployment.InitDeploymentPaths();
        }
    }
}
