/*
 * Checks how BaseCameraProperties combines two groups of settings: a preset group (exposure,
 * gains, gamma, binning, white balance) and a single-camera group (pixel type, flips, size and
 * offsets). Single() and Preset give each group values that differ from the defaults, so an assert
 * shows which source each property came from. AssertSingle checks the single-camera group, and
 * each test compares the preset group with Preset or with the defaults.
 */
using GALMEZA.Vision.Camera.Models;
using System;
using Xunit;

namespace GALMEZA.Vision.Camera.Tests
{
    public class BaseCameraPropertiesTests
    {
        /// <summary>
        /// A method rather than a field, so each call returns a new object and no test sees another
        /// test's changes.
        /// </summary>
        private static BaseCameraProperties Single() =>
            new() { PixelType = 7, FlipX = true, FlipY = true, Width = 320, Height = 240, OffsetX = 8, OffsetY = 4 };

        /// <summary>
        /// BalanceWhiteAuto reaches the preset only through this constructor argument, and the
        /// first test expects it back as Continuous.
        /// </summary>
        private static readonly BaseCameraPresetProperties Preset =
            new(new BaseCameraProperties { BalanceWhiteAuto = BalanceWhiteAuto.Continuous })
            { Exposure = 500, Gain = 2, GainRed = 3, GainGreen = 4, GainBlue = 5, Gamma = 0.5, BinningX = 2, BinningY = 4 };

        private static void AssertSingle(BaseCameraProperties settings)
        {
            Assert.Equal((7, true, true), (settings.PixelType, settings.FlipX, settings.FlipY));
            Assert.Equal((320, 240, 8, 4), (settings.Width, settings.Height, settings.OffsetX, settings.OffsetY));
        }

        [Fact]
        public void SettingsTakeThePresetGroupFromThePresetAndTheRestFromTheSingleProperties()
        {
            var settings = new BaseCameraProperties(Single(), Preset);

            AssertSingle(settings);
            Assert.Equal((500, 2, 3, 4, 5, 0.5), (settings.Exposure, settings.Gain, settings.GainRed, settings.GainGreen, settings.GainBlue, settings.Gamma));
            Assert.Equal((2, 4, BalanceWhiteAuto.Continuous), (settings.BinningX, settings.BinningY, settings.BalanceWhiteAuto));
        }

        [Fact]
        public void WithoutAPresetTheDefaultsStayAndApplyingSinglePropertiesLeavesThePresetGroup()
        {
            var settings = new BaseCameraProperties(Single());
            AssertSingle(settings);
            // With no preset, the preset group keeps its defaults: exposure 35000, gain 1, binning
            // 1 and white balance off.
            Assert.Equal((35000, 1, 1, BalanceWhiteAuto.Off), (settings.Exposure, settings.Gain, settings.BinningX, settings.BalanceWhiteAuto));

            settings = new BaseCameraProperties(new BaseCameraProperties(), Preset);
            // Applying single-camera properties after a preset is expected to leave the preset
            // group untouched.
            settings.ApplySingleCameraProperties(Single());
            AssertSingle(settings);
            Assert.Equal((500, 2, BalanceWhiteAuto.Continuous), (settings.Exposure, settings.BinningX, settings.BalanceWhiteAuto));
        }

        [Fact]
        public void ANullArgumentThrows()
        {
            // A null single-camera argument throws even when a valid preset is given.
            Assert.Throws<ArgumentNullException>(() => new BaseCameraProperties(null, Preset));
            Assert.Throws<ArgumentNullException>(() => new BaseCameraProperties().ApplyPresetSettings(null));
            Assert.Throws<ArgumentNullException>(() => new BaseCameraProperties().ApplySingleCameraProperties(null));
        }
    }
}
