/*
 * Builds a ParamAutonomyView from four inputs: the meter's available-memory figure, each bound
 * block's enable flag and byte size, a fixed size per register, and a log-interval value chosen
 * through Map. BuildControl must run first, because it stores the meter and fills the two
 * dictionaries. UpdateTarget reuses those dictionaries when it rebuilds the view.
 * OnReceiveParameterChanged then pushes later changes of the log interval or of a block's flag
 * into the current view without rebuilding it.
 */
using DorroVik.Controls;
using DorroVik.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PnPAL;
using PnPAL.Register;

namespace DorroVik.Param.Controls
{
    public class ParamAutonomy : ParamControl, Parametrizacao.INotifyParameterChangedListener
    {
        /// <summary>
        /// Keyed by each binding's register name and handed to the view, which works on the same
        /// SmartBool objects. BuildControl uses Add, so calling it twice with the same Bindings
        /// throws on the repeated key.
        /// </summary>
        [XmlIgnore]
        private Dictionary<string, ParamAutonomyView.SmartBool> activeBlocks=new Dictionary<string, ParamAutonomyView.SmartBool>();
        [XmlIgnore]
        private Dictionary<string, int> sizeBlocks = new Dictionary<string, int>();

        /// <summary>
        /// Translates a raw value of the LogInterval register (Value) into the number given to the
        /// view (MapsTo). The first matching entry wins, and no match makes First throw.
        /// </summary>
        public class Mapping
        {
            [XmlAttribute("Value")]
            public int Value { get; set; }
            [XmlAttribute("MapsTo")]
            public int MapsTo { get; set; }
        }
        public class BlockSizeEnabled
        {
            public string BindingRegister { get; set; }
            public int ByteSize { get; set; }
        }
        [XmlIgnore]
        public override System.Windows.Controls.Control Control { get; set; }

        public override event EventHandler ParameterValueChanged;
        [XmlIgnore]
        private Meter _e { get; set; }
        public int FixedSizeByReg { get; set; }
        public List<Mapping> Map { get; set; }
        public string LogInterval { get; set; }
        [XmlArrayItem("Binding")]
        public List<BlockSizeEnabled> Bindings { get; set; }
        /// <summary>
        /// Appends each binding register to the base list, so the block flags count among this
        /// control's meter registers.
        /// </summary>
        public override List<string> EquipmentRegisters(Meter e)
        {
            var regNames = base.EquipmentRegisters(e);
            regNames.AddRange(Bindings.Select(x => x.BindingRegister));
            return regNames;
        }
        public override void BuildControl(Meter e)
        {
            _e = e;
            foreach (var bind in this.Bindings)
            {
                // The enable flag is read once here from the register's current value through
                // HexToBool.
                this.activeBlocks.Add(bind.BindingRegister, new ParamAutonomyView.SmartBool(e.Registers[bind.BindingRegister].Value.HexToBool()));
                this.sizeBlocks.Add(bind.BindingRegister, bind.ByteSize);
            }
            // The protocol loads the BindingName register before its value or response is read
            // below.
            e.Protocol.LoadRegister(e.Registers[BindingName]);
            var reg = e.Registers[BindingName];
            int availableMemory;
            // A virtual register holds the figure directly as its value. Any other register is
            // cast to RegVELLENOLegacy and the figure is parsed from its raw response.
            if (reg is VirtualRegister)
            {
                availableMemory = (Int32)reg.Value;
            }
            else
            {
                var buffer = (reg as RegVELLENOLegacy).Response;
                // The available memory is a big-endian 32-bit number in response bytes 3–6. For
                // example, 00 00 01 2C gives 300.
                availableMemory = (buffer.ElementAt(3) << 24) + (buffer.ElementAt(4) << 16) + (buffer.ElementAt(5) << 8) + buffer.ElementAt(6);
            }
            // The log-interval value comes from Map by the LogInterval register's integer value.
            // For example, a register value of 2 with an entry Value=2, MapsTo=15 passes 15.
            Control = new ParamAutonomyView(availableMemory, this.activeBlocks, this.sizeBlocks, this.FixedSizeByReg, this.Map.Where(x => (int)e.Registers[LogInterval] == x.Value).First().MapsTo);
        }

        /// <summary>
        /// Repeats the BuildControl read so the view is recreated with a fresh memory figure,
        /// keeping the same block dictionaries.
        /// </summary>
        public override void UpdateTarget()
        {
            _e.Protocol.LoadRegister(_e.Registers[BindingName]);
            var reg = _e.Registers[BindingName];
            int availableMemory;
            if (reg is VirtualRegister)
            {
                availableMemory = (Int32)reg.Value;
            }
            else
            {
                var buffer = (reg as RegVELLENOLegacy).Response;
                availableMemory = (buffer.ElementAt(3) << 24) + (buffer.ElementAt(4) << 16) + (buffer.ElementAt(5) << 8) + buffer.ElementAt(6);
            }
            Control = new ParamAutonomyView(availableMemory, this.activeBlocks, this.sizeBlocks, this.FixedSizeByReg, this.Map.Where(x => (int)_e.Registers[LogInterval] == x.Value).First().MapsTo);
        }
        public void OnReceiveParameterChanged(object sender, Parametrizacao.ParameterChangedEventArgs args)
        {
            // The cast assumes the control is the ParamAutonomyView built earlier.
            ParamAutonomyView view = (Control as ParamAutonomyView);
            // A log-interval change is mapped through Map and returns here, so that name is never
            // also checked as a block.
            if (args.ParameterName == LogInterval)
            {
                view.LogInterval = this.Map.Where(x => (int)args.NewValue == x.Value).First().MapsTo;
                return;
            }
            // Names that match no block are ignored.
            if (view.ActiveBlocks.ContainsKey(args.ParameterName))
            {
                view.ActiveBlocks[args.ParameterName].Value = (bool)args.NewValue;
            }
        }
    }
}
