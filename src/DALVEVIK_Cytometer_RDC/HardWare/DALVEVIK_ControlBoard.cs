/*
 * The control board's hardware: lasers, sample carrier settings, WDMs and WDM channels. Each
 * channel names its WDM by ID; a channel with ID -1 belongs to no WDM.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DALVEVIK_Cytometer_RDC.HardWare
{
    public class DALVEVIK_ControlBoard
    {
        public List<DALVEVIK_Laser> ListLasers { get; set; } = new List<DALVEVIK_Laser>();

        public List<DALVEVIK_SampleCarrierSetting> ListSampleCarrierSamplerSetting { get; set; } = new List<DALVEVIK_SampleCarrierSetting>();

        [XmlIgnore]
        public List<DALVEVIK_WDM> ListWDMs { get; set; } = new List<DALVEVIK_WDM>();

        [XmlIgnore]
        public List<DALVEVIK_WDMChannel> ListChannels { get; set; } = new List<DALVEVIK_WDMChannel>();

        public List<DALVEVIK_WDM> GetListWDMs()
        {
            return ListWDMs;
        }

        /// <summary>
        /// A new list holding the channels of that WDM, in order.
        /// </summary>
        public List<DALVEVIK_WDMChannel> GetChannelListByWDM_ID(EnumWDM_ID id)
        {
            return ListChannels.FindAll(channel => channel.WDM_ID == id);
        }

        public List<DALVEVIK_WDMChannel> GetListChannelsForSetting()
        {
            return ListChannels;
        }

        /// <summary>
        /// Every laser, or with onlyNamed only those that have a name.
        /// </summary>
        public List<DALVEVIK_Laser> GetListLasers(bool onlyNamed)
        {
            return ListLasers.FindAll(laser => !onlyNamed || !string.IsNullOrWhiteSpace(laser.Name));
        }
    }
}
