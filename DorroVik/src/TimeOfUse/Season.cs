/*
 * A named season between two dates; Index is ID plus one, so ID 0 gives Index 1.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;

namespace DorroVik.TimeOfUse
{
    [Obfuscation(Feature = "renaming")]
    public class Season
    {
        public int ID { get; set; }

        public int Index { get { return ID + 1; } }

        public string Name { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
