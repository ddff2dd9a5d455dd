/*
 * Ribbon tab for resetting equipment. InitializeTab builds a multi-select list of the equipment
 * that have reset types. Each change of selection rebuilds one button for each reset type that
 * every selected item shares. A button click asks for confirmation, runs that reset on each
 * matching equipment and reports the combined result. SelectedEquipments maps the list's selected
 * items back to their descriptors and is rebuilt on every read, so InitializeTab must run before
 * selection can drive the buttons.
 */
using Fluent;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using DorroVik.Core;
using DorroVik.StatusServices;
using DorroVik.Controls;
using DorroVik.Properties;
using DorroVik.Projects.Equipments;
using System.Windows.Media.Imaging;
using static DorroVik.StatusServices.ErrorCodes;

namespace DorroVik.Tools.Reset
{
    /// <summary>
    /// Interaction logic for ResetTab.xaml
    /// </summary>
    public partial class ResetTab : RibbonTabItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Buttons shown in the reset group. CreateResetButtons clears and refills this collection
        /// and binds it through gbxZeramentos.ItemsSource, so the ribbon follows its contents.
        /// </summary>
        private ObservableCollection<TipButton> _sourceUI = new ObservableCollection<TipButton>();
        /// <summary>
        /// Set to true once the user confirms a reset in btn_Click, and back to false each time
        /// InitializeTab runs.
        /// </summary>
        public bool TriedReset;

        private CustomListView _listEquip { get; set; }
        private ObservableCollection<ResetDescriptor> _allEquipments { get; set; }
        public EventHandler Close { get; set; }

        public Visibility VisibilityGroup { get; set; }

        public List<ResetDescriptor> SelectedEquipments
        {
            get
            {
                if (_listEquip != null)
                {
                    // Each list item carries its EquipmentData in Tag. A descriptor counts as
                    // selected when its EquipData equals the Tag of some selected item, so an
                    // empty selection gives an empty list.
                    var items = _listEquip.SelectedItems.Cast<CustomListViewItem>();
                    return _allEquipments.Where(x => items.FirstOrDefault(y => (EquipmentData)y.Tag == x.EquipData) != null).ToList();
                }else if (_allEquipments == null)
                {
                    // Before InitializeTab has created the list and loaded descriptors, the result
                    // is an empty list.
                    return new List<ResetDescriptor>();
                }else
                {
                    // With descriptors but no list yet, every descriptor counts as selected.
                    return _allEquipments.ToList();
                }
            }
        }


        public ResetTab()
        {
            InitializeComponent();
        }

