namespace DorroVik.StoreSvc
{
    using System.Runtime.Serialization;

    /// <summary>How a store item is acquired.</summary>
    [DataContract(Name = "AcquisitionMethod", Namespace = "http://schemas.datacontract.org/2004/07/StoreContracts")]
    public enum AcquisitionMethod
    {
        [EnumMember] Free,
        [EnumMember] Purchase
    }

    /// <summary>The licence that a store item is sold with.</summary>
    [DataContract(Name = "LicenseType", Namespace = "http://schemas.datacontract.org/2004/07/StoreContracts")]
    public enum LicenseType
    {
        [EnumMember] Perpetual,
        [EnumMember] Subscription
    }
}
