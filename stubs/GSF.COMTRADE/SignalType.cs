// Stand-in for GSF.Units.EE's SignalType: the kind of quantity a channel carries.
namespace GSF.Units.EE
{
    public enum SignalType
    {
        NONE
    }
}
