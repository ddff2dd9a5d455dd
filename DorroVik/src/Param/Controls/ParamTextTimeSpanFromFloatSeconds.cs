/*
 * Edits the register named by BindingName in a time-span text box. The binding uses an explicit
 * update trigger, so typing changes only the text until CommitRegister pushes it to the register.
 * Each text change is still forwarded as ParameterValueChanged.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using DorroVik.Controls;
using DorroVik.Core;

namespace DorroVik.Param.Controls
{
    public class ParamTextTimeSpanFromFloatSeconds : ParamControl
    {
		[System.Xml.Serialization.XmlIgnore]
		public override Control Control
		{
			get;
			set;
		}

		public override event EventHandler ParameterValueChanged;

		public override void BuildControl(Meter e)
		{
			Control = new BindTimeSpanTextBox(e.Registers[BindingName], UpdateSourceTrigger.Explicit, null, null);
			(Control as BindTimeSpanTextBox).Width = CONTROL_WIDTH;
			(Control as BindTimeSpanTextBox).TextChanged += new TextChangedEventHandler(ParamTextTimespanFromFloatSeconds_TextChanged);
		}

		public override void BuildControl(Meter e, System.Collections.Generic.List<ParamControl> ctrlList)
		{
			throw new NotSupportedException();
		}

		private void ParamTextTimespanFromFloatSeconds_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (ParameterValueChanged != null)
			{
				ParameterValueChanged(sender, e);
			}
		}
	}

}
