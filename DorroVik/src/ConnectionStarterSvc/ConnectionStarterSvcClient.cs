namespace DorroVik.ConnectionStarterSvc
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>WCF client of IConnectionStarterSvc.</summary>
    public class ConnectionStarterSvcClient : ClientBase<IConnectionStarterSvc>, IConnectionStarterSvc
    {
        public ConnectionStarterSvcClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public bool IsTimeInformationValid(DateTime clientTimeStamp) { return Channel.IsTimeInformationValid(clientTimeStamp); }
    }
}
