/*
 * Groups the enumerations used in mass-memory records. These cover power-factor character and
 * phase for M500 data, voltage-event flags, and Q600 disturbance, disturbance-phase and I/O codes.
 * The outer class is marked as a ProtoBuf contract.
 */
using System;
using ProtoBuf;

namespace DorroVik.MemoriaMassa
{
    [ProtoContract()]
    public class MemoriaMassaM500
    {
        #region |   FP   |

        [Serializable]
        public enum CaracteristicaFPM500
        {
            /// <summary>
            /// None is -1, which leaves 0 for RES.
            /// </summary>
            None = -1,
            RES = 0,
            IND = 1,
            CAP = 2,
            UNKNOWN = 3
        }

        #endregion

        #region |   Tensão/Flicker   |

        [Serializable]
        public enum FaseM500
        {
            None = -1,
            A = 0,
            B = 1,
            C = 2,
        }

        // Registers that occurred
        [Serializable]
        [FlagsAttribute]
        public enum RecordVoltageEvents
        {
            /// <summary>
            /// Each event has its own bit, so one value can hold several: MomentarySag | Outage is
            /// 2 + 268435456 = 268435458. Test single events with &amp; or HasFlag.
            /// </summary>
            None = 0,
            // Type 1 (momentary)
            MomentarySag = (1 << 1),
            MomentarySwell = (1 << 2),
            MomentaryInterruption = (1 << 3),
            // Type 2 (temporary)
            TemporarySag = (1 << 9),
            TemporarySwell = (1 << 10),
            TemporaryInterruption = (1 << 11),
            // Type 3 (long duration)
            LongDurationSag = (1 << 17),
            LongDurationSwell = (1 << 18),
            LongDurationInterruption = (1 << 19),
            // Type 4 (power outage)
            Outage = (1 << 28)
        }

        #endregion

        #region |   (Q600) Disturbios   |

        [Serializable]
        public enum DisturbiosPQ600
        {
            /// <summary>
            /// These are plain codes, one per value, not flags.
            /// </summary>
            None = 0,
            Sag = 1,
            Swell = 2,
            Interruption = 3,
            Shortage = 4
        }

        [Serializable]
        public enum FaseDisturbiosPQ600
        {
            None = 0,
            A = 1,
            B = 2,
            C = 3,
            /// <summary>
            /// Phase pairs have their own codes rather than OR-ed bits. A | B gives 3, which is C,
            /// not AB (4).
            /// </summary>
            AB = 4,
            BC = 5,
            CA = 6,
            ABC = 7,
            N = 8
        }

        #endregion


        #region |   (Q600) I/O   |

        [Serializable]
        public enum IOType
        {
            InputDigital = 0,
            OutputRelay = 1,
        }

        [Serializable]
        public enum IOState
        {
            Low = 0,
            High = 1
        }

        #endregion
    }
}
