/*
 * Builds a selector view over a family of registers whose names follow the BindingName pattern,
 * showing the datalog headers for one prefix. Register access belongs to the view. Invalidate,
 * commit and update each call the matching view method instead of the base binding-expression
 * logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using DorroVik.StatusServices;
using DorroVik.Controls;
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using System.Xml.Serialization;
using DorroVik.Param.Regras;
using System.Windows.Input;
using System.ServiceModel;
using DorroVik.DefEquipamentos;
using Xceed.Wpf.Toolkit;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

using System.Data.SqlClient;
using DorroVik.Param.Controls;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using DorroVik.Oscillography;
using DorroVik.Data;
using OxyPlot.Wpf;
using System.Windows.Documents;

namespace DorroVik.Param.Controls
{
	public class ParamPrefixQuantitySelector : ParamControl
	{
		[XmlIgnore]
		public override Control Control
		{
			get;
			set;
		}

		// Prefixo dos cabeçalhos a exibir ("kilo", "mega"...)
		public DorroVik.Data.GroupPrefix Prefix { get; set; }

		public Criterion Criterion { get; set; }

		// Total de itens a ser exibido.
		public int MaxAmount { get; set; }

		// Quantidade de bits do registrador
		public int BitsPerRegister { get; set; }

		/// <summary>
		/// Lists MaxAmount register keys, starting at the name the view derives for index 0 and
		/// BitsPerRegister.
		/// </summary>
		public override List<string> EquipmentRegisters(Meter e)
		{
			var reg = PrefixQuantitySelectorView.GetRegisterName(0, BitsPerRegister, BindingName);

			return e.Protocol.GetRegisters(reg, MaxAmount).ToList().Select(x => { return x.Key; }).ToList();
		}

		public override event EventHandler ParameterValueChanged;

		public override void BuildControl(Meter e)
		{
			var headers = Utils.LoadXMLFile.GetDeserializedXML(e.GetCapabilityFullPath(EquipmentCapability.DatalogHeaders), typeof(Headers)) as Headers;

			var reg = PrefixQuantitySelectorView.GetRegisterName(0, BitsPerRegister, BindingName);

			var registers = e.Protocol.GetRegisters(reg, MaxAmount).ToList();

			// The view gets every protocol register whose whole key matches BindingName with its
			// first three placeholders replaced by [0-9]*. For example, Sel{0}_{1} becomes
			// ^Sel[0-9]*_[0-9]*$, which matches Sel3_12.
			registers = e.Protocol.Registers.Where(x => Regex.IsMatch(x.Key, string.Format("^{0}$", string.Format(BindingName, "[0-9]*", "[0-9]*", "[0-9]*")))).Select(x => { return x.Value; }).ToList();

			// Only headers whose Prefix equals this entry's Prefix are passed on, and the view is
			// given a fixed height of 200.
			Control = new PrefixQuantitySelectorView(registers, headers.Values.Where(x => x.Prefix == this.Prefix), BitsPerRegister, BindingName, this.Criterion);
			Control.Height = 200;
		}

		/// <summary>
		/// Control is cast with as, so these overrides need the view made by BuildControl to exist
		/// first.
		/// </summary>
		public override void InvalidateTarget()
		{
			(Control as PrefixQuantitySelectorView).Invalidate();
		}

		public override void CommitRegister()
		{
			(Control as PrefixQuantitySelectorView).Commit();
		}

		public override void UpdateTarget()
		{
			(Control as PrefixQuantitySelectorView).Update();
		}

		public override void BuildControl(Meter e, List<ParamControl> ctrlList)
		{
			throw new NotSupportedException();
		}
	}
}
