using System;
using System.Threading;

namespace PnPAL.Physical
{
    /// <summary>
    /// Physical layer base class
    /// </summary>
    public abstract class PhysicalLayerBase:IDisposable, IComparable
    {
        /// <summary>
        /// Lock object for this physical layer sharing
        /// </summary>
        private readonly object _syncLock = new object();

        /// <summary>
        /// Each object that uses this physical layer must increase this before working over it (Write, Read...);
        /// </summary>
        public int OwnersCount { get; set; }

        /// <summary>
        /// Writes the data on the specific physical layer
        /// </summary>
        /// <param name="data">Data to be written</param>
        /// <returns>True on success</returns>
        protected abstract bool WriteInternal(byte[] data);

        /// <summary>
        /// Reads a fixed amount of data from the specific physical layer
        /// </summary>
        /// <param name="length">The length of the data to be read</param>
        /// <returns>The data that was read</returns>
        protected abstract byte[] ReadInternal(int length);

        /// <summary>
        /// Opens the specific physical layer
        /// </summary>
        /// <returns>True on success</returns>
        protected abstract bool OpenInternal();

        /// <summary>
        /// Definitively closes the specific physical layer
        /// </summary>
        /// <returns>True if the physical layer was terminated</returns>
        protected abstract bool TerminateInternal();

        /// <summary>
        /// Clears the TX and RX buffers of the specific physical layer
        /// </summary>
        protected abstract void ClearBuffers();

        /// <summary>
        /// Determine if this physical layer is open or not. This can be used to determine the open state for inheritors
        /// </summary>
        public abstract bool IsOpen { get; }

        /// <summary>
        /// Determine the transmission timeout for the physical layer. This can be used to determine the open state for inheritors
        /// </summary>
        public abstract int Timeout { get; set; }

        /// <summary>
        /// Specific physical layers must override this to determine the layer identification to be used on that
        /// </summary>
        /// <param name="obj">Object to be compared so that the physical layer can be shared</param>
        /// <returns>
        /// <list type="table">
        ///     <item>
        ///         <term>0</term><description>If the obj is compatible to create a shared physical layer instance. In this case, use the created object to generate the shared phyical layer</description>
        ///     </item>
        ///     <item>
        ///         <term>1</term><description>If the obj is not compatible and a new physical layer instance must be created</description>
        ///     </item>
        ///     <item>
        ///         <term>-1</term><description>If the obj is the same, but a shared physical layer can't be created. An exception will be raised</description>
        ///     </item>
        /// </list>
        /// </returns>
        public abstract int CompareTo(object obj);

        /// <summary>
        /// Write a data to the physical layer
        /// </summary>
        /// <param name="data">Data to be writen. Return true or false as success or not</param>
        public bool Write(byte[] data)
        {
            // Writes and reads are only allowed inside BeginTransaction/EndTransaction on the same
            // thread. Monitor ownership is per thread, so a call from another thread fails here
            // even while a transaction is open.
            if (Terminated)
                throw new ObjectDisposedException("This object was already terminated");

            if (!Monitor.IsEntered(_syncLock))
                throw new UnauthorizedAccessException("Write called by different owner dispatcher");

            // SetupTime is a pause applied before every write, so each frame on a shared port
            // waits that many milliseconds.
            if(SetupTime.HasValue)
                Thread.Sleep(SetupTime.Value);

            return WriteInternal(data);
        }
        
        /// <summary>
        /// Read a data from a physical layer in a fixed length mode
        /// </summary>
        /// <param name="length">The length of the data to be read</param>
        /// <returns>The data that was read or null as an error</returns>
        public byte[] Read(int length)
        {
            if (Terminated)
                throw new ObjectDisposedException("This object was already terminated");
            
            if (!Monitor.IsEntered(_syncLock))
                throw new UnauthorizedAccessException("Write called by different owner dispatcher");

            var result = ReadInternal(length);

            // Subscribers see every block of bytes read, including the header reads made in the
            // middle of a frame.
            WriteOnNetworkStream?.Invoke(result);

            return result;
        }

        /// <summary>
        /// Delegate for classes that use this to subscribe when this physical layer class is writing over the network
        /// </summary>
        public event WriteOnNetworkStreamDelegate WriteOnNetworkStream;
        
        /// <summary>
        /// If called, this physical layer will be opened. It is recommended to use the BeginTransaction() and
        /// EndTransaction() methods because it automatically opens the physical layer and call this method on its
        /// </summary>
        /// <returns></returns>
        private bool Open()
        {
            if (Terminated)
                throw new ObjectDisposedException("This object was already terminated");

            return OpenInternal();
        }

        /// <summary>
        /// If called, this physical layer definitively closes and cannot be reopened. The PhysicalLayerManager class takes
        /// care of it and closes every physical layer instance on a safe manner, no calls from outside this framework is
        /// needed
        /// </summary>
        /// <returns></returns>
        internal bool Terminate()
        {
            // Terminate can be called more than once. Once TerminateInternal reports success, the
            // layer stays unusable and Open, Write, Read and BeginTransaction throw.
            if (Terminated)
                return true;

            Terminated = TerminateInternal();

            return Terminated;
        }
        #region Dispatching
        /// <summary>
        /// Clear the buffers of TX and RX
        /// </summary>
        public virtual void SafeClear()
        {
            // Clears only when the calling thread holds the transaction; otherwise it does
            // nothing.
            if (Monitor.IsEntered(_syncLock))
                ClearBuffers();
        }
        #endregion Dispatching
        /// <summary>
        /// Determine if this physical layer can be removed from the open lists. This is mainly used for PVDevices that loses its
        /// object instance fromt the device list
        /// </summary>
        public virtual bool IsStillValid
        {
            get { return true; }
        }

