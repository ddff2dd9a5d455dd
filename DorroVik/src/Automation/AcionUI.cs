using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static DorroVik.StatusServices.ErrorCodes;

namespace DorroVik.Automation
{
    /// <summary>
    /// Builds the relay view (Acionamentos): one row for each relay that the meter's Relays
    /// capability file lists (a list of RelayOutput), with the relay's state read from its
    /// RelayStatusRegister and a button that switches it by writing that register.
    /// </summary>
    public class AcionUI
    {
        private Meter Equip;
        private Thickness CONTROL_THICKNESS = new Thickness(5);

        public AcionUI(Meter equip)
        {
            Equip = equip;
        }

        /// <summary>
        /// A read that fails while the view is built is thrown to the caller, which reports the
        /// lost communication.
        /// </summary>
        public Grid LoadAcionamentos()
        {
            Grid grid = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = CONTROL_THICKNESS
            };
            for (int column = 0; column < 3; column++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            foreach (RelayOutput relay in CarregarReles())
            {
                TextBlock estado = new TextBlock
                {
                    Text = TextoEstado(LerEstado(relay)),
                    Margin = CONTROL_THICKNESS,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Button botao = new Button
                {
                    Content = Utils.StringLocalizavel("BUTTON_Acionamentos"),
                    ToolTip = Utils.StringLocalizavel("HINTS_Acionamentos"),
                    Margin = CONTROL_THICKNESS
                };
                // The state shown is the one read back after the write; a failed switch keeps the
                // last one.
                botao.Click += (sender, e) =>
                {
                    bool? ligado = Acionar(relay);
                    if (ligado.HasValue)
                        estado.Text = TextoEstado(ligado.Value);
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                AdicionarNaLinha(grid, new TextBlock { Text = relay.Name, Margin = CONTROL_THICKNESS, VerticalAlignment = VerticalAlignment.Center }, 0);
                AdicionarNaLinha(grid, estado, 1);
                AdicionarNaLinha(grid, botao, 2);
            }
            return grid;
        }

        private static void AdicionarNaLinha(Grid grid, UIElement element, int column)
        {
            Grid.SetRow(element, grid.RowDefinitions.Count - 1);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }

        private static string TextoEstado(bool ligado)
        {
            return Utils.StringLocalizavel(ligado ? "MAP_Ligado" : "MAP_Desligado");
        }

        internal List<RelayOutput> CarregarReles()
        {
            return Utils.LoadXMLFile.GetDeserializedXML(Equip.GetCapabilityFullPath(EquipmentCapability.Relays), typeof(List<RelayOutput>)) as List<RelayOutput>;
        }

        /// <summary>
        /// The register is invalidated first, so the state comes from the meter and not from an
        /// earlier read. Any non-zero value is on.
        /// </summary>
        internal bool LerEstado(RelayOutput relay)
        {
            Equip.Registers[relay.RelayStatusRegister].Invalidate();
            return (bool)Equip.Registers[relay.RelayStatusRegister];
        }

        /// <summary>
        /// Writes 0 to a relay that is on and 1 to one that is off, and returns the state read back
        /// from the meter; null once a failure has been reported.
        /// </summary>
        internal bool? Acionar(RelayOutput relay)
        {
            try
            {
                bool ligado = LerEstado(relay);
                Equip.Registers[relay.RelayStatusRegister].Value = ligado ? 0 : 1;
                return LerEstado(relay);
            }
            catch (Exception exc)
            {
                ErrorStatus error = new ErrorStatus();
                var err = (exc is PnPAL.Protocol.Modbus.ModbusException) ? ErrorCodes.Error.ErroModbus : ErrorCodes.Error.CommunicationFail;
                error.ErrorCode = ErrorStatus.GetErrorCode(Modules.Outputs, Operations.WriteToEquip, err, ErrorStatus.ErrorSeverity.Expected);
                Utils.ShowErrorModbus(exc, error);
                return null;
            }
        }
    }
}
