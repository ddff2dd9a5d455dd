/*
 * Groups other parameter controls under one entry, carrying a child list and a register name, but
 * builds no control itself, since both BuildControl overloads throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DorroVik.Core;
using System.Xml.Serialization;
using DorroVik.DefEquipamentos;

namespace DorroVik.Param.Controls
{
	public class ParamGroupControl : ParamControl
	{
		public List<ParamControl> ControlList { get; set; }

		[XmlIgnore]
		public override Control Control
		{
			get;
			set;
		}

		public override event EventHandler ParameterValueChanged;

		public string DynamicRegister { get; set; }

		public override void BuildControl(Meter e)
		{
			throw new NotSupportedException();
		}

		public override void BuildControl(Meter e, List<ParamControl> ctrlList)
		{
			throw new NotSupportedException();
		}
	}
}