        /// <summary>
        /// Inheritors can use this to define a close method when the valid system shuts down or the device is removed and
        /// it is unable to close the port by software
        /// </summary>
        protected virtual void PanicCloseInternal()
        {
        }

        /// <summary>
        /// Call this to close the port. No need to be used by external classes
        /// </summary>
        internal void PanicClose()
        {
            PanicCloseInternal();
        }

        #region Public properties
        /// <summary>
        /// Multiple inheritors can use the same physical layer, but since they go to a different dispatcher, they must do at
        /// fixed time ranges. This property determines a fixed time delay between actions on the port. If the Network is
        /// divided between different dispatchers, one for each physical layer. If on the same dispatcher, maybe
        /// locks could be needed.
        /// </summary>
        public int? SetupTime { get; set; }
        /// <summary>
        /// If true, this physical layer was terminated and must not be used anymore
        /// </summary>
        public bool Terminated { get; set; }
        #endregion Public properties

        /// <summary>
        /// OwnersCount is kept up to date by PhysicalLayerManager, which terminates the layer when
        /// the count reaches zero.
        /// </summary>
        protected PhysicalLayerBase()
        {
            OwnersCount = 0;
            Terminated = false;
        }

        internal virtual bool BeginTransactionInternal() => true;

        internal virtual bool EndTransactionInternal() => true;

        /// <summary>
        /// Use this to start a range of commands that will be executed on this physical layer instance. Every inheritor must
        /// use a transaction of commands like:
        /// - If used ports must be inactive on its non used state, use BeginTransaction() to configure its states to active and
        ///     EndTransaction() to revert to the non used state. This will be a pulse for the port use.
        /// - If used ports can be permanently active, this can be used really to sync multiple inheritors.
        /// This is important because previously this framework was a non-fully parallel execution, for a user point of view, it
        /// was really a "sequential" code, i.e.: Inheritor1.GetDataSync(); Inheritor2.GetDataSync(); Inheritor3.GetDataSync;
        /// It was wrote a way in a thought of sequential execution but actually it is really thread parallelized. Sometimes was a
        /// consequence. Since, now, other frameworks works parallel, this framework is taking this pull and will be implemented
        /// as such. This method is as synchronized as if a lock is used, therefore, a <c>SynchronizationLockException</c>
        /// could be thrown
        /// Already use the way of registering the dispatch.
        /// </summary>
        /// <returns>
        /// Returns <c>true</c> if the port is accessible and free from other instance of this inheritor, otherwise returns
        /// <c>false</c>. This is indicating that this physical layer instance is being already used by other inheritor which is
        /// now operation with it.
        /// </returns>
        public bool BeginTransaction()
        {
            if (Terminated)
                throw new ObjectDisposedException("This object was already terminated.");

            // The inheritor's check runs before the lock is taken, so a false result returns
            // without blocking, and an error in it leaves the lock alone.
            if (!BeginTransactionInternal()) return false;

            try
            {
                // This blocks until any other owner calls EndTransaction, which serializes whole
                // request/response exchanges between users of a shared layer.
                Monitor.Enter(_syncLock);

                // An already open port is cleared of leftover bytes so a late reply from an
                // earlier exchange is not read as this one's answer.
                if (!IsOpen)
                {
                    if (!Open())
                    {
                        Monitor.Exit(_syncLock);
                        return false;
                    }
                }
                else ClearBuffers();
            }
            catch (SynchronizationLockException)
            {
                Monitor.Exit(_syncLock);
                return false;
            }
            catch
            {
                Monitor.Exit(_syncLock);
                throw;
            }
            return true;
        }

        /// <summary>
        /// End this physical layer transaction and releases it for other processes or instances
        /// </summary>
        /// <returns>
        /// If true, the process was successeful, otherwise returns false
        /// </returns>
        public bool EndTransaction()
        {
            try
            {
                if (Terminated)
                    throw new ObjectDisposedException("This object was already terminated");

                // If the inheritor refuses, the lock stays held and the caller still owns the
                // layer.
                if (!EndTransactionInternal()) return false;

                // Throws SynchronizationLockException, turned into false below, if this thread
                // does not hold the transaction.
                Monitor.Exit(_syncLock);
            }
            catch (SynchronizationLockException)
            {
                return false;
            }

            return true;
        }

        public void Dispose() => Dispose(true);

        protected void Dispose(bool disposing)
        {
            // Dispose does not terminate the layer itself. Termination happens in
            // PhysicalLayerManager once the last owner has disposed.
            if (Terminated) return;

            if (disposing)
            {
                // Releases a transaction that this thread left open, so other owners are not
                // blocked forever.
                if (Monitor.IsEntered(_syncLock)) Monitor.Exit(_syncLock);
                // Each owner's Dispose raises this once, and the manager takes one owner off the
                // count per call.
                Disposed?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Occurs when class is disposed
        /// </summary>
        public event EventHandler Disposed;
    }

    public class PhysicalLayerException : PnPALException
    {
        public PhysicalLayerException(string msg)
            : base(msg)
        {
        }
    }
}
