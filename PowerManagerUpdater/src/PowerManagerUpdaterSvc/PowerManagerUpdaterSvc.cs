namespace DorroVik.PowerManagerUpdaterSvc
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// The update service's contract, on the calls that the updater makes.
    /// </summary>
    [ServiceContract(ConfigurationName = "PowerManagerUpdaterSvc.IPowerManagerUpdaterSvc")]
    public interface IPowerManagerUpdaterSvc
    {
        [OperationContract]
        bool ExistsUpdate_Int(int build, int versionType, string hash, bool isx64);

        /// <summary>
        /// The updates newer than build, oldest first.
        /// </summary>
        [OperationContract]
        UpdateInfo[] LoadUpdateInfo_Int(int build, int versionType, bool isx64);

        /// <summary>
        /// Up to length bytes of the update's installer from offset on, and the installer's size.
        /// </summary>
        [OperationContract]
        DownloadOutput DownloadUpdateFile(int updateID, long offset, int length);

        /// <summary>
        /// The installer of the mobile app (an .apk) whole, and its size; fileStream is null when there is none.
        /// </summary>
        [OperationContract]
        DownloadOutput DownloadMobileAppFile();
    }

    [DataContract]
    public class UpdateInfo
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        /// <summary>
        /// In kilobytes.
        /// </summary>
        [DataMember]
        public long Size { get; set; }

        [DataMember]
        public string MoreInfo { get; set; }

        [DataMember]
        public string Changelog { get; set; }
    }

    [DataContract]
    public class DownloadOutput
    {
        [DataMember]
        public byte[] fileStream { get; set; }

        [DataMember]
        public long dataSize { get; set; }
    }

    public class PowerManagerUpdaterSvcClient : ClientBase<IPowerManagerUpdaterSvc>, IPowerManagerUpdaterSvc
    {
        public PowerManagerUpdaterSvcClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public bool ExistsUpdate_Int(int build, int versionType, string hash, bool isx64)
        {
            return Channel.ExistsUpdate_Int(build, versionType, hash, isx64);
        }

        public UpdateInfo[] LoadUpdateInfo_Int(int build, int versionType, bool isx64)
        {
            return Channel.LoadUpdateInfo_Int(build, versionType, isx64);
        }

        public DownloadOutput DownloadUpdateFile(int updateID, long offset, int length)
        {
            return Channel.DownloadUpdateFile(updateID, offset, length);
        }

        public DownloadOutput DownloadMobileAppFile()
        {
            return Channel.DownloadMobileAppFile();
        }
    }
}
