namespace PnPAL.PVServer {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PVServer.IPVCommunicationServer", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IPVCommunicationServer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPVCommunicationServer/Open", ReplyAction="http://tempuri.org/IPVCommunicationServer/OpenResponse")]
        void Open();
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://tempuri.org/IPVCommunicationServer/Close", ReplyAction="http://tempuri.org/IPVCommunicationServer/CloseResponse")]
        void Close();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPVCommunicationServer/GetMeters", ReplyAction="http://tempuri.org/IPVCommunicationServer/GetMetersResponse")]
        PVMeter[] GetMeters();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPVCommunicationServer/ConnectToMeter", ReplyAction="http://tempuri.org/IPVCommunicationServer/ConnectToMeterResponse")]
        bool ConnectToMeter(PVMeter meter);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPVCommunicationServer/Write", ReplyAction="http://tempuri.org/IPVCommunicationServer/WriteResponse")]
        void Write(byte[] question);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPVCommunicationServer/Read", ReplyAction="http://tempuri.org/IPVCommunicationServer/ReadResponse")]
        byte[] Read(int length);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPVCommunicationServer/BeginTransaction", ReplyAction="http://tempuri.org/IPVCommunicationServer/BeginTransactionResponse")]
        void BeginTransaction();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPVCommunicationServer/EndTransaction", ReplyAction="http://tempuri.org/IPVCommunicationServer/EndTransactionResponse")]
        void EndTransaction();
    }
}
