using PnPAL.Physical.Layers;
using System;
using System.Collections.Generic;
using System.Management;

namespace PnPAL.Physical
{
    /// <summary>
    /// Class responsible for managing the communication stream. It controls the shared access.
    /// </summary>
    public sealed class PhysicalLayerManager
    {
        /// <summary>
        /// Creation method delegate for delegate based dynamic physical layer creation
        /// </summary>
        /// <param name="args">Constructor args of the manual created physical layer</param>
        /// <returns>A new instance of the created physical layer</returns>
        public delegate PhysicalLayerBase PhyCreationDelegate(params object[] args);

        /// <summary>
        /// A single static lock guards the singleton creation, the layer list and the owner counts.
        /// </summary>
        private static readonly object _syncLock = new object();
        private static PhysicalLayerManager _instance = null;
        private List<PhysicalLayerBase> _createdLayers = null;
        private Dictionary<Type, PhyCreationDelegate>
            CustomLayers = new Dictionary<Type, PhyCreationDelegate>();

        private ManagementEventWatcher _watcher = null;

        private ManagementEventWatcher Watcher
        {
            get
            {
                return _watcher;
            }
            set
            {
                _watcher = value;
            }
        }

        public int LayersCount
        {
            get
            {
                return _createdLayers.Count;
            }
        }

        private PhysicalLayerManager()
        {
            _createdLayers = new List<PhysicalLayerBase>();
        }

        /// <summary>
        /// Class manager instance.
        /// </summary>
        /// <returns>Returns the reference to the PhysicalLayerManager class</returns>
        public static PhysicalLayerManager Instance
        {
            get
            {
                lock (_syncLock)
                {
                    if (_instance == null)
                    {
                        _instance = new PhysicalLayerManager();
                    }
                    return _instance;
                }
            }
        }


        /// <summary>
        /// The first delegate registered for a type is kept. A later registration for the same type
        /// is ignored but still returns true.
        /// </summary>
        public bool AddCustomPhysicalLayer(Type type, PhyCreationDelegate deleg)
        {
            if (type == null || deleg == null) { return false; }
            else
            {
                if (!CustomLayers.ContainsKey(type))
                    CustomLayers.Add(type, deleg);

                return true;
            }
        }
        /// <summary>
        /// Method to create or get the physical layer reference with desired parameters. If the parameter is found among the created physical layer objects, returns the same.
        /// Otherwise, it creates a new physical layer object to be used.
        /// </summary>
        /// <param name="args">Parameters of the physical layer to be created or to be searched.</param>
        /// <returns>Returns the instance of the new create </returns>
        public PhysicalLayerBase GetPhysicalLayer(Type type, params object[] args)
        {
            //In this case, no compatible previous instance was found
            PhysicalLayerBase phy = null;

            //A temporary class used to run a comparetTo method
            PhysicalLayerBase phyTest = null;

            // A candidate layer is always built from args, and the list is then searched for a
            // layer that can be shared with it. When a match is found, the candidate is dropped
            // without being added.
            lock (_syncLock)
            {
                //Mapping for the pre defined phy layers
                if (type == typeof(SerialCommunication)) phyTest = new SerialCommunication(args);

                else if (type == typeof(EthernetCommunication)) phyTest = new EthernetCommunication(args);

                else if (type == typeof(PVCommunication)) phyTest = new PVCommunication(args);

                //Manual mapping is here
                else if (CustomLayers.ContainsKey(type)) phyTest = CustomLayers[type].Invoke(args);

                //In case none of these pre defined, input is not valid!
                else return null; //Exceptions are not so critical here

                //The result returned from compareTo
                int result = 1;

                // An empty list leaves result at 1, so a new layer is created. A layer that
                // reports -1 stops the search with an exception, even if a later layer would have
                // matched.
                for (int i = 0; i < _createdLayers.Count; i++)
                {
                    result = _createdLayers[i].CompareTo(phyTest);

                    if (result == - 1)
                    {
                        throw new SerialPortException("Port cannot be opened because another one is blocking its configurations");
                    }

                    //Found it! it can be used for sharing purposes!
                    if (result == 0) //If we found it, there is no need of continuing searching for it
                    {
                        phy = _createdLayers[i];
                        break; //Loop down
                    }
                }

                // When the loop runs to the end without a match, result is the last comparison; a
                // 1 there means the candidate becomes the new shared layer.
                if (result == 1)
                {
                    //If we get it there, no similar layer was found before and a new one needs to be created
                    phy = phyTest;

                    //Now that phyTest is actually used, add it here for having an internal control
                    _createdLayers.Add(phy);
                }

                //Register the new owner of this phy layer
                if(phy != null)
                {
                    // The Disposed handler is attached only for the first owner, so each layer has
                    // one subscription however many owners it has.
                    if (phy.OwnersCount == 0)
                        phy.Disposed += PhysicalLayer_Disposed;

                    phy.OwnersCount++;
                }

                // The device removal watcher runs while at least one layer exists and is stopped
                // again in PhysicalLayer_Disposed.
                StartDetect();

                return phy;
            }
        }
        /// <summary>
        /// Method for being subscribed by the reference and control method dispose method
        /// </summary>
        /// <param name="sender">Physical Layer that should be freed</param>
        /// <param name="e">Useless args</param>
        private void PhysicalLayer_Disposed(object sender, EventArgs e)
        {
            if (!(sender is PhysicalLayerBase)) return;

            lock (_syncLock)
            {
                PhysicalLayerBase phy = (PhysicalLayerBase)sender;

                // Each owner's Dispose removes one owner. The last one removes the layer from the
                // list and terminates it, so a later GetPhysicalLayer with the same args creates a
                // new one.
                phy.OwnersCount--;
                if(phy.OwnersCount == 0)
                {
                    _createdLayers.Remove(phy);
                    phy.Terminate();
                }

                if (_createdLayers.Count == 0)
                    StopDetect();
            }
        }

        private void StartDetect()
        {
            // WMI is a Windows facility; elsewhere (Mono) no removal watcher is started.
            if (Watcher == null && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // In WMI, Win32_DeviceChangeEvent EventType 3 is device removal. Events arrive on
                // a WMI thread.
                ManagementEventWatcher es = new ManagementEventWatcher("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");
                es.EventArrived += removal_EventArrived;
                es.Start();
                Watcher = es;
            }
        }

        private void StopDetect()
        {
            if (Watcher != null)
            {
                Watcher.Stop();
                Watcher.Dispose();
                Watcher = null;
            }
        }

        private  void removal_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // The list is copied first, so the loop iterates a snapshot while layers are added or
            // removed under the lock on other threads.
            PhysicalLayerBase[] layers = _createdLayers.ToArray();

            foreach (var port in layers)
            {
                // Only layers that report themselves invalid are force-closed. They stay in the
                // list until their owners dispose them.
                if (!port.IsStillValid)
                {
                    port.PanicClose();
                }
            }
        }
    }
}
