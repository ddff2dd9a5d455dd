/*
 * Shows a labeled separator between parameter entries, built from the localized text of
 * LocalizedLabel. It has no register, so invalidate, commit and update are empty overrides. The
 * base versions would cast Control to IBindableField and use its binding expression.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DorroVik.Core;
using System.Data.SqlClient;
using DorroVik.Param.Regras;
using DorroVik.Param;

using System.Linq.Expressions;
using DorroVik.StatusServices;
using Xceed.Wpf.Toolkit;

using System.Xml.Serialization;
using DorroVik.Controls;
using DorroVik.DefEquipamentos;
using System.Runtime.CompilerServices;
using DorroVik.Oscillography;
using PnPAL.Register;

namespace DorroVik.Param.Controls
{
	public class ParamSeparator : ParamControl
	{
		[XmlIgnore]
		public override Control Control
		{
			get;
			set;
		}

		public override event EventHandler ParameterValueChanged;

		public override void BuildControl(Meter e)
		{
			// ParameterValueChanged is never raised here, because the view has no editable value.
			Control = new ParamSeparatorView(Utils.StringLocalizavel(this.LocalizedLabel));
		}

		public override void InvalidateTarget()
		{
		}

		public override void CommitRegister()
		{
		}

		public override void UpdateTarget()
		{
		}

		public override void BuildControl(Meter e, List<ParamControl> ctrlList)
		{
			throw new NotSupportedException();
		}

	}
}
