namespace DorroVik
{
    /// <summary>
    /// How ConnectionUtils.SetRangeAddress gives Modbus addresses to meters found by serial number:
    /// one meter; consecutive addresses from the target; the same address for all; or from the serial.
    /// </summary>
    public enum NEW_ADDRESS_MODE
    {
        Single,
        Sequential,
        Fixed,
        Hash
    }

    /// <summary>The meter family whose new-address command is sent.</summary>
    public enum NEW_ADDRESS_TYPE
    {
        IMS
    }
}
