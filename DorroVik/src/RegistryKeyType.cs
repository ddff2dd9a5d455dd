namespace DorroVik
{
    /// <summary>
    /// The licence values that Validation keeps in the registry: serial number, client code, validation key, key
    /// parameter, or a value under a name of its own (a plug-in's licence, named by the hash of the plug-in's name).
    /// </summary>
    internal enum RegistryKeyType
    {
        NS,
        CC,
        VK,
        Q2,
        KeyName
    }
}
