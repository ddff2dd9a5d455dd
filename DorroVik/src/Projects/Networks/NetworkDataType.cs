namespace DorroVik.Projects.Networks
{
    /// <summary>
    /// The kind of a network; each NetworkData subtype sets its own in its constructor, and the name
    /// builds the resource key of its label ("REDE_" + name).
    /// </summary>
    public enum NetworkDataType
    {
        Serial,
        Ethernet,
        SerialOverEthernet,
        PVCommunication
    }
}
