/*
 * Where the hardware configuration lives. ConfigFilesFolder names the folder; InitDeploymentPaths
 * derives the two configuration files and the WDM folder inside it, so it must run again whenever
 * ConfigFilesFolder changes.
 */
using System;
using System.IO;

namespace DALVEVIK_Cytometer_EDC
{
    public static class DALVEVIK_CytometerConfigDeployment
    {
        /// <summary>
        /// The "Config" folder beside the program unless set otherwise.
        /// </summary>
        public static string ConfigFilesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Config");

        /// <summary>
        /// Holds the configuration version and the universal loader.
        /// </summary>
        public static string CytExpertConfigFilePath { get; private set; }

        /// <summary>
        /// Holds the lasers and the sample carrier settings.
        /// </summary>
        public static string CytometerConfigFilePath { get; private set; }

        /// <summary>
        /// Holds the WDMs and their channels.
        /// </summary>
        public static string WDMConfigFolderPath { get; private set; }

        public static void InitDeploymentPaths()
        {
            CytExpertConfigFilePath = Path.Combine(ConfigFilesFolder, "ApplicationConfig.xml");
            CytometerConfigFilePath = Path.Combine(ConfigFilesFolder, "CytometerConfig.xml");
            WDMConfigFolderPath = Path.Combine(ConfigFilesFolder, "WDM");
        }
    }
}
