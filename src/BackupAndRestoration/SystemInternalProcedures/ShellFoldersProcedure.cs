/*
 * Retries ShellFolders.Instance.Init on a timer until it reports success or eight attempts have
 * run, then clears ContinueProcedure; on success it calls ShellFoldersFinish once. The first run
 * waits 10 seconds, as returned by FirstInit, and after the first Process call DelayTimeForInvoke
 * reports 60 seconds.
 */
using System;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Helpers;

namespace BackupAndRestoration.SystemInternalProcedures
{
    public class ShellFoldersProcedure : BaseIntervalInternalProcedure
    {
        /// <summary>
        /// Counts Process calls. At 8, the procedure stops whether or not Init succeeded.
        /// </summary>
        uint numTrys;
        //time in ms
        private double _delayTimeForInvoke = TimeSpan.FromSeconds(10).TotalMilliseconds;
        private bool _continueProcedure = true;

        public override int FirstInit()
        {
            return (int)_delayTimeForInvoke;
        }

        public override void Process(object state)
        {
            ++numTrys;
            ShellFolders.Instance.Init();
            _delayTimeForInvoke = TimeSpan.FromSeconds(60).TotalMilliseconds;
            bool initSuccess = ShellFolders.Instance.IsInitSuccess;
            if (initSuccess || numTrys >= 8)
            {
                _continueProcedure = false;
                if(initSuccess)
                {
                    ShellFolders.Instance.ShellFoldersFinish();
                }
            }
        }

        public override Enumeratios.SystemInternalProcedures InternalProceduresType
        {
            get { return Enumeratios.SystemInternalProcedures.ShellFoldersProcedure; }
        }

        public override double DelayTimeForInvoke
        {
            get { return _delayTimeForInvoke; }
        }

        public override bool ContinueProcedure
        {
            get { return _continueProcedure; }
        }
    }
}
