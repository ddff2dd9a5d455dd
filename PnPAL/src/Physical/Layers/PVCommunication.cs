/*
 * Passes bytes to a meter through a remote WCF service instead of a local port. OpenConnection
 * builds a PVCommunicationServerClient over a message-secured WSHttpBinding and opens the session.
 * When OnDemandMeter is set, it also asks the server to connect to that meter. Write, Read,
 * BeginTransaction and EndTransaction are then forwarded to the service. A transaction requested
 * while no client exists is remembered in fakeTransaction and started on the server once
 * OpenInternal connects. _isopen records the open state this class last set, not the channel's
 * state.
 */
using PnPAL.Protocol;
using PnPAL.PVServer;
using System;
using System.ServiceModel;
using System.ServiceModel.Security;

namespace PnPAL.Physical.Layers
{
    public class PVCommunication : PhysicalLayerBase
    {
        public string ServerAddress { get; set; }
        public int ServerPort { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string ServiceName { get; set; }

        private PVCommunicationServerClient _client;
        public PVCommunicationServerClient Client
        {
            get
            {
                return _client;
            }
        }

        public PVMeter OnDemandMeter { get; set; }

        private bool _isopen;


        private bool fakeTransaction = false;

        /// <summary>
        /// Expects five args in this order: server address, port, user name, password and service
        /// name. A wrongly typed value makes its cast throw InvalidCastException.
        /// </summary>
        public PVCommunication(params object[] args)
        {
            if (args.Length != 5 || args == null)
            {
                throw new ArgumentOutOfRangeException("PVCommunication args have different size than desired");
            }

            ServerAddress = (string)args[0];
            ServerPort = (int)args[1];
            Username = (string)args[2];
            Password = (string)args[3];
            ServiceName = (string)args[4];

            _client = null;
            _isopen = false;
        }

        protected override bool WriteInternal(byte[] data)
        {
            // With no client, a write reports false, while ReadInternal throws in the same
            // situation.
            if (_client != null)
            {
                _client.Write(data);
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override byte[] ReadInternal(int length)
        {
            if (_client != null)
            {
                byte[] result = _client.Read(length);
                // A null reply from the service is treated as a failed remote read.
                if (result == null)
                {
                    throw new PowerViewCommunicationException("Internal Read Operation Failed");
                }
                return result;
            }
            else
            {
                throw new PowerViewCommunicationException("Internal Read Operation Failed");
            }
        }

        internal override bool  BeginTransactionInternal()
        {
            try
            {
                if (_client != null)
                {
                    _client.BeginTransaction();
                }
                else
                {
                    // No connection exists yet, so the request is only recorded. OpenInternal
                    // replays it after connecting.
                    fakeTransaction = true;
                }
            }
            catch
            {
                throw new PowerViewCommunicationException("Could not start transaction remotely");
            }

            return true;
        }

        internal override bool EndTransactionInternal()
        {
            try
            {
                if (_client != null)
                {
                    _client.EndTransaction();
                }
                // The pending flag is cleared whether or not a client existed, so an unreplayed
                // transaction is dropped.
                fakeTransaction = false;
            }
            catch
            {
                throw new PowerViewCommunicationException("Could not start transaction remotely");
            }

            return true;
        }

        protected override bool OpenInternal()
        {
            try
            {
                // OpenConnection first closes any client this class still marks as open, so
                // reopening replaces the session. Only after that is a pending transaction started
                // on the new client.
                OpenConnection();
                if (fakeTransaction)
                {
                    BeginTransactionInternal();
                }
                _isopen = true;
                return true;
            }
            catch
            {
                // Every failure, including a meter the server refuses, is reported as "Connection
                // Failed" and the original exception is not kept.
                throw new PowerViewCommunicationException("Connection Failed");
            }
        }

        protected override bool TerminateInternal()
        {
            try
            {
                if (_client != null)
                {
                    // Ends the server-side transaction before closing the channel. Returns false
                    // when there was no client to close.
                    _client.EndTransaction();
                    CloseConnection();
                    return true;
                }
                return false;
            }
            catch
            {
                throw new PowerViewCommunicationException("Termination Failed");
            }
            finally
            {
                // Runs after success and after failure. It closes a channel still in the Opened
                // state and always marks the layer closed.
                if (_client != null && _client.State == CommunicationState.Opened)
                    CloseConnection();
                _isopen = false;
            }
        }

        public override bool IsOpen
        {
            get
            {
                return _isopen;
            }
        }

        /// <summary>
        /// A plain stored value. The binding's send timeout is fixed at ten seconds in
        /// OpenConnection.
        /// </summary>
        public override int Timeout
        {
            get;
            set;
        }

        public override int CompareTo(object obj)
        {
            // Always 1, so two PVCommunication instances are never treated as the same layer.
            return 1;
        }

        // Private
        private void OpenConnection()
        {
            if (IsOpen)
            {
                CloseConnection();
            }

            // OPEN Connection
            System.ServiceModel.EndpointAddress endPointAddress = new System.ServiceModel.EndpointAddress(new Uri(string.Format("{0}:{1}/{2}", ServerAddress, ServerPort, ServiceName)), EndpointIdentity.CreateDnsIdentity("WMSvc-meterhost.example"));
            // The URI is formed as address, colon, port, slash, service name, so ServerAddress
            // must already carry its scheme.
            System.ServiceModel.WSHttpBinding binding = new System.ServiceModel.WSHttpBinding(System.ServiceModel.SecurityMode.Message);
            binding.Security.Message.ClientCredentialType = MessageCredentialType.None;
            // Every service call, including Read, is limited to ten seconds for sending.
            binding.SendTimeout = new TimeSpan(0, 0, 10);
            _client = new PVCommunicationServerClient(binding, endPointAddress);
            _client.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.None;
            
            _client.Open();

            if (OnDemandMeter != null)
            {
                // The list of available meters is only printed to the console. The connect request
                // uses OnDemandMeter whether or not it appears in that list.
                var availableList = _client.GetMeters();
                foreach (var meter in availableList)
                {
                    Console.WriteLine("PVMeter {0}", meter.SerialNumber);
                }
               if (!_client.ConnectToMeter(OnDemandMeter))
                {
                    throw new PowerViewCommunicationException("Invalid Meter Request");
                }
            }
        }

        private void CloseConnection()
        {
            if (_client != null)
            {
                // Close is followed by Abort, and the reference is cleared so the next open builds
                // a new client.
                _client.Close();
                _client.Abort();
                _client = null;
            }
        }

        /// <summary>
        /// Nothing is buffered locally; all data stays on the service side.
        /// </summary>
        protected override void ClearBuffers() { }
    }

    public class PowerViewCommunicationException : PhysicalLayerException
    {
        public PowerViewCommunicationException(string message) : base(message) { }
    }
}
