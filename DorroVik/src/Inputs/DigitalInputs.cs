/*
 * Models digital inputs loaded from XML, where each input names the meter registers for its state,
 * counter, preset and enable settings, and reads the counter from the meter on demand. Equip is
 * not serialized and must be assigned after loading, before IntegerCounter or CounterResetAction
 * is used. Counter reads invalidate the register before reading it. Timeouts and null references
 * become status messages and null results rather than exceptions. UpdateCounter raises a change
 * notification so bound views read the counter again.
 */
using DorroVik.Core;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using static DorroVik.StatusServices.ErrorCodes;

namespace DorroVik.Inputs
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class DigitalInputs
    {
        public List<Input> Inputs { get; set; }
    }

    /// <summary>
    /// XmlInclude lets the Inputs list in the XML hold BravazoInput elements.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [XmlInclude(typeof(BravazoInput))]
    public class Input : INotifyPropertyChanged
    {
        [XmlIgnore()]
        public Meter Equip { get; set; }
        /// <summary>
        /// Nome que aparece na view
        /// </summary>
        public string LocalizedName { get; set; }
        /// <summary>
        /// Not serialized; it looks up LocalizedName in the localization table on every read.
        /// </summary>
        [XmlIgnore()]
        public string NomeLocalizado
        {
            get
            {
                return Utils.StringLocalizavel(LocalizedName);
            }
        }
        string state;
        /// <summary>
        /// Binding no XML
        /// </summary>
        public string StateBinding
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }
        string counter;
        /// <summary>
        /// Binding no XML
        /// </summary>
        public string CounterBinding
        {
            get
            {
                return counter;
            }
            set
            {
                counter = value;
            }
        }
        /// <summary>
        /// Returns 0 when no counter register is named, the register's Value after Invalidate, or
        /// null when the read throws. Every exception is caught: timeouts and null references also
        /// set a status, and any other exception just yields null.
        /// </summary>
        [XmlIgnore()]
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public virtual int? IntegerCounter
        {
            get
            {
                int? k;
                if (CounterBinding != null)
                    try
                    {
                            Equip.Registers[CounterBinding].Invalidate();
                            k = Equip.Registers[CounterBinding].Value;
                    }
                    catch (Exception exc)
                    {
                        if (exc is TimeoutException)
                        {
                            ErrorStatus error = new ErrorStatus();
                            var err = ErrorCodes.Error.ErroModbus;
                            Modules modulo = Modules.Outputs;
                            Operations operation = Operations.ReadFromEquip;
                            ErrorStatus.ErrorSeverity nivel = ErrorStatus.ErrorSeverity.Expected;

                            error.ErrorCode = ErrorStatus.GetErrorCode(modulo, operation, err, nivel);
                            Utils.ShowErrorModbus(exc, error);
                        }
                        else if (exc is NullReferenceException)
                        {
                            StatusHandler.Default.Status = new ErrorStatus
                            {
                                Title = "ERROR_TimeoutExeception",
                                Description = "MENSAGEM_Timeout",
                                InnerException = exc,
                                Severity = ErrorStatus.ErrorSeverity.Expected,
                                ErrorCode = ErrorStatus.GetErrorCode(Modules.Outputs,Operations.ReadFromEquip, ErrorCodes.Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
                            };
                        }
                        k = null;
                    }
                else
                {
                    // A missing binding counts as a zero count, not as a failure.
                    return 0;
                }
                return k;
            }
        }

        public string Multiplier { get; set; }

        public string Measure { get; set; }

        public string PresetBinding { get; set; }
        public string IsEnabledBinding { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bindings respond by reading IntegerCounter again, and each read invalidates and reads
        /// the register again, so this call is how a counter display gets refreshed.
        /// </summary>
        public void UpdateCounter()
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs("IntegerCounter"));
        }

        /// <summary>
        /// Public so subclasses and callers can raise notifications with any sender; nothing
        /// happens when no handler is attached.
        /// </summary>
        public void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender,e);
        }
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class BravazoInput : Input
    {
        bool _isPresetActivated;
        [XmlIgnore()]
        public int PresetValue { get; set; }
        [XmlIgnore()]
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public bool IsPresetActivated
        {
            get
            {
                return _isPresetActivated;
            }
            // Raises the notification on every set, even when the value is unchanged.
            set
            {
                _isPresetActivated = value;
                OnPropertyChanged(this, new PropertyChangedEventArgs("IsPresetActivated"));
            }
        }
        public string CounterResetCoil { get; set; }
        /// <summary>
        /// Writes 1 to the reset register after invalidating it. A timeout is reported as an
        /// Outputs write error and a null reference as a timeout status. Any other exception is
        /// swallowed without a status.
        /// </summary>
        public void CounterResetAction()
        {
            try
            {
                Equip.Registers[CounterResetCoil].Invalidate();
                Equip.Registers[CounterResetCoil].Value = 1;
            }
            catch (Exception exc)
            {
                if (exc is TimeoutException)
                {
                    ErrorStatus error = new ErrorStatus();
                    var err = ErrorCodes.Error.ErroModbus;
                    Modules modulo = Modules.Outputs;
                    Operations operation = Operations.WriteToEquip;
                    ErrorStatus.ErrorSeverity nivel = ErrorStatus.ErrorSeverity.Expected;

                    error.ErrorCode = ErrorStatus.GetErrorCode(modulo, operation, err, nivel);
                    Utils.ShowErrorModbus(exc, error);
                }
                else if (exc is NullReferenceException)
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_TimeoutExeception",
                        Description = "MENSAGEM_Timeout",
                        InnerException = exc,
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        ErrorCode = ErrorStatus.GetErrorCode(Modules.Outputs, Operations.ReadFromEquip, ErrorCodes.Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
            }
        }

        /// <summary>
        /// Follows the base getter's contract, but reads the register through its float conversion
        /// and rounds with Convert.ToInt32, which rounds halves to the even integer: 6.5 gives 6,
        /// 7.5 gives 8 and 7.4 gives 7. NaN or a value outside Int32 range throws
        /// OverflowException, which the catch turns into null with no status.
        /// </summary>
        public override int? IntegerCounter
        {
            get
            {
                if (CounterBinding == null)
                {
                    return 0;
                }
                try
                {
                    Equip.Registers[CounterBinding].Invalidate();
                    return Convert.ToInt32((float)Equip.Registers[CounterBinding]);
                }
                catch (Exception exc)
                {
                    if (exc is TimeoutException)
                    {
                        ErrorStatus error = new ErrorStatus();
                        error.ErrorCode = ErrorStatus.GetErrorCode(Modules.Outputs, Operations.ReadFromEquip, ErrorCodes.Error.ErroModbus, ErrorStatus.ErrorSeverity.Expected);
                        Utils.ShowErrorModbus(exc, error);
                    }
                    else if (exc is NullReferenceException)
                    {
                        StatusHandler.Default.Status = new ErrorStatus
                        {
                            Title = "ERROR_TimeoutExeception",
                            Description = "MENSAGEM_Timeout",
                            InnerException = exc,
                            Severity = ErrorStatus.ErrorSeverity.Expected,
                            ErrorCode = ErrorStatus.GetErrorCode(Modules.Outputs, Operations.ReadFromEquip, ErrorCodes.Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
                        };
                    }
                    return null;
                }
            }
        }
    }
}
