namespace DorroVik.TOUDownload.Data
{
    /// <summary>
    /// The time-of-use registers a download column can hold: energies (h) and the maximum and
    /// last-interval demands (d), active (P), reactive (Q, c/i capacitive and inductive) and
    /// apparent (S); fwd and rev are the imported and exported directions.
    /// </summary>
    public enum TimeOfUseMeasures
    {
        Ph,
        Phsum,
        Phfwd,
        Phrev,
        Qh,
        Qhsum,
        Qhfwd,
        Qhfwd_c,
        Qhfwd_i,
        Qhrev,
        Qhrev_c,
        Qhrev_i,
        Sh,
        Pd_max,
        Qd_max,
        Qdc_max,
        Qdi_max,
        Sd_max,
        Pd_lst,
        Qd_lst,
        Qdc_lst,
        Qdi_lst,
        Sd_lst
    }

    /// <summary>
    /// The billing period a download column reads: the one running now or the last closed one.
    /// </summary>
    public enum TimeOfUsePeriods
    {
        Last,
        Current
    }

    /// <summary>
    /// The status columns of a download: the meter's exception flags and its time-of-use status.
    /// </summary>
    public enum TimeOfUseInformations
    {
        StatusDevice,
        StatusTOU
    }

    /// <summary>
    /// The download handler that a meter's time-of-use definition file names.
    /// </summary>
    public enum TOUDownloadHandlers
    {
        IMS,
        BRAVAZO,
        IMST500
    }
}
