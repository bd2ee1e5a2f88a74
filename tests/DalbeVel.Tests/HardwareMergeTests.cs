/*
 * How the configuration folder merge evens out the old folder and fills it from the new one.
 */
using System.IO;
using DALVEVIK_Cytometer_EDC;
using DALVEVIK_Cytometer_EDC.HardWare;
using DALVEVIK_Cytometer_RDC;
using DALVEVIK_Cytometer_RDC.HardWare;
using Xunit;
using static DalbeVel.Tests.TestFiles;

namespace DalbeVel.Tests
{
    public class HardwareMergeTests
    {
        [Fact]
        public void DelaysAreMeasuredFromTheReferenceWDMAndDeltasCorrected()
        {
            // WDM2 is the reference, WDM1 is used and WDM3 is not; channel positions matter
            // because the asserts read the channels by index.
            var old = new DALVEVIK_CytometerDeviceConfiguration();
            old.ControlBoard.ListWDMs.Add(new DALVEVIK_WDM { ID = EnumWDM_ID.WDM1, Use = true });
            old.ControlBoard.ListWDMs.Add(new DALVEVIK_WDM { ID = EnumWDM_ID.WDM2, Use = true, ReferenceFSC = true });
            old.ControlBoard.ListWDMs.Add(new DALVEVIK_WDM { ID = EnumWDM_ID.WDM3, Use = false });
            // By index: 0 and 1 belong to the reference WDM2, 2 to no WDM, 3 to 5 are used WDM1
            // channels at 3.50, 3.50 and 3.60, 6 is an unused WDM1 channel and 7 sits on the
            // unused WDM3.
            old.ControlBoard.ListChannels.AddRange(new[]
            {
                Channel(EnumWDM_ID.WDM2, true, 2.10f, 24), Channel(EnumWDM_ID.WDM2, true, 2.30f, 6),
                Channel(EnumWDM_ID.None, true, 2.10f, 10),
                Channel(EnumWDM_ID.WDM1, true, 3.50f, 24), Channel(EnumWDM_ID.WDM1, true, 3.50f, 24),
                Channel(EnumWDM_ID.WDM1, true, 3.60f, 24), Channel(EnumWDM_ID.WDM1, false, 9.0f, 10),
                Channel(EnumWDM_ID.WDM3, true, 5.0f, 24),
            });

            var merged = Merge(old, Config(2));

            // The reference WDM's channels and the channel with no WDM all come out at 0.
            Assert.Equal(new float[] { 0, 0, 0 }, merged.ControlBoard.ListChannels.GetRange(0, 3).ConvertAll(c => c.Delay));
            // Both checked WDM1 channels read 1.40 even though their old delays were 3.50 and
            // 3.60; position 4 is not checked.
            Assert.Equal(1.40f, merged.ControlBoard.ListChannels[3].Delay, 0.001f);
            Assert.Equal(1.40f, merged.ControlBoard.ListChannels[5].Delay, 0.001f);
            // An unused channel and a channel on an unused WDM keep their old delays of 9.0 and
            // 5.0.
            Assert.Equal(9.0f, merged.ControlBoard.ListChannels[6].Delay);
            Assert.Equal(5.0f, merged.ControlBoard.ListChannels[7].Delay);
            // Every Delta, 6 and 10 included, comes out as it went in.
            Assert.Equal(new[] { 24, 6, 24, 24, 24, 24, 10, 24 }, merged.ControlBoard.ListChannels.ConvertAll(c => c.Delta));
        }

        [Fact]
        public void LaserNamesLoseLaserAndUnsetValuesComeFromTheNewFolder()
        {
            var old = Config(1);
            // A 0 to 255 QC range counts as unset here: Blue's is replaced by the new 10 to 200
            // with gain 2, while Red's 5 to 100 and gain 3 are kept.
            old.ControlBoard.ListLasers.Add(new DALVEVIK_Laser { Name = "Blue Laser", QCPowerRange_From = 0, QCPowerRange_To = 255 });
            old.ControlBoard.ListLasers.Add(new DALVEVIK_Laser { Name = "Red laser", QCPowerRange_From = 5, QCPowerRange_To = 100, PDGain = 3 });
            // Violet has no counterpart in the new folder, so it keeps 0 to 255, while its gain
            // comes out as 1.
            old.ControlBoard.ListLasers.Add(new DALVEVIK_Laser { Name = "Violet Laser", QCPowerRange_From = 0, QCPowerRange_To = 255 });
            var delivered = Config(2);
            delivered.ControlBoard.ListLasers.Add(new DALVEVIK_Laser { Name = "Blue", QCPowerRange_From = 10, QCPowerRange_To = 200, PDGain = 2 });
            delivered.ControlBoard.ListLasers.Add(new DALVEVIK_Laser { Name = "Red", QCPowerRange_From = 1, QCPowerRange_To = 2, PDGain = 9 });

            var lasers = Merge(old, delivered).ControlBoard.ListLasers;

            // The suffix is dropped whatever its case, as "Red laser" shows.
            Assert.Equal(new[] { "Blue", "Red", "Violet" }, lasers.ConvertAll(l => l.Name));
            Assert.Equal(new[] { 10, 5, 0 }, lasers.ConvertAll(l => l.QCPowerRange_From));
            Assert.Equal(new[] { 200, 100, 255 }, lasers.ConvertAll(l => l.QCPowerRange_To));
            Assert.Equal(new[] { 2.0, 3.0, 1.0 }, lasers.ConvertAll(l => l.PDGain));
        }

