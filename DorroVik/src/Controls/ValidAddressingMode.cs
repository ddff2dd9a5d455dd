/*
 * Pairs an addressing mode with a localization key, and LocalizedName looks up the display text
 * through Utils.StringLocalizavel on every read.
 */
namespace DorroVik.Controls
{
    public class ValidAddressingMode
    {
        public NEW_ADDRESS_MODE AddressingMode { get; set; }
        private string _localizationKey;
        public string LocalizedName { get => Utils.StringLocalizavel(_localizationKey); }

        public ValidAddressingMode(string key, NEW_ADDRESS_MODE mode)
        {
            this._localizationKey = key;
            this.AddressingMode = mode;
        }
    }
}
