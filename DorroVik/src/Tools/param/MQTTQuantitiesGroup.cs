/*
 * Builds a display group of MQTT quantity items that share one unit, choosing its icon and
 * localized name once in the constructor. The icon comes from GetHeaderIcon, driven by the unit
 * and by whether any item's UnitIdentifier is "D" or "IO". The name follows a chain of unit
 * checks, with a suffix added when any identifier contains a percent sign.
 */
using DorroVik.Log;
using DorroVik.Param;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DorroVik.tools.param
{
	/// <summary>
	/// Agrupa as Grandezas de um mesmo tipo para uso na seção de MQTT
	/// </summary>
	public class MQTTQuantitiesGroup : INotifyPropertyChanged
	{
		/// <summary>
		/// Unidade da grandeza deste grupo
		/// </summary>
		public tagquantityunits Unit { get; private set; }

		/// <summary>
		/// Nome do Grupo
		/// </summary>
		[Obfuscation(Feature = "renaming")]
		public string Name { get; set; }

		/// <summary>
		/// Icone do grupo
		/// </summary>
		[Obfuscation(Feature = "renaming")]
		public ImageSource ImgSource { get; set; }

		/// <summary>
		/// Lista com as grandezas contidas nele
		/// </summary>
		[Obfuscation(Feature = "renaming")]
		public List<MQTTQuantitiesItem> Quantities { get; set; }

		/// <summary>
		/// Chamado quando uma propriedade de um item é alterada
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Inicializador do grupo de grandezas
		/// </summary>
		/// <param name="unit">Unidade da grandeza</param>
		/// <param name="quantities">Grandezas pertencentes a este grupo</param>
		public MQTTQuantitiesGroup(tagquantityunits unit, IEnumerable<MQTTQuantitiesItem> quantities)
		{
			Unit = unit;
			// The items are copied into a new list, but the checks below read the quantities
			// argument itself.
			this.Quantities = quantities.ToList();

			//Atribui a Imagem
			if (quantities.Any(x => x.UnitIdentifier == "D"))
			{
				// A "D" item takes precedence over an "IO" item, so a group that has both gets the
				// Demand icon.
				ImgSource = GetHeaderIcon(unit, Criterion.Demand);
			}
			else if (quantities.Any(x => x.UnitIdentifier == "IO"))
			{
				ImgSource = GetHeaderIcon(unit, Criterion.IO);
			}
			else
			{
				// The criterion only changes the icon for VA, WATTS and VARS (Demand) and for NONE
				// (IO); other units ignore it.
				ImgSource = GetHeaderIcon(unit, Criterion.None);
			}

			//Atualiza o Nome
			//Caso em que tem quantidades "Demandas", atualiza o nome para "Instantâneas Demanda"
			if (unit == tagquantityunits.ID_QU_WATTS && quantities.Any(x => x.UnitIdentifier == "D"))
			{
				// The demand name applies only to a WATTS group; a VA or VARS group with "D" items
				// still gets its plain unit name further down.
				Name = Utils.StringLocalizavel("INSTANTANEAS_Demanda");
			}
			//Caso em que tem quantidade I/O, atualiza o nome para "Entradas / Saídas"
			else if (unit == tagquantityunits.ID_QU_NONE && quantities.Any(x => x.UnitIdentifier == "IO"))
			{
				Name = Utils.StringLocalizavel("OBSERVATION_IO");
			}
			else if (unit == tagquantityunits.ID_QU_VOLTS)
			{
				Name = Utils.StringLocalizavel("GRANDEZA_Tensao");
			}
			else if (unit == tagquantityunits.ID_QU_AMPS)
			{
				Name = Utils.StringLocalizavel("INSTANTANEAS_Corrente");
			}
			else if (unit == tagquantityunits.ID_QU_HERTZ)
			{
				Name = Utils.StringLocalizavel("MAP_SCR_Freq");
			}
			else if (unit == tagquantityunits.ID_QU_WATTS)
			{
				Name = Utils.StringLocalizavel("MAP_SCR_Power");
			}
			else if (unit == tagquantityunits.ID_QU_VARS)
			{
				Name = Utils.StringLocalizavel("MAP_SCR_ReativePower");
			}
			else if (unit == tagquantityunits.ID_QU_VA)
			{
				Name = Utils.StringLocalizavel("UNIDADE_PotenciaAparente");
			}
			else if (unit == tagquantityunits.ID_QU_PERCENT)
			{
				Name = Utils.StringLocalizavel("INSTANTANEAS_THD");
			}
			else if (unit == tagquantityunits.ID_QU_WATTHOURS || unit == tagquantityunits.ID_QU_VAHOURS || unit == tagquantityunits.ID_QU_VARHOURS)
			{
				Name = Utils.StringLocalizavel("LABEL_Energia");
			}
			else
			{
				// Every unit not matched above, including NONE with no "IO" item, gets this power
				// factor name.
				Name = Utils.StringLocalizavel("GRANDEZA_FatorDePotencia");
			}

			//Caso tenha alguma unidade percentual
			if (quantities.Any(x => x.UnitIdentifier.Contains("%")))
			{
				// The suffix is added after the whole chain, so a VOLTS group with a "%"
				// identifier ends up as the voltage name followed by the bracketed localized text.
				Name = Name + " (" +  Utils.StringLocalizavel("BUTTON_HarmEstat") + ")";
			}
		}

		/// <summary>
		/// Chamador do Evento
		/// </summary>
		/// <param name="name"></param>
		protected void OnPropertyChanged(string name)
		{
			// Copying the delegate to a local makes the null check and the call use the same
			// handler list.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		private ImageSource GetHeaderIcon(tagquantityunits unit, Criterion crit)
		{
			string imagePath;

			// Maps the unit to an image in the application's resources; Demand variants exist only
			// for VA, WATTS and VARS, and the IO variant only for NONE.
			switch (unit)
			{
				case tagquantityunits.ID_QU_VOLTS:
					imagePath = "pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraVU.png";
					break;
				case tagquantityunits.ID_QU_AMPS:
					imagePath = "pack://application:,,,/DorroVik;component/img/Instantanea/32_Corrente.png";
					break;
				case tagquantityunits.ID_QU_VA:
					imagePath = crit == Criterion.Demand ? "pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraSd.png" : "pack://application:,,,/DorroVik;component/img/Instantanea/32_PotAparente.png";
					break;
				case tagquantityunits.ID_QU_WATTS:
					imagePath = crit == Criterion.Demand ? "pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraPd.png" : "pack://application:,,,/DorroVik;component/img/Instantanea/32_PotAtiva.png";
					break;
				case tagquantityunits.ID_QU_VARS:
					imagePath = crit == Criterion.Demand ? "pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraQd.png" : "pack://application:,,,/DorroVik;component/img/Instantanea/32_PotReativa.png";
					break;
				case tagquantityunits.ID_QU_HERTZ:
					imagePath = "pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraF.png";
					break;
				case tagquantityunits.ID_QU_VARHOURS:
					imagePath = "pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraQh.png";
					break;
				case tagquantityunits.ID_QU_WATTHOURS:
					imagePath = "pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraPh.png";
					break;
				case tagquantityunits.ID_QU_VAHOURS:
					imagePath = "pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraSh.png";
					break;
				case tagquantityunits.ID_QU_PERCENT:
					imagePath = "pack://application:,,,/DorroVik;component/img/Instantanea/32_Porcento.png";
					break;
				case tagquantityunits.ID_QU_NONE:
					// NONE without the IO criterion falls back to the same generic image as the
					// default case.
					imagePath = crit == Criterion.IO ? "pack://application:,,,/DorroVik;component/img/Instantanea/32_Letra_IO.png" : "pack://application:,,,/DorroVik;component/img/Dados/16_MemoriaMassa.png";
					break;
				default:
					imagePath = "pack://application:,,,/DorroVik;component/img/Dados/16_MemoriaMassa.png";
					break;
			}

			// Each call creates a new BitmapImage from the pack URI, so groups do not share image
			// instances.
			return new BitmapImage(new Uri(imagePath));
		}
	}
}
