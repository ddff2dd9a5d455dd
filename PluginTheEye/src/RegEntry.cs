using System;

namespace PluginTheEye {
	/// <summary>
	/// Representa o resultado de uma leitura & escrita assíncrona de um único registrador
	/// </summary>
	public class RegEntry {
		/// <summary>
		/// Valor Modificado
		/// </summary>
		public double Value { get; set; }
		/// <summary>
		/// Valor Original retornado pelo dispositivo
		/// </summary>
		public double ReadValue { get; set; }
		/// <summary>
		/// Momento da Execução
		/// </summary>
		public DateTime Moment { get; set; }
	}
}
