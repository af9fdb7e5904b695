using static BackupAndRestoration.Globals.RestoreEnumerations;
using BackupAndRestoration.SystemInternalProcedures;
using static BackupAndRestoration.SystemInternalProcedures.MaintenanceEnumerations;
using System;

namespace BackupAndRestoration.Interfaces
{
    /// <summary>
    /// Raised once when the request ends, with success or FailedMessage set.
    /// </summary>
    public delegate void FinishProcessDelegate(IRestoreProvider sender, FinishEventArgs args);

    /// <summary>
    /// Reports progress on the same arguments, through ItemsToProcess and ItemsProcessed.
    /// </summary>
    public delegate void UpdateProcessDelegate(IRestoreProvider sender, FinishEventArgs args);

    /// <summary>
    /// A restore request that the restore requests queue listener processes
    /// </summary>
    public interface IRestoreProvider
    {
        IBaseRestoreRequest Request { get; }

        void ProcessRequest();

        event FinishProcessDelegate FinishProcessEvent;

        event UpdateProcessDelegate UpdateProcessEvent;
    }

    /// <summary>
    /// What a restore provider is asked to do
    /// </summary>
    public interface IBaseRestoreRequest
    {
        string CorrelationId { get; }
        RestoreRequestSource RequestSource { get; }
        RestoreRequestType RequestType { get; }
        RestoreLocation RestoreLocation { get; }
        /// <summary>
        /// Both locations can be set, so they can be resolved after the request is created.
        /// </summary>
        string CustomRestoreLocation { get; set; }
        string DefaultRestoreLocation { get; set; }
        bool RestoreAllVersions { get; }
    }

    public class FinishEventArgs : EventArgs
    {
        /// <summary>
        /// A default instance counts as failed until IsSuccess is set.
        /// </summary>
        public FinishEventArgs() : this(false) { }
        public FinishEventArgs(bool isSuccess)
        {
            IsSuccess = isSuccess;
            Data = null;
            FailedMessage = null;
        }
        public bool IsSuccess { get; set; }
        public string FailedMessage { get; set; }
        /// <summary>
        /// count items - to restore
        /// </summary>
        public int ItemsToProcess { get; set; }

        /// <summary>
        /// restore items count
        /// </summary>
        public int ItemsProcessed { get; set; }

        /// <summary>
        /// update/cloud; this param uses to determine whether retry to restore item
        /// </summary>
        public RestoreRequestSource RequestSource { get; set; }

        /// <summary>
        /// object to pass
        /// </summary>
        public object Data { get; set; }
    }
}
