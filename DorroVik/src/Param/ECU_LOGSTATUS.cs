namespace DorroVik.Param
{
    /// <summary>
    /// The LOG_STATUS values in which a meter refuses new parameters (Recording as in the meters'
    /// recording status table, where 8 is the last value; Testing and Contingency follow it).
    /// </summary>
    public enum ECU_LOGSTATUS
    {
        Recording = 5,
        Testing = 9,
        Contingency = 10
    }
}
