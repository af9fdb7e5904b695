using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Interfaces;
using EPNetAssemblyResolver;
using BackupAndRestoration.Brokers.Restore;
using BackupAndRestoration.Entities.MaintenanceRequests;
using BackupAndRestoration.Brokers;
using BackupAndRestoration.Converters;
using BackupAndRestoration.Listeners;
using BackupAndRestoration.Policy;
using BackupAndRestoration.Providers;
using BackupAndRestoration.Queues;
using BackupAndRestoration.SystemInternalProcedures;
using BackupAndRestoration.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static BackupAndRestoration.SystemInternalProcedures.MaintenanceEnumerations;

namespace BackupAndRestoration
{
    #region BackupAndRestoration Invoke Interface implementation
    /// <summary>
    /// Exposed to COM with no generated class interface, so callers reach it only through
    /// IInvokeBackupAndRestoration. The Guid is the class identity registered for COM; changing it
    /// breaks existing registrations.
    /// </summary>
    [ComVisible(true)]
    [Guid("1D8C0084-DFA1-40F9-93EA-C13A2428C36B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class InvokeBackupAndRestoration : IInvokeBackupAndRestoration
    {
        private IInvokeBackupAndRestorationManager InvokeCallback { get; set; }
        private static Type _classType = typeof(IInvokeBackupAndRestoration);

        /// <summary>
        /// Init EDRLog feature
        /// </summary>
        internal static void InitLogging()
        {
            Logger.CreateInstance(Path.Combine(LogConstants.LogWorkingDirectory, "BackupAndRestoration.log"));
        }

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used. Dependency
        /// folders are added to the resolver before the logger is created, so assemblies needed
        /// during logger setup can already be resolved from them.
        /// </summary>
        static InvokeBackupAndRestoration()
        {
            ResolveRemoteDependencies();

            InitLogging();
        }

        internal static void ResolveRemoteDependencies()
        {          
            // Each path is read from the registry at this call. SQLiteLibraryPath returns the same
            // folder as TPCommonDirectory, so that folder is added twice.
            AssemblyResolver.AddDirectory(Paths.JsonNetLibraryPath);
            AssemblyResolver.AddDirectory(Paths.TPCommonDirectory);
            AssemblyResolver.AddDirectory(Paths.SQLiteLibraryPath);
        }

        /// <summary>
        /// Invoke will be loaded when service is loaded
        /// </summary>
        /// <param name="invokeCallback">Callback calls for restore feedback</param>
        public void Invoke(IInvokeBackupAndRestorationManager invokeCallback)
        {
            Logger.Instance.WriteLog(_classType, EPNetUtils.Core.LogLevel.Debug, "Invoked is called");

            InternalInvoke(invokeCallback);

            Logger.Instance.WriteLog(_classType, EPNetUtils.Core.LogLevel.Debug, "Invoked is End");
        }

        /// <summary>
        /// Internal invoke - Invoke Component specific config
        /// </summary>
        /// <param name="invokeCallback">Callback calls for restore feedback</param>
        private void InternalInvoke(IInvokeBackupAndRestorationManager invokeCallback)
        {
            Logger.Instance.WriteLog(_classType, EPNetUtils.Core.LogLevel.Debug, "InvokeCallback is set");
            // MaintenanceTasksBroker's callback, set just below, is what RunMaintenanceTask
            // reports through, so Invoke must run before any maintenance task is requested.
            InvokeCallback = invokeCallback;

            //Set restore callback
            RestorationBroker.Instance.SetCallback(invokeCallback);
            //Set maintenance callback
            MaintenanceTasksBroker.Instance.SetCallback(invokeCallback);

            //Activate file Queue
            Logger.Instance.WriteLog(_classType, EPNetUtils.Core.LogLevel.Debug, "Backup Threads is Invoked");
            // All four listener threads are foreground threads (IsBackground false), so the
            // process cannot exit while any of their loops is still running.
            RawDataQueueListener rawDataQueueListener = new RawDataQueueListener();
            Thread rawDataQueueListenerThread = new Thread(new ThreadStart(rawDataQueueListener.QueueListenerRoutine));
            rawDataQueueListenerThread.IsBackground = false;
            rawDataQueueListenerThread.Start();

            //storageQueueListener
            StorageQueueListener storageQueueListener = new StorageQueueListener(100);
            Thread storageQueueListenerThread = new Thread(new ThreadStart(storageQueueListener.QueueListenerRoutine));
            storageQueueListenerThread.IsBackground = false;
            storageQueueListenerThread.Start();

            //Activate Restore Queue Listener
            Logger.Instance.WriteLog(_classType, EPNetUtils.Core.LogLevel.Verbose, "Restoration Thread is Invoked");
            RestoreRequestsQueueListener restoreQueueListener = new RestoreRequestsQueueListener();
            Thread restoreQueueListenerThread = new Thread(new ThreadStart(restoreQueueListener.QueueListenerRoutine));
            restoreQueueListenerThread.IsBackground = false;
            restoreQueueListenerThread.Start();

            //Activate Maintenance Tasks Queue Listener
            Logger.Instance.WriteLog(_classType, EPNetUtils.Core.LogLevel.Verbose, "Maintenance Thread is Invoked");
            MaintenanceTasksQueueListener MaintenanceQueueListener = new MaintenanceTasksQueueListener();
            Thread MaintenanceQueueListenerThread = new Thread(new ThreadStart(MaintenanceQueueListener.QueueListenerRoutine));
            MaintenanceQueueListenerThread.IsBackground = false;
            MaintenanceQueueListenerThread.Start();
        }

        public void Stop()
        {
            SystemState.Stop();
        }

        /// <summary>
        /// Call to this function is passed from BAR driver
        /// Each backup that succeed in kernel, will place a notification
        /// with specific attribute: backup reason, 
        /// </summary>
        /// <param name="processId">Id of the process whose file was backed up</param>
        /// <param name="backupReason">Reason of the backup</param>
        /// <param name="backupName">The name of the backup file that is restored by BAR driver from kernel</param>
        /// <param name="originalName">Originla file name that is backup</param>
        /// <param name="processPath">The original name and path of the file backed up</param>
        /// <param name="backupTime">Backup date and time</param>
        /// <param name="processCreationTime">Creation time of the process that its file was backed up</param>
        public void BackupNotificationRecord(long processId, int backupReason, string backupName, string originalName, string processPath, long backupTime, long processCreationTime)
        {
            //Convert Data from Buffer
            using (BufferConverter converter = new BufferConverter())
            {

                // Enqueue comes before Set so the listener finds the record once it wakes.
                // Signalling first could let it see an empty queue and wait again with the record
                // left behind.
                string backupRecord = converter.Convert(processId, backupReason, backupName, originalName, processPath, backupTime, processCreationTime);

                //Add backup file to queue
                RawDataQueue.Instance.Enqueue(backupRecord);

                //Signal file Queue 
                SignalEvents.SignalRawDataQueue.Set();
            }
            // Not reached if conversion or enqueue throws, so the counter counts only records that
            // were queued.
            TelemetryData.IncrementDriverCalls();
        }

        /// <summary>
        /// Function is call by maintenance task that run in main service
        /// in c++ (EPService) to run backup and restoration task
        /// The function create provider for the current request that invoke by main service and enqueue and signal the task
        /// </summary>
        /// <param name="TaskId">Main Service Task ID</param>
        /// <param name="TaskName">Maintenance task name</param>
        public void RunMaintenanceTask(int TaskId, string ActionModeStr, string TaskName, string state)
        {
            Logger.Instance.WriteLog(_classType, EPNetUtils.Core.LogLevel.Verbose, "Call to RunMaintenanceTask: Task ID: " + TaskId + ", Task Name is " + TaskName);
            try
            {
                BaseMaintenanceRequest task = new BaseMaintenanceRequest(TaskId, ActionModeStr, TaskName, state);
                IMaintenanceTasksProvider provider = null;

                // Only these three procedures get a provider. Any other value leaves provider
                // null, and the task is reported as Failed right away.
                switch (task.Procedure)
                {
                    case MaintenanceTasks.PurgeBackupFolder:
                        provider = new PurgeTaskProvider(task);
                        break;
                    case MaintenanceTasks.BackupConsistency:
                        provider = new ConsistencyTaskProvider(task);
                        break;
                    case MaintenanceTasks.BackupStatisticsTelemetry:
                        provider = new TelemetryTaskProvider(task);
                        break;
                }

                if (provider == null)
                {
                    Logger.Instance.WriteLog(_classType, EPNetUtils.Core.LogLevel.Verbose, "Provider creation failed");
                    MaintenanceTasksBroker.Instance.InvokeCallback.OnMaintenanceTaskCompleted(TaskId, TaskName, MaintenanceResult.Failed.ToString());
                    return;
                }
                //Subscrive for FinishMaintenanceTask
                provider.FinishMaintenanceTask += new FinishTaskDelegate(_provider_FinishMaintenanceTask);
                //Enqueue
                MaintenanceTasksQueue.Instance.Enqueue(provider);
                //then Signal
                SignalEvents.SignalMaintenanceTasksQueue.Set();
            }
            catch (Exception e)
            {
                Logger.Instance.WriteLog(_classType, EPNetUtils.Core.LogLevel.Verbose, "Call to RunMaintenanceTask failed with error " + e.ToString());
                // Any exception, including one from building the request, is reported as Failed,
                // so the main service receives a completion for the call.
                MaintenanceTasksBroker.Instance.InvokeCallback.OnMaintenanceTaskCompleted(TaskId, TaskName, MaintenanceResult.Failed.ToString());
            }
        }

        /// <summary>
        /// Raised on the thread that runs the provider. Callback failures are logged and swallowed,
        /// so they never propagate back into the provider.
        /// </summary>
        private void _provider_FinishMaintenanceTask(IMaintenanceTasksProvider sender, FinishTaskArgs args)
        {
            //Clean notificiation subscription? - (Not Needed, Scoped Object will deallocated)
            try
            {
                Logger.Instance.WriteLog(typeof(IRestoreProvider), EPNetUtils.Core.LogLevel.Verbose,
                    "Notify task " + sender.GetTaskName() + " completed with states " + args.Result.ToString());
                MaintenanceTasksBroker.Instance.InvokeCallback.OnMaintenanceTaskCompleted(args.TaskId, sender.GetTaskName(), args.Result.ToString());
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(typeof(IRestoreProvider), EPNetUtils.Core.LogLevel.Verbose,
                    "Call to OnMaintenanceTaskCompleted in EFRService is failed, Exception = " + ex.ToString());
            }
        }
    }
    #endregion
}
