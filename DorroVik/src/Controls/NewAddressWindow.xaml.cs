/*
 * A window hosting the new-address grid. Save runs the Disconnect action supplied by the opener
 * and then the grid's SaveItems, all under a cursor override. Add forwards to the grid, and Escape
 * goes through the same path as the close button.
 */
using Fluent;
using PnPAL.Protocol;
using System;
using System.Reflection;
using System.ServiceModel;
using System.Windows;
using System.Windows.Input;

namespace DorroVik.Controls {
    /// <summary>
    /// Interaction logic for NewAddressWindow.xaml
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    public partial class NewAddressWindow : Window {

        #region Varáveis & Contrutor

        /// <summary>
        /// Protocol setting saved at construction and written back when the window closes.
        /// </summary>
        private Protocols selected;

        #endregion

        #region Properties

        /// <summary>
        /// The opener must set this before Save is clicked, because btnSave_Click invokes it
        /// without a null check.
        /// </summary>
        public Action Disconnect { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Saves the current protocol and clears it while the window is open. Closing the window,
        /// by any way, puts it back.
        /// </summary>
        public NewAddressWindow() {
            selected = Properties.Settings.Default.SelectedProtocol;
            Properties.Settings.Default.SelectedProtocol = Protocols.None;
            InitializeComponent();
        }

        #endregion

        #region Close Window

        private void Close_Click(object sender, RoutedEventArgs e) {
            // The setting is restored here and again in OnClosed; both write the same saved value.
            Properties.Settings.Default.SelectedProtocol = selected;
            Close();
        }

        protected override void OnClosed(EventArgs e) {
            Properties.Settings.Default.SelectedProtocol = selected;
            base.OnClosed(e);
        }

        #endregion

        #region Events

        private void btnSave_Click(object sender, RoutedEventArgs e) {
            // The cursor override covers both the disconnect and the whole save loop.
            using(new StackedCursorOverride(false)) {
                Disconnect();
                grdNewAddress.SaveItems();
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e) {
            grdNewAddress.AddItem();
        }
        #endregion

        #region Key Events
        private void ctrlMain_KeyDown_1(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                Close_Click(sender, e);
            }
        }

        #endregion
    }
}
