using DorroVik.Log;
using DorroVik.Log.Quantities;
using DorroVik.Log.Sockets;

namespace DorroVik.tools.log.sockets
{
	/// <summary>
	/// Gerencia o download do Log de um equipamento T500 e derivados
	/// </summary>
	public class T500LogDownload : M500LogDownload
	{
		protected override string RecordCountRegister => "u32TotalLinhas";

		/// <summary>
		/// This differs from the C300 override only in the row index register name.
		/// </summary>
		protected override string RowIndexRegister => "s32IndiceLinha";

		/// <summary>
		/// Inicializador da Classe
		/// </summary>
		/// <param name="settings"></param>
		public T500LogDownload(LogSettings settings) : base(settings)
		{
		}
	}
}
