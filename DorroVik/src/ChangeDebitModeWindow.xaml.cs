/*
 * Dialog that lets the user pick one of two credit debit modes for a group and sends the choice to
 * the management service. The constructor builds the two mode entries before InitializeComponent
 * so the XAML bindings find them. SelectedMode is filled through binding, and OK passes it with
 * the group's ID to ChangeCreditDistMode. Every outcome of OK (success, a nonzero result or an
 * exception) ends with the window closing.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace DorroVik
{
    /// <summary>
    /// Interaction logic for ChangeDebitModeWindow.xaml
    /// </summary>
    public partial class ChangeDebitModeWindow : Window
    {
        [Obfuscation(Feature = "renaming")]
        public int SelectedMode { get; set; }
        [Obfuscation(Feature = "renaming")]
        public List<GroupDebitModeWrapper> DebitModes { get; set; }
        [Obfuscation(Feature = "renaming")]
        public ManagementSvc.UserGroupDesc OriginGroup { get; set; }

        public ChangeDebitModeWindow(ManagementSvc.UserGroupDesc ug)
        {
            OriginGroup = ug;
            // Mode IDs 0 and 1 are the values that reach SelectedMode, and each label comes from a
            // localized string.
            DebitModes = new List<GroupDebitModeWrapper>() { 
                new GroupDebitModeWrapper(Utils.StringLocalizavel("CREDIT_DoDominio"), 0),
                new GroupDebitModeWrapper(Utils.StringLocalizavel("CREDIT_DoProprioGrupo"), 1) 
            };
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A return of 0 means success. Any other value, or a thrown exception, shows the
                // same error message.
                if (Login.ManagementService.Service.ChangeCreditDistMode(OriginGroup.GroupID, SelectedMode) == 0)
                {
                    Utils.ShowInfo("CREDIT_DebitModeChanged");
                }
                else
                    Utils.ShowError("CREDIT_CouldntChangeDebitMode", "");
            }
            catch
            {
                Utils.ShowError("CREDIT_CouldntChangeDebitMode", "");
            }
            finally
            {
                // Runs after either message, so the dialog closes even when the change failed.
                this.Close();
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Enter acts as OK and Escape acts as Cancel. Other keys are ignored.
        /// </summary>
        private void StackPanel_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                btnCancelar_Click(sender, e);
            else if (e.Key == Key.Return)
                btnOK_Click(sender, e);
        }
    }

    /// <summary>
    /// Pairs a display name with a numeric mode ID, so a list control can show the name and bind
    /// the ID.
    /// </summary>
    public class GroupDebitModeWrapper
    {
        [Obfuscation(Feature = "renaming")]
        public string ModeName { get; set; }
        [Obfuscation(Feature = "renaming")]
        public int ModeID { get; set; }

        public GroupDebitModeWrapper(string s, int i)
        {
            ModeName = s; ModeID = i;
        }
    }
}
