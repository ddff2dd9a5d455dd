/*
 * Builds a tabbed WPF parameter editor for a meter from an XML description, reads the matching
 * registers and writes edited values back. GenerateParamGrid deserializes the description and
 * calls CriaTabs, which runs LoadTabs, filters tabs by register flags and Slave ID bits, fills
 * ControlList and TabsList, then registers every rule's dependencies. AtualizarParametrizacao
 * rereads and revalidates those controls and SalvarParametrizacao validates and commits them, so
 * both need a generated grid first. SalvaXML, AbrirXML and OpenXml move values to and from
 * ParamSerialize files, and ValidateParam checks separately whether the meter is logging.
 */
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Param;
using DorroVik.Param.Controls;
using DorroVik.Param.Regras;
using DorroVik.StatusServices;
using EquipmentCore;
using PnPAL;
using PnPAL.Register;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace DorroVik.Param
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class Parametrizacao : IDependencySolver
    {
        /// <summary>
        /// One converter instance, static and read-only, so every binding that refers to it shares
        /// the same object.
        /// </summary>
        public static readonly IsEqualToVisibilityConverter cvtIsEqualToVisibility = new IsEqualToVisibilityConverter();

        /// <summary>
        /// Width of the label column in each tab grid; it can be initialized above CONTROL_WIDTH
        /// because a const is a compile-time value, so it is 180 pixels unless reassigned, being a
        /// public static that is not read-only.
        /// </summary>
        public static GridLength CONTROL_WIDTH_GRID_LENGTH = new GridLength(CONTROL_WIDTH);
        public const int CONTROL_WIDTH = 180;


        /// <summary>
        /// Every control built by CriaTabs across all visible tabs, including entries of group
        /// controls and fields never placed in the grid; validation, commit, import and rule wiring
        /// all iterate it. Replaced by a new list on each GenerateParamGrid call.
        /// </summary>
        public List<ParamControl> ControlList;
        /// <summary>
        /// Tab items actually shown, in creation order; used to reset border colours and header
        /// check marks.
        /// </summary>
        public List<TabItem> TabsList;

        /// <summary>
        /// Border brush of a freshly created TabItem, captured per tab in CriaTabs and restored on
        /// every tab before revalidation so red error borders are cleared.
        /// </summary>
        public Brush DefaultTabItemColor;

        internal Fluent.RibbonTabItem returnTab;
        /// <summary>
        /// Invoked after ConnectionMngControl.ForceDisconnect when a write-block tab that needs a
        /// disconnect has been written; may be left null.
        /// </summary>
        public Action Disconnect { get; set; }
        /// <summary>
        /// Description deserialized by GenerateParamGrid, kept so AtualizarParametrizacao can pass
        /// it to LoadTabs again.
        /// </summary>
        private ParametrizacaoDesc paramData = null;
        private Meter Equip;
        /// <summary>
        /// When true, tab headers are built in multi-equipment mode, and NoCommit controls get a
        /// warning icon and are skipped when committing.
        /// </summary>
        internal bool IsMultiEquipment;
        public bool AskForModuleTurnOn = false;
        /// <summary>
        /// Set by OpenXml when an imported file holds ON for the GPRS or Bluetooth toggle; AbrirXML
        /// may clear them after asking the user, and TurnOnModules uses and resets them after the
        /// other registers are written.
        /// </summary>
        public bool TurnOnGprs = false;
        public bool TurnOnBt = false;

        /// <summary>
        /// Raised by CloseParam.
        /// </summary>
        internal event EventHandler DisposeParams;
        /// <summary>
        /// Raw Slave ID response, static so it is shared by every instance; LoadTabs refreshes it
        /// when the call succeeds and CriaTabs fetches it only while it is still null.
        /// </summary>
        private static byte[] idArray = null;

        /// <summary>
        /// Reads every .xml profile in the profiles folder and returns the equipment descriptors
        /// they contain, each with an image path resolved from the equipment definitions. The
        /// extension test is case-sensitive, so a file ending in .XML is not read. Any exception
        /// while reading or deserializing one file skips only that file; a missing folder yields an
        /// empty list.
        /// </summary>
        public static List<EquipInfoBase> RetrieveParametersProfiles()
        {
            List<EquipInfoBase> infoList = new List<EquipInfoBase>();

            string folder = MainWindow.ParamProfilesFolder;
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.EnumerateFiles(folder))
                {
                    if (Path.GetExtension(file) == ".xml")
                    {
                        try
                        {
                            XmlSerializer xmlSerial = new XmlSerializer(typeof(ParamSerialize));
                            ParamSerialize saveData;
                            StringReader sr = new StringReader(GetXmlFile(file, "ParamSerialize"));
                            saveData = xmlSerial.Deserialize(sr) as ParamSerialize;
                            sr.Close();

                            // info and saveData.Equipment are the same object, so the image path
                            // set here is present in the entry added to the list.
                            EquipInfoBase info = saveData.Equipment;
                            info.ImagePath = Utils.GetAllEquipmentDefinitions().GetAvailImagePath(info.Fabricante, info.Equipamento.ID);
                            infoList.Add(saveData.Equipment);
                        }
                        catch { }
                    }
                }
            }
            return infoList;
        }

        /// <summary>
        /// When false, the loading window and message boxes are not shown and LoadTabs is called
        /// directly.
        /// </summary>
        public bool ShowMessages = true;

        /// <summary>
        /// Grid for load the parameters configuration pannel
        /// </summary>
        /// <param name="Equip"></param>
        /// <returns></returns>
        public Grid GenerateParamGrid(Meter Equip)
        {
            return GenerateParamGrid(Equip, null);
        }

        /// <summary>
        /// Grid for load the parameters configuration pannel
        /// </summary>
        /// <param name="Equip"></param>
        /// <param name="validTabs">Valid Tabs titles. Tabs that dont match will not be displayed.</param>
        /// <returns></returns>
        public Grid GenerateParamGrid(Meter Equip, IEnumerable<string> validTabs)
        {
            Grid aGrid = new Grid();
            // Stored before CriaTabs runs because CriaTabs and the control builders read this
            // field rather than a parameter.
            this.Equip = Equip;

            // Fresh lists on each call, so controls from a previous grid are dropped and are no
            // longer validated or committed.
            ControlList = new List<ParamControl>();
            TabsList = new List<TabItem>();

            TabControl TabCon = null;

            // The description path comes from the meter's Parameters capability; the result is
            // cast with as, so a file of another type gives null.
            paramData = Utils.LoadXMLFile.GetDeserializedXML(Equip.GetCapabilityFullPath(EquipmentCapability.Parameters), typeof(ParametrizacaoDesc)) as ParametrizacaoDesc;

            TabCon = CriaTabs(paramData, validTabs);

            if (TabCon != null)
                aGrid.Children.Add(TabCon);
         
            return aGrid;
        }

        /// <summary>
        /// Returns the outer XML of the first element matched by the XPath Header, evaluated from
        /// the document root, so a plain name matches the document element when it carries that
        /// name. DTDs are ignored and no external resolver is used while reading. Callers hand the
        /// string to XmlSerializer, so only that element is deserialized.
        /// </summary>
        internal static string GetXmlFile(string xmlName, string Header)
        {
            XmlReaderSettings settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            XPathDocument doc;
            using (XmlReader reader = XmlReader.Create(xmlName, settings))
            {
                doc = new XPathDocument(reader);
            }
            XPathNodeIterator iterator = doc.CreateNavigator().Select(Header);
            iterator.MoveNext();

            return iterator.Current.OuterXml;
        }

        /// <summary>
        /// Root element name that OpenParamSerialize and GetEquipInfo pass to GetXmlFile.
        /// </summary>
        public static readonly string strSer = "ParamSerialize";

        public delegate void ParameterChangedEventHandler(object sender, ParameterChangedEventArgs args);

        /// <summary>
        /// Implemented by controls that announce value changes; CriaTabs subscribes every listener
        /// of a tab to every notifier of that same tab.
        /// </summary>
        public interface INotifyParameterChanged
        {
            event ParameterChangedEventHandler ParameterChanged;
        }

        /// <summary>
        /// Counterpart of INotifyParameterChanged; a control implementing both receives its own
        /// change events too.
        /// </summary>
        public interface INotifyParameterChangedListener
        {
            void OnReceiveParameterChanged(object sender, ParameterChangedEventArgs args);
        }

        /// <summary>
        /// Payload of ParameterChanged: the parameter name and its value before and after the
        /// change.
        /// </summary>
        public class ParameterChangedEventArgs : EventArgs
        {
            public string ParameterName;
            public object OldValue;
            public object NewValue;
        }

        /// <summary>
        /// Creates and configures the tabs
        /// </summary>
        /// <param name="Param"></param>
        /// <returns></returns>
        private TabControl CriaTabs(ParametrizacaoDesc Param, IEnumerable<string> validTabs = null)
        {
            // Registers are read first, then one tab is added per entry of the description that
            // passes the filters below; a skipped tab gets no controls, so its parameters are
            // neither validated nor committed.
            TabControl TabCon = Utils.CreateTabControl(new Thickness(0), 0, 0, null);

            if (ShowMessages)
            {
                // With messages on, LoadTabs runs under a loading window and an Error result
                // becomes a PnPALException for the caller.
                if (MessageWindow.Show(Utils.StringLocalizavel("PARAM_LoadingParams"), MessageWindowType.Loading, LoadTabs, new object[] { Param, Equip }) == MessageWindowResult.Error)
                    throw new PnPALException();
            }
            else
            {
                LoadTabs(new object[] { Param, Equip });
            }

            // The cursor override is undone when the using block ends, even if a filter below
            // throws.
            using (new StackedCursorOverride(false))
            {
                foreach (TabParametrizacao tab in Param.TabList)
                {
                    // validTabs is compared with the localized header text, so the names passed in
                    // must be in the current display language.
                    if (validTabs != null)
                    {
                        if (!validTabs.Contains(Utils.StringLocalizavel(tab.LocalizedHeader)))
                            continue;
                    }

                    // A tab with RequiredReg is shown only when that register reads true, and
                    // RequiredReverseRegValue works the other way; both registers were read by the
                    // first step of LoadTabs.
                    if (!string.IsNullOrEmpty(tab.RequiredReg))
                    {
                        if (!(bool)Equip.Registers[tab.RequiredReg])
                            continue;
                    }

                    if (!string.IsNullOrEmpty(tab.RequiredReverseRegValue))
                    {
                        if ((bool)Equip.Registers[tab.RequiredReverseRegValue])
                            continue;
                    }

                    #region Require Bits
                    // Tabs gated on Slave ID bits are never shown for a virtual meter.
                    if (tab.RequiredBits != null)
                    {
                        RequiredCommunication req = tab.RequiredBits;

                        //this is ok since it wont be run for virtual meters
                        if (Equip is VirtualMeter)
                        {
                            continue;
                        }

                        // Fetched here only when no earlier LoadTabs call stored it, since idArray
                        // is shared.
                        if (idArray == null)
                            idArray = (byte[])Equip.Protocol.RunFunction("SlaveID", Equip.Protocol.Address);

                        //Get only the bytes 1-9 from the Slave ID
                        byte[] bArraySlaveID = new byte[8];
                        // Copies idArray[18] through idArray[25], eight bytes, then reverses them
                        // so idArray[25] becomes element 0; BitArray numbers bits from the least
                        // significant bit of element 0, so bit 0 is the low bit of idArray[25] and
                        // bit 63 the high bit of idArray[18].
                        for (uint i = 0; i < bArraySlaveID.Count(); i++)
                        {
                            bArraySlaveID[i] = idArray[i + 18];
                        }

                        //reverse the byte order
                        bArraySlaveID = bArraySlaveID.Reverse().ToArray();

                        //turn into a bitfield
                        BitArray slaveIDBits = new BitArray(bArraySlaveID);

                        // calculate the integer value of the two necessary bits.
                        int pow = 1;
                        int result = 0;
                        // Bits are taken from the highest index down, each with the next power of
                        // two, so the highest listed bit is the least significant digit. Example:
                        // Bits {3, 5} with bit 3 set and bit 5 clear gives 0*1 + 1*2 = 2.
                        foreach(int x in req.Bits.OrderBy(x => x).Reverse().ToArray())
                        {
                            result += slaveIDBits.Get(x) ? pow : 0;
                            pow *= 2;
                        }
                        
                        // A result equal to ErrorValue aborts the whole tab build with
                        // InvalidOperationException rather than just hiding this tab.
                        if(req.ErrorValue.HasValue)
                        {
                            if(req.ErrorValue.Value == result)
                            {
                                throw new InvalidOperationException();
                            }
                        }

                        //Set it if we are not looking for the right result
                        if (result != req.TargetValue)
                            continue;
                    }
                    #endregion

                    // Each tab holds a vertically scrolling two-column grid, labels in column 0 at
                    // CONTROL_WIDTH and fields in column 1 at 500 pixels; rows are added as
                    // controls are placed.
                    TabItem param = new TabItem();
                    param.Width = double.NaN;

                    ScrollViewer scrollableGridContainer = new ScrollViewer();
                    scrollableGridContainer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    scrollableGridContainer.Width = double.NaN;

                    Grid VisualGrid = new Grid();
                    VisualGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = CONTROL_WIDTH_GRID_LENGTH });
                    VisualGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(500) });

                    scrollableGridContainer.Content = VisualGrid;
                    param.Content = scrollableGridContainer;

                    DefaultTabItemColor = param.BorderBrush;

                    // Tag keeps the tab description so the commit step can reach IsWriteBlock,
                    // BlockMessage and NeedDisconnect from any control's ParentVisualTab.
                    param.Header = new HeaderGrid(tab, IsMultiEquipment);
                    param.Tag = tab;

                    TabCon.Items.Add(param);
                    TabsList.Add(param);

                    // Notifiers and listeners are collected per tab and cross-wired after that
                    // tab's controls are built, so change notifications never cross tabs.
                    List<INotifyParameterChanged> notifyChangedControls = new List<INotifyParameterChanged>();
                    List<INotifyParameterChangedListener> notifyChangedListenerControls = new List<INotifyParameterChangedListener>();

                    #region ControlItem
                    foreach (ParamControl prControl in tab.Controls)
                    {
                        // Despite the name, the result is the initial enabled state of the field;
                        // rules registered here see only the controls already in ControlList.
                        bool IsEnabled = CanIgnoreFields(prControl);


                        VisualGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                        // A row is appended before the branch, so each branch places its field in
                        // the last row, VisualGrid.RowDefinitions.Count - 1.
                        VisualGrid.RowDefinitions.Add(CreateNewLine());

                        #region GroupControl
                        if (prControl is ParamGroupControl)
                        {
                            ParamGroupControl group = prControl as ParamGroupControl;

                            // Without DynamicRegister every entry is shown, up to 999; with it,
                            // the register's current value caps the count, e.g. a value of 2
                            // builds only the first two entries and no control at all for the
                            // rest.
                            int numberOfRulesToShow = 999;
                            if (!string.IsNullOrEmpty(group.DynamicRegister))
                            {
                                numberOfRulesToShow = Equip.Registers[group.DynamicRegister].Value.Value;
                            }

                            for (int i = 0; i < group.ControlList.Count; i++)
                            {
                                if (i < numberOfRulesToShow)
                                {
                                    ParamControl prControl1 = group.ControlList[i];

                                    // Each entry's enabled state is taken from the entry's own rules.
                                    IsEnabled = CanIgnoreFields(prControl1);

                                    // Each entry gets its own row, leaving the row appended for
                                    // the group itself empty at auto height.
                                    VisualGrid.RowDefinitions.Add(CreateNewLine());
                                    TextBlock txbInfo = CreateTextBlock(prControl1, VisualGrid);
                                    Control txbField = CreateUIControl(prControl1, VisualGrid.RowDefinitions.Count - 1, IsEnabled);
                                    if (!string.IsNullOrEmpty(prControl1.ToolTip))
                                    {
                                        txbInfo.ToolTip = CreateToolTip(prControl1.ToolTip);
                                        txbField.ToolTip = CreateToolTip(prControl1.ToolTip);
                                    }
                                    VisualGrid.Children.Add(txbInfo);
                                    VisualGrid.Children.Add(txbField);
                                    // WPF element names allow only letters, digits and
                                    // underscores, so other characters are stripped from the
                                    // binding name, e.g. "Freq.Nom 1" becomes "FreqNom1".
                                    prControl1.Control.Name = Regex.Replace(prControl1.BindingName, "[^a-zA-Z0-9_]+", "", RegexOptions.Compiled);

                                    // we want to store this control so we can validate this... but you dont want to commit that register
                                    prControl1.ParentVisualTab = param;
                                    ControlList.Add(prControl1);
                                }
                            }

                            // The continue skips the shared tail, so group entries get no NoCommit
                            // icon, no notifier wiring and no handler marking the tab header as
                            // changed; the group object itself is not added to ControlList.
                            continue;
                        }
                        #endregion
                        #region NONELabelWithOnlyField
                        else if (prControl is ParamSeparator || prControl is ParamAutonomy || prControl is ParamMQTTQuantitySelector || string.IsNullOrEmpty(prControl.LocalizedLabel))
                        {
                            // Separators, autonomy and MQTT selectors and any control without a
                            // label span both columns with no caption.
                            Control txbField = CreateUIControl(prControl, VisualGrid.RowDefinitions.Count - 1, IsEnabled);
                            if (!string.IsNullOrEmpty(prControl.ToolTip))
                            {
                                txbField.ToolTip = CreateToolTip(prControl.ToolTip);
                            }

                            Grid.SetColumn(txbField, 0);
                            Grid.SetColumnSpan(txbField, 2);
                            VisualGrid.Children.Add(txbField);
                        }
                        #endregion
                        #region LabelWithOnlyField
                        else if (prControl is ParamFloatIgnore || prControl is ParamIntIgnore)
                        {
                            // Ignore fields are built and named but not added to VisualGrid, so
                            // they are not displayed; they still enter ControlList below and take
                            // part in validation and commit.
                            Control txbField = CreateUIControl(prControl, VisualGrid.RowDefinitions.Count - 1, IsEnabled);
                            prControl.Control.Name = Regex.Replace(prControl.BindingName, "[^a-zA-Z0-9_]+", "", RegexOptions.Compiled);
                        }
                        #endregion
                        #region DislpayImage
                        else if (prControl is ParamImageDisplay)
                        {
                            // Image displays get a caption and a field but no tooltip and no name.
                            TextBlock txbInfo = CreateTextBlock(prControl, VisualGrid);
                            Control txbField = CreateUIControl(prControl, VisualGrid.RowDefinitions.Count - 1, IsEnabled);
                            VisualGrid.Children.Add(txbInfo);
                            VisualGrid.Children.Add(txbField);
                        }
                        #endregion
                        #region GenericControlWithHeader
                        else
                        {
                            TextBlock txbInfo = CreateTextBlock(prControl, VisualGrid);
                            Control txbField = CreateUIControl(prControl, VisualGrid.RowDefinitions.Count - 1, IsEnabled);
                            if (!string.IsNullOrEmpty(prControl.ToolTip))
                            {
                                txbInfo.ToolTip = CreateToolTip(prControl.ToolTip);
                                txbField.ToolTip = CreateToolTip(prControl.ToolTip);
                            }
                            VisualGrid.Children.Add(txbInfo);
                            VisualGrid.Children.Add(txbField);
                            prControl.Control.Name = Regex.Replace(prControl.BindingName, "[^a-zA-Z0-9_]+", "", RegexOptions.Compiled);
                        }
                        #endregion

                        #region IfNoCommmitPutErrorSign
                        // In multi-equipment mode a NoCommit field gets a warning icon in column 2
                        // of its row; column 1 switches to auto width, and a 20-pixel column is
                        // appended for each such field while the icon always goes to column 2.
                        if (prControl.NoCommit && IsMultiEquipment)
                        {
                            VisualGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20) });
                            VisualGrid.ColumnDefinitions[1].Width = GridLength.Auto;
                            Image img = new Image()
                            {
                                Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"..\..\img\32_warning.png", UriKind.Relative)),
                                HorizontalAlignment = HorizontalAlignment.Left
                            };
                            img.ToolTip = new ToolTip() { Content = Utils.StringLocalizavel("MESSAGE_InvalidParameterMultiEquip") };
                            VisualGrid.Children.Add(img);
                            Grid.SetColumn(img, 2);
                            Grid.SetRow(img, VisualGrid.RowDefinitions.Count - 1);
                        }
                        #endregion

                        // Collected for the per-tab wiring done after this loop.
                        if (prControl is INotifyParameterChanged)
                        {
                            notifyChangedControls.Add(prControl as INotifyParameterChanged);
                        }

                        if (prControl is INotifyParameterChangedListener)
                        {
                            notifyChangedListenerControls.Add(prControl as INotifyParameterChangedListener);
                        }

                        // we want to store this control so we can validate this... but you dont want to commit that register
                        prControl.ParentVisualTab = param;
                        ControlList.Add(prControl);

                        // A control whose only rule is AlwaysDisabled gets no handler; every other
                        // control marks its tab header as checked on each value change, and
                        // AtualizarParametrizacao clears that mark.
                        bool hasAlwaysDisabled = prControl.RuleList.Count == 1 && prControl.RuleList.First() is AlwaysDisabled;

                        if (!hasAlwaysDisabled)
                            prControl.ParameterValueChanged += (object send, EventArgs ev) => ((HeaderGrid)prControl.ParentVisualTab.Header).IsChecked = true;
                    }

                    // Every listener subscribes to every notifier of this tab; two notifiers and
                    // three listeners make six subscriptions.
                    for (int i = 0; i < notifyChangedListenerControls.Count; i++)
                    {
                        for (int j = 0; j < notifyChangedControls.Count; j++)
                        {
                            notifyChangedControls[j].ParameterChanged += notifyChangedListenerControls[i].OnReceiveParameterChanged;
                        }
                    }
                    #endregion
                }
            }
            // Runs after all tabs exist, so each rule of each control in ControlList registers its
            // dependencies against the complete list.
            CreateRules();

            return TabCon;
        }

        /// <summary>
        /// Tooltip text is localized and wrapped at 300 pixels.
        /// </summary>
        private TextBlock CreateToolTip(string p)
        {
            return new TextBlock
            {
                MaxWidth = 300,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(2),
                Text = Utils.StringLocalizavel(p)
            };
        }

        /// <summary>
        /// Each rule's dependencies are registered before it is evaluated with Validate(null). Any
        /// IgnoreFieldWhen or ActivateFieldWhen rule returning null disables the field; otherwise
        /// the first AlwaysDisabled rule's result decides, and with no such rule the field is
        /// enabled.
        /// </summary>
        private bool CanIgnoreFields(ParamControl pc)
        {
            foreach (var x in pc.RuleList.Where(x => x is IgnoreFieldWhen))
            {
                x.RegisterDependencies(this);

                if (!x.Validate(null).HasValue)
                    return false;
            }

            foreach (var x in pc.RuleList.Where(x => x is ActivateFieldWhen))
            {
                x.RegisterDependencies(this);

                if (!x.Validate(null).HasValue)
                    return false;
            }

            var cantEnableRule = pc.RuleList.FirstOrDefault(x => x is AlwaysDisabled);
            return cantEnableRule == null ? true : cantEnableRule.Validate(null).Value;
        }

        /// <summary>
        /// Token to register the default rules for conditional validations
        /// </summary>
        private void CreateRules()
        {
            // IgnoreFieldWhen and ActivateFieldWhen rules were already registered once in
            // CanIgnoreFields; this pass registers them again together with every other rule, now
            // that ControlList is complete.
            foreach (ParamControl pr in ControlList)
            {
                foreach (DorroVik.Param.Regras.ParamRule rule in pr.RuleList)
                {
                    rule.RegisterDependencies(this);
                }
            }
        }

        /// <summary>
        /// Builds the control, passing it the controls built so far when the field asks for them,
        /// binds its ignore conditions against ControlList, applies the enabled state, places it in
        /// column 1 of the given row and hooks refresh handlers. ControlList holds only earlier
        /// controls at this point, which matters for fields that look up others while building.
        /// </summary>
        private Control CreateUIControl(ParamControl paramField, int controlLine, bool Enabled)
        {
            if (paramField.RequireAccessToControlList.HasValue && paramField.RequireAccessToControlList.Value)
            {
                paramField.BuildControl(Equip, ControlList);
            }
            else
            {
                paramField.BuildControl(Equip);
            }

            paramField.CreateIgnoreFieldBindings(Equip, ControlList);

            paramField.Control.IsEnabled = Enabled;

            paramField.Control.HorizontalAlignment = HorizontalAlignment.Left;
            SetControl(controlLine, paramField.Control);

            NeedRefresh(paramField);

            return paramField.Control;
         }

        /// <summary>
        /// Only a BindComboBox or BindSlidingToggleButton with NeedRefresh set triggers
        /// revalidation; each change reruns the ignore and activate rules of every control in
        /// ControlList as it is at event time, so controls from later tabs are included.
        /// </summary>
        private void NeedRefresh(ParamControl paramField)
        {
            if (paramField.Control is BindComboBox && 
                paramField.NeedRefresh == true)
            {
                ((ComboBox)paramField.Control).SelectionChanged += (src, ev) =>
                {
                    foreach (ParamControl pr in ControlList)
                    {
                        var listToValidate = pr.RuleList.Where(x => x is IgnoreFieldWhen || x is ActivateFieldWhen).ToList();
                        pr.ValidateField(listToValidate);
                    }

                };
            }

            if (paramField.Control is BindSlidingToggleButton && paramField.NeedRefresh == true)
            {
                var x = (ToggleButton)paramField.Control;
                x.Checked += slide_Checked;
                x.Unchecked += slide_Checked;
            }
        }

        /// <summary>
        /// Shared by Checked and Unchecked, so both directions trigger the same revalidation.
        /// </summary>
        private void slide_Checked(object sender, RoutedEventArgs e)
        {
            ControlList.ForEach(pr => pr.ValidateField(pr.RuleList.Where(x => x is IgnoreFieldWhen || x is ActivateFieldWhen).ToList()));
        }

        private RowDefinition CreateNewLine()
        {
            return new RowDefinition() { Height = GridLength.Auto };
        }

        /// <summary>
        /// Field controls always go to column 1 with a 3-pixel margin; labels go to column 0
        /// through CreateTextBlock.
        /// </summary>
        private void SetControl(int row, Control ctrl)
        {
            ctrl.Margin = new Thickness(3);
            Grid.SetColumn(ctrl, 1);
            Grid.SetRow(ctrl, row);
        }

        /// <summary>
        /// The label is trimmed before localization and placed in column 0 of the last row, so a
        /// row must have been appended first.
        /// </summary>
        private TextBlock CreateTextBlock(ParamControl tabParam, Grid VisualGrid)
        {
            TextBlock txb = Utils.CreateTextBlock(
                    new Thickness(5, 7, 5, 7),
                    Utils.StringLocalizavel(tabParam.LocalizedLabel.Trim()),
                    VisualGrid.RowDefinitions.Count - 1,
                    0, null);
            txb.TextWrapping = TextWrapping.Wrap;
            return txb;
        }

        /// <summary>
        /// Exports the exportable controls together with the meter descriptor. TestRules must pass
        /// first; if any exportable field validates to false nothing is written and FormatException
        /// is thrown. StreamWriter creates or overwrites the file.
        /// </summary>
        public void SalvaXML(Meter meter, string FileName)
        {
            ParamSerialize ParamSer = new ParamSerialize(
                 (EquipInfoBase)(meter.Descriptor as EquipInfo),
                 ControlList.Where(x => !x.NotExportable));

            if (TestRules())
            {
                StreamWriter sr = new StreamWriter(FileName);
                XmlSerializer xmlSerial = new XmlSerializer(typeof(ParamSerialize));
                xmlSerial.Serialize(sr, ParamSer);
                sr.Close();
            }
            else
            {
                throw new FormatException();
            }
        }

        /// <summary>
        /// Not strictly necessary, but with this function you can deserialize the data obtained from there to make use of the native equipment info
        /// </summary>
        /// <param name="folder">The folder where the files will be thrown</param>
        public static void SaveOfflineParams(string folder)
        {
            // Writes each offline parameter set as 0.xml, 1.xml and so on. The counter advances
            // inside the try before the file is opened, so a failing entry still uses up its
            // number and leaves a gap; failures are otherwise silent.
            List<ParamSerialize> l = ParamSerialize.GetAllOfflineParam();
            int i = 0;

            foreach (ParamSerialize param in l)
            {
                try
                {
                    StreamWriter sr = new StreamWriter(Path.Combine(folder, string.Format("{0}.xml",i++)));
                    XmlSerializer xmlSerial = new XmlSerializer(typeof(ParamSerialize));
                    xmlSerial.Serialize(sr, param);
                    sr.Close();
                }
                catch { }
            }
        }


        /// <summary>
        /// Deserializes the ParamSerialize element of a saved file; content of another type yields
        /// null through the as cast.
        /// </summary>
        internal ParamSerialize OpenParamSerialize(string FileName)
        {
            XmlSerializer xmlSerial = new XmlSerializer(typeof(ParamSerialize));
            StringReader sr = new StringReader(GetXmlFile(FileName, strSer));
            ParamSerialize SaveData = xmlSerial.Deserialize(sr) as ParamSerialize;
            sr.Close();

            return SaveData;
        }

        /// <summary>
        /// Loads a saved file into the controls only when its descriptor equals the current
        /// meter's. Otherwise it warns about a different equipment ID or firmware and throws
        /// BadEquipmentException, and any other difference throws with no message. Values are set
        /// on the controls only, not written to the meter.
        /// </summary>
        public void AbrirXML(Meter CurrentEquipment, string FileName)
        {
            EquipInfoBase CTEquip = new EquipInfoBase((EquipInfoBase)(CurrentEquipment.Descriptor as EquipInfo));

            ParamSerialize SaveData = OpenParamSerialize(FileName);

            if (SaveData.Equipment.Equals(CTEquip))
            {
                OpenXml(SaveData);
            }
            else
            {
                if (SaveData.Equipment.Equipamento.ID != CTEquip.Equipamento.ID)
                {
                    MessageBox.Show(Utils.StringLocalizavel("WARNING_Equips_Do_Not_Match"),
                        Utils.StringLocalizavel("EXCECAO_Aviso"), MessageBoxButton.OK, MessageBoxImage.Warning);

                    throw new BadEquipmentException("Bad Equipment");
                }
                else if (SaveData.Equipment.Firmware != CTEquip.Firmware)
                {
                    MessageBox.Show(Utils.StringLocalizavel("WARNING_Fw_Do_Not_Match"),
                        Utils.StringLocalizavel("EXCECAO_Aviso"), MessageBoxButton.OK, MessageBoxImage.Warning);

                    throw new BadEquipmentException("Bad Equipment");
                }
                else
                {
                    throw new BadEquipmentException("Bad Equipment");
                }
            }

            // OpenXml loads GPRS and Bluetooth ON values as OFF and raises these flags; answering
            // No clears both, so a later save leaves the modules off.
            if (TurnOnGprs || TurnOnBt)
            {
                if (MessageBox.Show(Utils.StringLocalizavel("WARNING_ModulesTurnOn"),
                    Utils.StringLocalizavel("EXCECAO_Aviso"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    TurnOnBt = false;
                    TurnOnGprs = false;
                }


            }
        }

        /// <summary>
        /// Rereads the parameters from the meter, refreshes bound controls, clears change marks and
        /// revalidates. Returns false on a validation failure or on a communication-type exception,
        /// which is reported as a read error; other exceptions propagate.
        /// </summary>
        public bool AtualizarParametrizacao()
        {
            try
            {
                // Focus is cleared first so a field still being edited loses focus before values
                // are reloaded over it.
                Keyboard.ClearFocus();
                bool? found = true;

                if (ShowMessages)
                {
                    if (MessageWindow.Show(Utils.StringLocalizavel("PARAM_LoadingParams"), MessageWindowType.Loading, LoadTabs, new object[] { paramData, Equip }) == MessageWindowResult.Error)
                        throw new PnPALException();
                }
                else
                {
                    LoadTabs(new object[] { paramData, Equip });
                }

                foreach (ParamControl pr in ControlList)
                {
                    if (pr.Control is IBindableField)
                    {
                        pr.UpdateTarget();
                    }
                }

                foreach (TabItem input in TabsList)
                {
                    input.BorderBrush = DefaultTabItemColor;
                    ((HeaderGrid)input.Header).IsChecked = false;
                }

                foreach (ParamControl pr in ControlList)
                {
                    if (pr.Control is IBindableField)
                    {
                        // found starts true and follows the first null or false; once null, only a
                        // later false changes it. Example: true, null, true ends null and the
                        // method returns true; true, null, false ends false. Each failing tab
                        // turns red and is selected, so the last failing tab stays selected.
                        bool? ValidationResult = pr.ValidateField();
                        found = found == true ? ValidationResult :
                            ValidationResult == false ? false : found;

                        if (ValidationResult == false)
                        {
                            pr.ParentVisualTab.BorderBrush = Brushes.Red;
                            pr.ParentVisualTab.IsSelected = true;
                        }
                    }
                }

                if (found == false)
                    return false;
                else
                    return true;
            }
            catch (Exception ex)
            {
                // Only these exception types are treated as communication failures and shown as a
                // Modbus read error.
                if (ex is PnPALException || ex is KeyNotFoundException || ex is InvalidCastException || ex is NullReferenceException || ex is TimeoutException)
                {
                    ErrorStatus currentStatus;
                    currentStatus = new ErrorStatus()
                    {
                        ErrorCode = ErrorStatus.GetErrorCode(
                        ErrorCodes.Modules.Parameterization,
                        ErrorCodes.Operations.ReadFromEquip,
                        ErrorCodes.Error.ErroModbus,
                        ErrorStatus.ErrorSeverity.Expected)
                    };

                    Utils.ShowErrorModbus(ex, currentStatus);
                    return false;
                }
                else
                    throw;
            }
        }

        public bool SalvarParametrizacao()
        {
            // Commits every eligible control with no binding-name filter.
            return SalvarParametrizacao(null);
        }

        /// <summary>
        /// Commits all the registers that have requested modem turn-on available
        /// </summary>
        public void TurnOnModules(List<ParamControl> controls)
        {
            // Looks up the toggles by binding name, sets them to ON and commits them one at a
            // time. The casts expect these names to belong to a ParamSlidingToggleControl with a
            // BindSlidingToggleButton; a missing control is skipped.
            if (TurnOnGprs)
            {
                var ctrl = controls.Where(x => x.BindingName != null).FirstOrDefault(x => x.BindingName.Equals("bGprsEnable"));

                if (ctrl != null)
                {
                    ((ctrl as ParamSlidingToggleControl).Control as BindSlidingToggleButton).SetTextValue("ON");
                    ctrl.CommitRegister();
                }
            }

            // The five-second pause runs whenever this method runs, even if only Bluetooth is
            // requested.
            Thread.Sleep(5000);

            if (TurnOnBt)
            {
                var ctrl = controls.Where(x => x.BindingName != null).FirstOrDefault(x => x.BindingName.Equals("bBluetoothEnable"));

                if (ctrl != null)
                {
                    ((ctrl as ParamSlidingToggleControl).Control as BindSlidingToggleButton).SetTextValue("ON");
                    ctrl.CommitRegister();
                }
            }

            // Both flags are reset so a later save does not switch the modules on again.
            TurnOnBt = false;
            TurnOnGprs = false;
        }

        /// <summary>
        /// Function to write the parameters.
        /// </summary>
        /// <returns></returns>
        public bool SalvarParametrizacao(IEnumerable<string> validControls)
        {
            // Validates enabled controls, stops if any fails, then commits in order;
            // validControls, when given, limits the commit to those binding names but not the
            // validation.
            using (new StackedCursorOverride(false))
            {
                try
                {
                    Keyboard.ClearFocus();

                    foreach (TabItem input in TabsList)
                    {
                        input.BorderBrush = DefaultTabItemColor;
                    }

                    bool? found = true;
                    foreach (ParamControl pr in ControlList)
                    {
                        if (pr.Control.IsEnabled)
                        {
                            bool? validationResult = pr.ValidateField();
                            // Here a null result counts as failure, unlike in
                            // AtualizarParametrizacao, because GetValueOrDefault turns null into
                            // false.
                            found = validationResult.GetValueOrDefault() ? found : false;

                            if (!validationResult.GetValueOrDefault())
                            {
                                pr.ParentVisualTab.BorderBrush = Brushes.Red;
                                pr.ParentVisualTab.IsSelected = true;
                            }
                        }
                    }

                    if (found == false)
                        return false;

                    // OrderBy is stable and false sorts before true, so controls with CommitAtLast
                    // keep their relative order and are written after all others.
                    List<ParamControl> commitOrder = ControlList.OrderBy(x => x.CommitAtLast).ToList();
                    // Binding names already sent in a block write, so other controls of the same
                    // block tab are not written again.
                    List<string> alreadyBlockWritten = new List<string>();

                    // BLOCK
                    foreach (ParamControl pr in commitOrder)
                    {
                        if (alreadyBlockWritten.Contains(pr.BindingName))
                            continue;

                        if (validControls != null)
                        {
                            if (!validControls.Contains(pr.BindingName))
                                continue;
                        }
                        
                        // In multi-equipment mode NoCommit controls are skipped entirely; for a
                        // single meter they can still be written as part of a block tab, though
                        // the individual commit below excludes them.
                        if (pr.NoCommit && IsMultiEquipment) continue;

                        // ParentVisualTab is set for every control in CriaTabs, so the tab
                        // description is reachable through its Tag.
                        var ParentTab = pr.ParentVisualTab.Tag as TabParametrizacao;

                        bool isLocalizacao = ParentTab != null && ParentTab.IsWriteBlock;

                        if (isLocalizacao)
                        {
                            // Collects the controls of this same block tab whose field value is an
                            // int, as binding name and value pairs; fields with other value types
                            // are not part of the block.
                            var blockAddresses = commitOrder.Where(x => x.ParentVisualTab != null && ((TabParametrizacao)x.ParentVisualTab.Tag).IsWriteBlock)
                                .Where(x => !x.NoCommit || !IsMultiEquipment)
                                .Where(x => x.ParentVisualTab.Tag == ParentTab && x.Control is IBindableField && (x.Control as IBindableField).ValueAsObject is int)
                                .Select(x => new KeyValuePair<string, int>(x.BindingName, (int)(x.Control as IBindableField).ValueAsObject));

                            string[] sameLocAddresses = blockAddresses.Select(x => x.Key).ToArray();
                            int[] sameLocdValues = blockAddresses.Select(x => x.Value).ToArray();

                            // Each register is reread and compared; the first difference writes
                            // the whole block in one call, records its names and stops the loop.
                            // If every value already matches, nothing is written and no names are
                            // recorded, so each further control of the tab repeats the comparison.
                            foreach (KeyValuePair<string, int> input in blockAddresses)
                            {
                                Equip.Registers[input.Key].Invalidate();
                                if (Equip.Registers[input.Key].Value != input.Value)
                                {
                                    Equip.Protocol.WriteRegisters(sameLocAddresses, sameLocdValues, false);
                                    alreadyBlockWritten.AddRange(sameLocAddresses);
                                    // With a BlockMessage, a NeedDisconnect tab forces a
                                    // disconnect and calls Disconnect before the message is shown;
                                    // without one, neither happens.
                                    if (!string.IsNullOrEmpty(ParentTab.BlockMessage))
                                    {
                                        if (ParentTab.NeedDisconnect)
                                        {
                                            ConnectionManager.ConnectionMngControl mng = new ConnectionManager.ConnectionMngControl();
                                            mng.ForceDisconnect();
                                            if (Disconnect != null)
                                                Disconnect();
                                        }
                                        
                                        if (ShowMessages)
                                        {
                                            MessageBox.Show(Utils.StringLocalizavel(ParentTab.BlockMessage),
                                                Utils.StringLocalizavel("TEXT_Aviso"), MessageBoxButton.OK, MessageBoxImage.Warning);
                                        }
                                    }
                                    break;
                                }
                            }

                            continue;
                        }
                        else if (pr.Control.IsEnabled && pr.Control is IBindableField && !pr.NoCommit)
                        {
                            // A control with a DoNotCommitResultRule is validated like any other
                            // but never written.
                            if (pr.RuleList.FirstOrDefault(x => x is DoNotCommitResultRule) == null)
                                pr.CommitRegister();
                            continue;
                        }
                    }

                    // Module switching happens only after every other register has been committed.
                    if (TurnOnBt || TurnOnGprs)
                    {
                        TurnOnModules(commitOrder);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    // Communication exceptions are reported as a write error and give false;
                    // anything else propagates.
                    if (ex is PnPALException || ex is KeyNotFoundException || ex is TimeoutException)
                    {
                        /*  A KeyNotFoundException is thrown when a command is sent to the device via
                         * one-way communications (example: udp) and no response is received, so no 
                         * error is created. This must be changed when a new error found register 
                         * is included in the firmware.
                         */

                        ErrorStatus currentStatus;
                        currentStatus = new ErrorStatus()
                        {
                            ErrorCode = ErrorStatus.GetErrorCode(
                            ErrorCodes.Modules.Parameterization,
                            ErrorCodes.Operations.WriteToEquip,
                            ErrorCodes.Error.ErroModbus,
                            ErrorStatus.ErrorSeverity.Expected
                            )
                        };

                        Utils.ShowErrorModbus(ex, currentStatus);
                        return false;
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Takes { description, meter } so it can serve as a loading-window callback. It first
        /// reads the registers that decide tab visibility, then applies the same visibility tests
        /// as CriaTabs and reads only registers of controls in visible tabs. Slave ID bit filters
        /// are not applied here, so controls of tabs later hidden by them are still read.
        /// </summary>
        void LoadTabs(object[] args)
        {
            ParametrizacaoDesc param = args[0] as ParametrizacaoDesc;
            Meter Equip = args[1] as Meter;

            //this function first loads all registers that need a special feature.
            Equip.Protocol.LoadRegisters(
                param.TabList.Where(x => !string.IsNullOrEmpty(x.RequiredReg)).Select(x => x.RequiredReg).ToList()
                .Concat(
                param.TabList.Where(x => !string.IsNullOrEmpty(x.RequiredReverseRegValue)).Select(x => x.RequiredReverseRegValue)
                )
                .Select<string, RegisterBase>(w => Equip.Registers[w])
                );

            List<string> toLoad = new List<string>();

            // Then, we calculate all the registers that we need to call loadfrom Equip
            foreach (TabParametrizacao tab in param.TabList)
            {
                if (!string.IsNullOrEmpty(tab.RequiredReg))
                {
                    if (!(bool)Equip.Registers[tab.RequiredReg])
                        continue;
                }

                if (!string.IsNullOrEmpty(tab.RequiredReverseRegValue))
                {
                    if ((bool)Equip.Registers[tab.RequiredReverseRegValue])
                        continue;
                }

                foreach (ParamControl pr in tab.Controls)
                {
                    if (!(pr is IParamWithNoRegister))
                        toLoad.AddRange(pr.EquipmentRegisters(Equip));
                }
            }

            // remove duplicates and non-existent registers, and load them!
            toLoad = toLoad.Distinct().Where(o => o != null && Equip.Registers.ContainsKey(o)).ToList();

            // LoadParamsIndividually set to true reads each register with a separate request;
            // otherwise one batched call is made.
            if (param.LoadParamsIndividually == true)
            {
                toLoad.ForEach(x => Equip.Protocol.LoadRegister(Equip.Registers[x]));
            }
            else
            {
                Equip.Protocol.LoadRegisters(toLoad.Select(w => Equip.Registers[w]));
            }

            // The Slave ID is read last into the shared idArray; a failure leaves any previous
            // value in place.
            try { idArray = (byte[])Equip.Protocol.RunFunction("SlaveID", Equip.Protocol.Address); }
            catch { }
        }

        /// <summary>
        /// Valida se os dados sao validos.
        /// </summary>
        /// <returns></returns>
        internal bool TestRules()
        {
            // Only exportable controls are checked, and only false fails; null passes here, so
            // SalvaXML can export fields whose validation gave no result.
            foreach (ParamControl pr in ControlList.Where(x => !x.NotExportable))
            {
                bool? ValidationResult = pr.ValidateField();

                if (ValidationResult == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// To consult the data in the equipment.
        /// </summary>
        /// <param name="Equip"></param>
        /// <returns></returns>
        public static bool ValidateParam(Meter Equip, bool ShowMessages = true)
        {
            // Decides whether the meter may be parameterized by checking whether it is logging.
            // The first group of families rereads LOG_STATUS unless memory is disabled; T160,
            // T160p and M150 return true without clearing the status; P300 and P600 read a legacy
            // response byte; any other family clears the status and returns true.
            try
            {
                switch (Equip.EquipFamily)
                {
                    case EquipmentUtils.T500_2:
                    case EquipmentUtils.M100:
                    case EquipmentUtils.M200:
                    case EquipmentUtils.M300:
                    case EquipmentUtils.M500:
                    case EquipmentUtils.P300_2:
                    case EquipmentUtils.L300:
                    case EquipmentUtils.P600_2:
                    case EquipmentUtils.L600:
                    case EquipmentUtils.PQ600:
                    case EquipmentUtils.PQ300:
                    case EquipmentUtils.P700:
                    case EquipmentUtils.MQ700:
                    case EquipmentUtils.PQ700:
                    case EquipmentUtils.PQA700:
                        if (Utils.IsMemoryDisabled(Equip))
                            return true;
                        Equip.Registers["LOG_STATUS"].Invalidate();
                        int? result = Equip.Registers["LOG_STATUS"].Value;

                        // Recording, Testing and Contingency block parameterization; the warning
                        // appears only with ShowMessages, but false is returned either way.
                        if (result == (int)ECU_LOGSTATUS.Recording || result == (int)ECU_LOGSTATUS.Testing || result == (int)ECU_LOGSTATUS.Contingency)
                        {
                            if (ShowMessages)
                            {
                                StatusHandler.Default.Status = new WarningStatus()
                                {
                                    Title = "ERROR_EquipamentoRegistrando",
                                    Description = "MENSAGEM_Registrando"
                                };
                                Utils.SetCursor(Utils.Ponteiro.Arrow);
                                MessageBox.Show(Utils.StringLocalizavel("MENSAGEM_Registrando"), Utils.StringLocalizavel("WARNING_Aviso"), MessageBoxButton.OK, MessageBoxImage.Warning);
                            }

                            return false;
                        }

                        break;

                    case EquipmentUtils.T160:
                    case EquipmentUtils.T160p:
                    case EquipmentUtils.M150:
                        return true;

                    case EquipmentUtils.P300:
                    case EquipmentUtils.P600:
                        string regname = "LOG_STATUS";
                        Equip.Registers[regname].Invalidate();
                        Equip.Protocol.LoadRegister(Equip.Registers[regname]);

                        // The legacy register is read explicitly and any nonzero value at
                        // Response[4] is treated like the logging states above.
                        if ((((RegVELLENOLegacy)Equip.Registers[regname]).Response[4]) > 0)
                        {
                            if (ShowMessages)
                            {
                                StatusHandler.Default.Status = new WarningStatus()
                                {
                                    Title = "ERROR_EquipamentoRegistrando",
                                    Description = "MENSAGEM_Registrando"
                                };
                                Utils.SetCursor(Utils.Ponteiro.Arrow);
                                MessageBox.Show(Utils.StringLocalizavel("MENSAGEM_Registrando"), Utils.StringLocalizavel("WARNING_Aviso"), MessageBoxButton.OK, MessageBoxImage.Warning);
                            }

                            return false;
                        }

                        break;
                }
                Utils.ClearStatus();
                return true;
            }
            catch (Exception ex)
            {
                // Same communication exception types as in the commit path; the error is shown
                // only with ShowMessages and the result is false.
                if (ex is PnPALException || ex is KeyNotFoundException || ex is TimeoutException)
                {
                    /*  A KeyNotFoundException is thrown when a command is sent to the device via
                     * one-way communications (example: udp) and no response is received, so no 
                     * error is created. This must be changed when a new error found register 
                     * is included in the firmware.
                     */

                    if (ShowMessages)
                    {
                        ErrorStatus currentStatus;
                        currentStatus = new ErrorStatus()
                        {
                            ErrorCode = ErrorStatus.GetErrorCode(
                            ErrorCodes.Modules.Parameterization,
                            ErrorCodes.Operations.WriteToEquip,
                            ErrorCodes.Error.ErroModbus,
                            ErrorStatus.ErrorSeverity.Expected
                            )
                        };

                        Utils.ShowErrorModbus(ex, currentStatus);
                    }
                    return false;
                }

                throw;
            }
        }

        public IBindableField RetrieveField(string fieldName)
        {
            // Returns the field of the first control with this binding name; First throws
            // InvalidOperationException when none matches, and the result is null when that
            // control's field is not an IBindableField.
            return ControlList.Where(x => x.BindingName == fieldName).First().Control as IBindableField;
        }

        public void CloseParam()
        {
            // Raised only when a handler is subscribed.
            if (DisposeParams != null)
                DisposeParams(this, new System.EventArgs());
        }

        /// <summary>
        /// Reads only the equipment descriptor of a saved file; the direct cast throws if the
        /// element does not deserialize to ParamSerialize.
        /// </summary>
        internal EquipInfoBase GetEquipInfo(string fileName)
        {
            XmlSerializer xmlSerial = new XmlSerializer(typeof(ParamSerialize));
            StringReader sr = new StringReader(GetXmlFile(fileName, strSer));
            ParamSerialize SaveData = (ParamSerialize)xmlSerial.Deserialize(sr);
            sr.Close();

            return SaveData.Equipment;
        }

        /// <summary>
        /// Import the data from a XML
        /// </summary>
        /// <param name="ParamSer"></param>
        internal void OpenXml(ParamSerialize ParamSer, IEnumerable<string> valid = null)
        {
            // Copies saved values into exportable bindable controls without writing to the meter.
            // The lookup key depends on the control kind: the prefix for quantity selectors,
            // IPConfig for the IP control, the binding name otherwise. An empty or missing value
            // leaves the control unchanged.
            foreach (ParamControl prControl in ControlList)
            {
                if (!prControl.NotExportable && prControl.Control is IBindableField)
                {
                    string val = "";

                    if (prControl is ParamPrefixQuantitySelector)
                    {
                        val = ParamSer.GetValueForRegister(((ParamPrefixQuantitySelector)prControl).Prefix.ToString());
                    }
                    else if (prControl is ParamIPConfig)
                    {
                        val = ParamSer.GetValueForRegister("IPConfig");
                    }
                    else if (prControl is ParamSlidingToggleControl && prControl.BindingName.Equals("bGprsEnable"))
                    {
                        val = ParamSer.GetValueForRegister(prControl.BindingName);
                        // A saved ON is loaded as OFF and the flag set, so the module is switched
                        // on by TurnOnModules only after the other registers are committed.
                        if (val == "ON")
                        {
                            TurnOnGprs = true;
                            val = "OFF";
                        }
                    }
                    else if (prControl is ParamSlidingToggleControl && prControl.BindingName.Equals("bBluetoothEnable"))
                    {
                        val = ParamSer.GetValueForRegister(prControl.BindingName);
                        if (val == "ON")
                        {
                            TurnOnBt = true;
                            val = "OFF";
                        }
                    }
                    else if (prControl is ParamIntComboBox)
                    {
                        val = ParamSer.GetValueForRegister(prControl.BindingName);
                        // The file stores the mapped value and the control receives the item's
                        // index: with Map values 10, 20, 30 a saved "20" becomes "1". First throws
                        // if no item maps to the saved value.
                        BoxItem item = ((ParamIntComboBox)prControl).Map.First(x => x.MapsTo.ToString() == val);
                        val = ((ParamIntComboBox)prControl).Map.IndexOf(item).ToString();
                    }
                    else
                    {
                        val = ParamSer.GetValueForRegister(prControl.BindingName);
                    }

                    if (!string.IsNullOrEmpty(val))
                    {
                        ((IBindableField)prControl.Control).SetTextValue(val);
                    }
                }
            }
        }
    }
}
