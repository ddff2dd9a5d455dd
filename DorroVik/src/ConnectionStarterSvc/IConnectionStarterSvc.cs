namespace DorroVik.ConnectionStarterSvc {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ConnectionStarterSvc.IConnectionStarterSvc")]
    public interface IConnectionStarterSvc {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IConnectionStarterSvc/IsTimeInformationValid", ReplyAction="http://tempuri.org/IConnectionStarterSvc/IsTimeInformationValidResponse")]
        bool IsTimeInformationValid(System.DateTime clientTimeStamp);
    }
}
