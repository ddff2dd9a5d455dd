using System.Collections.Generic;
using System.Linq;


using System.Runtime.Serialization.Formatters.Binary;

using ProtoBuf;

namespace DorroVik.Log
{
    /// <summary>
    /// Defines a Column of data in a specific ImportedLog, Product Area.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [ProtoContract]
    public class LogColumn<T> : ILogColumn where T : class
    {
        /// <summary>
        /// Get and Set an array of data with all the values from all the records corresponding to a specific Product Area Header (property).
        /// </summary>
        [ProtoMember(1)]
        public T[] Values { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="values"></param>
        public LogColumn(IEnumerable<T> values)
        {
            // Copies the sequence into a new array, so later changes to the source do not reach
            // the column. Null stays null.
            Values = values != null ?  values.ToArray() : null;
        }

         /// <summary>
        /// Constructor vazio
        /// </summary>
        public LogColumn()
        {
           
        }

        #region ILogColumn Members


        /// <summary>
        /// index must lie within Values, and Values must be non-null.
        /// </summary>
        public object ElementAt(int index)
        {
            return Values[index];
        }
        #endregion
    }



    /// <summary>
    /// Defines a Column of data in a specific ImportedLog, Product Area.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [ProtoContract]
    public class LogColumnStruct<T> : ILogColumn where T : struct
    {
        /// <summary>
        /// Get and Set an array of data with all the values from all the records corresponding to a specific Product Area Header (property).
        /// </summary>
        [ProtoMember(1)]
        public T[] Values { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="values"></param>
        public LogColumnStruct(IEnumerable<T> values)
        {
            Values = values != null ? values.ToArray() : null;
        }

        /// <summary>
        /// Constructor vazio
        /// </summary>
        public LogColumnStruct()
        {
            
        }

        #region ILogColumn Members


        /// <summary>
        /// Returns the element boxed as object; index must lie within Values, and Values must be
        /// non-null.
        /// </summary>
        public object ElementAt(int index)
        {
            return Values[index];
        }
        #endregion
    }
}
