/*
 * Extends the static points logic with an enumerable of entries used for value lookup.
 */
using DorroVik.Instantanea.Static;
using System.Collections.Generic;

namespace PluginTheEye {
    public class StaticAnalogPointsEyeLogic : StaticAnalogPointsLogic {
        public IEnumerable<DataEntry> DataSource { get; set; }
    }
}
