/*
 * xUnit tests that drive the one component shared by the "Component" collection. They cover the
 * start log, the policy change event, backup records reaching the Operations table, retrying after
 * a failed flush, holding records while the policy is disabled, recreating the DB on a version
 * mismatch, and blocking flush waits. Most tests follow one path: the fixture writes an original
 * and its backup and notifies the component. Then Store waits for the storage queue, stops the
 * component to flush into SQLite, and re-enables the policy. The DB, queues and singletons persist
 * across tests, so assertions filter rows by a test's own folder or compare totals before and
 * after.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BackupAndRestoration.DataLayer;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Policy;
using BackupAndRestoration.Queues;
using BackupAndRestoration.SystemInternalProcedures;
using BackupAndRestoration.Threading;
using EPNetUtils.Helper;
using Xunit;

namespace BackupAndRestoration.Tests
{
    /// <summary>Start, policy, backup records and stop</summary>
    [Collection("Component")]
    public class BackupRecordTests
    {
        /// <summary>
        /// The single fixture that xUnit injects into every class of the "Component" collection;
        /// anything changed through it is seen by later tests.
        /// </summary>
        private readonly ComponentFixture _host;

        public BackupRecordTests(ComponentFixture host)
        {
            _host = host;
        }

        /// <summary>
        /// Joins each operation to its file, directory and process, and keeps only files directly
        /// in the given subfolder of the working folder. Rows are ordered by file name so the
        /// expected arrays can be written in a fixed order.
        /// </summary>
        private string OperationsSql(string folder)
        {
            return "SELECT f.Name, o.FileSize, p.ProcessID, p.ProcessPath FROM Operations o JOIN File f ON o.OriginalPathRID = f.RID " +
                   "JOIN Directory d ON f.DirRID = d.RID JOIN Process p ON o.ProcessRID = p.RID " +
                   "WHERE d.Path = '" + Path.Combine(_host.WorkDir, folder) + "' ORDER BY f.Name";
        }

        [Fact]
        public void StartWritesTheComponentLog()
        {
            // Logger is a singleton, so its path and content come from the start that the
            // fixture's constructor performed through Invoke.
            Assert.EndsWith("BackupAndRestoration.log", Logger.Instance.LogFilePath);
            Assert.Contains("Invoked is End", File.ReadAllText(Logger.Instance.LogFilePath));
        }

        [Fact]
        public void CommitRaisesThePolicyChange()
        {
            // A count rather than a flag, so a second raise for the same Commit would fail the
            // Equal(1) check.
            int raised = 0;
            BackupAndRestorationPolicy.PolicyChanged handler = () => raised++;
            BackupAndRestorationPolicy.Instance.PolicyChangedEvent += handler;
            try
            {
                _host.Policy.SetBackupProcessExclusions("tool.exe", "Tool.exe", "0123", "Signer");
                _host.Policy.Commit();
            }
            finally
            {
                // Unsubscribing in finally keeps this handler off the shared policy singleton for
                // later tests, even when Commit throws.
                BackupAndRestorationPolicy.Instance.PolicyChangedEvent -= handler;
            }

            Assert.Equal(1, raised);
            // The committed exclusion must appear in the singleton's list, matched by the file
            // name and signer that were set.
            Assert.Contains(BackupAndRestorationPolicy.Instance.BackupProcessExclusions, exclusion => exclusion.FileName == "tool.exe" && exclusion.Signer == "Signer");
        }

        [Fact]
        public void RecordsOfTwoProcessesReachOperationsWithSizesAndProcesses()
        {
            // FilesSize is a running total shared with other tests, so only its growth is checked:
            // 300 + 500 = 800 bytes from the two backup contents.
            long totalBefore = PurgeData.Instance.FilesSize;
            long now = ComponentFixture.Now;
            // The content length becomes FileSize, and pid 101 with /opt/first.exe becomes the
            // ProcessID and ProcessPath of the row.
            _host.Backup(_host.Original("records/a.docx", "now"), new string('a', 300), 101, now - 5000, now, "/opt/first.exe");
            _host.Backup(_host.Original("records/b.xlsx", "now"), new string('b', 500), 202, now - 4000, now, "/opt/second.exe");

            // Returns once the raw queue is empty and at least two records are queued for storage;
            // its Stop writes them to the DB.
            _host.Store(2);

            var rows = _host.Query(OperationsSql("records"));
            Assert.Equal(new[] { "a.docx 300 101 /opt/first.exe", "b.xlsx 500 202 /opt/second.exe" },
                rows.Select(row => string.Join(" ", row["Name"], row["FileSize"], row["ProcessID"], row["ProcessPath"])));
            Assert.Equal(800, PurgeData.Instance.FilesSize - totalBefore);
        }

        [Fact]
        public void RecordsOfAFailedFlushBeforeTheFailingOneAreStoredByTheNextFlush()
        {
            long totalBefore = PurgeData.Instance.FilesSize;
            long now = ComponentFixture.Now;
            _host.Backup(_host.Original("rollback/a.docx", "now"), new string('a', 100), 111, now, now);
            // a name that the insert cannot take: the flush fails there and is rolled back
            _host.Backup(_host.Original("rollback/b\"c.docx", "now"), new string('b', 100), 111, now, now + 1);
            _host.Backup(_host.Original("rollback/d.docx", "now"), new string('d', 100), 111, now, now + 2);
            // The second record's flush fails on the bad name and is rolled back, while all three
            // records were queued.
            _host.Store(3);

            // Two records must still be queued after the rolled-back flush; this Stop writes
            // a.docx and d.docx.
            _host.Store(2);

            Assert.Equal(new[] { "a.docx", "d.docx" }, _host.Query(OperationsSql("rollback")).Select(row => row["Name"]));
            // Only the two stored backups count toward the total: 100 + 100 = 200; the rejected
            // record adds nothing.
            Assert.Equal(200, PurgeData.Instance.FilesSize - totalBefore);
        }

        [Fact]
        public void NothingIsStoredWhileThePolicyIsDisabled()
        {
            // Same arguments as Enable uses, except the first flag is false.
            _host.Policy.SetBasicPolicy(false, 1.0, 60, null, false);
            long now = ComponentFixture.Now;
            string original = _host.Original("disabled/c.docx", "now");
            // more than the storage listener's buffer of 100, which it would flush by itself when running
            for (int i = 0; i < 120; i++)
            {
                // All 120 records name one original and differ only by backup time, now + i.
                _host.Backup(original, "backup " + i, 303, now, now + i);
            }
            // Leaves time for a running listener to flush on its own, so the empty result shows
            // that nothing was stored while the policy was disabled.
            System.Threading.Thread.Sleep(1500);
            Assert.Empty(_host.Query(OperationsSql("disabled")));

            _host.Enable(1.0, 60);
            // Once re-enabled, each record is either still queued or already stored, so only their
            // sum is required to reach 120.
            ComponentFixture.WaitFor(() => RawDataQueue.Instance.IsEmpty && StorageQueue.Instance.Count + _host.Query(OperationsSql("disabled")).Count == 120, "records queued or stored");
            _host.Component.Stop();
            // Re-enabled after Stop, as Store does, so later tests find the policy on.
            _host.Enable(1.0, 60);
            Assert.Equal(120, _host.Query(OperationsSql("disabled")).Count);
        }

        [Fact]
        public void DatabaseOfAnotherVersionIsRecreatedAndTheCurrentOneKept()
        {
            // A folder of its own, so the fixture's DB in the working folder is left alone.
            string folder = Path.Combine(_host.WorkDir, "versions");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "BackupRestoration.db");
            SQLiteDB.Create(file);
            using (var db = new SQLiteDB("Data Source=" + file))
            {
                // Builds a DB that reports schema version 1.11 and holds a table the current
                // schema lacks.
                db.Execute("CREATE TABLE SchemaVersion (RID INTEGER PRIMARY KEY, Major INTEGER, Minor INTEGER, CreationDate INTEGER);" +
                           "INSERT INTO SchemaVersion (Major, Minor, CreationDate) VALUES (1, 11, 0); CREATE TABLE OldTable (X INTEGER);");
            }
            const string tables = "SELECT name FROM sqlite_master WHERE type = 'table' AND name IN ('OldTable', 'Operations', 'KeptTable') ORDER BY name";

            using (var access = new BackupRestoreDataAccess(folder))
            {
                // The expected version is 1.12, so opening the 1.11 file recreates it: the version
                // reads 1.12, Operations exists and OldTable is gone.
                Assert.Equal("1.12", access.Connection.ExecuteScalar<string>(DataAccessConstants.SQLCommands.GetLatestSchemaVersion));
                Assert.Equal(new[] { "Operations" }, access.Connection.ExecuteReader(tables).Select(row => row["name"]));
                // KeptTable tells the second open apart: with a matching version, the file and the
                // extra table must survive.
                access.Connection.Execute("CREATE TABLE KeptTable (X INTEGER);");
            }

            using (var access = new BackupRestoreDataAccess(folder))
            {
                Assert.Equal(new[] { "KeptTable", "Operations" }, access.Connection.ExecuteReader(tables).Select(row => row["name"]));
            }
        }

        [Fact]
        public void FlushWaitsHoldEveryWaiterUntilTheFlushEnds()
        {
            // a flush that ended with nobody waiting leaves no signal behind for the next one
            SystemState.Flush();
            // Clears any storage queue flush still marked, so the waiters below start from a known
            // state.
            QueueState.FlushStorageQueueEnd();
            var inFlush = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            // Blocks the system flush inside its event until release is set; inFlush tells the
            // test that the flush is under way.
            SystemState.FlushDelegate hold = () => { inFlush.Set(); release.Wait(); };
            SystemState.FlushSystemEvent += hold;
            try
            {
                // LongRunning gives each task a dedicated thread, so four blocked waiters do not
                // hold pool threads.
                Func<Action, Task> thread = action => Task.Factory.StartNew(action, TaskCreationOptions.LongRunning);
                Task flush = thread(SystemState.Flush);
                Assert.True(inFlush.Wait(5000));
                // Marks a storage queue flush as running, so the two WaitFlushStorageQueue callers
                // block as well.
                QueueState.FlushStorageQueueStart();
                Task[] waiters = { thread(SystemState.WaitFlushSystem), thread(SystemState.WaitFlushSystem), thread(QueueState.WaitFlushStorageQueue), thread(QueueState.WaitFlushStorageQueue) };
                Thread.Sleep(300);
                // After 300 ms, none of the two system waiters and none of the two queue waiters
                // may have returned.
                Assert.DoesNotContain(waiters, waiter => waiter.IsCompleted);

                release.Set();
                // Ending the system flush alone would not release the queue waiters; each state
                // needs its own end.
                QueueState.FlushStorageQueueEnd();
                Assert.True(Task.WaitAll(waiters, 5000));
                Assert.True(flush.Wait(5000));
            }
            finally
            {
                // Set again in case an assertion failed earlier, so the flush thread is not left
                // blocked.
                release.Set();
                SystemState.FlushSystemEvent -= hold;
            }
        }
    }
}
