using System.ServiceModel;
using System.ServiceModel.Channels;

namespace PnPAL.PVServer
{
    /// <summary>
    /// WCF client of the PV communication server, which relays Modbus frames to the meters that it
    /// reaches. Each call is passed to the server as it is.
    /// </summary>
    public class PVCommunicationServerClient : ClientBase<IPVCommunicationServer>, IPVCommunicationServer
    {
        public PVCommunicationServerClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public void Open()
        {
            base.Channel.Open();
        }

        public void Close()
        {
            base.Channel.Close();
        }

        public PVMeter[] GetMeters()
        {
            return base.Channel.GetMeters();
        }

        public bool ConnectToMeter(PVMeter meter)
        {
            return base.Channel.ConnectToMeter(meter);
        }

        public void Write(byte[] question)
        {
            base.Channel.Write(question);
        }

        public byte[] Read(int length)
        {
            return base.Channel.Read(length);
        }

        public void BeginTransaction()
        {
            base.Channel.BeginTransaction();
        }

        public void EndTransaction()
        {
            base.Channel.EndTransaction();
        }
    }
}
