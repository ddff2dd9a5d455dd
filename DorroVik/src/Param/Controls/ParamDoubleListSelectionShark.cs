/*
 * Configures a Shark meter's data log from a two-list selector of quantities. BuildControl gives
 * the selector the log value block, the descriptor block and the interval register, and
 * UpdateTarget refreshes its list. CommitRegister runs only when the selector reports changes. It
 * turns the chosen quantities into a value block of register addresses and a descriptor block of
 * type and length codes, pads both to LogMaximumSize, and writes each block in two halves. It then
 * sets the interval, register count, sector count and reset-log registers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DorroVik.Controls;
using DorroVik.Core;

namespace DorroVik.Param.Controls
{
    public class ParamDoubleListSelectionShark : ParamControl
    {
        /// <summary>
        /// These codes go into the upper bits of each descriptor word built in CommitRegister.
        /// </summary>
        public enum SharkQuantityType
        {
            ASCII = 0,
            Bitmap = 1,
            SignedInteger = 2,
            Float = 3,
            Energy = 4,
            UnsignedInteger = 5,
            SignedInteger10Percent = 6,
            Disabled = 15
        }
        [XmlIgnore]
        private Meter _equip;
        public string DescriptorsBindingName { get; set; }
        public class SharkQuantity
        {
            [XmlAttribute("HarmType")]
            public string HarmType
            {
                get;
                set;
            }
            [XmlAttribute("HarmOrder")]
            public string HarmOrder
            {
                get;
                set;
            }
            [XmlAttribute("HarmPhase")]
            public string HarmPhase
            {
                get;
                set;
            }
            private string _loc;
            /// <summary>
            /// When there is no phase and either type or order is missing, the localized text is
            /// used as is. Otherwise it is a format string filled as {0} type, {1} phase, {2}
            /// order.
            /// </summary>
            public string LocalizedName {
                get
                {
                    if ((HarmType == null || HarmOrder == null) && HarmPhase == null)
                        return Utils.StringLocalizavel(_loc);
                    return string.Format(Utils.StringLocalizavel(_loc), HarmType, HarmPhase, HarmOrder);
                }
                set
                {
                    _loc = value;
                }
            }
            public int RegisterAddress { get; set; }
            /// <summary>
            /// Every 2 of Length counts as one slot in the value block. A Length of 4 fills two
            /// consecutive addresses; any other Length fills one.
            /// </summary>
            public int Length { get; set; }
            public SharkQuantityType DataType { get; set; }
        }
        public int LogMaximumSize { get; set; }
        public string BindingMask { get; set; }
        public string DescriptorMask { get; set; }
        public string RegisterAmountBinding { get; set; }
        public string SectorsBinding { get; set; }
        public string ResetLogAfterSaving { get; set; }
        public string IntervalBinding { get; set; }

        public List<SharkQuantity> SharkQuantities { get; set; }

        [XmlIgnore]
        public override System.Windows.Controls.Control Control { get; set; }

        public override event EventHandler ParameterValueChanged;

        public override void BuildControl(DorroVik.Core.Meter e)
        {
            _equip = e;
            var binder = new DorroVik.Controls.BindDoubleListSharkSelection(e.Protocol.GetRegisters(this.BindingName, LogMaximumSize), e.Protocol.GetRegisters(this.DescriptorsBindingName, LogMaximumSize), e.Protocol.Registers[this.IntervalBinding], this.SharkQuantities.ToList<object>()) { Height = 280, Width = 560 };
            binder.DoubleListSelection.DisplayMemberPath = "LocalizedName";
            Control = binder;
            // Both lists are sized from the longest name: 5 units per character plus 30. An empty
            // SharkQuantities list makes Max throw.
            int width = (SharkQuantities.Select(x => x.LocalizedName.Length).Max() * 5) + 30;
            (Control as DorroVik.Controls.DoubleListSelectionShark).DoubleListSelection.listDestination.Width = width;
            (Control as DorroVik.Controls.DoubleListSelectionShark).DoubleListSelection.listSource.Width = width;
        }
        /// <summary>
        /// Overridden with an empty body, so invalidating does nothing for this control.
        /// </summary>
        public override void InvalidateTarget()
        {
        }

        public override void UpdateTarget()
        {
            (Control as DorroVik.Controls.BindDoubleListSharkSelection).UpdateSelectionList();
        }

        public override void CommitRegister()
        {
            if ((this.Control as DorroVik.Controls.BindDoubleListSharkSelection).ChangesMade)
            {
                var regs = ((this.Control as DorroVik.Controls.BindDoubleListSharkSelection).DoubleListSelection.SelectedValues as List<object>).Cast<SharkQuantity>();
                // The value block is sized as the total Length halved. For example, lengths 2, 4
                // and 2 give 4 value slots and 3 descriptors.
                int[] valueBuffer = new int[regs.Sum(x => x.Length) / 2];
                int[] descBuffer = new int[regs.Count()];
                int index = 0;
                for (int i = 0; i < regs.Count(); i++)
                {
                    var obj = regs.ElementAt(i);
                    valueBuffer[index++] = obj.RegisterAddress;
                    // The descriptor word is the type code shifted left 4 bits plus Length. For
                    // example, Float (3) with Length 4 gives 48 + 4 = 52.
                    descBuffer[i] = ((int)obj.DataType << 4) + obj.Length;
                    if (obj.Length == 4)
                        valueBuffer[index++] = obj.RegisterAddress + 1;
                }

                // Both buffers are padded with zeros up to LogMaximumSize. If there are more
                // selected slots than that, the repeat count is negative and Repeat throws.
                int[] emptySetValue = Enumerable.Repeat(0, LogMaximumSize - valueBuffer.Count()).ToArray();
                int[] valueLogBuffer = valueBuffer.Concat(emptySetValue).ToArray();
                int[] emptySetDesc = Enumerable.Repeat(0, LogMaximumSize - descBuffer.Count()).ToArray();
                int[] descLogBuffer = descBuffer.Concat(emptySetDesc).ToArray();

                string[] regNames = new string[LogMaximumSize];
                string[] descNames = new string[LogMaximumSize];
                for (int i = 0; i < LogMaximumSize; i++)
                {
                    // BindingMask takes the slot index. DescriptorMask takes the index halved and
                    // the index itself, so slot 5 formats with 2 and 5.
                    regNames[i]=string.Format(BindingMask, i);
                    descNames[i]=string.Format(DescriptorMask, i/2, i);
                }
                // Each block is written in two halves: the first half of the values, then of the
                // descriptors, then the second halves in the same order. With LogMaximumSize 10
                // the split falls at 5.
                int middlePosition = regNames.Length / 2;
                // The interval comes from the combo box's selected item, a name paired with an
                // integer.
                this._equip.Registers[IntervalBinding].Value = ((KeyValuePair<string,int>)(this.Control as DorroVik.Controls.BindDoubleListSharkSelection).cbxInterval.SelectedValue).Value;
                this._equip.Protocol.WriteRegisters(Utils.SubArray(regNames,0,middlePosition), Utils.SubArray(valueLogBuffer, 0, middlePosition),false);
                this._equip.Protocol.WriteRegisters(Utils.SubArray(descNames, 0, middlePosition), Utils.SubArray(descLogBuffer, 0, middlePosition),false);
                this._equip.Protocol.WriteRegisters(Utils.SubArray(regNames, middlePosition), Utils.SubArray(valueLogBuffer, middlePosition),false);
                this._equip.Protocol.WriteRegisters(Utils.SubArray(descNames, middlePosition), Utils.SubArray(descLogBuffer, middlePosition),false);
                // The register count equals the number of value slots filled above.
                this._equip.Registers[this.RegisterAmountBinding].Value = regs.Sum(x => x.Length) / 2;
                this._equip.Registers[this.SectorsBinding].Value = 10;
                // Writes the meter's standard password into the ResetLogAfterSaving register.
                this._equip.Registers[this.ResetLogAfterSaving].Value = EquipShark200.SharkStandardPassword;
                (this.Control as DorroVik.Controls.BindDoubleListSharkSelection).ChangesMade = false;
            }
        }
    }
}
