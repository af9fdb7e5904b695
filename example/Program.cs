// Example host of the BackupAndRestoration component. It plays the three outside parties that feed it:
//  - the agent's service (EPService): creates the COM classes, hands over its callback, sets the policy,
//    runs the maintenance tasks and stops the component;
//  - the BAR driver: copies the files named on the command line into the backup folder and reports each backup;
//  - the EDR UI: writes an incident's restoration list and asks for restores by incident and by process.
// Usage: Example.exe <workDir> <file>...   (everything of a run lands under workDir)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BackupAndRestoration;
using BackupAndRestoration.Helpers;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Interfaces;
using BackupAndRestoration.Queues;
using Newtonsoft.Json;

namespace Example
{
    #region Host callback (EPService's side)
    /// <summary>
    /// The service's callback: prints each report and counts them
    /// </summary>
    internal class Host : IInvokeBackupAndRestorationManager
    {
        /// <summary>
        /// Starts at three, one for each maintenance task Main runs; Main waits for IsSet before it
        /// reads the restore folders.
        /// </summary>
        public readonly CountdownEvent TasksDone = new CountdownEvent(3);
        /// <summary>
        /// Starts at two, one for RestoreByIncidentId and one for RestoreByPID.
        /// </summary>
        public readonly CountdownEvent RestoresDone = new CountdownEvent(2);

        public void OnMaintenanceTaskCompleted(int taskId, string taskName, string result)
        {
            Console.WriteLine("[callback] task {0} {1}: {2}", taskId, taskName, result);
            Signal(TasksDone);
        }

        public void OnRestoreCompleted(string correlationId, bool isSuccess, string failedMessage, string restoredItems)
        {
            Console.WriteLine("[callback] restore {0}: isSuccess={1} failedMessage={2}", correlationId, isSuccess, failedMessage);
            Console.WriteLine("           items: {0}", restoredItems);
            Signal(RestoresDone);
        }

        /// <summary>
        /// Counts down only while the count is above zero, because CountdownEvent.Signal throws
        /// InvalidOperationException once the count reaches zero; a surplus report, such as a third
        /// restore callback, is still printed but does not count.
        /// </summary>
        private static void Signal(CountdownEvent countdown)
        {
            if (!countdown.IsSet)
            {
                countdown.Signal();
            }
        }
    }
    #endregion

    internal static class Program
    {
        private const long ProcessId = 4242;
        private const string ProcessPath = "/opt/ransom/encryptor.exe";
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        private static int Main(string[] args)
        {
            // Exits with 2 on a usage error or at the first path that does not exist, before any
            // folder is created.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe <workDir> <file>...");
                return 2;
            }
            // Paths are made absolute before the current directory changes, so relative arguments
            // still refer to the caller's folder.
            string[] files = args.Skip(1).Select(Path.GetFullPath).ToArray();
            foreach (string missing in files.Where(f => !File.Exists(f)))
            {
                Console.Error.WriteLine("no such file: {0}", missing);
                return 2;
            }
            string workDir = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(workDir);
            // From here on, relative paths resolve under workDir.
            Environment.CurrentDirectory = workDir;
            Console.WriteLine("working folder: {0}", workDir);

            #region Agent service: create the component, start it, set the policy
            var invoke = new InvokeBackupAndRestoration();
            var policy = new SetPolicy();
            var restore = new RestoreBladeActions();
            var host = new Host();
            invoke.Invoke(host);
            policy.SetBasicPolicy(true, 1.0, 60, null, false);
            policy.SetBasicCleaningProceduresPolicy(120, 60);
            // A file without an extension yields an empty string and adds no extension policy.
            // Distinct ignores case, so a.TXT and b.txt add the extension once, in the first
            // spelling seen.
            foreach (string ext in files.Select(Path.GetExtension).Where(e => e != "").Distinct(StringComparer.OrdinalIgnoreCase))
            {
                policy.SetFileTypeExtensionsPolicy(ext, 100, false);
                Console.WriteLine("policy: backs up {0}", ext);
            }
            #endregion

