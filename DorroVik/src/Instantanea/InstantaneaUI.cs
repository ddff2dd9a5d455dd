/*
 * Builds the real-time view model for one meter by wrapping the meter in a RealTimeHandler. In the
 * single-argument constructor, it also deserializes the meter's Online capability XML into
 * Instantaneas, copying its intervals, groups and optional sections. Each Has flag tells the UI
 * whether a section is present and, for most, non-empty, so callers can check them before touching
 * the section.
 */
using DorroVik.DefEquipamentos;
using static DorroVik.Utils;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Instantanea
{
    public class InstantaneaUI
    {
        public RealTimeHandler CommHandler { get; private set; }
        private ItemsControl ItemsControlView;

        public Grid MainGrid { get; set; }

        public DorroVik.Oscillography.OscillographyBlocks OscillographyBlocks { get; set; }

        public bool HasOscillography
        {
            get
            {
                // Needs visible blocks with at least one axis; null counts as absent.
                return OscillographyBlocks != null && OscillographyBlocks.IsVisible && OscillographyBlocks.OscillographyAxis.Count > 0;
            }
        }

        public List<Grupo> BillingList { get; set; }

        public bool HasBilling
        {
            get { return BillingList != null && BillingList.Count > 0; }
        }

        public List<Grupo> StatsList { get; set; }

        public bool HasStatistics
        {
            get { return StatsList != null && StatsList.Count > 0; }
        }

        public DorroVik.Instantanea.Harmonics.HarmonicsPlotList HarmonicsPlotList { get; set; }

        public bool HasHarmonics
        {
            get { return HarmonicsPlotList != null && HarmonicsPlotList.PlotList.Count > 0; }
        }

        public Instantanea.TrianglePower.TrianglePowers TrianglePower { get; set; }

        public bool HasTrianglePower
        {
            get { return this.TrianglePower != null && this.TrianglePower.Powers.Count > 0; }
        }

        public DorroVik.Instantanea.Phasors.Phasors Phasors { get; set; }

        public bool HasPhasors
        {
            // Only checks for null, unlike the list-based flags.
            get { return this.Phasors != null; }
        }

        public DorroVik.Instantanea.Static.PartitionList StaticTable { get; set; }

        public bool HasStaticTable
        {
            get { return this.StaticTable != null; }
        }

        public DorroVik.Instantanea.Harmonics.InterharmonicsPlotList InterharmonicsPlotList { get; set; }

        public bool HasInterharmonics
        {
            get { return InterharmonicsPlotList != null && InterharmonicsPlotList.PlotList.Count > 0; }
        }

        /// <summary>
        /// Sets only the grid and the handler. Nothing is loaded from XML, so every section stays
        /// null and each Has flag is false.
        /// </summary>
        public InstantaneaUI(Grid g, DorroVik.Core.Meter e)
        {
            MainGrid = g;
            CommHandler = new RealTimeHandler(e);
        }

        public InstantaneaUI(DorroVik.Core.Meter e)
        {
            CommHandler = new RealTimeHandler(e);
            // The capability path comes from the handler's Equipamento, so CommHandler must be
            // created first.
            Instantaneas instantaneas = LoadXMLFile.GetDeserializedXML(CommHandler.Equipamento.GetCapabilityFullPath(EquipmentCapability.Online), typeof(Instantaneas)) as Instantaneas;

            Grupo[] screenContents = instantaneas.Grupo;
            // Intervals go to the handler rather than to this object.
            CommHandler.Intervalos = instantaneas.Intervalos;
            OscillographyBlocks = instantaneas.OscillographyBlocks;
            BillingList = instantaneas.EnergyBillingList;
            StatsList = instantaneas.StatisticsList;
            HarmonicsPlotList = instantaneas.HarmonicsPlotList;
            Phasors = instantaneas.Phasors;
            TrianglePower = instantaneas.TrianglePower;
            StaticTable = instantaneas.PartitionList;
            InterharmonicsPlotList = instantaneas.InterharmonicsPlotList;

            // Groups are appended to AvailableGroups in file order, after the other sections are
            // assigned.
            foreach( Grupo g in screenContents )
            {
                CommHandler.AvailableGroups.Add(g);
            }
        }
    }
}
