/*
 * Holds one preset group: exposure, gain, per-channel gains, gamma, binning and white-balance
 * mode. The parameterless constructor gives zeros with binning 1 and balance Off. The copy
 * constructor takes every value from another preset.
 */
using GALMEZA.Vision.Camera.Interfaces;

namespace GALMEZA.Vision.Camera.Models
{
    public class BaseCameraPresetProperties : ICameraPresetProperties
    {
        public double Exposure { get; set; }
        public double Gain { get; set; }
        public double GainRed { get; set; }
        public double GainGreen { get; set; }
        public double GainBlue { get; set; }
        public double Gamma { get; set; }
        public int BinningX { get; set; }
        public int BinningY { get; set; }
        /// <summary>
        /// BalanceWhiteAuto has no setter, so only a constructor can set it.
        /// </summary>
        public BalanceWhiteAuto BalanceWhiteAuto { get; }

        public BaseCameraPresetProperties()
        {
            Exposure = 0;
            Gain = 0;
            GainRed = 0;
            GainGreen = 0;
            GainBlue = 0;
            Gamma = 0;
            BinningY = 1;
            BinningX = 1;
            BalanceWhiteAuto = BalanceWhiteAuto.Off;
        }

        public BaseCameraPresetProperties(ICameraPresetProperties camCtrl)
        {
            // This constructor doesn't chain to the parameterless one, so a null source leaves
            // type defaults: binning is 0 here, not 1.
            if (camCtrl is null)
                return;

            Exposure = camCtrl.Exposure;
            Gain = camCtrl.Gain;
            GainRed = camCtrl.GainRed;
            GainGreen = camCtrl.GainGreen;
            GainBlue = camCtrl.GainBlue;
            Gamma = camCtrl.Gamma;
            BinningX = camCtrl.BinningX;
            BinningY = camCtrl.BinningY;
            BalanceWhiteAuto = camCtrl.BalanceWhiteAuto;
        }
    }
}
