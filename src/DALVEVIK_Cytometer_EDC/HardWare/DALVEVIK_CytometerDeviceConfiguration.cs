/*
 * The instrument's hardware configuration, kept in the folder that DALVEVIK_CytometerConfigDeployment
 * names: the version and universal loader in CytExpertConfigFilePath, the control board's lasers
 * and sample carrier settings in CytometerConfigFilePath, and the WDMs and their channels in
 * WDMs.xml and Channels.xml inside WDMConfigFolderPath. Loading and saving use the paths as they
 * are at the moment of the call.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using DALVEVIK_Cytometer_RDC;
using DALVEVIK_Cytometer_RDC.HardWare;

namespace DALVEVIK_Cytometer_EDC.HardWare
{
    public class DALVEVIK_CytometerDeviceConfiguration
    {
        private const string WDMFileName = "WDMs.xml";
        private const string ChannelFileName = "Channels.xml";

        public DALVEVIK_ConfigurationVersion Version { get; set; } = new DALVEVIK_ConfigurationVersion();

        public DALVEVIK_UniversalLoader UniversalLoader { get; set; }

        [XmlIgnore]
        public DALVEVIK_ControlBoard ControlBoard { get; set; } = new DALVEVIK_ControlBoard();

        /// <summary>
        /// Throws when a file is missing or malformed.
        /// </summary>
        public void LoadConfigFile()
        {
            DALVEVIK_CytometerDeviceConfiguration file = DALVEVIK_XmlFile.Read<DALVEVIK_CytometerDeviceConfiguration>(DALVEVIK_CytometerConfigDeployment.CytExpertConfigFilePath);
            Version = file.Version;
            UniversalLoader = file.UniversalLoader;
            ControlBoard = DALVEVIK_XmlFile.Read<DALVEVIK_ControlBoard>(DALVEVIK_CytometerConfigDeployment.CytometerConfigFilePath);
            ControlBoard.ListWDMs = DALVEVIK_XmlFile.Read<List<DALVEVIK_WDM>>(Path.Combine(DALVEVIK_CytometerConfigDeployment.WDMConfigFolderPath, WDMFileName));
            ControlBoard.ListChannels = DALVEVIK_XmlFile.Read<List<DALVEVIK_WDMChannel>>(Path.Combine(DALVEVIK_CytometerConfigDeployment.WDMConfigFolderPath, ChannelFileName));
        }

        public void SaveConfigFile()
        {
            DALVEVIK_XmlFile.Write(DALVEVIK_CytometerConfigDeployment.CytExpertConfigFilePath, this);
            DALVEVIK_XmlFile.Write(DALVEVIK_CytometerConfigDeployment.CytometerConfigFilePath, ControlBoard);
            DALVEVIK_XmlFile.Write(Path.Combine(DALVEVIK_CytometerConfigDeployment.WDMConfigFolderPath, WDMFileName), ControlBoard.ListWDMs);
            DALVEVIK_XmlFile.Write(Path.Combine(DALVEVIK_CytometerConfigDeployment.WDMConfigFolderPath, ChannelFileName), ControlBoard.ListChannels);
        }
    }
}
