/*
 * Checks whether the installed command set file and hardware configuration folder have the same
 * version as the copies under StandardConfig, and if not, merges them and copies the result back
 * to StandardConfig. IsMatch must run before Upgrade, because it stores both results in fields
 * that Upgrade reads; both fields start true, so Upgrade called first merges nothing. Hardware
 * configuration is loaded through the shared DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder
 * setting, which is pointed at each folder in turn and restored afterwards. Errors during a merge
 * are written to UpdateConfigLog_Post.log in the application directory instead of being thrown.
 */
using DALVEVIK_Cytometer_EDC.Command;
using DALVEVIK_Cytometer_EDC.HardWare;
using System;
using System.IO;

namespace DalbeVel
{
    /// Hardware configuration file folder: Hardware Configuration File <- StandardConfig
    /// 
    /// Command Set File <- StandardConfig
    /// 
    public class DALVEVIK_ConfigChecker : IConfigChecker
    {
        private DALVEVIK_OperateManage m_targetCommand;
        private DALVEVIK_OperateManage m_standardCommand;
        private DALVEVIK_CytometerDeviceConfiguration m_targetDeviceConfig;
        private DALVEVIK_CytometerDeviceConfiguration m_StandardDeviceConfig;
        private string m_dirApp;
        private string m_dirStandardConfig;
        private string m_dirTargetHardwareConfig;
        private string m_dirStandardHardwareConfig;
        private string m_pathTargetCommand;
        private string m_pathStandardCommand;
        private bool m_commandIsMatch = true;
        private bool m_hardwareConfigIsMatch = true;

        private const string StandardConfigDirectoryName = "StandardConfig";
        private const string HardwareFolderName = "Config";

        /// <summary>
        /// All paths are built from the current working directory at construction time. The
        /// installed command file sits in that directory with hardware files in its Config
        /// subfolder, and the standard copies sit at the same relative places under StandardConfig.
        /// </summary>
        public DALVEVIK_ConfigChecker()
        {
            m_dirApp = Directory.GetCurrentDirectory();
            m_dirTargetHardwareConfig = m_dirApp + Path.DirectorySeparatorChar + HardwareFolderName + Path.DirectorySeparatorChar;
            m_pathTargetCommand = m_dirApp + Path.DirectorySeparatorChar + DALVEVIK_OperateManage.OperCmdListFile;

            m_dirStandardConfig = m_dirApp + Path.DirectorySeparatorChar + StandardConfigDirectoryName;
            m_dirStandardHardwareConfig = m_dirStandardConfig + Path.DirectorySeparatorChar + HardwareFolderName + Path.DirectorySeparatorChar;
            m_pathStandardCommand = m_dirStandardConfig + Path.DirectorySeparatorChar + DALVEVIK_OperateManage.OperCmdListFile;
        }

        /// <summary>
        /// Both checks always run, so both properties are current afterwards.
        /// </summary>
        public bool IsMatch()
        {
            m_commandIsMatch = IsMatchCommandConfig();
            m_hardwareConfigIsMatch = IsMatchHardwareConfig();
            return m_commandIsMatch && m_hardwareConfigIsMatch;
        }

        public bool CommandIsMatch
        {
            get { return m_commandIsMatch; }
        }

        public bool DeviceConfigIsMatch
        {
            get { return m_hardwareConfigIsMatch; }
        }

        /// <summary>
        /// Always returns true. Only the side that did not match is merged, and its exceptions are
        /// logged, not rethrown.
        /// </summary>
        public bool Upgrade()
        {
            string logFilePath = m_dirApp + Path.DirectorySeparatorChar + "UpdateConfigLog_Post.log";
            if (!m_commandIsMatch || !m_hardwareConfigIsMatch)
            {
                DALVEVIK_MergeLog.BeginLog(logFilePath);

                DALVEVIK_MergeLog.Log("Merge Start.");
                DALVEVIK_MergeLog.Log(DateTime.Now.ToString("yyyy//MM//dd hh:mm"));
            }
            if (!m_commandIsMatch)
            {
                try
                {
                    DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFile(m_pathStandardCommand);
                    DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFile(m_pathTargetCommand);

                    DALVEVIK_MergeLog.Log("Merge Command Set Start.");
                    // The merger deletes or moves the standard command file, so the File.Copy
                    // without overwrite below can recreate it. If that file were still present,
                    // File.Copy would throw and the exception would be logged here.
                    new DALVEVIK_CommandSetMerger(m_pathTargetCommand, m_pathStandardCommand);
                    DALVEVIK_MergeLog.Log("Merge Command Set End.");

                    DALVEVIK_MergeLog.Log("Copy " + m_pathTargetCommand + " to " + m_pathStandardCommand);
                    File.Copy(m_pathTargetCommand, m_pathStandardCommand);
                }
                catch (Exception e)
                {
                    DALVEVIK_MergeLog.Log("Merge Command Set Exception.");
                    DALVEVIK_MergeLog.Log(e.Message);
                }
            }

            if (!m_hardwareConfigIsMatch)
            {
                // Saved so that the finally block can restore the shared folder and rebuild the
                // deployment paths even when the merge or copy throws.
                string curConfigFilesFolder = DALVEVIK_Cytometer_EDC.DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder;

                try
                {
                    DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFolder(m_dirStandardHardwareConfig);
                    DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFolder(m_dirTargetHardwareConfig);

                    DALVEVIK_MergeLog.Log("Merge Config Start.");
                    new DALVEVIK_HardwareConfigurationMerger(m_dirTargetHardwareConfig, m_dirStandardHardwareConfig);
                    DALVEVIK_MergeLog.Log("Merge Config End.");

                    DALVEVIK_MergeLog.Log("Copy " + m_dirTargetHardwareConfig + " to " + m_dirStandardHardwareConfig);
                    CopyDirectory(m_dirTargetHardwareConfig, m_dirStandardHardwareConfig);
                }
                catch (Exception e)
                {
                    DALVEVIK_MergeLog.Log("Merge Config Exception.");
                    DALVEVIK_MergeLog.Log(e.Message);
                }
                finally
                {
                    DALVEVIK_Cytometer_EDC.DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder = curConfigFilesFolder;
                    DALVEVIK_Cytometer_EDC.DALVEVIK_CytometerConfigDeployment.InitDeploymentPaths();
                }
            }

            DALVEVIK_MergeLog.EndLog();

            return true;
        }

