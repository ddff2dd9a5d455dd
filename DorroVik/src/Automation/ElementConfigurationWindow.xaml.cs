/*
 * Dialog that edits one element through the configuration grid the element supplies for a meter.
 * The constructor reads the current values into the grid, builds the window, and places the grid
 * in row 1 spanning two columns. If any of that throws, it posts an error status and leaves
 * Initialized false, and callers check this flag before showing the dialog. OK validates the
 * input, submits when the result is zero or more, and closes whether or not the submit succeeded.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DorroVik.Controls;
using DorroVik.StatusServices;

namespace DorroVik.Automation
{
    public partial class ElementConfigurationWindow : Window
    {
        private Element _element;
        Grid _cfgGrid;

        public bool Initialized { get; private set; }

        [Obfuscation(Feature = "renaming")]
        public string WindowTitle { get; set; }

        public ElementConfigurationWindow(Element e, DorroVik.Core.Meter eq)
        {
            _element = e;

            // Called outside the try, so an exception here, such as NotSupportedException from
            // RelayElement, reaches the caller instead of clearing Initialized.
            _cfgGrid = e.GetElementConfigurationGrid(eq);

            try
            {
                (_cfgGrid as IElementEdition).Read();

                // The title pattern is filled with the one-based label, so element index 0 appears
                // as 1.
                this.WindowTitle = string.Format(Utils.StringLocalizavel(e.LocalizableTitle), e.ElementIndexLabel);

                InitializeComponent();

                Grid.SetRow(_cfgGrid, 1);
                Grid.SetColumnSpan(_cfgGrid, 2);

                this.mainGrid.Children.Add(_cfgGrid);
                this.Initialized = true;
            }
            catch
            {
                DorroVik.StatusServices.StatusHandler.Default.Status = new DorroVik.StatusServices.ErrorStatus("AUTOMATION_ErroCommTentarZerar", "AUTOMATION_AlgumasMudancasNaoForamSalvas_Hint");
                this.Initialized = false;
            }
        }

        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The grid must implement IElementEdition. A negative code is shown as its localized
            // error message, and the dialog stays open.
            int validationResult = (_cfgGrid as IElementEdition).Validate();

            if (validationResult >= 0)
            {
                try
                {
                    (_cfgGrid as IElementEdition).Submit();
                }
                catch
                {
                    StatusHandler.Default.Status = new DorroVik.StatusServices.ErrorStatus("AUTOMATION_ErroCommTentarZerar", "AUTOMATION_AlgumasMudancasNaoForamSalvas_Hint");
                }
                finally
                {
                    this.Close();
                }
            }
            else
            {
                Utils.ShowError((_cfgGrid as IElementEdition).LocalizedErrorMessage(validationResult), "");
            }
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
