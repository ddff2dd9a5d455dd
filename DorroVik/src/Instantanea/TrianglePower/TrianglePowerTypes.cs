/*
 * Enums for the triangle power chart: the power quantity and phase, both with fixed XML names, and
 * the chart layout mode.
 */
using System.Xml.Serialization;
using DorroVik.Core;

namespace DorroVik.Instantanea.TrianglePower
{
    /// <summary>
    /// Tipo de Potência presente(opcional) no Amostra.
    /// </summary>
    public enum PowerType
    {
        /// <summary>
        /// Each XmlEnum name matches its member name, so the serialized text stays the same even if
        /// a member is renamed.
        /// </summary>
        [XmlEnum(Name = "Active")]
        Active,
        [XmlEnum(Name = "Reactive")]
        Reactive,
        [XmlEnum(Name = "Apparent")]
        Apparent,
        [XmlEnum(Name = "Cos")]
        Cos
    }

    public enum PowerPhase
    {
        /// <summary>
        /// The XML names are written in upper case to match the members, PHASE_TOTAL included.
        /// </summary>
        [XmlEnum(Name = "PHASE1")]
        PHASE1,

        [XmlEnum(Name = "PHASE2")]
        PHASE2,

        [XmlEnum(Name = "PHASE3")]
        PHASE3,

        [XmlEnum(Name = "PHASE_TOTAL")]
        PHASE_TOTAL
    }

    /// <summary>
    /// Triangle Power Chart mode.
    /// </summary>
    public enum MODE_TRIANGLE_POWER
    {
        /// <summary>
        /// Ladder is 0 and is the default mode.
        /// </summary>
        Ladder,
        PerPhase
    };
}
