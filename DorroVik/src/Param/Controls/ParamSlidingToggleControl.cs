/*
 * Binds a sliding toggle button to one register. It writes the register either right away, when a
 * DoNotCommitResultRule is in RuleList, or through CommitRegister, which the button can call
 * itself through UpdateSourceHandler. When Timeout is set, the commit is followed by repeated
 * re-reads of the register until a read succeeds or the deadline passes. The outcome sets a
 * success or error status depending on whether the read-back state matches the toggle. UpdateParam
 * marks the header of the parent tab as checked.
 */
using PnPAL;
using DorroVik;
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.Param.Regras;
using DorroVik.StatusServices;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    public class ParamSlidingToggleControl : ParamControl
    {
        /// <summary>
        /// The confirmation texts are passed to the button, one for turning on and one for turning
        /// off.
        /// </summary>
        public class ConfirmationMessage
        {
            public string ToggleOn { get; set; }
            public string ToggleOff { get; set; }
        }

        /// <summary>
        /// Milliseconds bounds the re-read retries after a commit, and the two messages fill the
        /// warning status shown while waiting.
        /// </summary>
        public class TimeoutControl
        {            
            public int Milliseconds { get; set; }
            public string WaitMessage { get; set; }
            public string WaitMessageDescription { get; set; }
        }

        [XmlIgnore]
        override public Control Control { get; set; }

        /// <summary>
        /// Confirmation information that should be seen 
        /// before the toggle changes.
        /// </summary>
        public ConfirmationMessage Message { get; set; }
        public TimeoutControl Timeout { get; set; }

        override public event EventHandler ParameterValueChanged;

        override public void BuildControl(DorroVik.Core.Meter e)
        {
            UpdateSourceTrigger updateMode = System.Windows.Data.UpdateSourceTrigger.Explicit;
            // RuleList must not be null. Any DoNotCommitResultRule in it switches the binding to
            // write on every property change.
            if (RuleList.FirstOrDefault(x => x is DoNotCommitResultRule) != null)
                updateMode = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;

            // Pointing UpdateSourceHandler at CommitRegister lets the button start the full commit
            // and verify sequence itself.
            Control = new BindSlidingToggleButton(e.Registers[BindingName], updateMode, Message) {
                UpdateSourceHandler = this.CommitRegister, Height = 18
            };

            (Control as BindSlidingToggleButton).Click += ParamSlidingToggleControl_Click;

            (Control as BindSlidingToggleButton).UpdateParam = () =>
            {
                (ParentVisualTab.Header as HeaderGrid).IsChecked = true;
            };            
        }

        private void ParamSlidingToggleControl_Click(object sender, RoutedEventArgs e)
        {
            this.ParameterValueChanged?.Invoke(sender, e);
        }

        override public void CommitRegister()
        {
            try
            {
                // If the base commit throws, the outer catch sets the generic error status and
                // swallows the exception, so the Timeout sequence is skipped.
                base.CommitRegister();
                if (Timeout != null)
                {
                    // When WaitMessageDescription is null, WaitMessage is used as the description
                    // too.
                    StatusHandler.Default.Status = new WarningStatus() { Title = Timeout.WaitMessage, Description = Timeout.WaitMessageDescription ?? Timeout.WaitMessage };
                    // Antes de realizar o cálculo do CRC, acontece uma quantidade indeterminada de processamento. 
                    // Portanto, estamos por hora a forçar uma quantidade vária de tempo de carregamento.
                    // Este problema afeta a parametrização, e acontece em versões anteriores da App igualmente.
                    Utils.SetCursor(Utils.Ponteiro.Arrow); // Wait ou AppStarting deixavam mais progresstive, mas aparentes bugs no runtime do .Net podem fazer o cursor nao atualizar e aparecer como Wait para sempre.
                    using (new StackedCursorOverride(false))
                    {
                        DateTime dtInit = DateTime.UtcNow;
                        bool flowControl = true;
                        // The toggle state right after the commit is taken as the expected value
                        // for the check after re-reading.
                        bool currentCondition = (Control as BindSlidingToggleButton).IsChecked.Value;

                        // Each pass invalidates and re-reads the register. The first pass without
                        // a PnPALException ends the loop. Any other exception leaves the loop and
                        // reaches the outer catch.
                        do
                        {
                            try
                            {
                                this.InvalidateTarget();
                                this.UpdateTarget();
                                flowControl = false;

                                // After UpdateTarget the toggle shows what the register holds, so
                                // a difference from the captured state means the written value did
                                // not stick.
                                if (currentCondition == (Control as BindSlidingToggleButton).IsChecked.Value)
                                    StatusHandler.Default.Status = new SuccessStatus() { Title = "PARAM_SalvoSucesso", Description = "PARAM_SalvoSucesso_Desc" };
                                else
                                    StatusHandler.Default.Status = new ErrorStatus() { ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.ErroModbus, ErrorStatus.ErrorSeverity.Expected), Title = "EXCEPTION_ErroParametrizacao", Description = "EXCEPTION_ErroParametrizacao" };
                            }
                            catch (PnPALException PnPEx)
                            {
                                // The deadline is measured from the start time. With Milliseconds
                                // = 5000 and a start at t, a failed read before t + 5000 ms
                                // retries at once with no pause. The first failure after that
                                // stops the loop and shows the Modbus error.
                                DateTime dt = dtInit.AddMilliseconds(Timeout.Milliseconds);
                                if (dt < DateTime.UtcNow)
                                {
                                    flowControl = false;
                                    var errorStatus = new ErrorStatus() { ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.ErroModbus, ErrorStatus.ErrorSeverity.Expected) };
                                    Utils.ShowErrorModbus(PnPEx, errorStatus);
                                }
                            }
                        } while (flowControl);
                    }
                            
                }
            }
            catch
            {
                // Every exception from the block above ends here, so callers of CommitRegister
                // never see it.
                StatusHandler.Default.Status = new ErrorStatus() { ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.ErroModbus, ErrorStatus.ErrorSeverity.Expected), Title = "EXCEPTION_ErroParametrizacao", Description = "EXCEPTION_ErroParametrizacao" };
            }

            
        }
    }
}
