/*
 * Shows a season collection as the items of a ListView and keeps the equipment's season rules on
 * the control. ItemsSource is set after InitializeComponent, so the displayed collection is the
 * same instance held in Seasons.
 */
#region Using
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DorroVik.Eventos;
using DorroVik.TimeOfUse.Serialization;
using DorroVik.Controls;
using DorroVik.Core;
using Fluent;
using DorroVik.StatusServices;
using System.Windows.Threading;
using PnPAL.Protocol.Modbus;
#endregion
namespace DorroVik.TimeOfUse
{
    public partial class SeasonGridView : ListView
    {

        public TimeOfUseEquipDefinition.Seasons SeasonRules { get; set; }

        public ICollection<Season> Seasons {get;set;}

        public SeasonGridView(TimeOfUseEquipDefinition.Seasons sr, ICollection<Season> seasons)
        {
            this.SeasonRules = sr;
            this.Seasons = seasons;
            this.InitializeComponent();
            this.ItemsSource = seasons;

        }
    }
}
