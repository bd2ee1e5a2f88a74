/*
 * Runs one installer stage picked by the first argument. "Pre" moves the command-set file,
 * configuration folder, exe config and runtime config into a backup folder. "Post" runs a merger
 * on each backup/temp pair, moves the backup copies back into the install folder, and relocates
 * recent-record files to local application data. "Update" backs up and merges only the command set
 * and configuration folder in one call. All paths derive from the constructor arguments, so Pre
 * and Post need matching ones. Step failures are logged or swallowed so later steps still run.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Linq;

namespace DalbeVel
{
    /// <summary>
    /// 配置升级帮助类
    /// </summary>
    public class DALVEVIK_ConfigurationUpgrader
    {
        // 操作类型枚举
        #region 操作类型枚举

        const string CONST_OperationType_PreInstall = "Pre";
        /// <summary>
        /// Operation type strings are compared ordinally in ExecuteUpdate, so case must match
        /// exactly; "post" or "PRE" selects no stage and the run does nothing.
        /// </summary>
        const string CONST_OperationType_PostInstall = "Post";
        /// <summary>
        /// Update runs backup, merge and cleanup in one call and covers only the command set and
        /// configuration folder. Pre and Post split the work across two calls and also handle the
        /// exe and runtime config files.
        /// </summary>
        const string CONST_OperationType_Update = "Update";
        #endregion

        // 类内固定字段声明
        #region 固定字段声明

        // cytexpert.runtime.config
        const string m_CytExpertRuntimeFileName = "CytExpert.Runtime.config";

        // 实验记录，以及暂存的实验记录备份
        private const string m_RecentCompensationExperimentsRecord = "RecentCompensationExperimentsRecord.xml";

        /// <summary>
        /// PostInstall looks for each record file name, including the .xmlBak names below, directly
        /// in the install folder. It moves any it finds into the per-user folder and skips those
        /// that are absent.
        /// </summary>
        private const string m_RecentExperimentsRecord = "RecentExperimentsRecord.xml";

        private const string m_RecentTemplatesRecord = "RecentTemplatesRecord.xml";

        private const string m_RecentCompensationExperimentsRecord_BK = "RecentCompensationExperimentsRecord.xmlBak";

        private const string m_RecentExperimentsRecord_BK = "RecentExperimentsRecord.xmlBak";

        private const string m_RecentTemplatesRecord_BK = "RecentTemplatesRecord.xmlBak";


        // AppDataPath/Oblerel Coulter/CytExpert/"
        private const string CompanyName = "Oblerel Coulter, Inc";

        /// <summary>
        /// Joined with CompanyName under LocalApplicationData, each level followed by a separator
        /// from MakeFolderPath, to form the per-user target folder, e.g.
        /// &lt;LocalAppData&gt;\&lt;CompanyName&gt;\&lt;ApplicationName&gt;\.
        /// </summary>
        private const string ApplicationName = "CytExpert";
        #endregion

        // 实例操作参数变量声明
        #region 实例操作参数变量声明

        // [操作类型] Pre:升级前备份、请求升级权限 Post:升级后合并，删除备份 Update:升级时备份、合并、删除临时文件夹
        private string m_OperationType;

        // [安装路径] 安装时用来备份和临时合并的文件夹
        private string m_InstallPath;

        // [备份文件夹名称] Backup
        private string m_BackupFolderName;

        // [临时文件夹名称] Temp
        private string m_TempFolderName;

        // [命令集文件名称] 默认为“Steps_CtrlMsgTable.xml”
        private string m_CommandListFileName;

        // [配置文件夹名称] 默认为“Configuration”
        private string m_ConfigFolderName;

        // [Exe的应用程序配置文件名称]完整的应用程序配置文件名称，如“CytExpert.exe.config”
        private string m_ExeConfigFileName;
        #endregion

        // 构造函数
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="listParameter">参数列表:[操作类型] [安装路径] [备份文件夹名称][临时文件夹名称] [命令集文件名称] [配置文件夹名称] [完整的应用程序配置文件名称]</param>
        public DALVEVIK_ConfigurationUpgrader(List<string> listParameter)
        {
            // Only stores the arguments; no file or folder is touched until ExecuteUpdate is
            // called.
            ConstructParameter(listParameter);
        }
        #endregion

        // 接口
        #region 接口

        /// <summary>
        /// 执行配置升级
        /// </summary>
        public void ExecuteUpdate()
        {
            // Exactly one stage runs per call. An unknown operation type, or a null one left by an
            // empty argument list, falls through every branch and nothing happens. Calling again
            // repeats the stage against whatever is on disk at that time.
            if (string.Equals(m_OperationType, CONST_OperationType_PreInstall, StringComparison.Ordinal))
            {
                // 升级前备份
                PreInstall();
            }
            else if (string.Equals(m_OperationType, CONST_OperationType_PostInstall, StringComparison.Ordinal))
            {
                // 升级后合并
                PostInstall();
            }
            else if (string.Equals(m_OperationType, CONST_OperationType_Update, StringComparison.Ordinal))
            {
                // 升级时备份、合并
                UpdateConfiguration();
            }
        }

        #endregion

        // 构造配置函数
        #region 构造配置函数

        /// <summary>
        /// 构造配置函数
        /// </summary>
        /// <param name="listParameter">参数数组[操作类型] [安装路径] [备份文件夹名称][临时文件夹名称] [命令集文件名称] [配置文件夹名称] [完整的应用程序配置文件名称]</param>
        private void ConstructParameter(List<string> listParameter)
        {
            // Each index is checked against Count before it is read, so a shorter list never
            // throws here; it just leaves the trailing fields null. Entries past index 6 are
            // ignored.
            int intParameterIndex = 0;
            if (listParameter.Count > intParameterIndex)
            {
                m_OperationType = listParameter[intParameterIndex];
            }
            intParameterIndex = 1;
            if (listParameter.Count > intParameterIndex)
            {
                m_InstallPath = listParameter[intParameterIndex];
            }
            intParameterIndex = 2;
            if (listParameter.Count > intParameterIndex)
            {
                m_BackupFolderName = listParameter[intParameterIndex];
            }
            intParameterIndex = 3;
            if (listParameter.Count > intParameterIndex)
            {
                m_TempFolderName = listParameter[intParameterIndex];
            }
            intParameterIndex = 4;
            if (listParameter.Count > intParameterIndex)
            {
                m_CommandListFileName = listParameter[intParameterIndex];
            }
            intParameterIndex = 5;
            if (listParameter.Count > intParameterIndex)
            {
                m_ConfigFolderName = listParameter[intParameterIndex];
            }
            intParameterIndex = 6;
            if (listParameter.Count > intParameterIndex)
            {
                m_ExeConfigFileName = listParameter[intParameterIndex];
            }
        }
        #endregion

        // 操作入口
        #region 操作入口

        /// <summary>
        /// 安装后继续
        /// </summary>
        private void PostInstall()
        {
            // The install path is normalized to end in exactly one separator so names can be
            // appended by plain concatenation. The backup and temp folders are direct children of
            // it, e.g. install "D:\App" with backup "Backup" gives "D:\App\Backup\".
            string strInstallPath = m_InstallPath;
            strInstallPath = MakeFolderPath(strInstallPath);
            string strBackupFolderPath = strInstallPath + m_BackupFolderName;
            strBackupFolderPath = MakeFolderPath(strBackupFolderPath);
            string strTempFolderPath = strInstallPath + m_TempFolderName;
            strTempFolderPath = MakeFolderPath(strTempFolderPath);

            // m_CommandListFileName
            // 安装前的文件
            string strInstall_CommandListFileName = strInstallPath + m_CommandListFileName;
            // 备份文件夹内的文件
            string strBackup_CommandListFileName = strBackupFolderPath + m_CommandListFileName;
            // 解压的文件
            string strTemp_CommandListFileName = strTempFolderPath + m_CommandListFileName;

            // m_ConfigFolderName
            string strInstall_HardwareConfigurationFolderName = strInstallPath + m_ConfigFolderName;
            string strBackup_HardwareConfigurationFolderName = strBackupFolderPath + m_ConfigFolderName;
            string strTemp_HardwareConfigurationFolderName = strTempFolderPath + m_ConfigFolderName;

            // The configuration folder paths get a trailing separator so they name the folder
            // itself; the same folder name is used under the install, backup and temp folders.
            strInstall_HardwareConfigurationFolderName = MakeFolderPath(strInstall_HardwareConfigurationFolderName);
            strBackup_HardwareConfigurationFolderName = MakeFolderPath(strBackup_HardwareConfigurationFolderName);
            strTemp_HardwareConfigurationFolderName = MakeFolderPath(strTemp_HardwareConfigurationFolderName);

            // m_ExeConfigFileName
            // 安装前的文件
            string strInstall_ExeConfigFileName = strInstallPath + m_ExeConfigFileName;
            // 备份文件夹内的文件
            string strBackup_ExeConfigFileName = strBackupFolderPath + m_ExeConfigFileName;
            // 解压的文件
            string strTemp_ExeConfigFileName = strTempFolderPath + m_ExeConfigFileName;

            // The runtime config file name is fixed rather than passed in, but it follows the same
            // install/backup/temp layout as the other files.
            string strInstall_CytExpertRuntimeFileName = strInstallPath + m_CytExpertRuntimeFileName;
            string strBackup_CytExpertRuntimeFileName = strBackupFolderPath + m_CytExpertRuntimeFileName;
            string strTemp_CytExpertRuntimeFileName = strTempFolderPath + m_CytExpertRuntimeFileName;

            // 合并后日志
            string strLogFilePath = strInstallPath + "UpdateConfigLog_Post.log";
            // The log is started before any merge, so the start, end or exception message of each
            // merger is recorded in order.
            DALVEVIK_MergeLog.BeginLog(strLogFilePath);
            DALVEVIK_MergeLog.Log("Merge Start.");
            DALVEVIK_MergeLog.Log(DateTime.Now.ToString("yyyy//MM//dd hh:mm"));

            #region 执行操作

            // 合并CommandList
            try
            {
                DALVEVIK_MergeLog.Log("Merge Command Set Start.");
                // The merger does its work in the constructor; the object is not used afterwards.
                // It gets the backed-up old command set first and the extracted new one second.
                // Its own try block means a failure here is logged while the configuration and exe
                // config merges still run.
                new DALVEVIK_CommandSetMerger(strBackup_CommandListFileName, strTemp_CommandListFileName);
                DALVEVIK_MergeLog.Log("Merge Command Set End.");
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log("Merge Command Set Exception.");
                DALVEVIK_MergeLog.Log(ex.Message);
            }
            // 合并Configuration
            try
            {
                DALVEVIK_MergeLog.Log("Merge Config Start.");
                // Same pattern for the configuration folder: the old backup folder first, then the
                // extracted new folder. A failure is logged and the next merge is still attempted.
                new DALVEVIK_HardwareConfigurationMerger(strBackup_HardwareConfigurationFolderName, strTemp_HardwareConfigurationFolderName);
                DALVEVIK_MergeLog.Log("Merge Config End.");
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log("Merge Config Exception.");
                DALVEVIK_MergeLog.Log(ex.Message);
            }
            //合并 App.config
            try
            {
                DALVEVIK_MergeLog.Log("Merge App Config Start.");
                // Arguments are ordered old exe config, new exe config, old runtime config, new
                // runtime config. When the extracted runtime config exists, the merger saves it,
                // with old values carried over, to the backup runtime path. It also replaces the
                // backup exe config with the new one, so the results sit in the backup folder for
                // the moves below.
                new DALVEVIK_ExeConfigurationMerger(strBackup_ExeConfigFileName, strTemp_ExeConfigFileName, strBackup_CytExpertRuntimeFileName, strTemp_CytExpertRuntimeFileName);
                DALVEVIK_MergeLog.Log("Merge App Config End.");
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log("Merge App Config Exception.");
                DALVEVIK_MergeLog.Log(ex.Message);
            }          
            #endregion

            DALVEVIK_MergeLog.Log(DateTime.Now.ToString("yyyy//MM//dd hh:mm"));
            DALVEVIK_MergeLog.Log("Merge End.");

            #region 清理所有临时文件
            // 处理临时文件夹
            DirectoryInfo diTempFolder = new DirectoryInfo(strTempFolderPath);
            // The temp folder is deleted only when it has no files and no subfolders, so anything
            // left in it after the merges stays on disk. Its attributes are reset first so a
            // read-only flag does not block the delete.
            if (diTempFolder.Exists)
            {
                diTempFolder.Attributes = FileAttributes.Normal;
                FileInfo[] tempFiles = diTempFolder.GetFiles();
                DirectoryInfo[] tempDirs = diTempFolder.GetDirectories();
                if (tempFiles.GetLength(0) == 0 && tempDirs.GetLength(0) == 0)
                {
                    diTempFolder.Delete(true);
                }
            }

            // 将合并文件夹下面的文件移出到安装目录、删除合并文件夹
            try
            {
                // Each move has its own try, so one failure does not stop the others; failures are
                // swallowed without logging. File.Move and Directory.Move throw when the
                // destination already exists, so an install-folder item of the same name keeps the
                // backup copy where it is.
                File.Move(strBackup_CommandListFileName, strInstall_CommandListFileName);
            }
            catch (Exception)
            {
            }
            try
            {
                Directory.Move(strBackup_HardwareConfigurationFolderName, strInstall_HardwareConfigurationFolderName);
            }
            catch (Exception)
            {
            }
            try
            {
                File.Move(strBackup_ExeConfigFileName, strInstall_ExeConfigFileName);
            }
            catch (Exception)
            {
            }
            try
            {
                File.Move(strBackup_CytExpertRuntimeFileName, strInstall_CytExpertRuntimeFileName);
            }
            catch (Exception)
            {
            }
            #endregion

            #region 清理所有备份文件
            // 处理备份文件夹
            DirectoryInfo diBackupFolder = new DirectoryInfo(strBackupFolderPath);
            // Deleted only when the moves above emptied it. Any item that failed to move keeps the
            // backup folder and its contents on disk.
            if (diBackupFolder.Exists)
            {
                diBackupFolder.Attributes = FileAttributes.Normal;
                FileInfo[] backupFiles = diBackupFolder.GetFiles();
                DirectoryInfo[] backupDirs = diBackupFolder.GetDirectories();
                if (backupFiles.GetLength(0) == 0 && backupDirs.GetLength(0) == 0)
                {
                    diBackupFolder.Delete(true);
                }
            }

            //将实验记录从Install目录转移到用户文件里，以免升级时丢失
            try
            {
                // The record files are taken from the install folder itself, not from the backup
                // folder.
                string strAPP_DATA = MakeFolderPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                strAPP_DATA += CompanyName;
                strAPP_DATA = MakeFolderPath(strAPP_DATA);
                strAPP_DATA += ApplicationName;
                strAPP_DATA = MakeFolderPath(strAPP_DATA);
                // CreateDirectory also creates the CompanyName level when that is missing.
                if (!Directory.Exists(strAPP_DATA))
                {
                    Directory.CreateDirectory(strAPP_DATA);
                }

                List<string> strRecordFiles = new List<string>();
                strRecordFiles.Add(m_RecentCompensationExperimentsRecord);
                strRecordFiles.Add(m_RecentExperimentsRecord);
                strRecordFiles.Add(m_RecentTemplatesRecord);
                strRecordFiles.Add(m_RecentCompensationExperimentsRecord_BK);
                strRecordFiles.Add(m_RecentExperimentsRecord_BK);
                strRecordFiles.Add(m_RecentTemplatesRecord_BK);

                // Missing files are skipped. Read-only flags are cleared on the source and on any
                // existing target, and the existing target is deleted first because
                // FileInfo.MoveTo fails when the destination exists. The moved file replaces the
                // per-user copy. Any exception leaves the remaining files unmoved and is swallowed
                // by the outer catch.
                foreach (string strItem in strRecordFiles)
                {
                    string strFileSource = strInstallPath + strItem;

                    string strFileTarget = strAPP_DATA + strItem;

                    FileInfo vFileInfo = new FileInfo(strFileSource);
                    if (!vFileInfo.Exists)
                    {
                        continue;
                    }
                    vFileInfo.IsReadOnly = false;
                    FileInfo vOutFileInfo = new FileInfo(strFileTarget);
                    if (vOutFileInfo.Exists)
                    {
                        vOutFileInfo.IsReadOnly = false;
                        vOutFileInfo.Delete();
                    }
                    vFileInfo.MoveTo(strFileTarget);
                }
            }
            catch
            { }
            #endregion
        }

        /// <summary>
        /// 安装前过程
        /// </summary>
        private void PreInstall()
        {
            // Writes to the Pre log. The backup folder is created under the install folder only
            // when it is absent; an existing one and its earlier contents are reused.
            string strInstallPath = m_InstallPath;
            strInstallPath = MakeFolderPath(strInstallPath);
            string strLogFilePath = strInstallPath + "UpdateConfigLog_Pre.log";
            DALVEVIK_MergeLog.BeginLog(strLogFilePath);
            DALVEVIK_MergeLog.Log("Backup Start.");
            DALVEVIK_MergeLog.Log(DateTime.Now.ToString("yyyy//MM//dd hh:mm"));

            // 备份路径处理
            string strBackupFolderPath = strInstallPath + m_BackupFolderName;
            strBackupFolderPath = MakeFolderPath(strBackupFolderPath);

            if (!Directory.Exists(strBackupFolderPath))
            {
                // 创建备份文件夹（沿用安装目录的访问权限）
                Directory.CreateDirectory(strBackupFolderPath);
            }

            // m_CommandListFileName
            // 安装前的文件
            string strInstall_CommandListFileName = strInstallPath + m_CommandListFileName;
            // 备份文件夹内的文件
            string strBackup_CommandListFileName = strBackupFolderPath + m_CommandListFileName;

            // m_ConfigFolderName
            string strInstall_HardwareConfigurationFolderName = strInstallPath + m_ConfigFolderName;
            string strBackup_HardwareConfigurationFolderName = strBackupFolderPath + m_ConfigFolderName;

            strInstall_HardwareConfigurationFolderName = MakeFolderPath(strInstall_HardwareConfigurationFolderName);
            strBackup_HardwareConfigurationFolderName = MakeFolderPath(strBackup_HardwareConfigurationFolderName);

            // m_ExeConfigFileName
            // 安装前的文件
            string strInstall_ExeConfigFileName = strInstallPath + m_ExeConfigFileName;
            // 备份文件夹内的文件
            string strBackup_ExeConfigFileName = strBackupFolderPath + m_ExeConfigFileName;

            string strInstall_CytExpertRuntimeFileName = strInstallPath + m_CytExpertRuntimeFileName;
            string strBackup_CytExpertRuntimeFileName = strBackupFolderPath + m_CytExpertRuntimeFileName;

            // 备份文件 m_CommandListFileName
            DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFile(strBackup_CommandListFileName);
            DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFile(strInstall_CommandListFileName);
            // Read-only flags were cleared on both the install file and any earlier backup, since
            // File.Copy with overwrite fails against a read-only destination. The copy overwrites
            // an older backup, so a repeated Pre run keeps the latest install copy.
            try
            {
                // 如果存在的话，覆盖之前的备份文件
                File.Copy(strInstall_CommandListFileName, strBackup_CommandListFileName, true);
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log(ex.Message);
            }

            // 备份文件夹 m_ConfigFolderName
            DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFolder(strBackup_HardwareConfigurationFolderName);
            DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFolder(strInstall_HardwareConfigurationFolderName);
            // The old backup folder is deleted before the move because Directory.Move fails when
            // the destination exists, but only when the install folder still holds a configuration
            // folder to replace it, so a repeated run keeps the backup. If the delete fails, for
            // example because there is no old backup, the error is logged and the move is still
            // tried.
            try
            {
                // 如果存在的话，删除之前的备份文件夹
                if (Directory.Exists(strInstall_HardwareConfigurationFolderName))
                {
                    Directory.Delete(strBackup_HardwareConfigurationFolderName, true);
                }
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log(ex.Message);
            }
            // Unlike the files, the configuration folder is moved, not copied, so the install
            // folder lacks it until the Post stage moves the backup back.
            try
            {
                // 移动安装前的文件夹到备份文件夹
                Directory.Move(strInstall_HardwareConfigurationFolderName, strBackup_HardwareConfigurationFolderName);
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log(ex.Message);
            }

            // 备份文件 m_ExeConfigFileName
            DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFile(strBackup_ExeConfigFileName);
            DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFile(strInstall_ExeConfigFileName);
            try
            {
                // 如果存在的话，覆盖之前的备份文件
                File.Copy(strInstall_ExeConfigFileName, strBackup_ExeConfigFileName, true);
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log(ex.Message);
            }

            // 备份文件 m_CytExpertRuntimeFileName
            DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFile(strInstall_CytExpertRuntimeFileName);
            DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFile(strBackup_CytExpertRuntimeFileName);
            try
            {
                // 如果存在的话，覆盖之前的备份文件
                File.Copy(strInstall_CytExpertRuntimeFileName, strBackup_CytExpertRuntimeFileName, true);
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log(ex.Message);
            }

            // The install copies of the three files are deleted only after all copies were
            // attempted. Each delete logs its own failure and does not stop the next one.
            try
            {
                File.Delete(strInstall_CommandListFileName);
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log(ex.Message);
            }
            try
            {
                File.Delete(strInstall_ExeConfigFileName);
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log(ex.Message);
            }

            try
            {
                File.Delete(strInstall_CytExpertRuntimeFileName);
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log(ex.Message);
            }

            DALVEVIK_MergeLog.Log("Backup End.");
        }

        /// <summary>
        /// 更新配置过程
        /// </summary>
        private void UpdateConfiguration()
        {
            // Shares the Pre log name with PreInstall. The exe config and runtime config are
            // neither backed up nor merged in this stage.
            string strInstallPath = m_InstallPath;
            strInstallPath = MakeFolderPath(strInstallPath);
            string strLogFilePath = strInstallPath + "UpdateConfigLog_Pre.log";
            DALVEVIK_MergeLog.BeginLog(strLogFilePath);
            DALVEVIK_MergeLog.Log("Backup Start.");
            DALVEVIK_MergeLog.Log(DateTime.Now.ToString("yyyy//MM//dd hh:mm"));

            // 备份步骤
            // 备份路径处理
            string strBackupFolderPath = strInstallPath + m_BackupFolderName;
            strBackupFolderPath = MakeFolderPath(strBackupFolderPath);
            if (!Directory.Exists(strBackupFolderPath))
            {
                // 创建备份文件夹
                Directory.CreateDirectory(strBackupFolderPath);
            }

            // m_CommandListFileName
            // 安装前的文件
            string strInstall_CommandListFileName = strInstallPath + m_CommandListFileName;
            // 备份文件夹内的文件
            string strBackup_CommandListFileName = strBackupFolderPath + m_CommandListFileName;

            // m_ConfigFolderName
            string strInstall_HardwareConfigurationFolderName = strInstallPath + m_ConfigFolderName;
            string strBackup_HardwareConfigurationFolderName = strBackupFolderPath + m_ConfigFolderName;

            strInstall_HardwareConfigurationFolderName = MakeFolderPath(strInstall_HardwareConfigurationFolderName);
            strBackup_HardwareConfigurationFolderName = MakeFolderPath(strBackup_HardwareConfigurationFolderName);

            // 备份文件 m_CommandListFileName
            DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFile(strBackup_CommandListFileName);
            DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFile(strInstall_CommandListFileName);
            // As in PreInstall, the copy overwrites any earlier backup after read-only flags on
            // both paths have been cleared.
            try
            {
                // 如果存在的话，覆盖之前的备份文件
                File.Copy(strInstall_CommandListFileName, strBackup_CommandListFileName, true);
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log(ex.Message);
            }

            // 备份文件夹 m_ConfigFolderName
            DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFolder(strBackup_HardwareConfigurationFolderName);
            DALVEVIK_HardwareConfigurationMerger.DepriveReadOnlyOfFolder(strInstall_HardwareConfigurationFolderName);
            // Deleting the old backup folder first lets the following Directory.Move succeed,
            // since a move onto an existing folder throws. As in PreInstall, it is deleted only
            // when the install folder holds a configuration folder to replace it.
            try
            {
                // 如果存在的话，删除之前的备份文件夹
                if (Directory.Exists(strInstall_HardwareConfigurationFolderName))
                {
                    Directory.Delete(strBackup_HardwareConfigurationFolderName, true);
                }
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log(ex.Message);
            }
            try
            {
                // 移动安装前的文件夹到备份文件夹
                Directory.Move(strInstall_HardwareConfigurationFolderName, strBackup_HardwareConfigurationFolderName);
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log(ex.Message);
            }

            // 删除安装前的命令集文件
            try
            {
                // Only the command-set file needs deleting here; the configuration folder already
                // left the install folder through the move above.
                File.Delete(strInstall_CommandListFileName);
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log(ex.Message);
            }
            DALVEVIK_MergeLog.Log("Backup End.");
            Thread.Sleep(500);
            string strTempFolderPath = strInstallPath + m_TempFolderName;
            strTempFolderPath = MakeFolderPath(strTempFolderPath);

            // m_CommandListFileName
            // 解压的文件
            string strTemp_CommandListFileName = strTempFolderPath + m_CommandListFileName;

            // m_ConfigFolderName
            string strTemp_HardwareConfigurationFolderName = strTempFolderPath + m_ConfigFolderName;

            // Applying MakeFolderPath again to paths that already end in one separator returns
            // them unchanged.
            strInstall_HardwareConfigurationFolderName = MakeFolderPath(strInstall_HardwareConfigurationFolderName);
            strBackup_HardwareConfigurationFolderName = MakeFolderPath(strBackup_HardwareConfigurationFolderName);
            strTemp_HardwareConfigurationFolderName = MakeFolderPath(strTemp_HardwareConfigurationFolderName);

            #region 执行操作

            DALVEVIK_MergeLog.Log("Merge Start.");
            DALVEVIK_MergeLog.Log(DateTime.Now.ToString("yyyy//MM//dd hh:mm"));
            // 合并CommandList
            try
            {
                DALVEVIK_MergeLog.Log("Merge Command Set Start.");

                // Same merges as PostInstall without the exe config step: the backed-up old file
                // or folder is passed first and the extracted new one second.
                new DALVEVIK_CommandSetMerger(strBackup_CommandListFileName, strTemp_CommandListFileName);
                DALVEVIK_MergeLog.Log("Merge Command Set End.");
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log("Merge Command Set Exception.");
                DALVEVIK_MergeLog.Log(ex.Message);
            }
            // 合并Configuration
            try
            {
                DALVEVIK_MergeLog.Log("Merge Config Start.");
                new DALVEVIK_HardwareConfigurationMerger(strBackup_HardwareConfigurationFolderName, strTemp_HardwareConfigurationFolderName);
                DALVEVIK_MergeLog.Log("Merge Config End.");
            }
            catch (Exception ex)
            {
                DALVEVIK_MergeLog.Log("Merge Config Exception.");
                DALVEVIK_MergeLog.Log(ex.Message);
            }

            DALVEVIK_MergeLog.Log(DateTime.Now.ToString("yyyy//MM//dd hh:mm"));
            DALVEVIK_MergeLog.Log("Merge End.");
            #endregion

            #region 清理所有临时文件
            // 处理临时文件夹
            DirectoryInfo diTempFolder = new DirectoryInfo(strTempFolderPath);
            if (diTempFolder.Exists)
            {
                diTempFolder.Attributes = FileAttributes.Normal;
                FileInfo[] tempFiles = diTempFolder.GetFiles();
                DirectoryInfo[] tempDirs = diTempFolder.GetDirectories();
                if (tempFiles.GetLength(0) == 0 && tempDirs.GetLength(0) == 0)
                {
                    diTempFolder.Delete(true);
                }
            }

            // 将合并文件夹下面的文件移出到安装目录、删除合并文件夹
            try
            {
                // Same cleanup as PostInstall: moves back to the install folder swallow their
                // failures, and the temp and backup folders are removed only when empty.
                File.Move(strBackup_CommandListFileName, strInstall_CommandListFileName);
            }
            catch (Exception)
            {
            }
            try
            {
                Directory.Move(strBackup_HardwareConfigurationFolderName, strInstall_HardwareConfigurationFolderName);
            }
            catch (Exception)
            {
            }
            #endregion

            #region 清理所有备份文件
            // 处理备份文件夹
            DirectoryInfo diBackupFolder = new DirectoryInfo(strBackupFolderPath);
            if (diBackupFolder.Exists)
            {
                diBackupFolder.Attributes = FileAttributes.Normal;
                FileInfo[] backupFiles = diBackupFolder.GetFiles();
                DirectoryInfo[] backupDirs = diBackupFolder.GetDirectories();
                if (backupFiles.GetLength(0) == 0 && backupDirs.GetLength(0) == 0)
                {
                    diBackupFolder.Delete(true);
                }
            }
            #endregion
        }

        #endregion

        // 结尾是目录分接符
        #region 结尾是目录分接符
        private string MakeFolderPath(string path)
        {
            // Strips every trailing '\' or '/' and appends exactly one platform separator, so
            // "C:\App//" and "C:\App" both become "C:\App\" and the result can be passed in again
            // unchanged. An empty string stays empty, so names appended to it form relative paths.
            // A string of only separators such as "/" becomes a single separator. The argument
            // must not be null, since its Length is read first.
            if (path.Length < 1)
            {
                return string.Empty;
            }
            while (path.Length > 0)
            {
                char ch = path[path.Length - 1];
                if (ch == '\\' || ch == '/')
                {
                    path = path.Remove(path.Length - 1);
                }
                else
                {
                    break;
                }
            }
            return path + Path.DirectorySeparatorChar;
        }
        #endregion
    }

    /// <summary>
    /// 合并软件配置文件类
    /// </summary>
    internal class DALVEVIK_ExeConfigurationMerger
    {
        #region 变量
        /// <summary>
        /// 变量——保存程序配置文件中的ConfigSections与Attribute节点及其属性信息。
        /// </summary>
        private List<KeyValuePair<string, string>> m_listPair;

        /// <summary>
        /// 变量——保存运行时配置文件中的Section节点及其属性名称信息。
        /// </summary>
        private List<KeyValuePair<string, string>> m_listPair_NeedAdd;

        /// <summary>
        /// 变量——保存节点属性值的列表。
        /// </summary>
        private List<string> m_listValues = new List<string>();
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数——合并App.Config节点
        /// </summary>
        /// <param name="filePathTarget">原App.config</param>
        /// <param name="filePathSource">更新文件夹下，更新文件中的App.config</param>
        /// <param name="runTimePathTarget">CytExpert.runtime.config</param>
        /// <param name="runTimePathSource">CytExpert.runtime.config</param>
        public DALVEVIK_ExeConfigurationMerger(string filePathTarget, string filePathSource, string runTimePathTarget, string runTimePathSource)
        {
            // Old values are gathered before the new runtime file is touched. m_listValues is
            // filled by index, so its i-th entry belongs to the i-th pair in m_listPair_NeedAdd.
            this.InitSectionAndAttribute();
            this.CollectValues(filePathTarget, runTimePathTarget);

            // For every pair with a collected value, the matching attribute in the new document is
            // overwritten. Pairs with no collected value, or with no matching attribute in the new
            // file, keep the new file's value. The result is saved over the old (target) runtime
            // path and the new source file is then deleted, so only the merged copy remains.
            if (File.Exists(runTimePathSource))
            {
                XDocument doc = XDocument.Load(runTimePathSource);
                XElement root = doc.Root;
                //modify the values
                for (int i = 0; i < this.m_listPair_NeedAdd.Count; i++)
                {
                    if (m_listValues[i] != null)
                    {
                        KeyValuePair<string, string> item = m_listPair_NeedAdd[i];
                        XAttribute tmpObj_LastNode_Attribute = this.FindAttribute(root, item.Key, item.Value);
                        if (tmpObj_LastNode_Attribute != null)
                        {
                            // WashingLimitTimes is matched case-insensitively and clamped to
                            // 20..75 when it parses as an integer: 10 becomes 20, 100 becomes 75,
                            // and 40 stays 40. A non-numeric value is written unchanged. The
                            // clamped text is also stored back into m_listValues.
                            if (String.Equals("WashingLimitTimes", item.Value, StringComparison.OrdinalIgnoreCase))
                            {
                                int intLimitValue = 0;
                                if (int.TryParse(m_listValues[i], out intLimitValue))
                                {
                                    if (intLimitValue < 20)
                                    {
                                        intLimitValue = 20;
                                    }
                                    if (intLimitValue > 75)
                                    {
                                        intLimitValue = 75;
                                    }

                                    m_listValues[i] = intLimitValue.ToString();
                                }
                            }

                            tmpObj_LastNode_Attribute.Value = m_listValues[i];
                        }
                    }
                }
                doc.Save(runTimePathTarget);

                FileInfo vFileInfo = new FileInfo(runTimePathSource);
                if (vFileInfo.Exists)
                {
                    if (vFileInfo.IsReadOnly)
                    {
                        vFileInfo.IsReadOnly = false;
                    }
                    vFileInfo.Delete();
                }
            }
            else
            {
                FileInfo vFileInfo = new FileInfo(runTimePathSource);
                if (vFileInfo.Exists)
                {
                    if (vFileInfo.IsReadOnly)
                    {
                        vFileInfo.IsReadOnly = false;
                    }
                    File.Move(runTimePathSource, runTimePathTarget);
                }
            }

            #region 文件判断以推进实验恢复程序操作
            // With neither exe config present, nothing happens. With only the new one, it is moved
            // to the target path. With both, the target is deleted and replaced by the new file,
            // so no old exe config value is written into it. With only the old one, it is left in
            // place and logged.
            if (!File.Exists(filePathTarget) && !File.Exists(filePathSource))
            {
                DALVEVIK_MergeLog.Log(filePathTarget + " does not exist.");
                DALVEVIK_MergeLog.Log(filePathSource + " does not exist.");
                return;
            }
            else if (!File.Exists(filePathTarget) && File.Exists(filePathSource))
            {
                DALVEVIK_MergeLog.Log(filePathTarget + " does not exist.");
                FileInfo vFileInfo = new FileInfo(filePathSource);
                if (vFileInfo.IsReadOnly)
                {
                    vFileInfo.IsReadOnly = false;
                }
                File.Move(filePathSource, filePathTarget);
                DALVEVIK_MergeLog.Log("Move: " + filePathSource + " to " + filePathTarget);
            }
            else if (File.Exists(filePathTarget) && File.Exists(filePathSource))
            {
                DALVEVIK_MergeLog.Log(filePathTarget + " does not exist.");
                FileInfo vFileInfo = new FileInfo(filePathSource);
                if (vFileInfo.IsReadOnly)
                {
                    vFileInfo.IsReadOnly = false;
                }
                File.Delete(filePathTarget);
                File.Move(filePathSource, filePathTarget);
                DALVEVIK_MergeLog.Log("Move: " + filePathSource + " to " + filePathTarget);
            }
            else if (!File.Exists(filePathSource))
            {
                DALVEVIK_MergeLog.Log(filePathSource + " does not exist.");
            }
            else
            {
                DALVEVIK_MergeLog.Log("Save:" + filePathTarget);
                FileInfo vFileInfo = new FileInfo(filePathSource);
                if (vFileInfo.IsReadOnly)
                {
                    vFileInfo.IsReadOnly = false;
                }
                vFileInfo.Delete();
                DALVEVIK_MergeLog.Log("Delete:" + filePathSource);
            }
            #endregion
        }
        #endregion

        #region 实用接口
        /// <summary>
        /// 按照给定的ConfigFile和Section，搜索具有指定属性名称的属性。
        /// </summary>
        /// <param name="root"></param>
        /// <param name="sectionName"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        private XAttribute FindAttribute(XElement root, string sectionName, string attributeName)
        {
            //Find the section
            try
            {
                // Looks only at a direct child of root named sectionName, and first returns that
                // element's own attribute whose local name equals attributeName. Failing that, it
                // scans each child element for an attribute whose value equals attributeName and
                // returns the attribute right after it. For example, key="WashingLimitDays"
                // value="30" yields the value attribute holding 30. Comparisons are ordinal and
                // case-sensitive, and non-element child nodes are skipped. Null means no section,
                // no match, a match with no following attribute, or an exception.
                XAttribute objAttribute = null;
                XElement element = root.Element(sectionName);
                if (element == null)
                {
                    return null;
                }

                //including the attributes, go all the way down to the last level node
                objAttribute = element.FirstAttribute;
                while (objAttribute != null)
                {
                    if (string.Equals(objAttribute.Name.LocalName, attributeName, StringComparison.Ordinal))
                    {
                        return objAttribute;
                    }
                    objAttribute = objAttribute.NextAttribute;
                }
                objAttribute = null;

                var child = element.FirstNode;
                while (child != null)
                {
                    XElement childElement = child as XElement;
                    if (childElement != null)
                    {
                        objAttribute = childElement.FirstAttribute;
                        while (objAttribute != null)
                        {
                            if (string.Equals(objAttribute.Value, attributeName, StringComparison.Ordinal))
                            {
                                return objAttribute.NextAttribute;
                            }
                            objAttribute = objAttribute.NextAttribute;
                        }
                    }
                    if (child != null)
                    {
                        child = child.NextNode;
                    }
                }
                return objAttribute;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// 按照给定的ConfigFile和Section，增加具有指定属性名称的属性。
        /// </summary>
        /// <param name="root">ConfigFile</param>
        /// <param name="sectionName">Section Name</param>
        /// <param name="attributeName">Attribute Name</param>
        /// <param name="value">Value</param>
        private void AddAttribute(XElement root, string sectionName, string attributeName, string value)
        {
            //Find the section
            XElement element = root.Element(sectionName);
            if (element == null)
            {
                return;
            }
            XAttribute attr = new XAttribute(attributeName,value);
            element.Add(attr);
            return;
        }

        /// <summary>
        /// 收集程序配置文件中少量的节点与属性值信息。
        /// </summary>
        /// <param name="exeFilePath">原来的文件</param>
        /// <param name="runTimeFilePath">原来的runtime文件</param>
        private void CollectValues(string exeFilePath, string runTimeFilePath)
        {
            // The old runtime config takes priority; the old exe config is read only when no
            // runtime file exists. The runtime file is searched by the short section names and the
            // exe config by the dotted ones. m_listPair has only ten entries, so values read from
            // the exe config leave the last three slots null and those settings keep the new
            // file's values.
            if (File.Exists(runTimeFilePath))
            {
                XDocument doc = XDocument.Load(runTimeFilePath);
                XElement root = doc.Root;
                for (int i = 0; i < this.m_listPair_NeedAdd.Count; i++)
                {
                    KeyValuePair<string, string> item = m_listPair_NeedAdd[i];
                    XAttribute tmpObj_LastNode_Attribute = this.FindAttribute(root, item.Key, item.Value);
                    if (tmpObj_LastNode_Attribute != null)
                    {
                        m_listValues[i] = tmpObj_LastNode_Attribute.Value;
                    }
                }
            }
            else if (File.Exists(exeFilePath))
            {
                XDocument doc = XDocument.Load(exeFilePath);
                XElement root = doc.Root;
                for (int i = 0; i < this.m_listPair.Count; i++)
                {
                    KeyValuePair<string, string> item = m_listPair[i];
                    XAttribute tmpObj_LastNode_Attribute = this.FindAttribute(root, item.Key, item.Value);
                    if (tmpObj_LastNode_Attribute != null)
                    {
                        m_listValues[i] = tmpObj_LastNode_Attribute.Value;
                    }
                }
            }
            
        }
        #endregion

        #region 初始化函数
        /// <summary>
        /// 初始化函数
        /// </summary>
        private void InitSectionAndAttribute()
        {
            //初始化节点和attribute
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            // Pair order is significant: these ten entries line up index for index with the first
            // ten of m_listPair_NeedAdd. CollectValues stores exe-config values at the same index
            // that is later used to write the runtime file.
            list.Add(new KeyValuePair<string, string>(@"DALVEVIK_Cytometer.CytometerConfig", "UsedSamplingMode"));
            list.Add(new KeyValuePair<string, string>(@"DALVEVIK_Cytometer.CytometerConfig", "SAS_Switch_Mix"));
            list.Add(new KeyValuePair<string, string>(@"DALVEVIK_Cytometer.CytometerConfig", "SAS_Switch_Boost"));
            list.Add(new KeyValuePair<string, string>(@"DALVEVIK_Cytometer.CytometerConfig", "SAS_Switch_Backflush"));
            list.Add(new KeyValuePair<string, string>(@"DALVEVIK_Cytometer.CytometerConfig", "DeepCleanFlag"));
            list.Add(new KeyValuePair<string, string>(@"DALVEVIK_Cytometer.CytometerConfig", "DeepCleanStartTime"));
            list.Add(new KeyValuePair<string, string>(@"DALVEVIK_Maintenance.SystemConfig", "WashingLimitTimes"));
            list.Add(new KeyValuePair<string, string>(@"DALVEVIK_Maintenance.SystemConfig", "WashingLimitDays"));
            list.Add(new KeyValuePair<string, string>(@"DALVEVIK_Maintenance.SystemConfig", "SheathFilterLimitDays"));
            list.Add(new KeyValuePair<string, string>(@"DALVEVIK_Maintenance.SystemConfig", "PumpPipeLimitDays"));
            this.m_listPair = list;


            //初始化节点和attribute
            this.m_listPair_NeedAdd = new List<KeyValuePair<string, string>>();
            // Section and attribute pairs looked up in the runtime config files. Adding a setting
            // here also adds a slot in m_listValues below. A matching entry at the same index in
            // m_listPair is needed only if the setting should also be read from an old exe config.
            this.m_listPair_NeedAdd.Add(new KeyValuePair<string, string>("CytometerSection", "UsedSamplingMode"));
            this.m_listPair_NeedAdd.Add(new KeyValuePair<string, string>("CytometerSection", "SAS_Switch_Mix"));
            this.m_listPair_NeedAdd.Add(new KeyValuePair<string, string>("CytometerSection", "SAS_Switch_Boost"));
            this.m_listPair_NeedAdd.Add(new KeyValuePair<string, string>("CytometerSection", "SAS_Switch_Backflush"));
            this.m_listPair_NeedAdd.Add(new KeyValuePair<string, string>("CytometerSection", "DeepCleanFlag"));
            this.m_listPair_NeedAdd.Add(new KeyValuePair<string, string>("CytometerSection", "DeepCleanStartTime"));
            this.m_listPair_NeedAdd.Add(new KeyValuePair<string, string>("MaintenanceSection", "WashingLimitTimes"));
            this.m_listPair_NeedAdd.Add(new KeyValuePair<string, string>("MaintenanceSection", "WashingLimitDays"));
            this.m_listPair_NeedAdd.Add(new KeyValuePair<string, string>("MaintenanceSection", "SheathFilterLimitDays"));
            this.m_listPair_NeedAdd.Add(new KeyValuePair<string, string>("MaintenanceSection", "PumpPipeLimitDays"));
            this.m_listPair_NeedAdd.Add(new KeyValuePair<string, string>("MaintenanceSection", "WashingLimitDays_WithFluidicModuleSelfChecking"));
            this.m_listPair_NeedAdd.Add(new KeyValuePair<string, string>("CytometerSection", "LastSystemStartupProgramExecuteTime"));
            this.m_listPair_NeedAdd.Add(new KeyValuePair<string, string>("CytometerSection", "SystemStartupProgramRecommendedInterval_Hours"));
       

            // One null slot per pair; a slot left null means no old value was found, so the new
            // file's value is kept.
            this.m_listValues = new List<string>();
            foreach (var item in m_listPair_NeedAdd)
            {
                m_listValues.Add(null);
            }
        }
        #endregion
    }
}
