/*
 * Dialog where the user picks which log columns are shown and in what order, then reports the
 * result through VisibleHeaders, HiddenHeaders and Modified. The embedded quantity selector holds
 * the choice: it gets every header except "tsNow", and lstVisible is bound to its SelectedHeaders,
 * so ticking, moving and loading all act on that one collection. OK rebuilds VisibleHeaders as
 * "tsNow" followed by the selection. Save writes that list to an XML file and closes the dialog.
 * Load reads such a file, matches it to the current headers by Name, and re-ticks and reorders the
 * selector. The caller should read the header lists only when Modified is true.
 */
using DorroVik.Log;
using DorroVik.DataView.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using DorroVik.Param;
using DorroVik.Properties;
namespace DorroVik
{
    [XmlRoot]
    public partial class ColumnFilter : Window
    {
        #region Private Fields

        private List<HeaderData> _blobOriginalHeaders;

        #endregion Private Fields

        #region Public Constructors

        public ColumnFilter(List<HeaderData> original, List<Log.Header> currHeaders, Criterion crit)
        {
            this.KeyDown += ColumnFilter_KeyDown;
            InitializeComponent();
            _blobOriginalHeaders = original;

            // "tsNow" is left out of the selector so it can never be hidden or moved; OK and Save
            // always put it back at the front.
            quantitySelector.Initialize(currHeaders.Where(x => x.Name != "tsNow").ToList(), crit, QuantityUnitDisplayMode.Label);
            // lstVisible shows the selector's SelectedHeaders live, so the move buttons reorder
            // exactly the list that OK and Save later copy.
            lstVisible.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = quantitySelector, Path = new PropertyPath("SelectedHeaders") });

