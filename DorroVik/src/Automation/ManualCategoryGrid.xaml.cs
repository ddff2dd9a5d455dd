/*
 * Shows a toggle slider for one manual category and drives its relay through the relay status
 * register. The constructor reads the current relay state into the slider before attaching the
 * Checked and Unchecked handlers, so that initial load writes nothing back. Each handler writes 1
 * or 0 to the register and, if the write fails, flips the slider back with the opposite handler
 * detached and reports an error status.
 */
using System;
using System.Windows;
using DorroVik.Core;
using DorroVik.StatusServices;

namespace DorroVik.Automation
{
    /// <summary>
    /// Interaction logic for ManualCategoryGrid.xaml
    /// </summary>
    public partial class ManualCategoryGrid : System.Windows.Controls.Grid
    {
        public ManualCategory Category { get; set; }

        public ManualCategoryGrid(ManualCategory mc)
        {
            this.Category = mc;
            InitializeComponent();
            #region carregando status inicial no slider
            // Any failure here, including an output that is not a RelayOutput and so casts to
            // null, is swallowed and leaves the slider in its default state.
            try
            {
                String RelayStatusRegisterDescription = (this.Category.Output as RelayOutput).RelayStatusRegister;
                this.Category.Output._equipment.Registers[RelayStatusRegisterDescription].Invalidate();
                this.slider.IsChecked = (bool)this.Category.Output._equipment.Registers[RelayStatusRegisterDescription];
            }
            catch { }
            #endregion
            this.slider.Checked += SlideToggleButton_Checked;
            this.slider.Unchecked += SlideToggleButton_Unchecked;
        }

        /// <summary>
        /// Switching on writes 1 to the relay status register. On failure the slider is set back and the error shown.
        /// </summary>
        private void SlideToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                String RelayStatusRegisterDescription = (this.Category.Output as RelayOutput).RelayStatusRegister;
                this.Category.Output._equipment.Registers[RelayStatusRegisterDescription].Invalidate();
                this.Category.Output._equipment.Registers[RelayStatusRegisterDescription].Value = 1;
            }
            catch
            {
                // The opposite handler is detached while reverting so that setting IsChecked to
                // false does not try to write 0 to the register that just failed.
                this.slider.Unchecked -= SlideToggleButton_Unchecked;
                this.slider.IsChecked = false;
                this.slider.Unchecked += SlideToggleButton_Unchecked;
                StatusHandler.Default.Status = new ErrorStatus("AUTOMATION_ErroCommTentarZerar", "AUTOMATION_AlgumasMudancasNaoForamSalvas_Hint");
            }
        }

        /// <summary>
        /// Mirror of the Checked handler: writes 0, and on failure restores the slider to checked
        /// with the Checked handler detached.
        /// </summary>
        private void SlideToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                String RelayStatusRegisterDescription = (this.Category.Output as RelayOutput).RelayStatusRegister;
                this.Category.Output._equipment.Registers[RelayStatusRegisterDescription].Invalidate();
                this.Category.Output._equipment.Registers[RelayStatusRegisterDescription].Value = 0;
            }
            catch
            {
                this.slider.Checked -= SlideToggleButton_Checked;
                this.slider.IsChecked = true;
                this.slider.Checked += SlideToggleButton_Checked;
                StatusHandler.Default.Status = new ErrorStatus("AUTOMATION_ErroCommTentarZerar", "AUTOMATION_AlgumasMudancasNaoForamSalvas_Hint");
            }
        }
    }
}
