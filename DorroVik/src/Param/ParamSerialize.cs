/*
 * Builds a serializable snapshot of an equipment's parameter values as name/value string pairs,
 * stamped with a version and an optional name. One constructor reads the current text of each
 * bindable control. GetAllOfflineParam instead builds default snapshots from the parameter
 * description file of each matching equipment definition. In both paths a prefix quantity selector
 * is keyed by its Prefix and an IP configuration control by the fixed key "IPConfig", so
 * GetValueForRegister lookups must use those keys for them.
 */
using DorroVik.DefEquipamentos;
using DorroVik.Param.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace DorroVik.Param
{
	public class ParamSerialize
	{
		/// <summary>
		/// Parameterless constructor used by XmlSerializer; it starts with an empty Values list and
		/// takes Version from Utils.Version, while Equipment and HardwareConfig stay null until
		/// set.
		/// </summary>
		public ParamSerialize() {
			Values = new System.Collections.Generic.List<ParamSerialize.ParamSerializeKeyValuePair>();
			Equipment = null;
			Version = Utils.Version;
		}

		/// <summary>
		/// Stores its own EquipInfoBase copy of the equipment, and skips controls whose Control is
		/// not an IBindableField.
		/// </summary>
		public ParamSerialize(EquipInfoBase equipment, IEnumerable<ParamControl> controls) : this()
		{
			Equipment = new EquipInfoBase(equipment);
			foreach (var tabParam in controls)
				if (tabParam.Control is IBindableField)
					Values.Add(tabParam is ParamPrefixQuantitySelector ?
						new ParamSerializeKeyValuePair((tabParam as ParamPrefixQuantitySelector).Prefix.ToString(), (tabParam.Control as IBindableField).GetTextValue())
						: tabParam is ParamIPConfig ?
						new ParamSerializeKeyValuePair("IPConfig", (tabParam.Control as IBindableField).GetTextValue())
						: new ParamSerializeKeyValuePair(tabParam.BindingName, (tabParam.Control as IBindableField).GetTextValue()));
		}

		[XmlAttribute("Version")]
		public float Version { get; set; }

		[XmlAttribute("Name")]
		public string Name { get; set; }

		public EquipInfoBase Equipment { get; set; }

		public List<ParamSerializeKeyValuePair> Values { get; set; }

		public List<ParamSerializeRegisters> HardwareConfig { get; set; }

		public static List<ParamSerialize> GetAllOfflineParam()
		{
			var Base = new List<ParamSerialize>();
			foreach (EquipInfo equip in Utils.GetAllEquipmentDefinitions().Equipamentos)
				if (equip.Equipamento.Name.Contains("G4") || equip.Equipamento.Name.Contains("PQA"))
					try
					{
						var OfflineRegisters = Utils.LoadXMLFile.GetDeserializedXML(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "equip", "param", equip.Param), typeof(Param.Controls.ParametrizacaoDesc)) as Param.Controls.ParametrizacaoDesc;
						var Offline = new ParamSerialize();
						foreach (var tabParam in OfflineRegisters.TabList)
							foreach (var param in tabParam.Controls)
								Offline.Values.Add(param is ParamPrefixQuantitySelector ?
									new ParamSerializeKeyValuePair((param as ParamPrefixQuantitySelector).Prefix.ToString(), String.Empty)
									: param is ParamIPConfig ?
									new ParamSerializeKeyValuePair("IPConfig", "127.0.0.1")
									: new ParamSerializeKeyValuePair(param.BindingName, "0"));
						// A description with no controls yields no snapshot; a kept one is named
						// after its Param file plus ".xml".
						if(Offline.Values.Any())
						{
							Offline.Equipment = new EquipInfoBase(equip as EquipInfoBase);
							Offline.Name = equip.Param + ".xml";
							Base.Add(Offline);
						}
					}
					catch { }
			return Base;
		}

		/// <summary>
		/// Returns the value of the first pair with that name, so a duplicate name later in the
		/// list is never seen; null means no match or a stored null value.
		/// </summary>
		public string GetValueForRegister(string registerName)
		{
			var SearchResult = Values.Where(o => o.RegisterName == registerName).Select(o=>o.RegisterValue);
			if (SearchResult.Count() == 0)
				return null;
			return SearchResult.First();
		}

		public class ParamSerializeKeyValuePair
		{
			public ParamSerializeKeyValuePair(string RegisterName, string RegisterValue)
			{
				this.RegisterName = RegisterName;
				this.RegisterValue = RegisterValue;
			}

			public ParamSerializeKeyValuePair()
			{
			}

			public string RegisterName { get; set; }

			public string RegisterValue { get; set; }
		}

		public class ParamSerializeRegisters
		{
			public ParamSerializeRegisters()
			{
			}

			public bool FirstInitialize { get; set; }

			public string RegisterName { get; set; }

			public int RegisterValue { get; set; }
		}
	}
}