        private bool IsMatchCommandConfig()
        {
            // A missing file on either side counts as a match, so no merge is tried. A standard
            // file that fails to load also counts as a match.
            if (!File.Exists(m_pathStandardCommand) || !File.Exists(m_pathTargetCommand))
            {
                return true;
            }

            m_targetCommand = new DALVEVIK_OperateManage();
            m_standardCommand = new DALVEVIK_OperateManage();
            m_targetCommand.Load(m_pathTargetCommand);

            try
            {
                m_standardCommand.Load(m_pathStandardCommand);
            }
            catch
            {
                return true;
            }

            // Only the Version values are compared, not the command contents.
            return m_targetCommand.Version.Equals(m_standardCommand.Version);
        }

        private bool IsMatchHardwareConfig()
        {
            if (!Directory.Exists(m_dirStandardHardwareConfig) || 
                !Directory.Exists(m_dirTargetHardwareConfig))
            {
                return true;
            }

            // Each folder has read-only cleared, then ConfigFilesFolder is pointed at it and
            // InitDeploymentPaths rerun before that folder's LoadConfigFile. The original folder
            // and paths are restored before the versions are compared, or when a load throws.
            string curConfigFilesFolder = DALVEVIK_Cytometer_EDC.DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder;

            try
            {
                DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFolder(m_dirTargetHardwareConfig);
                DALVEVIK_Cytometer_EDC.DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder = m_dirTargetHardwareConfig;
                DALVEVIK_Cytometer_EDC.DALVEVIK_CytometerConfigDeployment.InitDeploymentPaths();
                m_targetDeviceConfig = new DALVEVIK_CytometerDeviceConfiguration();
                m_targetDeviceConfig.LoadConfigFile();

                DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFolder(m_dirStandardHardwareConfig);
                DALVEVIK_Cytometer_EDC.DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder = m_dirStandardHardwareConfig;
                DALVEVIK_Cytometer_EDC.DALVEVIK_CytometerConfigDeployment.InitDeploymentPaths();
                m_StandardDeviceConfig = new DALVEVIK_CytometerDeviceConfiguration();
                m_StandardDeviceConfig.LoadConfigFile();
            }
            finally
            {
                DALVEVIK_Cytometer_EDC.DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder = curConfigFilesFolder;
                DALVEVIK_Cytometer_EDC.DALVEVIK_CytometerConfigDeployment.InitDeploymentPaths();
            }

            return m_targetDeviceConfig.Version.Equals(m_StandardDeviceConfig.Version);
        }

        /// <summary>
        /// Copies files and subfolders recursively, overwriting existing files. Each destination
        /// path replaces srcPath inside the source path; for example, with srcPath App\Config\ and
        /// dstPath App\StandardConfig\Config\, the file App\Config\a.xml becomes
        /// App\StandardConfig\Config\a.xml.
        /// </summary>
        private static void CopyDirectory(string srcPath, string dstPath)
        {
            if (!Directory.Exists(dstPath))
            {
                Directory.CreateDirectory(dstPath);
            }
            string[] files = Directory.GetFiles(srcPath);
            foreach (string file in files)
            {
                string dstFile = file.Replace(srcPath, dstPath);
                File.Copy(file, dstFile, true);
            }

            string[] dirs = Directory.GetDirectories(srcPath);
            foreach (string dir in dirs)
            {
                string dstDir = dir.Replace(srcPath, dstPath);
                CopyDirectory(dir, dstDir);
            }
        }
    }
}
