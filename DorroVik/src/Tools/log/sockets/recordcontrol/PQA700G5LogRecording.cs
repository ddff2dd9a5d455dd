using DorroVik.Core;
using DorroVik.Log.Sockets.RecordControl;
using Equipment = DorroVik.Core.Meter;

namespace DorroVik.tools.log.sockets.recordcontrol
{
	/// <summary>
	/// Classe que gerencia o controle de estado de gravação de um equipamento que tenha a ÚLTIMA versao da DLL PowerV2.dll
	/// </summary>
	class PQA700G5LogRecording : M500LogRecording
	{
		/// <summary>
		/// Construtor da Classe
		/// </summary>
		/// <param name="CurrentEquipment">Equipamento para controle de estado</param>
		public PQA700G5LogRecording(Equipment CurrentEquipment) : base(CurrentEquipment)
		{
		}

		/// <summary>
		/// Verificar se a formatação foi sucedida. Leitura do Count do número de áreas de LOG Livre = 0
		/// </summary>
		/// <returns></returns>
		public override bool FormatSuccessful()
		{
            bool bRetorno = false;
            int iLoop = 15; // 15 timeout to loop

            //necessario por causa da bateria descarregada
            var prevTimeout = this.Equipment.Protocol.PhysicalLayer.Timeout;
            // The previous timeout is saved so it can be put back once the retries end.
            this.Equipment.Protocol.PhysicalLayer.Timeout = 5000;

			// Each read costs one of the 15 attempts. After 15 reads without success the method
			// returns false.
			while (iLoop > 0 && !bRetorno)
			{
				try
				{
					this.Equipment.Registers[AreaCountRegister].Invalidate();
					// Success means the device reports zero free log areas.
					bRetorno = (int)Equipment.Registers[AreaCountRegister] == 0;
				}
				catch { }
				iLoop--;
			}

            // The saved timeout is restored before returning, whether or not formatting was
            // confirmed.
            this.Equipment.Protocol.PhysicalLayer.Timeout = prevTimeout;

            return (bRetorno);
		}
	}
}
