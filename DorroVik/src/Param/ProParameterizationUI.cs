/*
 * Shows a list of meters and, when one is selected, builds its parameterization grid and hosts it
 * in parMainGrid, keeping the Parametrizacao that built it in the grid's Tag. SetSource fills the
 * list, and clv_SelectionChanged copies the list selection into SelectedMeter. The SelectedMeter
 * change callback builds the grid and reports success or a classified failure to the status
 * handler. It also wires each updatable control so that an update is replayed on the same tabs of
 * every other selected meter. UpdateProfiles is invoked on every path of that callback, so it has
 * to be assigned before any meter is selected.
 */
using DorroVik;
using PnPAL.Register;
using DorroVik.Commands;
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Param;
using DorroVik.Param.Controls;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Param
{
    public partial class ProParameterizationUI : UserControl
    {
        public ProParameterizationUI()
        {
            InitializeComponent();
        }

        public CustomListViewItem SelectedMeter
        {
            get { return (CustomListViewItem)GetValue(SelectedMeterProperty); }
            set { SetValue(SelectedMeterProperty, value); }
        }
        /// <summary>
        /// Null until a meter's grid has been built, and null again after the selection is cleared.
        /// A failed build empties the content but leaves the object from the last successful build
        /// here.
        /// </summary>
        public Parametrizacao paramObj { get { return parMainGrid.Tag as Parametrizacao; } }

        /// <summary>
        /// Receives the meter's Descriptor as EquipInfo (null if it is not one) after a successful
        /// build, and null after a failure or when nothing is selected.
        /// </summary>
        public Action<EquipInfo> UpdateProfiles { get; set; }

        public static readonly DependencyProperty SelectedMeterProperty = DependencyProperty.Register("SelectedMeter", typeof(CustomListViewItem), typeof(ProParameterizationUI), new PropertyMetadata(null, selectedMeterChanged));

        private static void selectedMeterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (ProParameterizationUI)d;
            var oldValue = (CustomListViewItem)e.OldValue;
            var newValue = (CustomListViewItem)e.NewValue;
            // An item whose Tag is not a Meter is treated like an empty selection and goes to the
            // clearing branch.
            var meter = newValue != null ? newValue.Tag as Meter : null;
            if (meter != null)
            {
                var param_obj = new Parametrizacao() { IsMultiEquipment = true };
                param_obj.returnTab = Utils.FindVisualParent<Fluent.RibbonTabItem>(d); //pega a tab que chama
                try
                {
                    // If building the grid throws, nothing else in the try block runs and the
                    // catch block decides the status.
                    Grid gridContent = param_obj.GenerateParamGrid(meter);
                    ctrl.UpdateProfiles(meter.Descriptor as EquipInfo);
                    // Tag is assigned only after the grid and the profiles succeeded, so paramObj
                    // never points at an object whose grid failed.
                    ctrl.parMainGrid.Tag = param_obj;
                    ctrl.parMainGrid.Content = gridContent;
                    // Disconnect asks the main window to disconnect this selection's meter, then
                    // clears the list selection. Clearing the selection comes back through
                    // clv_SelectionChanged with null and runs the clearing branch below.
                    param_obj.Disconnect = delegate ()
                    {
                        var mainWindow = (Application.Current.MainWindow as MainWindow);
                        mainWindow.AttemptToDisconnectCurrentEquipment(newValue.Tag as Meter);

                        ctrl.clv.SelectedIndex = -1;
                    };
                    // Only controls implementing IUpdateControl get an UpdateInvoke. Each closure
                    // captures its own loop variable, so it knows which BindingName fired.
                    foreach (var parameter in param_obj.ControlList.Where(x => x.Control is IUpdateControl))
                    {
                        (parameter.Control as IUpdateControl).UpdateInvoke = () =>
                        {
                            Action MyUpdateControlFunc = () =>
                              {
                                  //Atualiza todos os controles se for multiequipamento ou se for parametrizacao do registrador principal.
                                  Meter myMeter = newValue.Tag as Meter;
                                  // Takes every meter currently selected in clv, so with a
                                  // multiple selection an update made on the shown meter is pushed
                                  // to all the others.
                                  List<Meter> metersNeedUpdate = ctrl.clv.SelectedItems.Cast<CustomListViewItem>().Select(x => x.Tag as Meter).ToList();
                                  // Limits the rebuild to tabs holding a control with the same
                                  // BindingName. For example, if that name appears on two tabs,
                                  // only those two distinct tab names are passed to
                                  // GenerateParamGrid.
                                  var tabNames = param_obj.ControlList.Where(x => x.BindingName == parameter.BindingName).Select(x => (x.ParentVisualTab.Header as HeaderGrid).TabName).Distinct();
                                  foreach (Meter met in metersNeedUpdate)
                                  {
                                      // Skips the meter whose grid is on screen; its control has
                                      // already applied the change itself.
                                      if (met != myMeter)
                                      {
                                          // Each other meter gets a fresh Parametrizacao built for
                                          // just those tabs. It is never displayed and exists only
                                          // so Update can run on its updatable controls.
                                          var param_obj_temp = new Parametrizacao() { IsMultiEquipment = true };
                                          try
                                          {
                                              // A meter whose grid fails to build is reported in the
                                              // status and its update is skipped.
                                              Grid gridContentTemp = param_obj_temp.GenerateParamGrid(met, tabNames);
                                          }
                                          catch (Exception exTemp)
                                          {
                                              DorroVik.StatusServices.StatusHandler.Default.Status = new DorroVik.StatusServices.ErrorStatus
                                              {
                                                  Title = "PARAM_FalhaNaParametrização",
                                                  Description = "MENSAGEM_FalhaNaParametrizacao",
                                                  Severity = DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected,
                                                  InnerException = exTemp
                                              };
                                              continue;
                                          }
                                          // Runs Update on every IUpdateControl of the temporary
                                          // grid, one meter at a time.
                                          param_obj_temp.ControlList.Where(x => x.Control is IUpdateControl).ToList().ForEach(x => (x.Control as IUpdateControl).Update());
                                      }
                                  }
                              };
                            MyUpdateControlFunc();
                        };
                    }
                    // Reached only when building, wiring and assigning all succeeded.
                    DorroVik.StatusServices.StatusHandler.Default.Status = new DorroVik.StatusServices.SuccessStatus { Title = "PARAM_CarregadoSucesso", Description = "PARAM_CarregadoSucesso" };
                }
                catch (Exception ex)
                {
                    // Any failure first clears the profiles and the grid content; the exception
                    // type then chooses the message.
                    ctrl.UpdateProfiles(null);
                    ctrl.parMainGrid.Content = null;
                    // PnPAL errors, missing keys and timeouts are treated as communication
                    // failures and shown through ShowErrorModbus with a write-to-equipment Modbus
                    // error code.
                    if (ex is PnPAL.PnPALException ||
                        ex is KeyNotFoundException ||
                        ex is System.TimeoutException)
                    {

                        var error = new ErrorStatus
                        {
                            ErrorCode = ErrorStatus.GetErrorCode(
                                ErrorCodes.Modules.Parameterization,
                                ErrorCodes.Operations.WriteToEquip,
                                ErrorCodes.Error.ErroModbus,
                                ErrorStatus.ErrorSeverity.Expected)
                        };

                        Utils.ShowErrorModbus(ex, error);
                    }
                    else if (ex is UnauthorizedAccessException)
                    {
                        // Access denial resets the cursor and is reported as a warning that
                        // parameterization is not supported, not as an error.
                        Utils.SetCursor(Utils.Ponteiro.Arrow);
                        DorroVik.StatusServices.StatusHandler.Default.Status = new DorroVik.StatusServices.WarningStatus
                        {
                            Title = "MENSAGEM_ParametrizacaoNaoSuportada",
                            Description = "MENSAGEM_ParametrizacaoNaoSuportada",
                            InnerException = ex
                        };
                    }
                    else
                    {
                        // Every other exception becomes an expected error carrying a
                        // read-from-equipment parse error code.
                        Utils.SetCursor(Utils.Ponteiro.Arrow);
                        DorroVik.StatusServices.StatusHandler.Default.Status = new DorroVik.StatusServices.ErrorStatus
                        {
                            Title = "PARAM_FalhaNaParametrização",
                            Description = "MENSAGEM_FalhaNaParametrizacao",
                            Severity = DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected,
                            InnerException = ex,
                            ErrorCode = ErrorStatus.GetErrorCode(
                                ErrorCodes.Modules.Parameterization,
                                ErrorCodes.Operations.ReadFromEquip,
                                ErrorCodes.Error.ParseError,
                                ErrorStatus.ErrorSeverity.Expected)
                        };
                    }
                }
            }
            else
            {
                // Without a meter, the status, profiles, grid content and Tag are all cleared, so
                // paramObj becomes null.
                Utils.ClearStatus();
                ctrl.UpdateProfiles(null);
                ctrl.parMainGrid.Content = null;
                ctrl.parMainGrid.Tag = null;
            }
        }
        internal void SetSource(IEnumerable<Meter> meters)
        {
            // Replaces the list contents rather than appending, with each meter cast to
            // CustomListViewItem.
            clv.ItemsSource = Utils.ToObservableCollection(meters.Select(x => (CustomListViewItem)x));
        }

        private void clv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Assigning SelectedMeter runs the change callback first, so the grid is built before
            // the pencil icon moves.
            SelectedMeter = clv.SelectedItem as CustomListViewItem;

            // Clears the icon on every item before setting the pencil on the selected one, so at
            // most one item shows it. With several items selected, only SelectedItem gets the
            // icon.
            foreach (var item in clv.Items)
            {
                var c = item as CustomListViewItem;
                c.ImageDescription = null;
            }
            if (SelectedMeter != null)
            {
                SelectedMeter.ImageDescription = new System.Windows.Controls.Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/DorroVik;component/img/Parametrizacao/32_pencil.png")) };
            }
        }
    }
}
