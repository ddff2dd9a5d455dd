/*
 * Downloads the mobile app package from the updater web service on a background worker while a
 * busy window is shown, then saves it to the temp folder as app.apk. UpdaterService builds the
 * service client when it is first needed, using the system proxy and raised message limits.
 * DownloadMobileApp starts the worker and the busy window, and the worker's completion stops the
 * busy window. Callers read the outcome through isDownloadSucceeded and getOutputFilePath.
 */
using DorroVik;
using DorroVik.PowerManagerUpdaterSvc;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DorroVik.mobileApp
{
    public class MobileApp
    {
        #region Methods
        public class UpdaterService : KeepServiceAliveBase
        {
            private DorroVik.PowerManagerUpdaterSvc.PowerManagerUpdaterSvcClient _service = null;
            public DorroVik.PowerManagerUpdaterSvc.PowerManagerUpdaterSvcClient Service
            {
                get
                {
                    // The client is created on first use and created again after it enters the
                    // Faulted state.
                    if (_service == null || _service.State == CommunicationState.Faulted)
                    {
                        StartService();
                    }

                    return _service;
                }
            }

            private int _code = 0;
            /// <summary>
            /// The hash is computed from _code, which stays 0 because nothing in this class assigns
            /// it.
            /// </summary>
            public string Hash { get { return DorroVik.Hash.GetMD5Hash(_code); } }

            protected override bool KeepServiceAlive()
            {
                return true;
            }

            protected override bool StartService()
            {
                // The system proxy becomes the process-wide default for WebRequest traffic, not
                // only for this client.
                IWebProxy auth = ProxyManager.GetSystemProxy();
                WebRequest.DefaultWebProxy = auth;

                // Caps received messages and buffers at 20,000,000 bytes; MaxArrayLength is raised
                // to Int32.MaxValue so a large file byte array can be deserialized.
                const int maxMessageSize = 20000000;
                var binding = new BasicHttpBinding
                {
                    MaxReceivedMessageSize = maxMessageSize,
                    MaxBufferSize = maxMessageSize,
                    MaxBufferPoolSize = maxMessageSize
                };
                binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;



                _service = new DorroVik.PowerManagerUpdaterSvc.PowerManagerUpdaterSvcClient(binding, Services.CreateEndpointAddress(asmx: "PowerManagerUpdaterSvc", default_port: false));
                Services.SetCredentialsValidation(_service);
                return true;
            }

               
        }
        #endregion Methods
                
        #region Ctors

        private BackgroundWorker bw_down;
        DorroVik.BusyWindow cpb;
        private string outputFilePath;
        private bool downloadSucceeded;

        public bool isDownloadSucceeded() {
            return downloadSucceeded;
        }
        public string getOutputFilePath()
        {
            return outputFilePath;
        }

        public MobileApp() {
            bw_down = new BackgroundWorker();
            bw_down.DoWork += bw_down_DoWork;
            bw_down.RunWorkerCompleted += bw_down_RunWorkerCompleted;
        }
        private void bw_down_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            cpb.Stop();
        }

        /// <summary>
        /// Any exception ends the work silently; downloadSucceeded keeps whatever DownloadFile set,
        /// or its false default.
        /// </summary>
        private void bw_down_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                UpdaterService svc = new UpdaterService();
                Stream fileByteStream;
                long dataSize = DownloadFile(out fileByteStream, svc);
                e.Result = new object[] { fileByteStream, (int)dataSize };
                // File.Create overwrites an app.apk left by an earlier download.
                outputFilePath = Path.GetTempPath() + "app.apk";
                using (var file = System.IO.File.Create(outputFilePath))
                {
                    // When the service returned no content, the stream is null, so this call
                    // throws, the catch ends the work, and no file is written.
                    fileByteStream.Seek(0, SeekOrigin.Begin);
                    fileByteStream.CopyTo(file);
                }
            }
            catch
            {

            }
            
        }
        /// <summary>
        /// Wraps the returned byte array in a MemoryStream and records success from whether it was
        /// present. The service's reported dataSize is returned either way.
        /// </summary>
        private long DownloadFile(out Stream fileByteStream,UpdaterService svc)
        {
            var output = svc.Service.DownloadMobileAppFile();           
            if (output.fileStream != null)
            {
                fileByteStream = new MemoryStream(output.fileStream);
                downloadSucceeded = true;
            }
            else
            {
                fileByteStream = null;
                downloadSucceeded = false;
            }
            return output.dataSize;
        }
        /// <summary>
        /// RunWorkerAsync returns at once; the success flag and output path reflect the download
        /// only after the worker has finished.
        /// </summary>
        internal void DownloadMobileApp() {
            bw_down.RunWorkerAsync();
            cpb = new BusyWindow(Utils.StringLocalizavel("ATUALIZACAO_BaixandoArquivoDeAtualizacoes"));
            cpb.Start();
        }
        #endregion Ctors
    }
}
