/*
 * Holds a meter's seasons in an ObservableCollection and moves them between the meter, a
 * SeasonGridView and XML files. The constructor looks up the time-of-use definition once for the
 * given meter. Start and SaveSeasonsToEquip use that cached definition's Seasons settings, while
 * reads and writes fetch a fresh definition for CurrentEquip to get their handler.
 * LoadSeasonDescriptors reads the seasons and projects them into unselected SeasonDescriptor
 * items. After a successful write, the optional ReloadTOU callback lets the owner refresh
 * dependent data.
 */
using DorroVik.Core;
using DorroVik.StatusServices;
using DorroVik.TimeOfUse.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;

namespace DorroVik.TimeOfUse
{
    public class SeasonsUI : DependencyObject
    {
        private Grid mainGrid;
        /// <summary>
        /// Cached only when the constructor receives a meter. It is not updated when CurrentEquip
        /// changes later.
        /// </summary>
        private TimeOfUseEquipDefinition.TimeOfUseDefinition TouDefinition;

        public Meter CurrentEquip
        {
            get;
            set;
        }

        public SeasonsUI(Meter meter)
        {
            this.mainGrid = new Grid();
            this.CurrentEquip = meter;
            this.Seasons = new ObservableCollection<Season>();

            if (this.CurrentEquip != null)
            {
                this.TouDefinition = TimeOfUseEquipDefinition.TimeOfUseForEquip(this.CurrentEquip);
            }
        }

        public ObservableCollection<Season> Seasons { get; private set; }

        /// <summary>
        /// True when the cached definition carries season settings. TouDefinition must be set,
        /// which requires a meter at construction.
        /// </summary>
        public bool HasSeasons { get { return this.TouDefinition.Seasons != null; } }

        /// <summary>
        /// Invoked only after WriteSeasons succeeds.
        /// </summary>
        internal Action ReloadTOU { get; set; }

        /// <summary>
        /// Retrieves the seasons information from the equipment.
        /// </summary>
        public List<SeasonDescriptor> LoadSeasonDescriptors(Meter e)
        {
            if (LoadSeasonsFromEquip(e) == true)
            {
                // Each descriptor copies ID and Name and starts with IsSelected false. A failed
                // load returns null instead of an empty list.
                return this.Seasons.Select(x => new SeasonDescriptor() { ID = x.ID, Name = x.Name, IsSelected = false }).ToList();
            }
            return null;
        }
        /// <summary>
        /// Retrieves the seasons information from the equipment.
        /// </summary>
        /// <param name="e">Meter to use to retrieve tariff data,  if null: uses this.CurrentEquip </param>
        public bool? LoadSeasonsFromEquip(Meter e = null)
        {
            // The wait cursor stays on for the whole read, and the using block ends it even when
            // the exception below is thrown.
            using (new StackedCursorOverride(Cursors.Wait))
            {
                if (e != null)
                {
                    this.CurrentEquip = e;
                }

                if (this.CurrentEquip == null)
                {
                    throw new NullReferenceException("No Equipment Connected");
                }

                var Definition = TimeOfUseEquipDefinition.TimeOfUseForEquip(this.CurrentEquip);

                if (Definition != null)
                {
                    var Handler = Definition.GetHandler();

                    // Cleared before reading and not restored if ReadSeasons returns false.
                    this.Seasons.Clear();
                    if (Handler.ReadSeasons(this.CurrentEquip, this.Seasons))
                    {
                        this.RefreshVisual();
                        return true;
                    }
                }
                // Also reached when no definition exists for the meter.
                return false;
            }
        }

        /// <summary>
        /// UPloads the seasons information to the equipment.
        /// </summary>
        public bool? SaveSeasonsToEquip(Meter equipment = null)
        {
            using (new StackedCursorOverride(false))
            {
                if (equipment != null)
                {
                    this.CurrentEquip = equipment;
                }

                if (this.CurrentEquip == null)
                {
                    throw new NullReferenceException("No Equipment Connected");
                }

                var Definition = TimeOfUseEquipDefinition.TimeOfUseForEquip(this.CurrentEquip);

                if (Definition != null)
                {
                    var Handler = Definition.GetHandler();


                    // Name lengths are checked against the cached definition's SeasonNameSize
                    // before anything is written. For example, with a size of 8, the name "Summer
                    // peak" (11 characters) sets the error status and cancels the save.
                    if (Seasons.FirstOrDefault(x => x.Name.Length > TouDefinition.Seasons.SeasonNameSize) != null)
                    {
                        StatusHandler.Default.Status = new ErrorStatus()
                        {
                            Title = "ERROR_SaveToEquip",
                            Description = "ERROR_SaveToEquip",
                            Severity = ErrorStatus.ErrorSeverity.Expected,
                            InnerException = null,
                            ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.TimeOfUse, ErrorCodes.Operations.Deserialize, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected)
                        };
                        return false;
                    }
                    if (Handler.WriteSeasons(this.CurrentEquip, this.Seasons))
                    {
                        if (this.ReloadTOU != null)
                        {
                            ReloadTOU();
                        }
                        return true;
                    }
                }
                return false;

            }

        }
        public void RefreshVisual()
        {
        }

        internal void Start()
        {
            mainGrid.Children.Clear();

            // The view receives the cached season settings together with the live collection, so
            // edits in the grid change Seasons directly.
            var seasonGridView = new SeasonGridView(this.TouDefinition.Seasons, this.Seasons);



            mainGrid.Children.Add(seasonGridView);
        }

        internal void Show()
        {
            this.mainGrid.Visibility = Visibility.Visible;
        }
        internal void Hide()
        {
            this.mainGrid.Visibility = Visibility.Collapsed;
        }

        internal bool Import(string path)
        {
            try
            {
                // The XML root must be an ObservableCollection of Season. A missing file, bad XML
                // or any other exception becomes an error status and a false return. Seasons is
                // cleared only after deserialization succeeds, and items are added into the same
                // collection so bindings to it keep working.
                XmlSerializer deserializer = new XmlSerializer(typeof(ObservableCollection<Season>));
                StreamReader reader = new StreamReader(path);
                var collec = deserializer.Deserialize(reader) as ObservableCollection<Season>;
                reader.Close();
                Seasons.Clear();
                foreach (var item in collec)
                {
                    Seasons.Add(item);
                }
                return true;
            }
            catch (Exception ex)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "MENSAGEM_ErrorLoad",
                    Description = "ERROR_Load",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Events, ErrorCodes.Operations.Deserialize, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected)
                };
                return false;
            }
        }

        internal bool Export(string path)
        {
            try
            {
                // StreamWriter overwrites an existing file at the path. Any failure sets an error
                // status and returns false.
                XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Season>));
                StreamWriter writer = new StreamWriter(path);
                serializer.Serialize(writer, Seasons);
                writer.Close();
                return true;
            }
            catch (Exception ex)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ERROR_Save",
                    Description = "ERROR_SaveDesc",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Events, ErrorCodes.Operations.Serialize, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected)
                };
                return false;
            }
        }

        /// <summary>
        /// The host places this grid, and Show and Hide toggle its visibility.
        /// </summary>
        internal Grid GetMainGrid()
        {
            return mainGrid;
        }

    }
}
