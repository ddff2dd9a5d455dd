/*
 * Drives license activation in two steps. The first step turns a valid serial number, the MAC
 * address and a newly generated key into a client code, stores the code and the serial in the
 * registry, and shows the code for copying. The second step checks an entered code, first as a
 * full activation code and then as a demonstration code, and records the outcome in the registry
 * and settings. The window's DialogResult reports whether either check succeeded.
 */
using System;
using System.Windows;
using VELLENO.Crypto;
using DorroVik.Properties;
using DorroVik.StatusServices;
using System.Windows.Markup;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using VELLENO.Core;

namespace DorroVik
{
    internal partial class ValidationWindow : Window
    {
        /// <summary>
        /// Supplied by the caller; it performs every serial, code and key check used here.
        /// </summary>
        private Validation validationObject;
        /// <summary>
        /// Set only by the validate button, and handed back as DialogResult when the window is
        /// closed through the cancel button.
        /// </summary>
        private bool _validated;

        public ValidationWindow(Validation vObj)
        {
            validationObject = vObj;
            InitializeComponent();
            // The style keys are themselves localized strings; a missing resource gives null,
            // which returns the button to its default style.
            btnGerarCodigoCliente.Style = Application.Current.Resources[Utils.StringLocalizavel("STYLENAME_ButtonBackstageLicense")] as Style;
            btnCancelarValidacao.Style = Application.Current.Resources[Utils.StringLocalizavel("STYLENAME_ButtonBackstageLicense")] as Style;
            btnCopiarCodigoCliente.Style = Application.Current.Resources[Utils.StringLocalizavel("STYLENAME_ButtonBackstage")] as Style;
            btnValidarCodigo.Style = Application.Current.Resources[Utils.StringLocalizavel("STYLENAME_ButtonBackstage")] as Style;
        }

        #region [ Componente da Janela ]

        #region [ Botões ]

        /// <summary>
        /// A new key and client code are made only when the serial differs from the one stored
        /// under NS. Entering the same serial again shows the stored client code, so repeated
        /// clicks do not replace the key already stored.
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
        private void btnGerarCodigoCliente_Click(object sender, RoutedEventArgs e)
        {

            if (validationObject.ValidateSerialNumber(txtNumSeriePowerManager.Text))
            {

                if (txtNumSeriePowerManager.Text != Validation.RetrieveFromRegistryKey(RegistryKeyType.NS)) //Gerar um novo código de cliente apenas caso o número de série seja diferente (segurança)
                {
                    byte[] publicKey = KeyGeneration.GenerateNewKey(48, false);
                    validationObject.StoreKeyParameter(publicKey); //Generate a new public key and store it inside the private key
                    // The serial is written as eight uppercase hex digits, so 255 becomes
                    // 000000FF.
                    String clientCode = validationObject.CreateToken(Validation.GetMacAddress(), int.Parse(txtNumSeriePowerManager.Text).ToString("X8"), publicKey);
                    txtCodigoCliente.Text = clientCode;
                    Validation.WriteToRegistryKey(RegistryKeyType.CC, clientCode);
                    Validation.WriteToRegistryKey(RegistryKeyType.NS, txtNumSeriePowerManager.Text);
                }
                else
                {
                    txtCodigoCliente.Text = Validation.RetrieveFromRegistryKey(RegistryKeyType.CC);
                }
            }
            else
            {
                Utils.ShowError("LICENCA_NumeroSerieInvalido");
            }
        }

        [System.Reflection.Obfuscation(Feature="virtualization", Exclude=false)]
        private void btnCopiarCodigoCliente_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(txtCodigoCliente.Text))
            {
                Clipboard.SetDataObject(txtCodigoCliente.Text);
                Utils.ShowInfo("LICENCA_CodigoClienteEnviadoAreaTransferencia");
            }
        }

        /// <summary>
        /// An activation code is stored under VK. A demonstration code instead stores the serial,
        /// keeps the code in settings, starts a demo period of DemoMinutes from now, and blanks CC
        /// and VK. Both paths save settings and turn the cancel button into an OK button.
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
        private void btnValidarCodigo_Click(object sender, RoutedEventArgs e)
        {
            _validated = validationObject.ValidateActivationCode(txtCodigoValidacao.Text);
            if (_validated) //Chave de ativação válida
            {
                lblValidacao.Text = String.Format(Utils.StringLocalizavel("LICENCA_ValidadoComSucesso"), Publish.VersaoPowerManager);
                btnCancelarValidacao.Content = Validation.CriarGridBotaoOK();
                Validation.WriteToRegistryKey(RegistryKeyType.VK, txtCodigoValidacao.Text);
                Settings.Default.Save();
            }
            else if (validationObject.ValidateDemonstrationCode(txtCodigoValidacao.Text)) //Chave de demonstração válida
            {
                Validation.WriteToRegistryKey(RegistryKeyType.NS, txtNumSeriePowerManager.Text);
                Settings.Default.DK = txtCodigoValidacao.Text;
                validationObject.CreateDemoKeys(DateTime.Now, DateTime.Now, DateTime.Now.AddMinutes(validationObject.DemoMinutes));
                lblValidacao.Text = validationObject.SuccessMessage(validationObject.DemoMinutes);
                btnCancelarValidacao.Content = Validation.CriarGridBotaoOK();
                this.GetBindingExpression(Window.TitleProperty).UpdateTarget(); //Atualiza a label com o período de demonstração restante
                _validated = true;
                Validation.WriteToRegistryKey(RegistryKeyType.CC, String.Empty);
                Validation.WriteToRegistryKey(RegistryKeyType.VK, String.Empty);
                Settings.Default.Save();
            }
            else
            {
                Utils.ShowError("LICENCA_ErroCodigoInserido");
            }            
        }

        [System.Reflection.Obfuscation(Feature="virtualization", Exclude=false)]
        private void btnCancelarValidacao_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog; it returns false when no
            // code was accepted.
            this.DialogResult = _validated;
        }
        #endregion

        #region [ TextBox ]

        /// <summary>
        /// Selects the whole code on double-click for manual copying.
        /// </summary>
        private void txtCodigoCliente_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox)
            {
                (sender as TextBox).SelectAll();
            }
        }

        #endregion

        #endregion
    }
}
