namespace DorroVik.Tools.Reset
{
    /// <summary>
    /// The outcome of a reset; StatusResetHandler keeps the greater of two, so a later member
    /// outweighs an earlier one (one failed meter makes the whole reset fail).
    /// </summary>
    public enum STATUS_RESET
    {
        None,
        SucessMulticast,
        BroadcastSend,
        ErrorMulticast,
        ErrorCommunication,
        UnknownError
    }
}