            #region BAR driver: back up the files and report each backup
            // Where backslash is not a path separator, this name and the C:\ paths below are
            // single names under workDir; on Windows, Path.Combine would return the rooted second
            // part instead.
            string backupFolder = Path.Combine(workDir, "\\SandBlastBackup");
            Directory.CreateDirectory(backupFolder);
            long now = EpochConverter.ConvertDateTimeToLong(DateTime.Now);
            // The creation time is set 60000 units of EpochConverter's scale before now. It is
            // reused in the RestoreByPID key below.
            long processCreationTime = now - 60000;
            foreach (string file in files)
            {
                // A fresh Guid for each copy keeps backup names unique even when two arguments
                // share a file name; File.Copy here throws if the target already exists.
                string backupName = Guid.NewGuid().ToString();
                File.Copy(file, Path.Combine(backupFolder, backupName));
                invoke.BackupNotificationRecord(ProcessId, 1, backupName, file, ProcessPath, now, processCreationTime);
                Console.WriteLine("driver: {0} backed up as {1}", file, backupName);
            }

            // Have the records in the DB before the tasks and restores: wait for the listeners, flush, resume
            if (!WaitUntil(() => RawDataQueue.Instance.IsEmpty && StorageQueue.Instance.Count >= files.Length))
            {
                return Fail("the records did not reach the storage queue");
            }
            invoke.Stop();
            policy.SetBasicPolicy(true, 1.0, 60, null, false);
            #endregion

            #region Agent service: maintenance tasks
            // Task ids run from 1 to 3 in this order, one for each count of TasksDone.
            string[] tasks = { "PurgeBackupFolder", "BackupConsistency", "BackupStatisticsTelemetry" };
            for (int i = 0; i < tasks.Length; i++)
            {
                invoke.RunMaintenanceTask(i + 1, "Off", tasks[i], "Idle");
            }
            #endregion

            #region EDR UI: restoration list of the incident, restore by incident and by process
            string incidentId = Guid.NewGuid().ToString();
            string restorationList = Path.Combine(workDir, @"C:\ProgramData\WeldeVel\DBStore\Events\" + incidentId + @"\json\AR\RestorationList.js");
            // Serializes one {path, time} object per argument, all stamped with the backup time,
            // e.g. [{"path":"/w/a.txt","time":now}].
            File.WriteAllText(restorationList, JsonConvert.SerializeObject(files.Select(f => new { path = f, time = now })));
            Console.WriteLine("EDR UI: restoration list {0}", restorationList);

            string incidentFolder = Path.Combine(workDir, "restore-incident");
            string processFolder = Path.Combine(workDir, "restore-process");
            restore.RestoreByIncidentId(incidentId, false, incidentFolder, false, "UI");
            // The key joins the process id and creation time with an underscore, e.g. 4242_940000
            // if now were 1000000; both parts are the values passed to BackupNotificationRecord
            // above.
            restore.RestoreByPID(ProcessId + "_" + processCreationTime, processFolder);
            #endregion

            #region Wait for the reports, show the result, stop
            if (!WaitUntil(() => host.TasksDone.IsSet && host.RestoresDone.IsSet))
            {
                return Fail("not every task or restore reported back");
            }
            foreach (string folder in new[] { incidentFolder, processFolder })
            {
                // A missing folder counts as zero files rather than throwing.
                string[] restored = Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories) : new string[0];
                Console.WriteLine("restored under {0}: {1} file(s)", folder, restored.Length);
                foreach (string file in restored)
                {
                    Console.WriteLine("  {0} ({1} bytes)", file, new FileInfo(file).Length);
                }
            }
            Console.WriteLine("DB:        {0}", Path.Combine(workDir, @"C:\ProgramData\WeldeVel\DBStore", "BackupRestoration.db"));
            Console.WriteLine("backups:   {0}", backupFolder);
            Console.WriteLine("telemetry: {0}", Path.Combine(workDir, "Telemetry.log"));
            Console.WriteLine("log:       {0}", Logger.Instance.LogFilePath);
            // Environment.Exit ends the process even if the component still runs foreground
            // threads; the return after it is never reached.
            invoke.Stop();
            Environment.Exit(0);
            return 0;
            #endregion
        }

        #region Helpers
        /// <summary>
        /// Polls the condition every 100 ms until it holds or 60 seconds of UtcNow time pass. The
        /// condition is tested first, so one that already holds returns at once without sleeping.
        /// </summary>
        private static bool WaitUntil(Func<bool> condition)
        {
            DateTime deadline = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// Ends the process with exit code 1, so the caller's return of this value is never
        /// reached; the timeout prefix fits because it is only called after WaitUntil fails.
        /// </summary>
        private static int Fail(string message)
        {
            Console.Error.WriteLine("timeout: {0}", message);
            Environment.Exit(1);
            return 1;
        }
        #endregion
    }
}
