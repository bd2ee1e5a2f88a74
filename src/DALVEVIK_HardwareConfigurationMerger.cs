/*
 * Merges a delivered configuration folder into the installed one, or installs it outright when the
 * installed folder lacks the expected files. The constructor does all the work. It validates the
 * target, loads it, evens out WDM channel delays against a reference WDM and resets channel
 * deltas. It then loads the source to fill laser, sample-carrier, version and loader data, saves
 * the target and deletes the source. Every folder check, load and save goes through the one static
 * ConfigFilesFolder, so each step first sets that folder and calls InitDeploymentPaths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DALVEVIK_Cytometer_EDC;
using DALVEVIK_Cytometer_EDC.HardWare;
using DALVEVIK_Cytometer_RDC;
using DALVEVIK_Cytometer_RDC.HardWare;

namespace DalbeVel
{
    internal class DALVEVIK_HardwareConfigurationMerger
    {
        public DALVEVIK_HardwareConfigurationMerger(string folderPathTarget, string folderPathSource)
        {
            // CheckConfigFolder repoints the shared deployment paths whenever the folder exists. A
            // target is valid only if its folder, both config files and the WDM folder exist. Here
            // there is neither a valid target nor a source.
            if (!CheckConfigFolder(folderPathTarget) && !Directory.Exists(folderPathSource))
            {
                DALVEVIK_MergeLog.Log(folderPathTarget + " does not exist.");
                DALVEVIK_MergeLog.Log(folderPathSource + " does not exist.");
                return;
            }
            // The target is unusable but a source exists, so the source replaces it wholesale.
            // Read-only flags are cleared because a recursive delete stops on read-only files, and
            // the leftover target is removed so MoveTo has a free destination.
            if (!CheckConfigFolder(folderPathTarget) && Directory.Exists(folderPathSource))
            {
                DepriveReadOnlyOfFolder(folderPathSource);
                DepriveReadOnlyOfFolder(folderPathTarget);
                if (Directory.Exists(folderPathTarget))
                {
                    Directory.Delete(folderPathTarget, true);
                }
                DALVEVIK_MergeLog.Log(folderPathTarget + " does not exist.");
                var sourceDir = new DirectoryInfo(folderPathSource);
                sourceDir.MoveTo(folderPathTarget);
                DALVEVIK_MergeLog.Log("Move: " + folderPathSource + " to " + folderPathTarget);
                return;
            }
            // From here the target is valid, and without a source there is nothing to merge.
            if (!Directory.Exists(folderPathSource))
            {
                DALVEVIK_MergeLog.Log(folderPathSource + " does not exist.");
                return;
            }
            // Cleared now so the recursive delete at the end can remove every file.
            DepriveReadOnlyOfFolder(folderPathSource);
            // The target is loaded and normalised while the paths point at it; the delay and delta
            // passes touch only the target.
            DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder = folderPathTarget;
            DALVEVIK_CytometerConfigDeployment.InitDeploymentPaths();
            var targetCfg = new DALVEVIK_CytometerDeviceConfiguration();
            targetCfg.LoadConfigFile();
            NormalDelay(targetCfg);
            CorrectDelta(targetCfg);

            // Repointed at the source to load it, while the target object keeps its edits in
            // memory.
            DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder = folderPathSource;
            DALVEVIK_CytometerConfigDeployment.InitDeploymentPaths();

            var sourceCfg = new DALVEVIK_CytometerDeviceConfiguration();
            sourceCfg.LoadConfigFile();
            UpdateLaserInfo(targetCfg, sourceCfg);
            UpdateSamplerCfg(targetCfg, sourceCfg);

            // Switched back to the target before SaveConfigFile, which takes no folder argument.
            DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder = folderPathTarget;
            DALVEVIK_CytometerConfigDeployment.InitDeploymentPaths();
            // Version data always comes from the source, whereas the other fields are filled only
            // where the target lacks them.
            targetCfg.Version.VersionFieldA = sourceCfg.Version.VersionFieldA;
            targetCfg.Version.VersionFieldB = sourceCfg.Version.VersionFieldB;
            targetCfg.Version.VersionData = sourceCfg.Version.VersionData;
            UpdateUniversalLoader(targetCfg, sourceCfg);
            targetCfg.SaveConfigFile();
            DALVEVIK_MergeLog.Log("Save:" + folderPathTarget);

            // Reached only after the save returns, so an exception earlier leaves the source
            // folder in place.
            new DirectoryInfo(folderPathSource).Delete(true);
            DALVEVIK_MergeLog.Log("Delete:" + folderPathSource);
        }

        /// <summary>
        /// Keeps a non-blank target loader and otherwise takes the source's, falling back to a new
        /// instance so the target never ends up null.
        /// </summary>
        static void UpdateUniversalLoader(DALVEVIK_CytometerDeviceConfiguration targetCfg, DALVEVIK_CytometerDeviceConfiguration sourceCfg)
        {
            if (targetCfg.UniversalLoader == null || targetCfg.UniversalLoader.IsBlank)
            {
                targetCfg.UniversalLoader = sourceCfg.UniversalLoader;
                if (targetCfg.UniversalLoader == null)
                {
                    targetCfg.UniversalLoader = new DALVEVIK_UniversalLoader();
                }
            }
        }

        /// <summary>
        /// Makes the reference WDM the zero point. Every used channel of another used WDM gets that
        /// WDM's most common delay minus the reference's, and reference channels become 0. Example:
        /// reference delays 2.10, 2.10, 2.30 give 2.10; another WDM at 3.50, 3.50, 3.60 gives 3.50,
        /// so its used channels all become 1.40.
        /// </summary>
        private void NormalDelay(DALVEVIK_CytometerDeviceConfiguration cfg)
        {
            List<DALVEVIK_WDM> wdms = cfg.ControlBoard.GetListWDMs();
            EnumWDM_ID refWDM = EnumWDM_ID.None;
            List<EnumWDM_ID> usedWDMs = new List<EnumWDM_ID>();
            // Stops at the first used WDM flagged ReferenceFSC. When none is flagged the loop runs
            // to the end, and the first used WDM becomes the reference below.
            foreach (DALVEVIK_WDM item in wdms)
            {
                if (item.Use)
                {
                    usedWDMs.Add(item.ID);
                    if (item.ReferenceFSC)
                    {
                        refWDM = item.ID;
                        break;
                    }
                }
            }

            if (refWDM == EnumWDM_ID.None && usedWDMs.Count != 0)
            {
                refWDM = usedWDMs[0];
            }

            // No used WDM at all, so delays stay untouched.
            if (refWDM == EnumWDM_ID.None)
            {
                return;
            }

            List<DALVEVIK_WDMChannel> refChannels = cfg.ControlBoard.GetChannelListByWDM_ID(refWDM);
            // Channels listed under ID -1 are counted with the reference, so they help pick the
            // reference delay and are zeroed with it.
            List<DALVEVIK_WDMChannel> unassignedChannels = cfg.ControlBoard.GetChannelListByWDM_ID(EnumWDM_ID.None);
            refChannels.AddRange(unassignedChannels);
            // Must be taken before the reference channels are zeroed at the end; otherwise every
            // offset would equal the other WDM's own delay.
            float ref_delay = this.GetBigestFrequenceDelay(refChannels);

            foreach (DALVEVIK_WDM wdm in wdms)
            {
                if (wdm.Use && wdm.ID != refWDM)
                {
                    List<DALVEVIK_WDMChannel> others = cfg.ControlBoard.GetChannelListByWDM_ID(wdm.ID);
                    float curDelay = GetBigestFrequenceDelay(others);
                    curDelay = curDelay - ref_delay;
                    
                    foreach (DALVEVIK_WDMChannel channel in others)
                    {
                        if (channel.Use)
                        {
                            // This overwrites each channel's own delay, so differences between
                            // channels inside one WDM are flattened.
                            channel.Delay = curDelay;
                        }
                    }
                }
            }
            
            foreach (DALVEVIK_WDMChannel channel in refChannels)
            {
                if (channel.Use)
                {
                    channel.Delay = 0;
                }
            }
        }

        /// <summary>
        /// Returns the most common delay among used channels, bucketed at two decimals: 2.104 and
        /// 2.096 both land in bucket 210. Only a strictly larger count replaces the pick, so ties
        /// keep the bucket met first. With no used channel nothing is counted and 0 is returned.
        /// </summary>
        private float GetBigestFrequenceDelay(List<DALVEVIK_WDMChannel> listChannels)
        {
            Dictionary<int, int> drFrequence = new Dictionary<int, int>();
            Dictionary<int, float> drDelayValue = new Dictionary<int, float>();
            foreach (DALVEVIK_WDMChannel item in listChannels)
            {
                if (item.Use)
                {
                    int bucket = (int)Math.Round(item.Delay * 100);
                    if (!drFrequence.TryGetValue(bucket, out int n))
                    {
                        n = 0;
                    }
                    n++;
                    drFrequence[bucket] = n;
                    // Keeps the latest raw delay of the bucket, so the result is an actual channel
                    // value rather than the rounded key.
                    drDelayValue[bucket] = item.Delay;
                }
            }
            int max = 0;
            int key = 0;
            foreach (KeyValuePair<int, int> kv in drFrequence)
            {
                if (kv.Value > max)
                {
                    key = kv.Key;
                    max = kv.Value;
                }
            }
            return drDelayValue.ContainsKey(key) ? drDelayValue[key] : 0;
        }

        /// <summary>
        /// Only channels in use are changed: a delta equal to 24 or 6 stays, and anything else
        /// becomes 24.
        /// </summary>
        private void CorrectDelta(DALVEVIK_CytometerDeviceConfiguration cfg)
        {
            List<DALVEVIK_WDMChannel> channels = cfg.ControlBoard.GetListChannelsForSetting();
            foreach (DALVEVIK_WDMChannel item in channels)
            {
                if (item.Use)
                {
                    if (item.Delta != 24 && item.Delta != 6)
                    {
                        item.Delta = 24;
                    }
                }
            }
        }

        /// <summary>
        /// Strips "laser"/"Laser" from each named target laser, so "Blue Laser" becomes "Blue",
        /// then fills unset values from the source laser of that name. A QC range covering 0 to 255
        /// or wider and a zero PDGain count as unset. PDGain still zero becomes 1 even without a
        /// match; unnamed lasers are skipped.
        /// </summary>
        private void UpdateLaserInfo(DALVEVIK_CytometerDeviceConfiguration targetCfg, DALVEVIK_CytometerDeviceConfiguration sourceCfg)
        {
            List<DALVEVIK_Laser> lasers = targetCfg.ControlBoard.GetListLasers(false);
            foreach (DALVEVIK_Laser laser in lasers)
            {
                if (!string.IsNullOrWhiteSpace(laser.Name))
                {
                    laser.Name = laser.Name.Replace("laser", string.Empty).Replace("Laser", string.Empty).Trim();
                    var sourceLaser = this.FindLaserByName(sourceCfg, laser.Name);
                    if (sourceLaser != null)
                    {
                        if (laser.QCPowerRange_From <= 0 && laser.QCPowerRange_To >= 255)
                        {
                            laser.QCPowerRange_From = sourceLaser.QCPowerRange_From;
                            laser.QCPowerRange_To = sourceLaser.QCPowerRange_To;
                        }

                        if (laser.PDGain == 0)
                        {
                            laser.PDGain = sourceLaser.PDGain;
                        }
                    }

                    if (laser.PDGain == 0)
                    {
                        laser.PDGain = 1;
                    }
                }

            }
        }

        /// <summary>
        /// Ordinal, case-sensitive match against source names as stored; returns the first match or
        /// null.
        /// </summary>
        private DALVEVIK_Laser FindLaserByName(DALVEVIK_CytometerDeviceConfiguration cytometerDeviceConfiguration, string laserName)
        {
            List<DALVEVIK_Laser> lasers = cytometerDeviceConfiguration.ControlBoard.GetListLasers(false);
            foreach (DALVEVIK_Laser laser in lasers)
            {
                if (string.Equals(laser.Name, laserName, StringComparison.Ordinal))
                {
                    return laser;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps the target's carrier settings if any of them has a corner well with nonzero X or
        /// Y. Only when none has one is the list emptied and refilled from the source.
        /// </summary>
        private void UpdateSamplerCfg(DALVEVIK_CytometerDeviceConfiguration targetCfg, DALVEVIK_CytometerDeviceConfiguration sourceCfg)
        {
            List<DALVEVIK_SampleCarrierSetting> settings = targetCfg.ControlBoard.ListSampleCarrierSamplerSetting;
            bool hasValidWellSetting = false;
            foreach (DALVEVIK_SampleCarrierSetting cfg in settings)
            {
                if (IsValidWellSetting(cfg.BottomLeft) || IsValidWellSetting(cfg.BottomRight) || IsValidWellSetting(cfg.TopLeft) || IsValidWellSetting(cfg.TopRight))
                {
                    hasValidWellSetting = true;
                    break;
                }
            }
            if (!hasValidWellSetting)
            {
                settings.Clear();
                settings.AddRange(sourceCfg.ControlBoard.ListSampleCarrierSamplerSetting);
            }
        }

        /// <summary>
        /// A missing well or one at (0, 0) counts as unset.
        /// </summary>
        private bool IsValidWellSetting(DALVEVIK_WellSetting setting)
        {
            if (setting == null)
            {
                return false;
            }
            if (setting.X == 0 && setting.Y == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// When the folder exists, the shared deployment paths are left pointing at it.
        /// </summary>
        private bool CheckConfigFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return false;
            }
            DALVEVIK_CytometerConfigDeployment.ConfigFilesFolder = folder;
            DALVEVIK_CytometerConfigDeployment.InitDeploymentPaths();
            if (!File.Exists(DALVEVIK_CytometerConfigDeployment.CytExpertConfigFilePath))
            {
                return false;
            }
            if (!File.Exists(DALVEVIK_CytometerConfigDeployment.CytometerConfigFilePath))
            {
                return false;
            }
            if (!Directory.Exists(DALVEVIK_CytometerConfigDeployment.WDMConfigFolderPath))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the folder's own attributes and every file's read-only flag, recursing through
        /// subfolders; a missing folder is ignored.
        /// </summary>
        public static void DepriveReadOnlyOfFolder(string folder)
        {
            var info = new DirectoryInfo(folder);
            if (!info.Exists)
            {
                return;
            }
            info.Attributes = default(FileAttributes);
            FileInfo[] files = info.GetFiles();
            for (int i = 0; i < files.Length; i++)
            {
                files[i].IsReadOnly = false;
            }
            DirectoryInfo[] dirs = info.GetDirectories();
            for (int i = 0; i < dirs.Length; i++)
            {
                DepriveReadOnlyOfFolder(dirs[i].FullName);
            }
        }

        public static void DepriveReadOnlyOfFile(string file)
        {
            var info = new FileInfo(file);
            if (info.Exists)
            {
                info.IsReadOnly = false;
            }
        }
    }
}
