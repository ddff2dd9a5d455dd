/*
 * Hosts the closure editor for one meter inside a grid and moves its closure data between that
 * editor, files and the device. Start must run first, because it looks up the meter's
 * ClosureDefinition, builds the matching IClosureControl into the grid and sets which sections it
 * shows, and Import, Export and SaveToEquip all read the control it creates. IsEnabled is the
 * shared switch. It drives the control's Visibility through a one-way binding, is taken from the
 * data on Import and LoadFromEquip, and is written into the data on Export and SaveToEquip. Device
 * work goes through the handler that the target meter's definition supplies.
 */
using DorroVik.Closure.Data;
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.StatusServices;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DorroVik.Closure
{
    public class ClosureUI : DependencyObject
    {
        /// <summary>
        /// Default target for the device operations when they are called without a meter; only the
        /// constructor sets it.
        /// </summary>
        private Meter CurrentEquip;

        /// <summary>
        /// Created once in the constructor and kept for the object's lifetime. Start only replaces
        /// its children, so a host that placed the grid obtained from GetMainGrid keeps showing the
        /// current control.
        /// </summary>
        private Grid mainGrid;

        /// <summary>
        /// Null until Start runs with a meter. Import catches the resulting exception and reports a
        /// load error, while Export and SaveToEquip read this field outside any try.
        /// </summary>
        private IClosureControl control;
        private ClosureDefinition Definition;

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so data exported or saved before any toggle change is marked enabled.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(ClosureUI), new PropertyMetadata(true, IsEnabledChanged));

        private static void IsEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        internal Grid GetMainGrid()
        {
            return mainGrid;
        }

        /// <summary>
        /// Both return false until Start has found a definition, and they stay false for a meter
        /// that has none.
        /// </summary>
        public bool HasManual { get { return Definition != null && Definition.HasManual; } }
        public bool HasDisable { get { return Definition != null && Definition.HasDisable; } }

        public ClosureUI(Meter e)
        {
            mainGrid = new Grid();
            CurrentEquip = e;
        }

        public void Start()
        {
            mainGrid.Children.Clear();

            // Without a meter the grid is left empty and control keeps whatever an earlier Start
            // built, which is null on the first call.
            if (CurrentEquip != null)
            {
                Definition = ClosureDefinition.ClosureDefinitionForEquip(CurrentEquip);
                // IMST500 handlers get ClosureVELLENOControl. Every other type, or no definition,
                // gets ClosureControl.
                control = Definition != null && Definition.HandlerType == HandlerTypes.IMST500 ? (IClosureControl)new ClosureVELLENOControl() : (IClosureControl)new ClosureControl();

                (control as UserControl).SetBinding(UserControl.VisibilityProperty, new System.Windows.Data.Binding() { Source = this, Path = new PropertyPath(ClosureUI.IsEnabledProperty), Mode = System.Windows.Data.BindingMode.OneWay, Converter = Utils.cvtBooleanToVisibility });
                mainGrid.Children.Add(control as UserControl);

                // Without a definition the four Show flags keep the control's own defaults.
                if (Definition != null)
                {
                    control.ShowDay = Definition.HasDay;
                    control.ShowGeneral = Definition.HasGeneral;
                    control.ShowMonthly = Definition.HasMonthly;
                    control.ShowTime = Definition.HasTime;
                }
            }
        }

        public bool Import(string FilePath)
        {
            try
            {
                // Loading and the IsEnabled copy both sit inside the try, so a missing control, a
                // bad file or a parse failure all end in the error status and a false result
                // instead of an exception.
                control.ClosureData = ClosureData.LoadFromFile(FilePath);
                this.IsEnabled = control.ClosureData.IsEnabled;

                return true;
            }
            catch (Exception Ex)
            {
                StatusHandler.Default.Status = new ErrorStatus()
                {
                    Title = "MENSAGEM_ErrorLoad",
                    Description = "ERROR_Load",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = Ex,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Closures, ErrorCodes.Operations.Deserialize, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected)
                };
                Console.WriteLine("Closure import error: {0}", Ex);
                return false;
            }
        }

        public bool Export(string FilePath)
        {
            ClosureData data = control.ClosureData;
            // The current toggle is written into the data before saving, so the file records it.
            data.IsEnabled = IsEnabled;

            try
            {
                data.Save(FilePath);
                return true;
            }
            catch (Exception Ex)
            {
                StatusHandler.Default.Status = new ErrorStatus()
                {
                    Title = "ERROR_Save",
                    Description = "ERROR_SaveDesc",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = Ex,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Closures, ErrorCodes.Operations.Serialize, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected)
                };
                Console.WriteLine("Closure export error: {0}", Ex);
                return false;
            }
        }

        public bool SaveToEquip(Meter e = null)
        {
            if (e == null) e = CurrentEquip;

            // The definition is looked up again for the target meter instead of reusing the one
            // from Start, so a different meter passed in gets its own handler.
            ClosureDefinition Def = ClosureDefinition.ClosureDefinitionForEquip(e);
            if (Def != null)
            {
                IClosureHandler Handler = Def.GetHandler();
                ClosureData Data = control.ClosureData;

                if (Data != null)
                {
                    Data.IsEnabled = IsEnabled;

                    // A false result from Write falls through to return false without posting a
                    // status here; only missing data posts an error.
                    if (Handler.Write(e, Data))
                        return true;
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_SaveToEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = null,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Closures,
                          ErrorCodes.Operations.WriteToEquip,
                          ErrorCodes.Error.InvalidOperation,
                          ErrorStatus.ErrorSeverity.Expected)
                    };
                }
            }

            return false;
        }

        public bool LoadFromEquip(Meter e = null)
        {
            if (e == null) e = CurrentEquip;

            ClosureDefinition Def = ClosureDefinition.ClosureDefinitionForEquip(e);
            if (Def != null)
            {
                IClosureHandler Handler = Def.GetHandler();
                // Read receives a fresh object whose Days list starts empty.
                ClosureData Data = new ClosureData() { Days = new System.Collections.Generic.List<ClosureData.ClosureDataDay>() };

                // Only a successful read replaces the control's data and IsEnabled; on failure the
                // editor keeps what it already showed.
                if (Handler.Read(e, Data))
                {
                    IsEnabled = Data.IsEnabled;
                    control.ClosureData = Data;
                    return true;
                }
            }

            return false;
        }

        public bool PerformClose(Meter e = null)
        {
            if (e == null) e = CurrentEquip;

            ClosureDefinition Def = ClosureDefinition.ClosureDefinitionForEquip(e);
            if (Def != null)
            {
                IClosureHandler Handler = Def.GetHandler();

                // A meter with no definition returns false without reaching any handler.
                if (Handler.PerformClosure(e))
                    return true;
            }

            return false;
        }

        internal void Show()
        {
            mainGrid.Visibility = Visibility.Visible;
        }

        internal void Hide()
        {
            // Hidden keeps the grid's layout space, unlike Collapsed.
            mainGrid.Visibility = Visibility.Hidden;
        }
    }
}
