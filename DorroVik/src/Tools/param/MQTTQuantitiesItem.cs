using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;

namespace DorroVik.tools.param
{
	/// <summary>
	/// Classe base para adição de Grandezas dentro de configurações de MQTT (Conversão e Redirect)
	/// </summary>
	public class MQTTQuantitiesItem : DependencyObject, INotifyPropertyChanged
	{
		/// <summary>
		/// Nome da Grandeza
		/// </summary>
		private string _name;

		/// <summary>
		/// Nome que aparece em tela da Grandeza
		/// </summary>
		[Obfuscation(Feature = "renaming")]
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// PropertyChanged is raised on every assignment, even when the value is unchanged.
				_name = value;

				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs("Name"));
				}
			}
		}

		/// <summary>
		/// A Label da Grandeza que aparece no XML (No momento da Localização)
		/// </summary>
		[XmlAttribute("Label")]
		public string LocalizedLabel { get; set; }

		/// <summary>
		/// Texto a ser exibido caso se utilize esta classe num Combo Box por exemplo
		/// </summary>
		public string Text { get { return Utils.StringLocalizavel(this.LocalizedLabel); } }

		/// <summary>
		/// Posição da Bit deste elemento
		/// </summary>
		private int _bitPosition;

		/// <summary>
		/// Recupera a posição de bit desta grandeza
		/// </summary>
		[XmlAttribute("BitPosition")]
		public int BitPosition
		{
			get
			{
				return _bitPosition;
			}
			set
			{
				// This also notifies on every set, with no comparison to the old value.
				_bitPosition = value;

				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs("BitPosition"));
				}
			}
		}

		/// <summary>
		/// Recuper a Unidade desta grandeza no Pqa (IDENTIFICATION_STRING)
		/// </summary>
		[XmlAttribute("UnitIdentifier")]
		public string UnitIdentifier { get; set; }

		private bool _state;

		/// <summary>
		/// Caso exista um box ao lado
		/// </summary>
		public bool State
		{
			get { return _state; }
			set
			{
				// State and Enabled notify through OnPropertyChanged, while Name and BitPosition
				// raise the event inline. Both paths behave the same.
				_state = value;
				OnPropertyChanged("State");
			}
		}

		/// <summary>
		/// Variável que indica se esta propriedade está válida ou não
		/// </summary>
		private bool _enabled;

		/// <summary>
		/// Indica se esta propriedade deve ser habilitada ou não
		/// </summary>
		public bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				_enabled = value;
				OnPropertyChanged("Enabled");
			}
		}

		/// <summary>
		/// Construtor Defualt, define o campo Enabled como true
		/// </summary>
		public MQTTQuantitiesItem()
		{
			// Items built through this constructor start enabled. This includes items created by
			// XmlSerializer, which the XmlAttribute members are marked for.
			this.Enabled = true;
		}

		/// <summary>
		/// Dispara o evento de mudança de propriedade dos item da Classe
		/// </summary>
		/// <param name="name"></param>
		protected void OnPropertyChanged(string name)
		{
			// The handler is copied to a local so that a concurrent unsubscribe cannot null it
			// between the check and the call.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Evento chamado quando uma propriedade da grandeza é alterada
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
