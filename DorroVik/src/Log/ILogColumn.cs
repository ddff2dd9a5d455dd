namespace DorroVik.Log {
    using System;
    using DorroVik.Log.Quantities;
    using static DorroVik.Utils;
    using ProtoBuf;

    /// <summary>
    /// A base interface for log columns, defining a single method to retrieve values
    /// </summary>
    [ProtoContract]
    [ProtoInclude(800, typeof(LogColumn<string>))]
    [ProtoInclude(801, typeof(LogColumn<EnumObject>))]
    [ProtoInclude(802, typeof(LogColumnStruct<DateTime>))]
    [ProtoInclude(803, typeof(LogColumnStruct<float>))]
    [ProtoInclude(804, typeof(LogColumnStruct<int>))]
    public interface ILogColumn {
        /// <summary>
        /// Gets the value located at the index <paramref name="index"/>
        /// </summary>
        /// <param name="index">An index to be used to search the value</param>
        /// <returns>The value located at the given index</returns>
        object ElementAt(int index);
    }
}
