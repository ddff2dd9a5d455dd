using DorroVik.Log;
using DorroVik.Log.Quantities;
using DorroVik.Log.Sockets;

namespace DorroVik.tools.log.sockets
{
	/// <summary>
	/// Gerencia o download/save do Log de um C300  - nova (e antiga) DLL
	/// </summary>
	public class C300LogDownload : M500LogDownload
	{
		/// <summary>
		/// These override the register names the base class uses for the total record count and the
		/// row index.
		/// </summary>
		protected override string RecordCountRegister => "u32TotalLinhas";

		protected override string RowIndexRegister => "u32IndiceLinhas";

		/// <summary>
		/// Construtor da Classe
		/// </summary>
		/// <param name="settings">Argumentos passados por linha de comando</param>
		public C300LogDownload(LogSettings settings) : base(settings)
		{

		}
	}
}
