namespace DorroVik.Projects.Networks
{
    /// <summary>
    /// The settings grid of one network type in the network tab: it shows a network and builds a
    /// new one from what was typed.
    /// </summary>
    public interface INetworkConfiguration
    {
        string Name { get; }

        NetworkData GetNetwork(int id);

        void SetNetwork(NetworkData net);

        bool IsValidNetwork();
    }
}
