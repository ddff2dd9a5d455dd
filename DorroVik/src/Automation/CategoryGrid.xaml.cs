/*
 * Shows one category's elements for an output and lets the user configure, add or remove them.
 * Configuring opens ElementConfigurationWindow against the output's meter, but only when that
 * window initialized. Adding lets the user pick an element in ElementSelectionWindow, writes its
 * target to the output, and only then adds it to Category.Elements. Removing also writes first and
 * updates the list second, so a failed write leaves the list unchanged and posts an error status.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using DorroVik.StatusServices;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DorroVik.Automation
{
    public partial class CategoryGrid : Grid
    {
        public ObservableCollection<Element> Elements { get; set; }

        [Obfuscation(Feature = "renaming")]
        public Category Category { get; set; }
        [Obfuscation(Feature = "renaming")]
        public CategoryEditor CategoryEditor { get; set; }

        public CategoryGrid(Category category)
        {
            // Assigned before InitializeComponent so that bindings evaluated during load already
            // find Category and CategoryEditor.
            this.CategoryEditor = category.CategoryEditor;
            this.Category = category;
            this.InitializeComponent();
        }

        private void CategoryEditionItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The clicked control's Tag holds the element, and the meter comes from the output's
            // _equipment field.
            var cew = new ElementConfigurationWindow((sender as FrameworkElement).Tag as Element, this.Category.Output._equipment);

            // Initialized is false when reading the element's settings failed. The window has
            // already posted the error, so nothing is shown.
            if (cew.Initialized)
            {
                cew.Owner = Application.Current.MainWindow;

                cew.ShowDialog();
            }
        }






        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With no category or element list there is nowhere to add. The click posts an
            // expected invalid-operation error, coded for the automation write path, and stops.
            if (this.Category == null || this.Category.Elements == null)
            {
                StatusServices.StatusHandler.Default.Status = 
                    new StatusServices.ErrorStatus
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_ModbusException",
                        Severity = StatusServices.ErrorStatus.ErrorSeverity.Expected,
                        InnerException = null,
                        ErrorCode = StatusServices.ErrorStatus.GetErrorCode(
                                StatusServices.ErrorCodes.Modules.Automation, 
                                StatusServices.ErrorCodes.Operations.WriteToEquip,
                                StatusServices.ErrorCodes.Error.InvalidOperation, StatusServices.ErrorStatus.ErrorSeverity.Expected)
                    };
                           
                return;
            }

            ElementSelectionWindow esw = new ElementSelectionWindow(this.Category);
            esw.Owner = Application.Current.MainWindow;
            esw.ShowDialog();

            // Null means the selection window was cancelled or closed without a pick.
            if (esw.Result != null)
            {
                try
                {
                    // The target is written first. If the write throws, the element is not added,
                    // so the list reflects only successful writes.
                    esw.Result.SetTargetToElement(this.Category.Output);
                    this.Category.Elements.Add(esw.Result);
                }
                catch
                {
                    StatusHandler.Default.Status = new ErrorStatus("AUTOMATION_ErroCommTentarZerar", "AUTOMATION_AlgumasMudancasNaoForamSalvas_Hint");
                }
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var e1 = (sender as FrameworkElement).Tag as Element;

            try
            {
                // The element stays listed if clearing its target on the output fails.
                e1.RemoveElementFromTarget(this.Category.Output);
                this.Category.Elements.Remove(e1);
            }
            catch
            {
                StatusHandler.Default.Status = new ErrorStatus("AUTOMATION_ErroCommTentarZerar", "AUTOMATION_AlgumasMudancasNaoForamSalvas_Hint");
            }
        }
    }
}
