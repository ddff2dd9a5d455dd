using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DorroVik.PluginManagerSvc
{
    /// <summary>What the plug-in service knows of one version of a plug-in.</summary>
    [DataContract]
    public class PluginVersionDescriptor
    {
        [DataMember] public int PluginID { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public string MinSWVersion { get; set; }
        [DataMember] public string MaxSWVersion { get; set; }
        [DataMember] public string Changes { get; set; }
    }

    /// <summary>The plug-in service's contract, as PluginManager calls it.</summary>
    [ServiceContract(ConfigurationName = "PluginManagerSvc.IPluginManagerSvc")]
    public interface IPluginManagerSvc
    {
        /// <summary>The descriptors of the given plug-ins, by ID and version (null: the newest).</summary>
        [OperationContract(Action = "http://tempuri.org/IPluginManagerSvc/RetrievePluginDescriptors", ReplyAction = "http://tempuri.org/IPluginManagerSvc/RetrievePluginDescriptorsResponse")]
        PluginVersionDescriptor[] RetrievePluginDescriptors(KeyValuePair<int, string>[] plugins);
    }

    /// <summary>WCF client of IPluginManagerSvc.</summary>
    public class PluginManagerSvcClient : ClientBase<IPluginManagerSvc>, IPluginManagerSvc
    {
        public PluginManagerSvcClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public PluginVersionDescriptor[] RetrievePluginDescriptors(KeyValuePair<int, string>[] plugins)
        {
            return Channel.RetrievePluginDescriptors(plugins);
        }
    }
}
