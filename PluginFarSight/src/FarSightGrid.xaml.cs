/*
 * Mirrors a remote meter's display and keypad inside a WPF grid. Initialize looks up the equipment
 * definition for VirtualEquipment, draws its background image and one button per key, and starts a
 * 250 ms timer. On each tick a background worker reads the screen and cursor registers, unless the
 * previous read is still running, and the completion handler draws the text into displayElement
 * and the cursor onto canvasCursor. Key presses are mapped to ActionKeys, combined into a bit
 * value and written to the keyboard register on a second worker, with a long press adding
 * HoldValue. More than five failed reads in a row call Terminate and raise SignalDisconnection.
 */
using PluginFarSight.Properties;
using DorroVik;
using DorroVik.Core;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PluginFarSight
{
    // Contêiner visual necessário para a visualização
    public partial class FarSightGrid : Grid, INotifyPropertyChanged
    {
        private Visibility _showClientBar;
        private Visibility _showSupportBar;
        private string _clientCode;
        private string _supportConnectedEquipmentString;
        private bool _hasExternalConnection;
        /// <summary>
        /// Background image currently in grdFarSight, kept so CreateBackground can remove it before
        /// adding a replacement.
        /// </summary>
        private Image _img;

        public Meter VirtualEquipment { get; set; }
        public FarSightEquipmentBase FarsightDefinition { get; set; }

        /// <summary>
        /// Drives display polling; its interval is set in the constructor, but it starts only when
        /// Initialize finds a definition.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Buttons made by CreateButtons, kept so a later call can remove them from grdFarSight
        /// first.
        /// </summary>
        private readonly List<Button> _btns = new List<Button>();

        /// <summary>
        /// Mapped keys held down, in the order pressed; KeyDown adds to it, and KeyUp removes the
        /// released key or clears it after a hold.
        /// </summary>
        private readonly List<ActionKey> _keysPressed = new List<ActionKey>();
        /// <summary>
        /// Count of screen reads that failed in a row; it is written on the worker thread and
        /// checked in bw_screen_RunWorkerCompleted.
        /// </summary>
        private int errorsInSequence = 0;
        /// <summary>
        /// Time of the most recent new key press, used to measure a hold; null when no hold is
        /// being timed.
        /// </summary>
        private DateTime? _pressTime = null;
        /// <summary>
        /// Set once a hold value has been sent, so the matching KeyUp only resets state and sends
        /// nothing more.
        /// </summary>
        private bool _didHold = false;

        /// <summary>
        /// Initialize wires bw_keyboard to write key values and bw_screen to read the display.
        /// </summary>
        BackgroundWorker bw_keyboard = new BackgroundWorker();
        BackgroundWorker bw_screen = new BackgroundWorker();
        BackgroundWorker bw_cursor = new BackgroundWorker();

        public Visibility ShowClientBar
        {
            get { return _showClientBar; }
            set
            {
                // PropertyChanged is raised only when the value really changes, so setting the
                // same value twice doesn't refresh the bindings.
                if (value != _showClientBar)
                {
                    _showClientBar = value;
                    NotifyPropertyChanged("ShowClientBar");
                }
            }
        }

        public Visibility ShowSupportBar
        {
            get { return _showSupportBar; }
            set
            {
                if (value != _showSupportBar)
                {
                    _showSupportBar = value;
                    NotifyPropertyChanged("ShowSupportBar");
                }
            }
        }

        public string ClientCode
        {
            get { return _clientCode; }
            set
            {
                if (value != _clientCode)
                {
                    _clientCode = value;
                    NotifyPropertyChanged("ClientCode");
                }
            }
        }

        public string SupportConnectedEquipmentString
        {
            get { return _supportConnectedEquipmentString; }
            set
            {
                if (value != _supportConnectedEquipmentString)
                {
                    _supportConnectedEquipmentString = value;
                    NotifyPropertyChanged("SupportConnectedEquipmentString");
                }
            }
        }

        public bool HasExternalConnection
        {
            get { return _hasExternalConnection; }
            set
            {
                if (value != _hasExternalConnection)
                {
                    _hasExternalConnection = value;
                    NotifyPropertyChanged("HasExternalConnection");
                }
            }
        }
        /// <summary>
        /// Both bars start collapsed and the grid is focusable so it can receive key events.
        /// </summary>
        public FarSightGrid()
        {
            ShowSupportBar = Visibility.Collapsed;
            ShowClientBar = Visibility.Collapsed;
            Focusable = true;
            HasExternalConnection = false;

            _timer.Interval = new TimeSpan(0, 0, 0, 0, 250); // Tempo de atualização do display do farsight em milisegundos
            _timer.Tick += Timer_Tick;
        }

        internal void Initialize()
        {
            // A null definition is treated as unsupported equipment in the else branch below.
            FarSightEquipmentBase equipmentDefinition = Utils.GetEquipmentDefinition(VirtualEquipment);
            FarsightDefinition = equipmentDefinition;
            // Named XAML elements such as grdFarSight and grdClickEquipment are available only
            // after this call, so it must come before any use of them.
            InitializeComponent();

            if (equipmentDefinition != null)
            {
                _timer.Start();

                CreateBackground(equipmentDefinition);
                CreateButtons(equipmentDefinition);

                // Removing each handler before adding it keeps a single subscription when
                // Initialize runs more than once.
                bw_keyboard.DoWork -= bw_keyboard_DoWork;
                bw_keyboard.DoWork += bw_keyboard_DoWork;
                bw_screen.DoWork -= bw_screen_DoWork;
                bw_screen.DoWork += bw_screen_DoWork;
                bw_screen.RunWorkerCompleted -= bw_screen_RunWorkerCompleted;
                bw_screen.RunWorkerCompleted += bw_screen_RunWorkerCompleted;

                grdFarSight.Focusable = true;
                grdFarSight.Focus();

                grdClickEquipment.Visibility = Visibility.Visible;
                // Keyboard focus sends key events to Grid_KeyDown and Grid_KeyUp without needing a
                // click first.
                Keyboard.Focus(grdFarSight);

                DorroVik.Utils.ClearStatus();
            }
            else
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = Properties.Resources.ERROR_EquipamentoNaoSuportado,
                    Description = Properties.Resources.ERROR_EquipamentoNaoSuportadoDesc
                };

                grdClickEquipment.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Removes any buttons from an earlier call, then places one button per ActionKey at its
        /// X/Y offset from the top-left. It stores the button on the key so DoButtonEffect can
        /// recolor it later.
        /// </summary>
        private void CreateButtons(FarSightEquipmentBase equipmentDefinition)
        {
            foreach (Button item in _btns)
                grdFarSight.Children.Remove(item);
            _btns.Clear();

            foreach (ActionKey item in equipmentDefinition.Keys)
            {
                // Square keys get the rounded-square style; every other shape gets the round
                // style.
                Style newStyle = (item.Shape == KeyShape.Square) ? this.Resources["RoundCorneredSquareStyle"] as Style : this.Resources["RoundStyle"] as Style;
                Button newButton = new Button
                {
                    Style = newStyle,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(item.X, item.Y, 0, 0),
                    Width = item.Width,
                    Height = item.Height,
                    FocusVisualStyle = null
                };

                item.Button = newButton;
                _btns.Add(newButton);
                grdFarSight.Children.Add(newButton);
            }
        }

        /// <summary>
        /// Loads the equipment image from the plugin's component resources, using ImagePath
        /// relative to the assembly root. It then swaps it in for any earlier image.
        /// </summary>
        private void CreateBackground(FarSightEquipmentBase equipmentDefinition)
        {
            Image newImg = new Image
            {
                Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/PluginFarSight;component/" + equipmentDefinition.ImagePath)),
                Width = equipmentDefinition.EquipmentWidth,
                Height = equipmentDefinition.EquipmentHeight
            };

            // Equipment without a blue display keeps the backgrounds defined in XAML.
            if (equipmentDefinition.HasBlueDisplay)
            {
                displayBackgroundGrd.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#2100ff");
                displayElement.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#2100ff");
            }

            if (_img != null)
                grdFarSight.Children.Remove(_img);
            _img = newImg;
            grdFarSight.Children.Add(_img);
        }

        internal void Terminate()
        {
            _timer.Stop();
            // The null check covers Terminate being called before InitializeComponent has created
            // the named elements.
            if (grdClickEquipment != null)
            {
                grdClickEquipment.Visibility = Visibility.Hidden;
            }
            if (HasExternalConnection)
            {
                HasExternalConnection = false;
            }
            ShowSupportBar = Visibility.Collapsed;
            ShowClientBar = Visibility.Collapsed;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Exceptions from starting a read are discarded, so the timer keeps ticking and the
            // next tick tries again.
            try
            {
                UpdateDisplay();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Also makes the client bar visible; Button_Click copies the code shown there.
        /// </summary>
        internal void SetClientCode(string code)
        {
            ShowClientBar = Visibility.Visible;
            ClientCode = code;
        }

        /// <summary>
        /// Runs on the worker thread with the argument array [Meter, definition] built by
        /// UpdateDisplay. It decodes each screen register into CharactersPerRegister characters in
        /// reversed order and joins them into newline-separated lines of CharactersPerLine
        /// characters.
        /// </summary>
        internal void bw_screen_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] arg = e.Argument as object[];
            if (arg != null)
            {
                Meter virtualEquipment = arg[0] as Meter;
                FarSightEquipmentBase equipment = arg[1] as FarSightEquipmentBase;
                int cursorPosition = -1;

                string screenString = string.Empty;
                try
                {
                    if (virtualEquipment != null)
                    {
                        string line = string.Empty;
                        if (equipment != null)
                        {
                            // The screen registers and the optional cursor register are gathered
                            // into one list so LoadRegisters reads them all in a single call.
                            List<PnPAL.Register.RegisterBase> registerList = virtualEquipment.Protocol.GetRegisters(equipment.ScreenStartingRegister, equipment.ScreenRegisterAmount).ToList();
                            var cursorReg = equipment.CursorRegister != null ? virtualEquipment.Protocol.Registers[equipment.CursorRegister] : null;
                            if (cursorReg != null)
                                registerList.Add(cursorReg);
                            virtualEquipment.Protocol.LoadRegisters(registerList);

                            // Registers are fetched again after loading so their values can be
                            // read.
                            PnPAL.Register.RegisterBase[] screenRegisters = virtualEquipment.Protocol.GetRegisters(equipment.ScreenStartingRegister, equipment.ScreenRegisterAmount);

                            for (int i = 0; i < equipment.ScreenRegisterAmount; i++)
                            {
                                char[] rawChars = PnPAL.DataConversionHub.HexToString(screenRegisters[i].Value, equipment.CharactersPerRegister).ToCharArray();
                                Array.Reverse(rawChars);
                                line += new string(rawChars);
                                // A line is closed once its length is a multiple of
                                // CharactersPerLine; for example, 4 characters per register and 16
                                // per line closes a line after every 4 registers. Characters still
                                // in line after the loop are not added.
                                if (line.Length % equipment.CharactersPerLine == 0)
                                {
                                    screenString += line + "\n";
                                    line = string.Empty;
                                }
                            }
                            if (cursorReg != null)
                                cursorPosition = cursorReg.Value.Value;
                        }
                        // Remove drops the trailing newline; an empty screenString makes
                        // Remove(-1) throw, which is caught and counted as a failed read.
                        e.Result = new FarsightScreenResult(screenString.Remove(screenString.Length - 1), cursorPosition);
                        // Only a successful read resets the failure count, so errorsInSequence
                        // counts consecutive failures.
                        errorsInSequence = 0;
                    }
                }
                catch
                {
                    errorsInSequence++;
                    // A null result makes the completion handler skip drawing.
                    e.Result = null;
                }
            }
        }
        internal event EventHandler SignalDisconnection;

        /// <summary>
        /// Runs on the thread that started the worker. It checks the failure count first, so after
        /// a sixth failure in a row nothing is drawn, the grid is terminated and disconnection is
        /// signaled.
        /// </summary>
        private void bw_screen_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (errorsInSequence > 5)
            {
                Terminate();
                SignalDisconnection(sender, e);
            }
            else if (e.Error == null && e.Result != null && e.Result is FarsightScreenResult)
            {
                FarsightScreenResult result = e.Result as FarsightScreenResult;
                // GetCharacters returns one array of font characters per line; each entry becomes
                // one child of displayElement.
                FontCharacter[][] font = FarsightDefinition.Font.GetCharacters(result.ScreenString);
                displayElement.Children.Clear();

                // Cell size is the display size divided by the character grid; for example, a
                // DisplayWidth of 320 with 16 characters per line gives 20 per cell, minus each
                // character's left and right margins.
                double wDispl = (double)FarsightDefinition.DisplayWidth / FarsightDefinition.CharactersPerLine;
                double hDispl = (double)FarsightDefinition.DisplayHeight / FarsightDefinition.LineCount;
                for (int i = 0; i < font.GetLength(0); i++)
                {
                    for (int j = 0; j < font[i].Length; j++)
                    {
                        if (font[i][j] != null)
                        {
                            FrameworkElement ch = font[i][j].BuildCharacter();
                            ch.Width = wDispl - ch.Margin.Left - ch.Margin.Right;
                            ch.Height = hDispl - ch.Margin.Top - ch.Margin.Bottom;
                            displayElement.Children.Add(ch);
                        }
                        else
                        {
                            // An empty Grid stands in for a null character so later characters
                            // keep their place in the child order.
                            displayElement.Children.Add(new Grid());
                        }
                    }
                }

                // The cursor canvas is cleared on every result, and a cursor is drawn only when
                // the definition has a cursor register (position not -1).
                canvasCursor.Children.Clear();
                if (result.CursorPosition != -1)
                {
                    CursorCharacter cursor = FarsightDefinition.Font.GetCursor();
                    canvasCursor.Children.Add(cursor.BuildCursor(result.CursorPosition, FarsightDefinition));
                }
            }
        }

        private void UpdateDisplay()
        {
            // Skipping while a read is busy keeps reads from overlapping; slow reads simply drop
            // ticks.
            if (!bw_screen.IsBusy)
                bw_screen.RunWorkerAsync(new object[]
                {
                    VirtualEquipment, FarsightDefinition
                });
        }

        #region Keyboard
        /// <summary>
        /// Set to 20 when a mapped key is pressed while an external connection is active.
        /// </summary>
        internal int KeyBoardInvalidUse { get; set; } = 0;
        internal void SetConnectedMessage(bool isKeyboard)
        {
            // The keyboard-used warning replaces the plain external-connection notice once local
            // keys are tried during such a connection.
            if (isKeyboard)
                lblConnected.Content = Properties.Resources.ERROR_ConexaoTecladoUsado;
            else
                lblConnected.Content = Properties.Resources.LABEL_HasExternalConnection;
        }

        /// <summary>
        /// The first KeyDown of a mapped key highlights it, records it and restarts the hold timer.
        /// Repeated KeyDowns for a key already held check whether HoldTime has passed. Unmapped
        /// keys only hide the click overlay.
        /// </summary>
        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            grdClickEquipment.Visibility = Visibility.Hidden;
            if (FarsightDefinition == null)
                return;
            var currentKey = FarsightDefinition.Keys.FirstOrDefault(x => x.KeyboardShortcut == e.Key);
            // Verifica se existe local/control na mesma sessão
            if (HasExternalConnection && currentKey != null)
            {
                // While another session controls the equipment, mapped keys only show the warning
                // and nothing is sent.
                SetConnectedMessage(true);
                KeyBoardInvalidUse = 20;
            }
            else if (currentKey != null && !_keysPressed.Contains(currentKey))
            {
                _pressTime = DateTime.Now;
                DoButtonEffect(currentKey, false, false);
                _keysPressed.Add(currentKey);
            }
            else if (_keysPressed.Contains(currentKey) && !_didHold && _pressTime.HasValue)
            {
                // Example: with a HoldValue of 0x100 and keys 0x01 and 0x04 held past HoldTime,
                // regValue becomes 0x105.
                int regValue = 0;
                TimeSpan difference = DateTime.Now.Subtract(_pressTime.Value);
                // HoldTime is compared in seconds from the most recent new key press.
                if (difference.TotalSeconds > FarsightDefinition.HoldTime)
                {
                    regValue = FarsightDefinition.HoldValue;
                    _keysPressed.ForEach(x => regValue |= x.KeyValue);
                    _keysPressed.ForEach(x => DoButtonEffect(x, false, true));

                    _didHold = true;
                    _pressTime = null;
                    // If the keyboard worker is busy, the hold value is dropped, but _didHold
                    // stays set, so the release still sends nothing.
                    if (!bw_keyboard.IsBusy)
                        bw_keyboard.RunWorkerAsync(new object[]
                        {
                            VirtualEquipment, regValue
                        });
                }
            }
            // Every key is marked handled, mapped or not, so none routes further up the tree.
            e.Handled = true;
        }

        /// <summary>
        /// A click hides the overlay and takes focus so later key presses reach this grid.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            grdClickEquipment.Visibility = Visibility.Hidden;
            Focus();
        }

        /// <summary>
        /// Writes the value from arg[1] to the definition's keyboard register, calling Invalidate
        /// on the register first; any exception is discarded, so a failed write has no visible
        /// effect.
        /// </summary>
        private void bw_keyboard_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] arg = e.Argument as object[];

            try
            {
                Meter virtualEquipment = arg[0] as Meter;
                if (virtualEquipment != null)
                {
                    virtualEquipment.Registers[FarsightDefinition.KeyboardRegister].Invalidate();
                    virtualEquipment.Registers[FarsightDefinition.KeyboardRegister].Value = (int)arg[1];
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// After a hold, KeyUp only resets the hold state. Otherwise it ORs the released key's
        /// value with the values of mapped keys still down and clears their highlights. It sends
        /// the result when any bit falls in BitSetMask; for example, releasing 0x02 while 0x08 is
        /// down sends 0x0A when the mask is 0x0F.
        /// </summary>
        private void Grid_KeyUp(object sender, KeyEventArgs e)
        {
            if (VirtualEquipment != null && FarsightDefinition != null)
            {
                int bitSet = 0;
                if (_didHold)
                {
                    _keysPressed.Clear();
                    _pressTime = null;
                    _didHold = false;
                    return;
                }

                foreach (ActionKey item in FarsightDefinition.Keys)
                {
                    // The released key counts through e.Key because it is already up; IsKeyDown
                    // adds keys still held as part of a combination.
                    if (e.Key == item.KeyboardShortcut || Keyboard.IsKeyDown(item.KeyboardShortcut))
                    {
                        bitSet |= item.KeyValue;
                        if (item.Button != null)
                            DoButtonEffect(item, false, true);
                    }
                }

                if ((bitSet & FarsightDefinition.BitSetMask) != 0)
                {
                    var currentKey = FarsightDefinition.Keys.FirstOrDefault(x => x.KeyboardShortcut == e.Key);
                    if (currentKey != null)
                    {
                        DoButtonEffect(currentKey, false, true);
                        // Only the released key leaves _keysPressed; keys still held stay
                        // recorded.
                        _keysPressed.Remove(currentKey);
                        _pressTime = null;

                        if (!bw_keyboard.IsBusy)
                            bw_keyboard.RunWorkerAsync(new object[]
                            {
                                VirtualEquipment, bitSet
                            });
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// With resetColor the background is cleared so the style's own look returns; otherwise a
        /// radial gradient is applied, yellow when requested. It needs key.Button, which
        /// CreateButtons sets, and a null key is ignored.
        /// </summary>
        internal void DoButtonEffect(ActionKey key, bool useYellow, bool resetColor)
        {
            if (key != null)
            {
                if (resetColor)
                {
                    key.Button.Background = null;
                }
                else
                {
                    key.Button.Background = Resources[useYellow ? "RadialGradientYellow" : "RadialGradient"] as System.Windows.Media.Brush;
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// While the flag is true, Grid_KeyDown refuses key input for mapped keys.
        /// </summary>
        internal void SignalExternalConnection(bool connected)
        {
            HasExternalConnection = connected;
        }

        internal void StartSupportMode()
        {
            ShowSupportBar = Visibility.Visible;
            // Needs VirtualEquipment to be set, because its EquipmentName is read here.
            SupportConnectedEquipmentString = $"{Properties.Resources.SUPPORT_ConectadoAoEquipamento}: {VirtualEquipment.EquipmentName}";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A null ClientCode becomes an empty string because Clipboard.SetText does not accept
            // null.
            System.Windows.Clipboard.SetText(ClientCode ?? string.Empty);
        }
    }

    /// <summary>
    /// Carries a decoded screen from bw_screen_DoWork to the completion handler; CursorPosition is
    /// -1 when the definition has no cursor register.
    /// </summary>
    public class FarsightScreenResult
    {
        public string ScreenString { get; private set; }
        public int CursorPosition { get; private set; }

        public FarsightScreenResult(string p, int cursorPosition)
        {
            ScreenString = p;
            CursorPosition = cursorPosition;
        }
    }
}
