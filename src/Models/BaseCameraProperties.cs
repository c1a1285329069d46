/*
 * Holds a full, settable camera configuration: preset values, flips, area of interest and pixel
 * type. An instance can start from fixed defaults, from a copy of another full configuration, or
 * from single properties laid over those defaults with an optional preset. The Apply methods each
 * overwrite one group. CameraService.ReConfigureCamera passes the caller's single properties plus
 * the camera itself as the preset, so the camera's current preset values are carried into the new
 * configuration.
 */
using GALMEZA.Vision.Camera.Interfaces;
using System;

namespace GALMEZA.Vision.Camera.Models
{
    public class BaseCameraProperties : ICameraSingleProperties, ICameraAOIProperties, ICameraFlipProperties, ICameraPixelTypeProperties, ICameraProperties, ICameraPresetProperties
    {
        // Base Preset Properties
        public double Exposure { get; set; }
        public double Gain { get; set; }
        public double GainRed { get; set; }
        public double GainGreen { get; set; }
        public double GainBlue { get; set; }
        public double Gamma { get; set; }
        public int BinningX { get; set; }
        public int BinningY { get; set; }
        public bool FlipX { get; set; }
        public bool FlipY { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public int? OffsetX { get; set; }
        public int? OffsetY { get; set; }
        public int? PixelType { get; set; }
        public BalanceWhiteAuto BalanceWhiteAuto { get; set; }

        /// <summary>
        /// Defaults are exposure 35000, gains and gamma of 1, binning 1, no flips, null AOI and
        /// pixel type, and white balance Off.
        /// </summary>
        public BaseCameraProperties() 
        {
            Width = null;
            Height = null;
            OffsetX = null;
            OffsetY = null;
            Exposure = 35000;
            Gain = 1;
            GainRed = 1;
            GainGreen = 1;
            GainBlue = 1;
            Gamma = 1;
            BinningY = 1;
            BinningX = 1;
            FlipX = false;
            FlipY = false;
            PixelType = null;
            BalanceWhiteAuto = BalanceWhiteAuto.Off;
        }

        /// <summary>
        /// Copies every value from a full configuration. It doesn't chain to the parameterless
        /// constructor, so a null source leaves type defaults (zero exposure, gains, gamma and
        /// binning, balance Off) rather than the values set above.
        /// </summary>
        public BaseCameraProperties(ICameraProperties camCtrl)
        {
            if (camCtrl is null)
                return;

            // Base Preset Properties
            Exposure = camCtrl.Exposure;
            Gain = camCtrl.Gain;
            GainRed = camCtrl.GainRed;
            GainGreen = camCtrl.GainGreen;
            GainBlue = camCtrl.GainBlue;
            Gamma = camCtrl.Gamma;
            BinningX = camCtrl.BinningX;
            BinningY = camCtrl.BinningY;
            FlipX = camCtrl.FlipX;
            FlipY = camCtrl.FlipY;
            Width = camCtrl.Width;
            Height = camCtrl.Height;
            OffsetX = camCtrl.OffsetX;
            OffsetY = camCtrl.OffsetY;
            PixelType = camCtrl.PixelType;
            BalanceWhiteAuto = camCtrl.BalanceWhiteAuto;
        }

        /// <summary>
        /// Starts from the defaults through this(), then overwrites pixel type, flips and AOI from
        /// singleProperties. Preset values stay at the defaults unless presetProperties is given.
        /// For example, a source with Width 640 and no preset ends with Width 640 and Exposure
        /// 35000.
        /// </summary>
        public BaseCameraProperties(ICameraSingleProperties singleProperties, ICameraPresetProperties presetProperties = null) : this()
        {
            // A null singleProperties throws, while a null preset is simply skipped.
            if (singleProperties is null)
                throw new ArgumentNullException(nameof(singleProperties));

            ApplySingleCameraProperties(singleProperties);

            if(presetProperties is not null)
                ApplyPresetSettings(presetProperties);
        }

        /// <summary>
        /// Overwrites only the preset group and leaves flips, AOI and pixel type unchanged.
        /// </summary>
        public void ApplyPresetSettings(ICameraPresetProperties preset)
        {
            if (preset is null)
                throw new ArgumentNullException(nameof(preset));

            Exposure = preset.Exposure;
            Gain = preset.Gain;
            GainRed = preset.GainRed;
            GainGreen = preset.GainGreen;
            GainBlue = preset.GainBlue;
            Gamma = preset.Gamma;
            BinningX = preset.BinningX;
            BinningY = preset.BinningY;
            BalanceWhiteAuto = preset.BalanceWhiteAuto;
        }

        /// <summary>
        /// Applies pixel type, then flips, then AOI.
        /// </summary>
        public void ApplySingleCameraProperties(ICameraSingleProperties singleProperties)
        {
            if (singleProperties is null)
                throw new ArgumentNullException(nameof(singleProperties));

            ApplyPixelTypeProperties(singleProperties);
            ApplyFlipProperties(singleProperties);
            ApplyAOIProperties(singleProperties);
        }

        public void ApplyFlipProperties(ICameraFlipProperties flipProperties) 
        {
            if (flipProperties is null)
                throw new ArgumentNullException(nameof(flipProperties));

            FlipX = flipProperties.FlipX;
            FlipY = flipProperties.FlipY;
        }

        /// <summary>
        /// Each value is copied as it stands, so a null Width or offset in the source clears the
        /// value held here.
        /// </summary>
        public void ApplyAOIProperties(ICameraAOIProperties aoiProperties) 
        {
            if (aoiProperties is null)
                throw new ArgumentNullException(nameof(aoiProperties));

            Width = aoiProperties.Width;
            Height = aoiProperties.Height;
            OffsetX = aoiProperties.OffsetX;
            OffsetY = aoiProperties.OffsetY;
        }

        /// <summary>
        /// A null PixelType in the source also clears the value held here.
        /// </summary>
        public void ApplyPixelTypeProperties(ICameraPixelTypeProperties pixelTypeProperties) 
        {
            if (pixelTypeProperties is null)
                throw new ArgumentNullException(nameof(pixelTypeProperties));

            PixelType = pixelTypeProperties.PixelType;
        }
    }
}
