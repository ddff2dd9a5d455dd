/*
 * Builds a combo box of a meter's hardware inputs, bound to the register named by WriteBinding.
 * The input count comes from the BindingName register. For each input, the index plus Offset goes
 * to the iterator register, then the name registers are re-read and joined into the item text.
 * Selection changes are forwarded as ParameterValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using PnPAL;
using DorroVik.Controls;
using DorroVik.Core;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
	public class ParamHwInputs : ParamControl
	{
		public static readonly int COMBOBOX_HEIGHT = 25;

		public uint Offset { get; set; }
		public string IteratorBinding { get; set; }
		public string WriteBinding { get; set; }
		[XmlArray("Name")]
		[XmlArrayItem("Binding")]
		public string[] NameBindings { get; set; }

		[XmlIgnore]
		public override Control Control
		{
			get;
			set;
		}

		public override event EventHandler ParameterValueChanged;


		/// <summary>
		/// Adds the iterator and write registers to the base list, so the list covers every
		/// register the control reads or writes.
		/// </summary>
		public override List<string> EquipmentRegisters(Meter e)
		{
			List<string> registersList = base.EquipmentRegisters(e);
			registersList.Add(IteratorBinding);
			registersList.Add(WriteBinding);

			return registersList;
		}

		public override void BuildControl(Meter e)
		{
			BindComboBox control = new BindComboBox(e.Registers[WriteBinding], BindingName) { Height = COMBOBOX_HEIGHT };

			Control = control;

			int numberOfInputs = (int)e.Registers[BindingName];
			for (uint i = 0; i < numberOfInputs; i++)
			{
				// With Offset 1 and three inputs, the iterator receives 1, 2 and 3. The names are
				// read after this write, so they follow that index.
				e.Registers[IteratorBinding].Value = (int?)(i + Offset); 

				string name = string.Empty;
				for(int j = 0; j < NameBindings.Length; j++)
				{
					e.Registers[NameBindings[j]].Invalidate();
					name += DataConversionHub.HexToString(e.Registers[NameBindings[j]].Value, 4);
				}

				control.Items.Add(new ComboBoxItem() { Content = name });
				control.dictComboBox.Add((int)i, (int)i);
			}

			control.SetComboBoxBinding(System.Windows.Data.UpdateSourceTrigger.Explicit);
			control.Width = CONTROL_WIDTH;

			// The initial selection is set before the handler is attached, so it does not raise
			// ParameterValueChanged.
			control.SelectedIndex = (int)e.Registers[WriteBinding];

			control.SelectionChanged += new SelectionChangedEventHandler(bcbx_SelectionChanged);
		}

		void bcbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (ParameterValueChanged != null)
			{
				ParameterValueChanged(sender, e);
			}
		}

		public override void BuildControl(Meter e, List<ParamControl> ctrlList)
		{
			throw new NotSupportedException();
		}
	}
}