        private void btnFecharZeramentos_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus("Janela de Zeramentos Foi Finalizada");
            Utils.ClearStatus();
            Close(sender, e);
        }

        public void InitializeTab(Grid grd)
        {
            StatusHandler.Default.Status = new InfoStatus("INFO_Zeramentos", "INFO_ZeramentosOpen");

            TriedReset = false;
            // Only equipment whose descriptor has a non-null Resets is kept, so every descriptor
            // held here offers reset types.
            _allEquipments = Utils.ToObservableCollection(EquipmentList.Default.Equipments.Select(x => new ResetDescriptor(x)).Where(x => x.Resets != null));

            _sourceUI.Clear();
            // Items are grouped unless the project is a quick project, and several items can be
            // selected at once.
            _listEquip = new CustomListView
            {
                Margin = new Thickness(5),
                ItemsSource = Utils.ToObservableCollection(_allEquipments.Select(x => (CustomListViewItem)x.EquipData)),
                SelectionMode = SelectionMode.Extended,
                AreElementsGrouped = !Settings.Default.IsQuickProject
            };
            // Removing the handler before adding it keeps this handler subscribed only once.
            _listEquip.SelectionChanged -= ListEquip_SelectionChanged;
            _listEquip.SelectionChanged += ListEquip_SelectionChanged;

            grd.Children.Add(_listEquip);
            StatusHandler.Default.Status = new WarningStatus { Title = "RESET_Info", Description = "RESET_InfoDesc" };

            // An empty list is reported as an error only outside quick projects.
            if (_allEquipments.Count == 0 && !Settings.Default.IsQuickProject)
            {
                ShowErroMessage("RESET_NoEquipments");
            }
            // Bindings on SelectedEquipments re-read it after the list is replaced.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedEquipments"));
        }

        private void ListEquip_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CreateResetButtons();
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus("Botão para zerar alguma grandeza foi clicado");
            if (MessageWindow.Show(Utils.StringLocalizavel("RESET_YouSureMakeReset"),
                                   MessageWindowType.YesOrNo) ==
                MessageWindowResult.No)
            {
                return;
            }
            TriedReset = true;

            using (new StackedCursorOverride(false))
            {
                // The button's Tag holds the TipoZeramento instance it was built from in
                // CreateResetButtons.
                var reset = (((TipButton)sender).Tag as TipoZeramento);

                var ret = new StatusResetHandler();

                // Equipment is matched by reset Type, so equipment that holds its own instance of
                // the same reset class still qualifies.
                var resetDescriptors = SelectedEquipments.Where(x => x.Resets.TiposDeZeramento.Exists(y => y.Type == reset.Type));

                bool broadcast = false;
                broadcast = btnBroadCastZeramentos.IsChecked ?? false;

                if (broadcast)
                {
                    // In broadcast mode only one equipment per network sends. For example, two
                    // selected meters on network A and one on network B give two sends: the first
                    // meter on A and the one on B.
                    resetDescriptors = resetDescriptors.GroupBy(x => x.Equip.EquipmentData.Network).Select(x => x.First());
                }

                foreach (var equip in resetDescriptors)
                {
                    // Takes the equipment's own reset instance, chosen by header, so that
                    // equipment's Variaveis and Value are written rather than those of the
                    // button's instance.
                    var realReset = equip.Resets.TiposDeZeramento.First(x => x.LocalizedHeader == reset.LocalizedHeader);

                    // The result from each equipment is added into ret, and the switch below reads
                    // the combined status.
                    ret += Zeramentos.Reset(realReset, equip, broadcast);
                }

                switch (ret.Status)
                {
                    case STATUS_RESET.SucessMulticast:
                        // The success text comes from the first selected equipment's reset that is
                        // this same instance.
                        string message = SelectedEquipments.First().Resets.TiposDeZeramento.First(x => x == reset).Message;
                        ShowSucessMessage("ZERAMENTOS_ZeramentoEfetuado", message);
                        break;
                    case STATUS_RESET.BroadcastSend:
                        ShowSucessMessage("ZERAMENTOS_BroadcastEnviado");
                        break;
                    case STATUS_RESET.ErrorMulticast:
                        ShowErroMessage("ZERAMENTOS_AlgunsEquipamentosZeramentoNaoEfetuado");
                        break;
                    case STATUS_RESET.ErrorCommunication:
                        ShowErroMessage("ZERAMENTOS_ErroComunicacaoRede");
                        break;
                    case STATUS_RESET.None:
                        break;
                }
            }
        }

        private static void ShowSucessMessage(string title, string desc = null)
        {
            // With no description, the title key also serves as the description. For example,
            // ShowSucessMessage("ZERAMENTOS_BroadcastEnviado") uses that key for both.
            desc = desc ?? title;
            StatusHandler.Default.Status = new SuccessStatus(title, desc);
            Utils.ShowInfo(desc);
        }

        private static void ShowErroMessage(string title, string desc = null)
        {
            desc = desc ?? title;
            // Every error shown through this method carries the same error code, whatever its
            // title.
            StatusHandler.Default.Status = new ErrorStatus(title, desc)
            {
                ErrorCode = ErrorStatus.GetErrorCode(Modules.Erases, Operations.WriteToEquip, Error.NetworkError, ErrorStatus.ErrorSeverity.Expected)
            };
            Utils.ShowError(desc, "");
        }

        private void CreateResetButtons()
        {
            _sourceUI.Clear();

            // Buttons are built only when every selected descriptor has reset types.
            if (!SelectedEquipments.Exists(x => x.Resets == null))
            {
                // Gives one candidate for each distinct header across all selected equipment.
                foreach (var tipoZeramento in SelectedEquipments.SelectMany(x => x.Resets.TiposDeZeramento).GroupBy(x => x.LocalizedHeader).Select(x => x.First()))
                {
                    // A type is kept only if every selected equipment has a reset of that Type.
                    // For example, if A offers demand and counter resets and B offers only a
                    // demand reset, a single demand button is built.
                    if (SelectedEquipments.Select(x => x.Resets.TiposDeZeramento).All(x => x.Exists(y => y.Type == tipoZeramento.Type)))
                    {
                        // The icon is loaded from the relative path the reset type gives and shown
                        // at 32 by 32.
                        var img = new Image
                        {
                            Source = new BitmapImage(new Uri(tipoZeramento.ImagePath,
                                                              UriKind.Relative)),
                            Height = 32,
                            Width = 32
                        };

                        var btn = new TipButton
                        {
                            Header = tipoZeramento.LocalizedHeader,
                            LargeIcon = img,
                            Tag = tipoZeramento,
                            Name = tipoZeramento.Name,
                            TipText = tipoZeramento.Hint
                        };
                        btn.Click += btn_Click;
                        _sourceUI.Add(btn);
                    }
                }
            }
            gbxZeramentos.ItemsSource = _sourceUI;

            // With nothing selected, the initial hint is shown again; otherwise the status is
            // cleared.
            if (SelectedEquipments.Count == 0)
            {
                StatusHandler.Default.Status = new WarningStatus { Title = "RESET_Info", Description = "RESET_InfoDesc" };
            }
            else
            {
                Utils.ClearStatus();
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedEquipments"));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
