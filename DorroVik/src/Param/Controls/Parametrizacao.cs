/*
 * Defines the abstract base for parameter entries read from XML. Each subclass builds a WPF
 * Control tied to meter registers. The base supplies rule validation; commit, update and
 * invalidate through the control's binding expression; and rule-driven IsEnabled bindings.
 * BuildControl must run first, since every other member works on Control.
 * IsEqualToVisibilityConverter computes the enabled state for those rule bindings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Media;
using DorroVik.StatusServices;
using DorroVik.Controls;
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using System.Xml.Serialization;
using System.IO;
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
	// XmlSerializer reads a ParamControl element as a subclass only if that type is known to it,
	// which these attributes provide.
	[XmlInclude(typeof(ParamIntComboBox))]
	[XmlInclude(typeof(ParamIntTextBox))]
	[XmlInclude(typeof(ParamImageDisplay))]
	[XmlInclude(typeof(ParamDoubleUpDown))]
	[XmlInclude(typeof(ParamDateTimePickerWithSync))]
	[XmlInclude(typeof(ParamDateTimePicker))]
	[XmlInclude(typeof(ParamFloatTextBox))]
	[XmlInclude(typeof(ParamDoubleListSelection))]
	[XmlInclude(typeof(ParamCheckListBox))]
	[XmlInclude(typeof(ParamDoubleListSelectionShark))]
	[XmlInclude(typeof(ParamButton))]
	[XmlInclude(typeof(ParamDateInterval))]
	[XmlInclude(typeof(ParamPowerFactor))]
	[XmlInclude(typeof(ParamSlidingToggleControl))]
	[XmlInclude(typeof(ParamIMSPowerFactor))]
	[XmlInclude(typeof(ParamStringTextBox))]
	[XmlInclude(typeof(ParamStringPasswordBox))]
	[XmlInclude(typeof(ParamSeparator))]
	[XmlInclude(typeof(ParamStringTextBoxMultiLine))]
	[XmlInclude(typeof(ParamIPConfig))]
	[XmlInclude(typeof(ParamAutonomy))]
	[XmlInclude(typeof(ParamMQTTQuantitySelectorExtended))]
	[XmlInclude(typeof(ParamSlidingToggleControlNoRegister))]
	[XmlInclude(typeof(ParamPrefixQuantitySelector))]
	[XmlInclude(typeof(ParamMQTTQuantitySelector))]
	[XmlInclude(typeof(ParamHwInputs))]
	[XmlInclude(typeof(ParamDatePicker))]
	[XmlInclude(typeof(ParamFloatMultipleTarget))]
	[XmlInclude(typeof(ParamBaudRate))]
	[XmlInclude(typeof(ParamIntPasswordBox))]
	[XmlInclude(typeof(ParamGroupControl))]
	[XmlInclude(typeof(ParamSelectorScreen))]
	[XmlInclude(typeof(ParamTimeSelection))]
	[XmlInclude(typeof(ParamFloatIgnore))]
	[XmlInclude(typeof(ParamIntIgnore))]
	[XmlInclude(typeof(ParamTextTimeSpanFromFloatSeconds))]
	public abstract class ParamControl
	{
		[XmlIgnore] public const Int32 CONTROL_WIDTH = 160;
		[XmlIgnore] public const Int32 CONTROL_HEIGHT = 20;
		[XmlIgnore] public const Int32 SYNC_BUTTON_WIDTH = 28;

		[XmlIgnore] public TabItem ParentVisualTab;

		public abstract event EventHandler ParameterValueChanged;

		[XmlIgnore]
		public abstract Control Control
		{
			get;
			set;
		}

		#region Constructor

		/// <summary>
		/// Cria uma nova instância de ParamControl
		/// </summary>
		protected ParamControl()
		{
		}

		#endregion

		#region Métodos Públicos

		// Both overloads throw unless overridden, so a subclass supports only the forms it
		// overrides. The list form also receives the sibling entries.
		public virtual void BuildControl(Meter e) { throw new NotSupportedException(); }

		public virtual void BuildControl(Meter e, List<ParamControl> ctrlList) { throw new NotSupportedException(); }

		#endregion

		public string LocalizedLabel { get; set; }
		public string BindingName { get; set; }

		public List<ParamRule> RuleList { get; set; }

		[XmlIgnore]
		private Brush DefaultBrushColor = null;

		// Subclasses extend or replace this list, as ParamHwInputs adds its iterator and write
		// registers.
		public virtual List<string> EquipmentRegisters(Meter e)
		{
			return new List<string> { BindingName };
		}

		public bool? InvalidateBinding { get; set; }

		public bool? RequireAccessToControlList { get; set; }

		[XmlAttribute("NoExport")]
		public bool NotExportable { get; set; }

		public bool? NeedRefresh { get; set; }

		public bool? CommitAtLast { get; set; }

		public bool NoCommit { get; set; }

		public String ToolTip { get; set; }

		// Returns true when the control is disabled, has no rules, or passes every rule. Returns
		// false on a failing rule, after a red border and an error status. Returns null on an
		// undecided rule, after disabling the control. A DoNotCommitResultRule never decides the
		// result.
		public bool? ValidateField()
		{
			Control.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));

			if (!Control.IsEnabled)
			{
				return true;
			}

			if (DefaultBrushColor == null)
			{
				DefaultBrushColor = Control.BorderBrush;
			}

			// Rules run in order, and the first failing or undecided one ends the loop. If rule A
			// passes and B fails, A re-enables the control and restores its border, then B paints
			// it red and returns false.
			foreach (ParamRule x in RuleList)
			{
				bool? isValid = x.Validate((this.Control as IBindableField).ValueAsObject);
				if (isValid == false && !(x is DoNotCommitResultRule))
				{
					Control.BorderBrush = Brushes.Red;
					StatusHandler.Default.Status = new ErrorStatus
					{
						Title = (LocalizedString)"ERROR_Title_ParamInvalido",
						Description = (LocalizedString)"ERROR_ParamInvalido",
						InnerException = null,
						ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.Parameterize, ErrorCodes.Error.InvalidParameters, ErrorStatus.ErrorSeverity.Expected)
					};

					return false;
				}
				else if (isValid == null && !(x is DoNotCommitResultRule))
				{
					Control.IsEnabled = false;
					return null;
				}

				Control.IsEnabled = true;
				Control.BorderBrush = DefaultBrushColor;

				continue;
			}

			return true;
		}

		// Checks a caller-supplied list instead. It does not skip a disabled control, validates
		// null when Control is not an IBindableField, lets DoNotCommitResultRule decide, and never
		// restores the saved border.
		public bool? ValidateField(List<ParamRule> RuleList)
		{
			object valueAsObject;
			foreach (ParamRule x in RuleList)
			{
				valueAsObject = null;

				if (Control is IBindableField)
				{
					valueAsObject = (Control as IBindableField).ValueAsObject;
				}

				var isValid = x.Validate(valueAsObject);
				if (isValid == false)
				{
					Control.BorderBrush = Brushes.Red;
					StatusHandler.Default.Status = new ErrorStatus
					{
						Title = (LocalizedString)"ERROR_Title_ParamInvalido",
						Description = (LocalizedString)"ERROR_ParamInvalido",
						InnerException = null,
						ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.Parameterize, ErrorCodes.Error.InvalidParameters, ErrorStatus.ErrorSeverity.Expected)
					};

					return false;
				}
				else if (isValid == null)
				{
					Control.IsEnabled = false;
					return null;
				}

				Control.IsEnabled = true;

				continue;
			}

			return true;
		}

		/// <summary>
		/// Commit value to device and check for error
		/// </summary>
		public virtual void CommitRegister()
		{
			// Non-bindable controls are left alone. Otherwise the value is always written to the
			// source, and a binding left in UpdateSourceError raises PnPALException.
			if (Control is IBindableField)
			{
				var bindExpression = (Control as IBindableField).bindExpression;

				//Update source Always
				bindExpression.UpdateSource();

				if (InvalidateBinding == true)
				{
					BindingBase bindingBase = (Control as IBindableField).bindExpression.ParentBindingBase;

					// Only a single Binding's source register is invalidated; a MultiBinding is
					// passed over.
					if (bindingBase is Binding)
						((bindingBase as Binding).Source as RegisterBase).Invalidate();
				}

				if (bindExpression.Status == BindingStatus.UpdateSourceError)
				{
					throw new PnPALException();
				}
			}

		}

		// Re-reads the bound register into the control. A null binding expression is skipped, and
		// a target error raises PnPALException.
		public virtual void UpdateTarget()
		{
			var bexp = (Control as IBindableField).bindExpression;

			bexp?.UpdateTarget();
			
			if (bexp?.Status == BindingStatus.UpdateTargetError)
			{
				throw new PnPALException();
			}
		}

		// Calls Invalidate on the register behind a single binding, or on each child binding's
		// register for a MultiBinding.
		public virtual void InvalidateTarget()
		{
			BindingBase bindingBase = (Control as IBindableField).bindExpression.ParentBindingBase;

			if (bindingBase is Binding)
				((bindingBase as Binding).Source as RegisterBase).Invalidate();
			else
				foreach (BindingBase i in (bindingBase as MultiBinding).Bindings)
					((i as Binding).Source as RegisterBase).Invalidate();
		}

		public virtual bool IgnoreControl()
		{
			return false;
		}

		// Binds IsEnabled to the values named by IgnoreFieldWhen and ActivateFieldWhen rules.
		// Through IsEqualToVisibilityConverter, the control is enabled only while no reference
		// equals its paired value.
		internal void CreateIgnoreFieldBindings(Meter e, List<ParamControl> ctrlList)
		{
			var ifw = RuleList.Where(x => x is IgnoreFieldWhen).Cast<IgnoreFieldWhen>();
			if (ifw.Count() > 0)
			{
				// There is one child binding per IgnoreFieldWhen rule, paired by position with its
				// ReferenceValue. With references A and B and values 1 and 0, the control is
				// disabled when A is 1 or B is 0.
				var multiBind = new MultiBinding
				{
					UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
					Converter = Parametrizacao.cvtIsEqualToVisibility,
					ConverterParameter = ifw.Select(x => x.ReferenceValue).ToArray(),
					Mode = BindingMode.OneWay
				};

				foreach (IgnoreFieldWhen x in ifw)
				{
					var aux = new Binding
					{
						UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
						Mode = BindingMode.OneWay
					};

					//Encontra se a referencia é um controle não associada a registradores
					var refCtrl = ctrlList.FirstOrDefault(x1 => x1.BindingName == x.Reference);

					// A sibling implementing IParamWithNoRegister is bound through its own
					// property and converter. Any other reference binds to the register of that
					// name.
					if (refCtrl != null && refCtrl is IParamWithNoRegister)
					{
						aux.Source = refCtrl.Control;
						aux.Path = new PropertyPath((refCtrl as IParamWithNoRegister).Property);

						if ((refCtrl as IParamWithNoRegister).Converter != null)
							aux.Converter = (refCtrl as IParamWithNoRegister).Converter;
					}
					else
					{
						aux.Source = e.Registers[x.Reference];
						aux.Path = new PropertyPath(Utils.ValuePath);
					}

					multiBind.Bindings.Add(aux);
				}

				Control.SetBinding(UIElement.IsEnabledProperty, multiBind);
			}

			var afw = RuleList.Where(x => x is ActivateFieldWhen).Cast<ActivateFieldWhen>();
			// Applied only when there is exactly one ActivateFieldWhen rule, with its References
			// and ReferencesValues paired by position.
			if (afw.Count() == 1)
			{
				var multiBind = new MultiBinding
				{
					UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
					Converter = Parametrizacao.cvtIsEqualToVisibility,
					ConverterParameter = afw.First().ReferencesValues.ToArray(),
					Mode = BindingMode.OneWay
				};

				foreach (String reference in afw.First().References)
				{
					var aux = new Binding
					{
						UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
						Mode = BindingMode.OneWay
					};

					//Encontra se a referencia é um controle não associada a registradores
					var refCtrl = ctrlList.FirstOrDefault(x => x.BindingName == reference);

					if (refCtrl != null && refCtrl is IParamWithNoRegister)
					{
						aux.Source = refCtrl.Control;
						aux.Path = new PropertyPath((refCtrl as IParamWithNoRegister).Property);

						if ((refCtrl as IParamWithNoRegister).Converter != null)
							aux.Converter = (refCtrl as IParamWithNoRegister).Converter;
					}
					else
					{
						aux.Source = e.Registers[reference];
						aux.Path = new PropertyPath(Utils.ValuePath);
					}

					multiBind.Bindings.Add(aux);
				}

				// SetBinding replaces the IsEnabled binding set above, so when both rule kinds
				// exist, this one remains.
				Control.SetBinding(UIElement.IsEnabledProperty, multiBind);
			}
		}
	}

	public class ParametrizacaoDesc
	{
		public Boolean? LoadParamsIndividually { get; set; }

		public List<TabParametrizacao> TabList { get; set; }
	}

	public class IsEqualToVisibilityConverter : IMultiValueConverter
	{
		/// <summary>
		/// Returns false at the first value equal to the reference value at the same position,
		/// otherwise true; values [2, 5] against [1, 5] give false. The parameter must be an int
		/// array at least as long as values, and each value a boxed int, or the casts and indexing
		/// throw.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var referenceValues = (int[])parameter;

			for (int i = 0; i < values.Length; i++)
			{
				if ((int)values[i] == referenceValues[i])
				{
					return false;
				}
			}

			return true;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
