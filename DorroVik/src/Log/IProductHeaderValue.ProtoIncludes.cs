namespace DorroVik.Log {
    using System;
    using DorroVik.Log.Quantities;
    using ProtoBuf;

    /// <summary>
    /// Classes that display product headers must implement this interface
    /// </summary>
    [ProtoContract]
    [ProtoInclude(900, typeof(ProductHeaderStructValue<Quantities.Quantities.NeutralCurrent>))]
    [ProtoInclude(901, typeof(ProductHeaderStructValue<Quantities.Quantities.THDCalcMode>))]
    [ProtoInclude(902, typeof(ProductHeaderStructValue<Quantities.Quantities.Trigger>))]
    [ProtoInclude(903, typeof(ProductHeaderStructValue<Quantities.Quantities.DisturbanceMode>))]
    [ProtoInclude(904, typeof(ProductHeaderStructValue<Quantities.Quantities.FlickerSystem>))]
    [ProtoInclude(905, typeof(ProductHeaderStructValue<Quantities.Quantities.HarmonicGroupMode>))]
    [ProtoInclude(906, typeof(ProductHeaderStructValue<Quantities.Quantities.PowerSumMode>))]
    [ProtoInclude(907, typeof(ProductHeaderStructValue<Quantities.Quantities.InvertMode>))]
    [ProtoInclude(908, typeof(ProductHeaderStructValue<Quantities.Quantities.NominalFrequency>))]
    [ProtoInclude(909, typeof(ProductHeaderStructValue<Quantities.Quantities.Marking>))]
    [ProtoInclude(910, typeof(ProductHeaderStructValue<Quantities.Quantities.SysConn>))]
    [ProtoInclude(911, typeof(ProductHeaderStructValue<Quantities.Quantities.SysConn6f>))]
    [ProtoInclude(912, typeof(ProductHeaderStructValue<Quantities.Quantities.SupportedTimeZones>))]
    [ProtoInclude(913, typeof(ProductHeaderStructValue<Quantities.Quantities.DemandInterval>))]
    [ProtoInclude(914, typeof(ProductHeaderValue<string>))]
    [ProtoInclude(915, typeof(ProductHeaderStructValue<int>))]
    [ProtoInclude(916, typeof(ProductHeaderStructValue<float>))]
    [ProtoInclude(917, typeof(ProductHeaderStructValue<DateTime>))]
    [ProtoInclude(918, typeof(ProductHeaderStructValue<short>))]
    [ProtoInclude(919, typeof(ProductHeaderStructValue<DorroVik.Log.Quantities.Quantities.StartMode>))]
    [ProtoInclude(920, typeof(ProductHeaderStructValue<DorroVik.Log.Quantities.Quantities.StopMode>))]
    [ProtoInclude(921, typeof(ProductHeaderStructValue<DorroVik.Log.Quantities.Quantities.CountOnlyValid>))]
    [ProtoInclude(922, typeof(ProductHeaderStructValue<DorroVik.Log.Quantities.Quantities.AreaMaxSize>))]
    [ProtoInclude(923, typeof(ProductHeaderStructValue<DorroVik.Log.Quantities.Quantities.MemFullAct>))]
    [ProtoInclude(924, typeof(ProductHeaderStructValue<DorroVik.Log.Quantities.Quantities.SamplesRate>))]
    public partial interface IProductHeaderValue {
    }
}