        [Fact]
        public void SampleCarriersAndLoaderAreKeptWhenSetElseRefilledAndVersionIsTheNewOne()
        {
            var delivered = Config(2);
            delivered.Version.VersionFieldB = 3;
            delivered.Version.VersionData = "2026-12-01";
            // The new folder's loader is not blank and its two carriers have TopLeft.X 7 and 8,
            // the values that the refilled case expects.
            delivered.UniversalLoader = new DALVEVIK_UniversalLoader { IsBlank = false };
            delivered.ControlBoard.ListSampleCarrierSamplerSetting.Add(Carrier(7));
            delivered.ControlBoard.ListSampleCarrierSamplerSetting.Add(Carrier(8));

            var set = Config(1);
            set.UniversalLoader = new DALVEVIK_UniversalLoader { IsBlank = false };
            set.ControlBoard.ListSampleCarrierSamplerSetting.Add(Carrier(0));
            // A carrier with any well set keeps the old list, so the Y of 4 survives, and the
            // version still comes from the new folder.
            set.ControlBoard.ListSampleCarrierSamplerSetting.Add(new DALVEVIK_SampleCarrierSetting { BottomRight = new DALVEVIK_WellSetting { Y = 4 } });
            var kept = Merge(set, delivered);
            Assert.Equal(4, kept.ControlBoard.ListSampleCarrierSamplerSetting[1].BottomRight.Y);
            Assert.Equal(delivered.Version, kept.Version);

            var unset = Config(1);
            unset.UniversalLoader = new DALVEVIK_UniversalLoader();
            // A blank loader and only all-zero carriers make the merge take both from the new
            // folder.
            unset.ControlBoard.ListSampleCarrierSamplerSetting.Add(Carrier(0));
            var refilled = Merge(unset, delivered);
            Assert.Equal(new[] { 7, 8 }, refilled.ControlBoard.ListSampleCarrierSamplerSetting.ConvertAll(c => c.TopLeft.X));
            Assert.False(refilled.UniversalLoader.IsBlank);

            // With two plain Config folders the merged loader is expected to be blank.
            var noLoader = Merge(Config(1), Config(2));
            Assert.True(noLoader.UniversalLoader.IsBlank);
        }

        [Fact]
        public void AnOldFolderWithoutItsFilesIsReplacedByTheNewOne()
        {
            string install = NewFolder();
            WriteConfig(Path.Combine(install, ConfigFolder), Config(1));
            // The old folder loses its CytometerConfig.xml, so afterwards only the new folder's
            // version 2 and first channel delay 3.5 are expected.
            File.Delete(DALVEVIK_CytometerConfigDeployment.CytometerConfigFilePath);
            WriteConfig(Path.Combine(install, "Temp", ConfigFolder), Config(2, 3.5f));

            RunStage("Update", install);

            var cfg = ReadConfig(Path.Combine(install, ConfigFolder));
            Assert.Equal(2, cfg.Version.VersionFieldA);
            Assert.Equal(3.5f, cfg.ControlBoard.ListChannels[0].Delay);
        }

        private static DALVEVIK_SampleCarrierSetting Carrier(int x)
        {
            // Only TopLeft is set and the other corners stay null, so Carrier(0) has no well set.
            return new DALVEVIK_SampleCarrierSetting { TopLeft = new DALVEVIK_WellSetting { X = x } };
        }

        /// <summary>
        /// Writes old into the install folder and delivered into Temp, runs Update and reads back
        /// the install folder's result.
        /// </summary>
        private static DALVEVIK_CytometerDeviceConfiguration Merge(DALVEVIK_CytometerDeviceConfiguration old, DALVEVIK_CytometerDeviceConfiguration delivered)
        {
            string install = NewFolder();
            WriteConfig(Path.Combine(install, ConfigFolder), old);
            WriteConfig(Path.Combine(install, "Temp", ConfigFolder), delivered);
            RunStage("Update", install);
            return ReadConfig(Path.Combine(install, ConfigFolder));
        }
    }
}
