/*
 * Keeps one process-wide broker that stores a callback into the management layer: callers get
 * Instance, register the callback with SetCallback, and later read InvokeCallback to call back
 * into that layer.
 */
using BackupAndRestoration.Interfaces;

namespace BackupAndRestoration.Brokers
{
    /// <summary>
    /// Broker for maintenance tasks (backup manager layer)
    /// Supports callback mechanism into mgmt layer (invokeCallback)
    /// </summary>
    internal class MaintenanceTasksBroker
    {
        /// <summary>
        /// Volatile, so a thread that sees a non-null value in the unlocked check in Instance also
        /// sees the finished object.
        /// </summary>
        private static volatile MaintenanceTasksBroker _self;
        private static object _sync = new object();
        #region Ctor
        private MaintenanceTasksBroker()
        {
        }

        public static MaintenanceTasksBroker Instance
        {
            get
            {
                if (_self == null)
                {
                    lock (_sync)
                    {
                        if (_self == null)
                        {
                            _self = new MaintenanceTasksBroker();
                        }
                    }
                }
                return _self;
            }
        }
        #endregion
        /// <summary>
        /// Null until assigned; SetCallback and this setter write the same property, so a later
        /// assignment replaces an earlier callback.
        /// </summary>
        public IInvokeBackupAndRestorationManager InvokeCallback { get; set; }
        public void SetCallback(IInvokeBackupAndRestorationManager invokeCallback)
        {
            InvokeCallback = invokeCallback;
        }
    }
}
