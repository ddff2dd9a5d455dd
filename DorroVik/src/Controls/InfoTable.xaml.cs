/*
 * Shows a summary of a loaded SuperBlob: file name, equipment, serial number, area name,
 * description, data origins, grids of size, records and interval per observation, and one field
 * for each recognised product header. SetDataSource stores the blob and sets HasContent. When the
 * blob is non-null it calls UpdateTableBar, which rebuilds the observation area and ends by
 * calling CreateProductHeaders. Header fields follow the order of ProductAreaHeaderHandlers.Types,
 * and a daylight-saving header adjusts the date values that come after it. The save button writes
 * the edited area name and description back through the blob.
 */
namespace DorroVik.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using DorroVik.Data;
    using DorroVik.Log;
    using DorroVik.Log.Quantities;

    
    public partial class InfoTable : Grid, INotifyPropertyChanged
    {
        private const int BLOB_VERSION_5 = 5;

        
        /// <summary>
        /// Set by UpdateTableBar to the current blob's equipment name; no change notification is
        /// raised for it.
        /// </summary>
        public string EquipAtualNome;

        private bool _hasContent;

        
        /// <summary>
        /// The blob currently shown. UpdateTableBar and the save handler both require it to be
        /// non-null.
        /// </summary>
        private SuperBlob DataSource { get; set; }

        
        [Obfuscation(Feature = "renaming")]
        public bool HasContent
        {
            get
            {
                return this._hasContent;
            }

            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                this._hasContent = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HasContent"));
                }
            }
        }

        public InfoTable()
        {
            
            this.InitializeComponent();
        }

        /// <summary>
        /// A null blob only clears HasContent; the grids and labels from before stay in the panels.
        /// The types filter is passed on to UpdateTableBar.
        /// </summary>
        public void SetDataSource(SuperBlob blob, IEnumerable<ObservationType> types = null)
        {
            
            this.DataSource = blob;
            this.HasContent = this.DataSource != null;

            if (this.HasContent)
            {
                
                this.UpdateTableBar(types);
            }
        }

        private void CreateProductHeaders()
        {
            // Lives across loop iterations, so only date headers enumerated after the
            // daylight-saving header get the extra hour. The order of
            // ProductAreaHeaderHandlers.Types therefore decides which dates are shifted.
            bool DSTVersion = false;
            this.dynamicInfo.Children.Clear();

            if (this.DataSource.ProductAreaHeaders == null)
            {
                
                return;
            }

            IEnumerable<ProductHeaderData> productsSupported = this.OrderProductAreaHeaders(this.DataSource.ProductAreaHeaders);
            foreach (ProductHeaderData productHeader in productsSupported)
            {
                
                // Headers whose code has no handler entry are skipped, as are types whose string
                // value is empty.
                if (!ProductAreaHeaderHandlers.Types.ContainsKey(productHeader.Header.HexValue)) continue;

                ProductHeaderType type = ProductAreaHeaderHandlers.Types[productHeader.Header.HexValue];

                var name = StringEnum.GetStringValue(type);
                if (name == string.Empty) continue;

                var img = this.GetImagePath(type);

                var strType = " " + StringEnum.GetEnumDescription(type);

                #region data hora (DST)

                
                if (type.Equals(ProductHeaderType.DaylightSavingTime))
                {
                    // Compared with the localized yes and no strings; any other text leaves the
                    // flag as it was.
                    if (productHeader.Data.ToString() == Utils.StringLocalizavel("STRING_Nao"))
                    {
                        DSTVersion = false;
                    }
                    else if (productHeader.Data.ToString() == Utils.StringLocalizavel("STRING_Sim"))
                    {
                        DSTVersion = true;
                    }
                }

                object valueToAdd;
                // Dates get the blob's time-zone offset, plus one hour when DST is on. Example:
                // 10:00 with a +02:00 offset shows 12:00, or 13:00 with DST.
                if (productHeader.Data is DateTime)
                {
                    if (DSTVersion)
                    {
                        valueToAdd = ((DateTime?)productHeader.Data).Value.Add(this.DataSource.TimeZoneValue.TimeOffset).AddHours(1);
                    }
                    else
                    {
                        valueToAdd = ((DateTime?)productHeader.Data).Value.Add(this.DataSource.TimeZoneValue.TimeOffset);
                    }
                }
                else
                {
                    valueToAdd = productHeader.Data;
                }

                #endregion
                // Any exception while building a field is swallowed, which drops that header and
                // continues with the rest.
                try
                {
                    this.dynamicInfo.Children.Add(new InfoTableDynamicField(img, name, strType, valueToAdd));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A lazy iterator. For each handler key, in its enumeration order, it yields the first
        /// header with that code. Headers with no key are dropped, and later headers with a
        /// repeated code are never returned.
        /// </summary>
        private IEnumerable<ProductHeaderData> OrderProductAreaHeaders(List<ProductHeaderData> list)
        {
            foreach (var type in ProductAreaHeaderHandlers.Types)
            {
                var header = list.FirstOrDefault(x => x.Header.HexValue == type.Key);
                if (header != null)
                {
                    yield return header;
                }
            }
        }

        /// <summary>
        /// Reads TableInfoImageAttribute from the enum member by reflection. Returns the first
        /// attribute's ImagePath, or null when the member has none.
        /// </summary>
        private string GetImagePath(ProductHeaderType productHeaderType)
        {
            var attrib = typeof(ProductHeaderType).GetField(productHeaderType.ToString())
                             .GetCustomAttributes(typeof(TableInfoImageAttribute), false) as TableInfoImageAttribute[];

            if (attrib.Length > 0)
            {
                return attrib[0].ImagePath;
            }

            return null;
        }

        public void UpdateTableBar(IEnumerable<ObservationType> types = null)
        {
            // mFiltered is deferred, so the Where runs again for the Count and again for the loop.
            IEnumerable<ObservationType> mFiltered = types == null ?
                                                        null :
                                                        this.DataSource.Observations
                                                                       .Where(x => types.Contains(x.ObservationType))
                                                                       .Select(x => x.ObservationType);

            this.stpAreaInfo.Children.Clear();

            // With types null, or exactly one match, a single grid is shown for the blob's current
            // observation. With two or more matches, each type gets a titled group box; with zero
            // matches, the area stays empty.
            if (mFiltered == null || mFiltered.Count() == 1)
            {
                var grid = new InfoGrid();

                grid.Size = this.DataSource.GetCurrentObservation().ObservationSize.ToString();
                grid.TotalReg = this.DataSource.GetCurrentObservation().Records.Where(x => x.IsVisible).Count().ToString();
                // A zero interval is shown as "-" here; the multi-observation branch prints the
                // raw number.
                if (this.DataSource.GetCurrentObservation().LogInterval == 0)
                {
                    grid.Interval = "-";
                }
                else
                {
                    grid.Interval = this.DataSource.GetCurrentObservation().LogInterval.ToString();
                }
                this.stpAreaInfo.Children.Add(grid);
            }
            else
            {
                foreach (ObservationType type in mFiltered)
                {
                    this.txtAreaName.Text = this.DataSource.AreaName;
                    var grid = new InfoGrid();
                    var gbox = new GroupBox();

                    var lbl = new TextBlock
                                  {
                                      Text = LocalizedObservationConverter.GetStringFromObsType(type),
                                      FontWeight = FontWeights.Bold
                                  };

                    gbox.Header = lbl;
                    gbox.Content = grid;

                    // Select changes the blob's current observation, so after the loop the last
                    // matched type stays selected.
                    this.DataSource.Select(type);
                    grid.Size = this.DataSource.GetCurrentObservation().ObservationSize.ToString();
                    grid.TotalReg = this.DataSource.GetCurrentObservation().Records.Where(x => x.IsVisible).Count().ToString();
                    grid.Interval = this.DataSource.GetCurrentObservation().LogInterval.ToString();
                    grid.Horizontal = HorizontalAlignment.Left;
                    this.stpAreaInfo.Children.Add(gbox);
                }
            }

            // The text after the last backslash is the file name. With no backslash, LastIndexOf
            // returns -1 and the whole path is used. Names over 40 characters widen the viewer.
            int posBarra = this.DataSource.GetPath().LastIndexOf('\\');
            this.lblFileName.Content = this.DataSource.GetPath().Substring(posBarra + 1);
            if (this.lblFileName.Content.ToString().Length > 40)
            {
                this.sviewer.Width = 720;
            }
            else
            {
                this.sviewer.Width = 470;
            }
            // Long names keep their last 83 characters behind "...", giving 86 characters in all.
            // Example: a 100-character name drops its first 17 characters.
            if (this.lblFileName.Content.ToString().Length > 86)
            {
                this.lblFileName.Content = this.lblFileName.Content.ToString().Substring(this.lblFileName.Content.ToString().Length - 83, 83);
                this.lblFileName.Content = "..." + this.lblFileName.Content;
            }
            // Firmware and build are joined with no separator.
            this.lblEquipment.Content = this.DataSource.EquipmentDescription.Equipamento.Name + " " + this.DataSource.EquipmentDescription.Firmware + this.DataSource.EquipmentDescription.FirmwareBuild;
            this.EquipAtualNome = this.DataSource.EquipmentDescription.Equipamento.Name;

            this.txtAreaName.Text = this.DataSource.AreaName;
            // ExtendedSerialNumber is used when non-empty; otherwise the numeric SerialNumber is
            // shown.
            this.lblAreaEquipNo.Content = string.IsNullOrEmpty(this.DataSource.ExtendedSerialNumber) ? this.DataSource.SerialNumber.ToString() : this.DataSource.ExtendedSerialNumber;
            
            this.txtDescription.Text = this.DataSource.Description;

            this.lblDataOrigin.Content = string.Empty;
            // Treats DATA_ORIGIN as flags. Each member whose bits are all set in DataOrigin is
            // appended, with a comma before every one after the first; two matches give "X, Y". A
            // member whose value is zero always passes this test.
            foreach (SuperBlob.DATA_ORIGIN dataOrigin in Enum.GetValues(typeof(SuperBlob.DATA_ORIGIN)))
            {
                if ((this.DataSource.DataOrigin & dataOrigin) == dataOrigin)
                    this.lblDataOrigin.Content += string.Format("{0}{1}", this.lblDataOrigin.Content as string == string.Empty ? string.Empty : ", ", StringEnum.GetStringValue(dataOrigin));
            }

            // Runs last, so the product header fields are rebuilt on every table update.
            this.CreateProductHeaders();
        }

        private void btnSaveBlb_Click(object sender, RoutedEventArgs e)
        {
            // Persists the current text box contents; a data source must have been set first.
            this.DataSource.SaveInfo(this.txtAreaName.Text, this.txtDescription.Text);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
