namespace DorroVik.ErrorReportingSvc
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>One error report that the service holds.</summary>
    [DataContract]
    public class OccurenceInfo
    {
        [DataMember] public int ID { get; set; }
        [DataMember] public string CID { get; set; }
        [DataMember] public DateTime Date { get; set; }
        [DataMember] public string Observation { get; set; }
    }

    /// <summary>WCF client of IErrorReportingSvc.</summary>
    public class ErrorReportingSvcClient : ClientBase<IErrorReportingSvc>, IErrorReportingSvc
    {
        public ErrorReportingSvcClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public int CreateOccurence(string cid, byte[] logContents) { return Channel.CreateOccurence(cid, logContents); }

        public bool Login(string session) { return Channel.Login(session); }

        public bool Logoff() { return Channel.Logoff(); }

        public OccurenceInfo[] GetOccurenceInfoList() { return Channel.GetOccurenceInfoList(); }

        public byte[] GetLog(int id) { return Channel.GetLog(id); }

        public void SetObservation(int id, string obs) { Channel.SetObservation(id, obs); }

        public string GetObservation(int id) { return Channel.GetObservation(id); }

        public bool RemoveOccurence(int id) { return Channel.RemoveOccurence(id); }
    }
}
