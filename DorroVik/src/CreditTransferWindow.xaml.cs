/*
 * Dialog that moves a number of credits from one group to another chosen group. The constructor
 * loads every group from the management service and keeps as targets only those the filter allows,
 * and the XAML then binds the list, the selection and the amount. OK checks the selection and the
 * amount, calls TransferBetweenGroups and maps its numeric result to a localized message. The
 * window closes afterwards, whatever the result.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace DorroVik
{
    /// <summary>
    /// Interaction logic for CreditTransferWindow.xaml
    /// </summary>
    public partial class CreditTransferWindow : Window
    {
        [Obfuscation(Feature="renaming")]
        public List<ManagementSvc.UserGroupDesc> PossibleGroups { get; set; }
        [Obfuscation(Feature = "renaming")]
        public ManagementSvc.UserGroupDesc SelectedGroup { get; set; }
        [Obfuscation(Feature = "renaming")]
        public ManagementSvc.UserGroupDesc OriginGroup { get; set; }
        [Obfuscation(Feature = "renaming")]
        public int CreditAmount { get; set; }

        public CreditTransferWindow(ManagementSvc.UserGroupDesc ugd)
        {
            OriginGroup = ugd;

            ManagementSvc.UserGroupDesc[] allGroups;

            try
            {
                // If this call fails, allGroups is set to null, so PossibleGroups is never
                // assigned and the target list has nothing to show.
                allGroups = Login.ManagementService.Service.LoadUserGroupRoles();
            }
            catch
            {
                allGroups = null;
                Utils.ShowError("MANAGE_NaoFoiPossivelCarregarListaGrupos", "");
            }

            if (allGroups != null)
            {
                PossibleGroups = new List<ManagementSvc.UserGroupDesc>();

                // A group qualifies if it is not the origin and has DebitMode 1, or if it has
                // GroupType 0. The second test ignores the ID, so the GroupType 0 group is listed
                // even when it is the origin.
                foreach (ManagementSvc.UserGroupDesc group in allGroups)
                    if ((group.GroupID != ugd.GroupID && group.DebitMode == 1) || 
                        group.GroupType == 0) //workaround, show all groups that use own credits and the root group too

                        PossibleGroups.Add(group);
            }

            // Called after PossibleGroups is built, so the bindings see the filled list when the
            // window loads.
            InitializeComponent();
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no target chosen, nothing is sent and no message appears, but the finally
                // block still closes the window.
                if (SelectedGroup != null)
                {
                    // An amount of zero or less is rejected here, before any service call.
                    if (CreditAmount <= 0)
                        Utils.ShowError("CREDIT_InsiraQtdeMaiorQueZero", "");
                    else
                    {
                        // Result codes 0 and -7 both report success, and -2 and -4 share the
                        // access-level message. A code not listed here shows no message at all.
                        switch (Login.ManagementService.Service.TransferBetweenGroups(OriginGroup.GroupID, SelectedGroup.GroupID, CreditAmount))
                        {
                            case -7:
                            case 0:
                                Utils.ShowInfo("CREDIT_CreditsTransferred");
                                break;
                            case -1:
                                Utils.ShowError("CREDIT_ErroAtualizarBaseDeDados", "");
                                break;
                            case -3:
                                Utils.ShowError("CREDIT_NaoFoiPossivelTransferirCreditos", "");
                                break;
                            case -4:
                            case -2:
                                Utils.ShowError("CREDIT_NaoTemNivelDeAcessoSuficiente", "");
                                break;
                            case -5:
                                Utils.ShowError("CREDIT_NaoEhPermitidoTransferirParaEsteGrupo", "");
                                break;
                            case -6:
                                Utils.ShowError("CREDIT_NaoPossuiCreditosSuficientes", "");
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An unreachable endpoint gets the communication error. Any other exception gets
                // the generic transfer-failure message.
                if (ex is System.ServiceModel.EndpointNotFoundException)
                {
                    Utils.ShowError("MANAGE_ErroCommServer", "");
                }
                else
                {
                    Utils.ShowError("CREDIT_NaoFoiPossivelTransferirCreditos", "");
                }
            }
            finally
            {
                // Closes after every path, including the validation errors above, so the user must
                // reopen the dialog to retry.
                Close();
            }
        }

        private void StackPanel_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                btnCancelar_Click(sender, e);
            else if (e.Key == Key.Return)
                btnOK_Click(sender, e);
        }
    }
}
