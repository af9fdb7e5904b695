using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using BackupAndRestoration;
using BackupAndRestoration.DataLayer;
using BackupAndRestoration.Helpers;
using BackupAndRestoration.Interfaces;
using BackupAndRestoration.Policy;
using BackupAndRestoration.Queues;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackupAndRestoration.Tests
{
    /// <summary>
    /// The agent's service as the tests play it: one started component for the test run, in a working folder of its own
    /// (the DB, the backup folder and the incidents are relative names there), with a callback that records what comes back.
    /// </summary>
    public sealed class ComponentFixture : IInvokeBackupAndRestorationManager
    {
        /// <summary>
        /// Each list is read and written only under its own lock, by Find and by the callbacks.
        /// </summary>
        private readonly List<string[]> _tasks = new List<string[]>();
        private readonly List<string[]> _restores = new List<string[]>();

        public ComponentFixture()
        {
            // A fresh GUID-named temp folder keeps runs apart.
            WorkDir = Path.Combine(Path.GetTempPath(), "bar-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(WorkDir);
            // The folder becomes the current directory before the component is created, so
            // relative names resolve inside it.
            Environment.CurrentDirectory = WorkDir;
            BackupDir = Path.Combine(WorkDir, "\\SandBlastBackup");
            Directory.CreateDirectory(BackupDir);
            // the agent's installer names the remediation service's folder (Mono keeps HKLM in /etc/mono/registry)
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WeldeVel\Endpoint Security\Remediation"))
            {
                key.SetValue("InstallDir", WorkDir);
            }

            Component = new InvokeBackupAndRestoration();
            Policy = new SetPolicy();
            Blade = new RestoreBladeActions();
            Component.Invoke(this);
            // The tests back up only .docx and .xlsx files, so these two extensions get a
            // file-type policy.
            Policy.SetFileTypeExtensionsPolicy(".docx", 100, false);
            Policy.SetFileTypeExtensionsPolicy(".xlsx", 100, false);
            Enable(1.0, 60);
        }

        public string WorkDir { get; }
        public string BackupDir { get; }
        public InvokeBackupAndRestoration Component { get; }
        public SetPolicy Policy { get; }
        public RestoreBladeActions Blade { get; }

        public static long Now
        {
            get { return EpochConverter.ConvertDateTimeToLong(DateTime.Now); }
        }

        /// <summary>
        /// Re-enables the component with the given disk limit and purge minutes. Store and the
        /// disabled-policy test call it again after Stop.
        /// </summary>
        public void Enable(double backupDiskSpaceUsageGB, int purgeOldFilesInDBMinutes)
        {
            Policy.SetBasicPolicy(true, backupDiskSpaceUsageGB, 60, null, false);
            Policy.SetBasicCleaningProceduresPolicy(120, purgeOldFilesInDBMinutes);
        }

        /// <summary>A file of the test's own folder under the working folder</summary>
        public string Original(string relativePath, string content)
        {
            string path = Path.Combine(WorkDir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>Plays the BAR driver: the backup copy in the backup folder, then the notification</summary>
        public string Backup(string originalPath, string content, long pid, long processCreationTime, long backupTime, string processPath = "/opt/ransom.exe")
        {
            // A GUID name keeps backups of different tests apart in the one shared backup folder.
            string backupName = Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(BackupDir, backupName), content);
            Component.BackupNotificationRecord(pid, 1, backupName, originalPath, processPath, backupTime, processCreationTime);
            return Path.Combine(BackupDir, backupName);
        }

        /// <summary>Waits for the records to be queued for storage, then the host's Stop flushes them into the DB and the policy resumes</summary>
        public void Store(int records)
        {
            // Waits for at least, not exactly, the given count, since records still queued from an
            // earlier step count too.
            WaitFor(() => RawDataQueue.Instance.IsEmpty && StorageQueue.Instance.Count >= records, "records queued for storage");
            Component.Stop();
            // Re-enables with the values in force, so limits set by a test survive the Stop.
            Enable(BackupAndRestorationPolicy.Instance.BackupDiskSpaceUsageGB, BackupAndRestorationPolicy.Instance.PurgeOldFilesInDBMinutes);
        }

        public List<NameValueCollection> Query(string sql)
        {
            using (var db = new BackupRestoreDataAccess())
            {
                // The rows are copied into a list before the data access is disposed.
                return db.Connection.ExecuteReader(sql, (object[])null).ToList();
            }
        }

        public void OnMaintenanceTaskCompleted(int taskId, string taskName, string result)
        {
            lock (_tasks)
            {
                _tasks.Add(new[] { taskId.ToString(), taskName, result });
            }
        }

        public void OnRestoreCompleted(string correlationId, bool isSuccess, string failedMessage, string restoredItems)
        {
            lock (_restores)
            {
                _restores.Add(new[] { correlationId, isSuccess.ToString(), failedMessage, restoredItems });
            }
        }

        /// <summary>[task id, task name, result] of the task's callback</summary>
        public string[] RunTask(int taskId, string actionMode, string taskName, string idleState)
        {
            Component.RunMaintenanceTask(taskId, actionMode, taskName, idleState);
            string[] found = null;
            // The lambda stores the matching call, so the row found by the last successful check
            // is returned.
            WaitFor(() => (found = Find(_tasks, taskId.ToString())) != null, "task " + taskId);
            return found;
        }

        /// <summary>[correlation id, success, failed message, items] of the restore's callback</summary>
        public string[] WaitRestore(string correlationId)
        {
            string[] found = null;
            WaitFor(() => (found = Find(_restores, correlationId)) != null, "restore " + correlationId);
            return found;
        }

        /// <summary>
        /// Returns the first call whose element 0 equals the id; with a repeated id, the oldest
        /// call wins.
        /// </summary>
        private static string[] Find(List<string[]> calls, string id)
        {
            lock (calls)
            {
                return calls.FirstOrDefault(call => call[0] == id);
            }
        }

        /// <summary>
        /// Polls every 20 ms and fails the test through Assert after 30 s. A condition that is
        /// already true returns at once without sleeping.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "Timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// Every test class in the "Component" collection gets the same ComponentFixture, created once.
    /// The assembly disables test parallelization, so tests run one at a time against that single
    /// component.
    /// </summary>
    [CollectionDefinition("Component")]
    public class ComponentCollection : ICollectionFixture<ComponentFixture>
    {
    }
}
