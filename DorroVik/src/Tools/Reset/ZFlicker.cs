/*
 * Defines two reset entries, one with flicker keys and one with energy keys. Each overrides only
 * the image path, header and message, passing fixed keys through Utils.StringLocalizavel. All
 * other behaviour comes from TipoZeramento.
 */
using PnPAL.Register;
using DorroVik.Core;
using DorroVik.Instantanea;
using DorroVik.Tools.Reset;
using System.Windows;

namespace DorroVik.Tools.Reset
{
    public class ZFlicker : TipoZeramento
    {
        public override string ImagePath
        {
            get { return Utils.StringLocalizavel(@"..\img\Zeramentos\32_FlickerClear.png"); }
        }
        public override string LocalizedHeader
        {
            get { return Utils.StringLocalizavel("ZeraFlicker"); }
        }
        public override string Message
        {
            get { return Utils.StringLocalizavel("ZERAMENTOS_FlickerZerados"); }
        }
    }

    /// <summary>
    /// Same shape as ZFlicker, using the energy image and text keys.
    /// </summary>
    public class ZEnergias : TipoZeramento
    {
        public override string ImagePath
        {
            get { return Utils.StringLocalizavel(@"..\img\Zeramentos\32_EClear.png"); }
        }
        public override string LocalizedHeader
        {
            get { return Utils.StringLocalizavel("ZeraEnergia"); }
        }
        public override string Message
        {
            get { return Utils.StringLocalizavel("ZERAMENTOS_EnergiasZeradas"); }
        }
    }
}
