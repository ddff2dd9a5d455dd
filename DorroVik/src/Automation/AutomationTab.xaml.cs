/*
 * Hosts the automation ribbon tab for one meter. Start stores the meter, builds an AutomationPane
 * from it, raises PropertyChanged so bindings pick up the new pane, and hands the pane to the
 * injected GridBuilder. Closing first unchecks the monitor toggle when monitoring is active, so
 * monitoring stops before CloseAction runs. The reset menu asks for confirmation, writes 1 to the
 * element's reset register on the meter, and reports success or a communication error through the
 * shared StatusHandler. Start must run before any handler that uses AutomationPane or the meter.
 */
using Fluent;
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.StatusServices;
using DorroVik.Tools;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;

namespace DorroVik.Automation
{
    public partial class AutomationTab : RibbonTabItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Supplied by the host. closeTab_Click calls it without a null check, so it must be set
        /// before the close button is used.
        /// </summary>
        public System.Action CloseAction { get; set; }
        /// <summary>
        /// Start calls this with the new pane, passed as a Grid, so the host decides where the pane
        /// is placed.
        /// </summary>
        public Action<Grid> GridBuilder { get; set; }

        /// <summary>
        /// The meter given to Start. The reset handler uses it to reach the meter's registers.
        /// </summary>
        Meter _equipment;



        [Obfuscation(Feature = "renaming")]
        public AutomationPane AutomationPane { get; set; }

        public AutomationTab()
        {
            this.InitializeComponent();
        }

        private void closeTab_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.AutomationPane.IsMonitoring)
            {
                // Unchecking the toggle raises ToggleButton_Unchecked, which stops monitoring on
                // the pane. This keeps the button state and the monitoring state in step.
                btnMonitor.IsChecked = false;
            }
            CloseAction();
        }

        public void Start(Meter eq)
        {
            _equipment = eq;
            AutomationPane = new AutomationPane(eq);
            
            // The property does not notify on its own. Without this event, bindings to
            // AutomationPane would keep showing the previous pane, or null.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("AutomationPane"));
            }
            GridBuilder(this.AutomationPane);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The clicked menu item carries its Element in Tag and its caption in Header, and the
            // caption becomes the title of the confirmation question.
            var element = ((e.OriginalSource as Fluent.MenuItem).Tag) as Element;

            if (Utils.AskQuestion((string)(e.OriginalSource as Fluent.MenuItem).Header, Utils.StringLocalizavel(element.LocalizableResetMessage)))
            {
                try
                {
                    // AsynchronousReset is a format pattern that is filled with the element index
                    // here. Any exception from the invalidate or the write lands in the catch and
                    // is shown as a communication error, including a register name the meter does
                    // not have.
                    _equipment.Registers[string.Format(element.AsynchronousReset, element.ElementIndex)].Invalidate();
                    _equipment.Registers[string.Format(element.AsynchronousReset, element.ElementIndex)].Value = 1;

                    StatusHandler.Default.Status = new SuccessStatus("AUTOMATION_ForcadoSucesso", "AUTOMATION_ForcadoSucesso_Hint");
                }
                catch
                {
                    StatusHandler.Default.Status = new ErrorStatus("AUTOMATION_ErroCommTentarZerar", "AUTOMATION_ErroCommTentarZerar_Hint");
                }
            }
        }

        private void btnExportTimeOfUse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                PrepareForSave();
                System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(Meter));
                System.IO.StreamWriter writer = new System.IO.StreamWriter(@"C:\teste.xml");
                writer.Close();
            }
            catch (Exception ee)
            {
                // A save failure is reported as an expected error, and the exception message goes
                // only to the console.
                StatusHandler.Default.Status =
                     new ErrorStatus
                     {
                         Title = "ERROR_Save",
                         Description = "ERROR_SaveDesc",
                         Severity = ErrorStatus.ErrorSeverity.Expected
                     };

                Console.WriteLine(ee.Message);
            }
        }

        private void PrepareForSave()
        {
            
        }

        private void ToggleButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Checking the toggle starts monitoring on the pane, so Start must already have
            // created the pane.
            this.AutomationPane.StartMonitoring();
        }

        private void ToggleButton_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unchecking stops monitoring. This handler is also reached when closeTab_Click clears
            // the toggle.
            this.AutomationPane.StopMonitoring();
        }
    }
}
