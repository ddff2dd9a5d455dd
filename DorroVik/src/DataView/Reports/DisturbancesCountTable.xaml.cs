/*
 * Disturbance summary table that counts a list of ANEEL disturbances by voltage channel, kind and
 * duration class. Each of the eighteen getters scans the whole list with LINQ Count on every read,
 * matching one channel, one kind (swell, sag or interruption) and one event type (momentary or
 * temporary). A channel matches both its phase-to-neutral value and its line-to-line counterpart,
 * so the same getters serve wye and delta wiring; the constructor's isDelta flag only switches the
 * column captions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;

namespace DorroVik.DataView.Reports
{
    public partial class DisturbancesCountTable
    {
        /// <summary>
        /// Holds the caller's list by reference, so later changes to it show up on the next read;
        /// it must not be null or every getter throws.
        /// </summary>
        List<ANEELDisturbance> _disturbances;

        public int QuickSweelVaN
        {
            // Channel A takes Van or Uab; for example, one momentary Swell on Uab plus one
            // temporary Swell on Van give 1 here and 1 in TempSweelVaN.
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Van || x.Phase == ANEELDisturbancePhase.Uab) &&
                    x.Type == DisturbiosPQ600.Swell && x.EventType == ANEELDisturbanceEventType.Momentary);
            }
        }

        public int QuickSweelVbN
        {
            // Channel B pairs Vbn with Ubc; the rest of the filter matches QuickSweelVaN.
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Vbn || x.Phase == ANEELDisturbancePhase.Ubc) &&
                     x.Type == DisturbiosPQ600.Swell &&  x.EventType == ANEELDisturbanceEventType.Momentary);
            }
        }

        public int QuickSweelVcN
        {
            // Channel C pairs Vcn with Uca.
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Vcn || x.Phase == ANEELDisturbancePhase.Uca) &&
                     x.Type == DisturbiosPQ600.Swell && x.EventType == ANEELDisturbanceEventType.Momentary);
            }
        }

        public int TempSweelVaN
        {
            // Same channel filter as QuickSweelVaN but only Temporary events; momentary and
            // temporary counts never overlap, since each disturbance has a single EventType.
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Van || x.Phase == ANEELDisturbancePhase.Uab) &&
                     x.Type == DisturbiosPQ600.Swell && x.EventType == ANEELDisturbanceEventType.Temporary);
            }
        }

        public int TempSweelVbN
        {
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Vbn || x.Phase == ANEELDisturbancePhase.Ubc) &&
                     x.Type == DisturbiosPQ600.Swell && x.EventType == ANEELDisturbanceEventType.Temporary);
            }
        }

        public int TempSweelVcN
        {
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Vcn || x.Phase == ANEELDisturbancePhase.Uca) &&
                     x.Type == DisturbiosPQ600.Swell && x.EventType == ANEELDisturbanceEventType.Temporary);
            }
        }


        public int QuickSagVaN
        {
            // Sag counts mirror the swell counts and differ only in matching the Sag type.
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Van || x.Phase == ANEELDisturbancePhase.Uab) &&
                    x.Type == DisturbiosPQ600.Sag && x.EventType == ANEELDisturbanceEventType.Momentary);
            }
        }

        public int QuickSagVbN
        {
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Vbn || x.Phase == ANEELDisturbancePhase.Ubc) &&
                     x.Type == DisturbiosPQ600.Sag && x.EventType == ANEELDisturbanceEventType.Momentary);
            }
        }

        public int QuickSagVcN
        {
            get
            {
                // Channel C, momentary sags only.
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Vcn || x.Phase == ANEELDisturbancePhase.Uca) &&
                     x.Type == DisturbiosPQ600.Sag && x.EventType == ANEELDisturbanceEventType.Momentary);
            }
        }

        public int TempSagVaN
        {
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Van || x.Phase == ANEELDisturbancePhase.Uab) &&
                     x.Type == DisturbiosPQ600.Sag && x.EventType == ANEELDisturbanceEventType.Temporary);
            }
        }

        public int TempSagVbN
        {
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Vbn || x.Phase == ANEELDisturbancePhase.Ubc) &&
                     x.Type == DisturbiosPQ600.Sag && x.EventType == ANEELDisturbanceEventType.Temporary);
            }
        }

        public int TempSagVcN
        {
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Vcn || x.Phase == ANEELDisturbancePhase.Uca) &&
                     x.Type == DisturbiosPQ600.Sag && x.EventType == ANEELDisturbanceEventType.Temporary);
            }
        }


        public int QuickInterruptionVaN
        {
            // Interruption counts take both the Interruption and Shortage types, so one momentary
            // event of each on Van gives 2 here.
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Van || x.Phase == ANEELDisturbancePhase.Uab) && 
                    (x.Type == DisturbiosPQ600.Interruption || x.Type == DisturbiosPQ600.Shortage) && x.EventType == ANEELDisturbanceEventType.Momentary);
            }
        }

        public int QuickInterruptionVbN
        {
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Vbn || x.Phase == ANEELDisturbancePhase.Ubc) &&
                    (x.Type == DisturbiosPQ600.Interruption || x.Type == DisturbiosPQ600.Shortage) && x.EventType == ANEELDisturbanceEventType.Momentary);
            }
        }

        public int QuickInterruptionVcN
        {
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Vcn || x.Phase == ANEELDisturbancePhase.Uca) &&
                    (x.Type == DisturbiosPQ600.Interruption || x.Type == DisturbiosPQ600.Shortage) && x.EventType == ANEELDisturbanceEventType.Momentary);
            }
        }

        public int TempInterruptionVaN
        {
            // A disturbance with any other type or event type is counted in none of the eighteen
            // totals.
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Van || x.Phase == ANEELDisturbancePhase.Uab) &&
                   (x.Type == DisturbiosPQ600.Interruption || x.Type == DisturbiosPQ600.Shortage) && x.EventType == ANEELDisturbanceEventType.Temporary);
            }
        }

        public int TempInterruptionVbN
        {
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Vbn || x.Phase == ANEELDisturbancePhase.Ubc) &&
                    (x.Type == DisturbiosPQ600.Interruption || x.Type == DisturbiosPQ600.Shortage) && x.EventType == ANEELDisturbanceEventType.Temporary);
            }
        }

        public int TempInterruptionVcN
        {
            get
            {
                return _disturbances.Count(x => (x.Phase == ANEELDisturbancePhase.Vcn || x.Phase == ANEELDisturbancePhase.Uca) &&
                    (x.Type == DisturbiosPQ600.Interruption || x.Type == DisturbiosPQ600.Shortage) && x.EventType == ANEELDisturbanceEventType.Temporary);
            }
        }

        public DisturbancesCountTable(List<ANEELDisturbance> disturbances, bool isDelta)
        {
            // Assigned before InitializeComponent so bindings evaluated while the XAML loads find
            // the list instead of null.
            _disturbances = disturbances;
            InitializeComponent();

            // Captions come from localized strings chosen by wiring: line-to-line names for delta
            // and phase-to-neutral names otherwise; the counts under them are the same either way.
            txtAn.Text = isDelta ? Utils.StringLocalizavel("REPORT_Uab") : Utils.StringLocalizavel("REPORT_Van");
            txtBn.Text = isDelta ? Utils.StringLocalizavel("REPORT_Ubc") : Utils.StringLocalizavel("REPORT_Vbn");
            txtCn.Text = isDelta ? Utils.StringLocalizavel("REPORT_Uca") : Utils.StringLocalizavel("REPORT_Vcn");
        }
    }
}
