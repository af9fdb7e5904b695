using BackupAndRestoration.Globals.RestoreEnumerations;
using BackupAndRestoration.SystemInternalProcedures;
using BackupAndRestoration.SystemInternalProcedures.MaintenanceEnumerations;
using System;

namespace BackupAndRestoration.Interfaces
{
    public class FinishEventArgs : EventArgs
    {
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
