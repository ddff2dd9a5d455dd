/*
 * Holds one phasor for display: its type, short title, unit, magnitude, angle in degrees and
 * long-title key. Two static helpers convert between degrees and radians and reduce the result by
 * one full turn.
 */
using DorroVik.Core;
using PnPAL.Register;
using System.Xml.Serialization;
using System;

namespace DorroVik.Instantanea.Phasors
{
    public class PhasorRepresentation
    {
        public SupportedPhasors PhasorType { get; private set; }
        public String Title { get; private set; }
        public String Unit { get; private set; }

        public double Magnitude { get; private set; }
        /// <summary>
        /// The only settable magnitude; the constructor leaves it at 0.
        /// </summary>
        public double PhasorMagnitude { get; set; }
        public double Angle { get; private set; }

        public String LongTitleKey { get; private set; }

        public override string ToString()
        {
            return String.Format("Mag: {0}, PhasorMag: {1}, Angle: {2}", Magnitude, PhasorMagnitude, Angle);
        }

        public PhasorRepresentation(double mag, double ang, String title, String unit, String ltKey, SupportedPhasors ptype)
        {
            PhasorType = ptype;
            LongTitleKey = ltKey;
            Title = title;
            Unit = unit;
            Magnitude = mag;
            // Angles below -180 are shifted up by one turn, once only. For example, -200 becomes
            // 160, but -600 only becomes -240; angles above 180 are kept as given.
            if (ang < -180)
                ang += 360;
            Angle = ang;
            PhasorType = ptype;
        }

        public static double DegreesToRadians(double angleInDegrees)
        {
            // The % operator keeps the sign of the dividend, so results lie between -2π and 2π.
            // For example, 540° gives 3π % 2π = π, while -90° stays -π/2.
            return angleInDegrees * Math.PI / 180 % (2 * Math.PI);
        }

        public static double RadiansToDegrees(double angleInRadians)
        {
            // The same reduction in degrees: 3π radians gives 540 % 360 = 180, and negative inputs
            // stay negative.
            return angleInRadians * 180 / Math.PI % (360);
        }
    }
}