            OriginalHeaders = currHeaders;
            // Setting IsChecked here raises the Checked or Unchecked handler, so the dialog opens
            // in the description or label mode last stored in the settings.
            chkShowDescription.IsChecked = Settings.Default.ColumnFilterShowDescription;
            // Modified is cleared last; only OK, a successful save or a successful load set it to
            // true.
            Modified = false;
        }

        #endregion Public Constructors

        #region Public Properties

        [XmlArray("Headers")]
        public IEnumerable<Log.Header> VisibleHeaders { get; private set; }

        public IEnumerable<Log.Header> HiddenHeaders { get; private set; }

        public IEnumerable<Log.Header> OriginalHeaders { get; private set; }

        public bool Modified { get; set; }

        public bool configLoaded { get; set; }
        public bool configSaved { get; set; }

        public bool defaultSetting { get; set; }

        #endregion Public Properties

        #region UI Callbacks

        #region KeyDown

        /// <summary>
        /// Called when Key down event is fires
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs doesn't used</param>
        private void ColumnFilter_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape acts as Cancel and Return acts as OK.
            if (e.Key == Key.Escape)
            {
                this.btnCancel_Click(sender, e);
            }
            else if (e.Key == Key.Return || e.Key == Key.Return)
            {
                btnValidate_Click(sender, e);
            }
        }
        #endregion

        #region Button Up and Down

        /// <summary>
        /// Moves the selected headers up one place each, as a block.
        /// </summary>
        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (lstVisible.SelectedItems == null || lstVisible.SelectedItems.Count == 0) return;
            int count = lstVisible.SelectedItems.Count;
            // Items are taken in ascending index order, so each one moves into the slot its
            // predecessor just left; for example, a selection at 2 and 3 becomes 1 and 2.
            foreach (Log.Header header in lstVisible.SelectedItems.Cast<Log.Header>().OrderBy(x => quantitySelector.SelectedHeaders.IndexOf(x)))
            {
                int indice = quantitySelector.SelectedHeaders.IndexOf(header);
                // Once an item is already at index 0, the loop returns, and the selected items
                // after it stay where they are.
                if (indice != 0)
                    quantitySelector.SelectedHeaders.Move(indice, indice - 1);
                else return;
            }
            lstVisible.ScrollIntoView(lstVisible.SelectedItems[0]);
        }

        /// <summary>
        /// Mirror of the move-up handler: moves the selected headers down one place each, as a
        /// block.
        /// </summary>
        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (lstVisible.SelectedItems == null || lstVisible.SelectedItems.Count == 0) return;
            int count = lstVisible.SelectedItems.Count;
            // Items are taken in descending index order; for example, with six items, a selection
            // at 3 and 4 becomes 4 and 5.
            foreach (Log.Header header in lstVisible.SelectedItems.Cast<Log.Header>().OrderByDescending(x => quantitySelector.SelectedHeaders.IndexOf(x)))
            {
                int indice = quantitySelector.SelectedHeaders.IndexOf(header);
                // When an item is already last, the loop returns and the rest of the selection
                // stays in place.
                if (indice != quantitySelector.SelectedHeaders.Count - 1)
                    quantitySelector.SelectedHeaders.Move(indice, indice + 1);
                else return;
            }
            lstVisible.ScrollIntoView(lstVisible.SelectedItems[lstVisible.SelectedItems.Count - 1]);
        }
        #endregion Buttons Up and Down

        #region Button Cancel
        /// <summary>
        /// Called when button "Cancel" is clicked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs doesn't used</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Modified is false, so the caller keeps its current columns.
            Modified = false;
            Close();
        }
        #endregion Button Cancel

        #region Button Validate
        /// <summary>
        /// Called when button "Validate" is clicked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs doesn't used</param>
        private void btnValidate_Click(object sender, RoutedEventArgs e)
        {
            // Stores the checkbox state in the settings; the constructor reads it back the next
            // time the dialog opens.
            Settings.Default.ColumnFilterShowDescription = (bool)chkShowDescription.IsChecked; // Save config 

            Modified = true;

            // OriginalHeaders must contain a header named "tsNow", or First throws; it always
            // heads the visible list, followed by the selector's order.
            VisibleHeaders = new List<Log.Header>() { this.OriginalHeaders.First(x => x.Name == "tsNow") };
            (VisibleHeaders as List<Log.Header>).AddRange(quantitySelector.SelectedHeaders);
            // HiddenHeaders is every original header not in VisibleHeaders; as a Where query, it
            // is evaluated only when enumerated.
            HiddenHeaders = this.OriginalHeaders.Where(x => !VisibleHeaders.Contains(x));
            this.Close();
        }
        #endregion Button Validate

        #region Button SaveModel
        /// <summary>
        /// Called when button "SaveModel" is clicked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs doesn't used</param>
        public void btnSalvarModel_Click(object sender, RoutedEventArgs e)
        {
            // The equipment name and type only build the suggested file name. If the owner's
            // current content is not a TableView, or any step fails, both stay empty and the name
            // becomes "_Config"; with name "A1" and type "T" it is "A1_TConfig".
            String currEquipName = "";
            String currEquipType = "";
            try
            {
                currEquipName = ((TableView)((MainWindow)Owner).avHandler.CurrentContent).equipAtual;
                currEquipType = StringEnum.GetStringValue(((TableView)((MainWindow)Owner).avHandler.CurrentContent).CurrentType);
            }
            catch (Exception ex)
            {
            }
            PowerSaveDialog dlg = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.XML, Utils.StringLocalizavel("SALVAR_XmlColunasConfig"), String.Format("{0}_{1}Config", currEquipName, currEquipType));
            if (dlg.Execute.Value)
            {
                Settings.Default.ColumnFilterShowDescription = (bool)chkShowDescription.IsChecked; // Save config 

                // The visible list is built the same way as on OK, so a saved file always starts
                // with "tsNow".
                VisibleHeaders = new List<Log.Header> { OriginalHeaders.First(x => x.Name == "tsNow") };
                ((List<Log.Header>)VisibleHeaders).AddRange(quantitySelector.SelectedHeaders);
                HiddenHeaders = OriginalHeaders.Except(VisibleHeaders);
                StreamWriter textWriter = new StreamWriter(dlg.FileName, false, Encoding.Default);
                try
                {
                    // The whole visible header list is serialized, and the load handler
                    // deserializes the file with the same List<Log.Header> type.
                    XmlSerializer ser = new XmlSerializer(typeof(List<Log.Header>));
                    ser.Serialize(textWriter, VisibleHeaders);
                    textWriter.Close();
                    // Modified and configSaved are set only after a successful write. On failure
                    // an error status is posted, and Modified keeps its earlier value.
                    Modified = true;
                    configSaved = true;
                }
                catch (Exception ex2)
                {
                    textWriter.Close();
                    StatusServices.StatusHandler.Default.Status = new StatusServices.ErrorStatus()
                    {
                        Title = Utils.StringLocalizavel("ERRO_ColunasConfig"),
                        Description = Utils.StringLocalizavel("ERRO_ColunasConfig"),
                        Severity = StatusServices.ErrorStatus.ErrorSeverity.Fatal,
                        InnerException = ex2,
                        ErrorCode = 1
                    };
                }

            }
            // Closes the dialog whether the file was saved, the save failed or the save dialog was
            // cancelled.
            Close();
        }
        #endregion Button SaveModel

        #region Button CarregarModel
        /// <summary>
        /// Called when button "CarregarModel" is clicked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs doesn't used</param>
        private void btnCarregarModel_Click(object sender, RoutedEventArgs e)
        {
            // Both header lists start empty, and Modified stays false unless every header in the
            // file is found.
            Modified = false;
            bool retrivedHeader = false;
            bool headerNotFound = false;
            VisibleHeaders = new List<Log.Header>();
            HiddenHeaders = new List<Log.Header>();
            List<Log.Header> lHeader = new List<Log.Header>();
            PowerOpenDialog dlg = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.XML, Utils.StringLocalizavel("ARQUIVO_XML"));
            if (dlg.Execute.Value)
            {
                Stream loadFileStream = new FileStream(dlg.FileName, FileMode.Open);
                try
                {
                    XmlSerializer deSer = new XmlSerializer(typeof(List<Log.Header>));
                    // Any read or parse failure is swallowed, which leaves lHeader empty; the
                    // empty list is then reported as an error below.
                    lHeader = (List<Log.Header>)deSer.Deserialize(loadFileStream);
                    loadFileStream.Close();
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    loadFileStream.Close();
                }
            }
            // Each loaded header is matched by Name against the current OriginalHeaders, and the
            // current instance is the one kept. The first name with no match ends the loop and
            // fails the whole load.
            foreach (Log.Header headerName in lHeader)
            {
                foreach (Log.Header header in OriginalHeaders)
                {

                    try
                    {
                        // A header with a null Name throws here; the catch treats that as not
                        // found.
                        if (headerName.Name.Equals(header.Name))
                        {
                            (VisibleHeaders as List<Log.Header>).Add(header);
                            retrivedHeader = true;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        headerNotFound = true;
                        break;
                    }
                }
                if (!retrivedHeader)
                {
                    headerNotFound = true;
                    break;
                }
                // The flag is reset so each loaded header must find its own match.
                retrivedHeader = false;

            }
            // The load counts only when the file has at least one header and every name matched.
            // Otherwise an error status is posted, VisibleHeaders may hold a partial list, and
            // Modified stays false.
            if (!headerNotFound && lHeader.Count > 0) //Arquivo carregado corretamente
            {
                Settings.Default.ColumnFilterShowDescription = (bool)chkShowDescription.IsChecked; // Save config 

                HiddenHeaders = OriginalHeaders.Except(VisibleHeaders);
                // The selector ticks the loaded headers and takes the file's order, so the list
                // bound to its SelectedHeaders, the move buttons and OK follow the loaded file.
                quantitySelector.Groups.ForEach(x => x.Quantities.ForEach(y => y.State = VisibleHeaders.Contains(y.Header)));
                // Each loaded header except "tsNow" is moved to the next position in file order.
                // For example, a file [tsNow, B, A] with SelectedHeaders [A, B] moves B to 0,
                // giving [B, A].
                int position = 0;
                foreach (Log.Header header in VisibleHeaders.Where(x => x.Name != "tsNow"))
                    quantitySelector.SelectedHeaders.Move(quantitySelector.SelectedHeaders.IndexOf(header), position++);
                // The dialog stays open after a load. Cancel still resets Modified, and OK
                // rebuilds VisibleHeaders from the selector as reordered here.
                this.Modified = true;
                this.configLoaded = true;
            }
            else
                StatusServices.StatusHandler.Default.Status = new StatusServices.ErrorStatus()
                {
                    Title = Utils.StringLocalizavel("ERRO_ColunasConfig"),
                    Description = Utils.StringLocalizavel("ERRO_ColunasConfig"),
                    Severity = StatusServices.ErrorStatus.ErrorSeverity.Fatal,
                    InnerException = null,
                    ErrorCode = 1
                };
        }
        #endregion Button CarregarModel

        #region Button RestaurarFiltro
        /// <summary>
        /// Called when button "RestaurarFiltro" is clicked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs doesn't used</param>
        private void btnRestaurarFiltro_Click_1(object sender, RoutedEventArgs e)
        {
            // Every quantity is first unticked and then ticked, so afterwards all columns are
            // selected.
            quantitySelector.Groups.ForEach(delegate (QuantitiesGroup x) {
                x.Quantities.ForEach(delegate (QuantityItem y) {
                    y.State = false;
                });
            });
            quantitySelector.Groups.ForEach(delegate (QuantitiesGroup x) {
                x.Quantities.ForEach(delegate (QuantityItem y) {
                    y.State = true;
                });
            });
        }


        #endregion

        #region Checkbox Click
        /// <summary>
        /// Called when checkbox "Show Description" is checked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs doesn't used</param>
        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            // Switches the selector and the visible list together so both show the same text for
            // each header.
            quantitySelector.ChangeQuantityUnitDisplayMode(QuantityUnitDisplayMode.Description);
            lstVisible.DisplayMemberPath = "Description";
        }
        /// <summary>
        /// Called when checkbox "Show Description" is unchecked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs doesn't used</param>
        private void CheckBox_Unchecked_1(object sender, RoutedEventArgs e)
        {
            quantitySelector.ChangeQuantityUnitDisplayMode(QuantityUnitDisplayMode.Label);
            lstVisible.DisplayMemberPath = "Label";
        }



        #endregion Checkbox click

        #endregion UI Callbacks

    }
}
