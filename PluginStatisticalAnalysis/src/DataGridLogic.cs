using DorroVik.Data;
using DorroVik.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PluginStatisticalAnalysis
{
    /// <summary>
    /// The blob behind a DataGrid and the variables that its current observation offers to
    /// expressions.
    /// </summary>
    internal class DataGridLogic
    {
        public SuperBlob DataSource { get; private set; }

        public DataGridLogic(SuperBlob blob)
        {
            DataSource = blob;
        }

        /// <summary>
        /// One vector variable per numeric header of the current observation, named after the
        /// header; the time stamps and other non-numeric columns are left out.
        /// </summary>
        public List<Variable> GetVariables()
        {
            ObservationBase observation = DataSource.GetCurrentObservation();
            var variables = new List<Variable>();

            foreach (Header header in observation.Headers)
            {
                List<object> values = observation.GetAllObjects(header);
                if (values.All(x => x is IConvertible && !(x is DateTime)))
                    variables.Add(new Variable(header.Name, new Vector<float>(header.Name, values.Select(x => Convert.ToSingle(x)))));
            }

            return variables;
        }
    }
}
