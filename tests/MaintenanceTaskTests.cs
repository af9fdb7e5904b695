/*
 * Tests that run maintenance tasks through RunMaintenanceTask and read the result from the third
 * field of the fixture's callback. Each test stores backups of its own, then shrinks the
 * disk-space policy or adds files to the backup folder so that a task has work. It then checks
 * files on disk, DB rows, telemetry posts or the shared FilesSize total. The result is Succeeded,
 * NotRequired, NotUrgent or Failed, depending on the task name, the action mode ("On" or "Off")
 * and the idle state.
 */
using System;
using System.IO;
using System.Linq;
using BackupAndRestoration.Helpers;
using BackupAndRestoration.Queues;
using BackupAndRestoration.SystemInternalProcedures;
using Telemetry;
using Xunit;

namespace BackupAndRestoration.Tests
{
    /// <summary>Purge, consistency, statistics telemetry and unknown tasks through RunMaintenanceTask</summary>
    [Collection("Component")]
    public class MaintenanceTaskTests
    {
        private readonly ComponentFixture _host;

        public MaintenanceTaskTests(ComponentFixture host)
        {
            _host = host;
        }

        [Fact]
        public void PurgeDeletesTheOldBackupsAndTheirRowsPastTheDiskSpacePolicy()
        {
            // Two hours back, so the backups are older than the minute values that Enable passes
            // to the cleaning policy.
            long twoHoursAgo = EpochConverter.ConvertDateTimeToLong(DateTime.Now.AddHours(-2));
            string original = _host.Original("purge/p.docx", "now");
            // Three backups of one original, sized 200, 201 and 202, with distinct pids and
            // process paths.
            string[] backups = Enumerable.Range(0, 3)
                .Select(i => _host.Backup(original, new string('p', 200 + i), 500 + i, twoHoursAgo - 1000, twoHoursAgo + i, "/opt/purge" + i + ".exe"))
                .ToArray();
            _host.Store(3);
            // a backup file that is gone already: its row and its size are purged all the same
            File.Delete(backups[0]);
            // Counts the purge posts made before, so that only this test's new post is checked at
            // the end.
            int purgePosts = EPTelemetry.Instance.Posts.Count(post => post.Contains("BackupDBPurge"));
            long totalBefore = PurgeData.Instance.FilesSize;
            string telemetryLog = Path.Combine(_host.WorkDir, "Telemetry.log");

            // A limit of 0.000000001 GB is about one byte, so any stored backup puts the folder
            // over the policy.
            _host.Enable(0.000000001, 60);
            try
            {
                Assert.Equal("Succeeded", _host.RunTask(41, "Off", "PurgeBackupFolder", "Idle")[2]);
                // The total drops by 200 + 201 + 202 = 603, including the size of the file that
                // was already deleted.
                Assert.Equal(200 + 201 + 202, totalBefore - PurgeData.Instance.FilesSize);

                // a telemetry post that fails does not fail the purge that was done
                _host.Backup(original, new string('q', 200), 503, twoHoursAgo - 1000, twoHoursAgo + 3, "/opt/purge3.exe");
                _host.Store(1);
                File.Move(telemetryLog, telemetryLog + ".kept");
                // A folder in place of the telemetry log makes the next purge post fail; the task
                // must still report Succeeded.
                Directory.CreateDirectory(telemetryLog);
                Assert.Equal("Succeeded", _host.RunTask(42, "Off", "PurgeBackupFolder", "Idle")[2]);
            }
            finally
            {
                // Restores the normal limit and the log file even after a failed assertion, since
                // the fixture is shared.
                _host.Enable(1.0, 60);
                if (Directory.Exists(telemetryLog))
                {
                    Directory.Delete(telemetryLog);
                    File.Move(telemetryLog + ".kept", telemetryLog);
                }
            }

            Assert.All(backups, backup => Assert.False(File.Exists(backup)));
            // the purged operations' rows go, with the rows of their backup files and processes
            string names = string.Join("','", backups.Select(Path.GetFileName));
            Assert.Empty(_host.Query("SELECT Name FROM File WHERE Name IN ('" + names + "')"));
            Assert.Empty(_host.Query("SELECT ProcessPath FROM Process WHERE ProcessPath LIKE '/opt/purge%'"));
            // Only one new purge post is expected across both runs, because the run whose
            // telemetry failed adds none.
            Assert.Equal(purgePosts + 1, EPTelemetry.Instance.Posts.Count(post => post.Contains("BackupDBPurge")));
        }

        [Fact]
        public void ConsistencyDeletesOldBackupFilesThatTheDatabaseDoesNotName()
        {
            long now = ComponentFixture.Now;
            string known = _host.Backup(_host.Original("consistency/k.docx", "now"), new string('k', 200), 601, now, now);
            _host.Store(1);
            // The known backup is aged too, so only the DB naming it can keep it.
            File.SetLastWriteTime(known, DateTime.Now.AddHours(-2));
            string unknownOld = Path.Combine(_host.BackupDir, "unknown-old");
            File.WriteAllText(unknownOld, new string('u', 5000));
            File.SetLastWriteTime(unknownOld, DateTime.Now.AddHours(-2));
            // An unnamed file with a current write time, which the task must leave.
            string unknownNew = Path.Combine(_host.BackupDir, "unknown-new");
            File.WriteAllText(unknownNew, new string('n', 200));
            try
            {
                Assert.Equal("Succeeded", _host.RunTask(51, "Off", "BackupConsistency", "Idle")[2]);

                Assert.False(File.Exists(unknownOld));
                Assert.True(File.Exists(known));
                Assert.True(File.Exists(unknownNew));
            }
            finally
            {
                // File.Delete does not throw for a missing file, so this cleanup works whether or
                // not the task removed the files.
                File.Delete(unknownOld);
                File.Delete(unknownNew);
            }
        }

        [Fact]
        public void StatisticsTelemetryPostsTheExtensionsOfEachProcessAndResetsTheCounters()
        {
            // A random part in the process paths keeps this test's lines apart from earlier
            // BackupUpdate posts.
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            string first = "/opt/stat-" + id + "-first.exe", second = "/opt/stat-" + id + "-second.exe";
            long now = ComponentFixture.Now;
            _host.Backup(_host.Original("statistics/a.docx", "now"), new string('a', 200), 701, now, now, first);
            _host.Backup(_host.Original("statistics/b.xlsx", "now"), new string('b', 300), 702, now, now, second);
            _host.Backup(_host.Original("statistics/c.docx", "now"), new string('c', 400), 701, now, now, first);
            // files of 100 bytes or less stay out of the statistics
            _host.Backup(_host.Original("statistics/d.docx", "now"), new string('d', 50), 701, now, now, first);
            // Waits for the four records to be queued but does not stop the component.
            ComponentFixture.WaitFor(() => RawDataQueue.Instance.IsEmpty && StorageQueue.Instance.Count >= 4, "records queued for storage");

            // the task flushes the queued records itself
            Assert.Equal("Succeeded", _host.RunTask(61, "Off", "BackupStatisticsTelemetry", "Idle")[2]);

            string post = EPTelemetry.Instance.Posts.Last(line => line.Contains("BackupUpdate"));
            // The first process has a.docx (200) and c.docx (400), giving 2 files with an average
            // of 300; d.docx (50) is left out. The second process has one 300-byte .xlsx.
            Assert.Contains(first + ": .docx-2 files, average size 300.", post);
            Assert.Contains(second + ": .xlsx-1 files, average size 300.", post);
            int driverCalls = -1, insertions = -1, networkInsertions = -1;
            // The counters start at -1, so a ref left untouched would fail the check for 0.
            TelemetryData.getCounters(ref driverCalls, ref insertions, ref networkInsertions);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { driverCalls, insertions, networkInsertions });
        }

        [Fact]
        public void UnknownTaskNameReportsFailed()
        {
            Assert.Equal(new[] { "71", "NoSuchTask", "Failed" }, _host.RunTask(71, "Off", "NoSuchTask", "Idle"));
        }

        [Fact]
        public void ModeAndIdleStateDecideWhetherANeededTaskRuns()
        {
            long now = ComponentFixture.Now;
            _host.Backup(_host.Original("branches/b.docx", "now"), new string('b', 1000), 801, now, now);
            _host.Store(1);
            // consistency is needed only when the backup folder holds more than the DB counts
            Assert.Equal("NotRequired", _host.RunTask(81, "On", "BackupConsistency", "Idle")[2]);

            string unknown = Path.Combine(_host.BackupDir, "unknown-branch");
            // Sized at a tenth of the stored total, at least one byte, and aged two hours, so the
            // DB no longer accounts for everything in the folder.
            File.WriteAllText(unknown, new string('u', (int)Math.Max(1, PurgeData.Instance.FilesSize / 10)));
            File.SetLastWriteTime(unknown, DateTime.Now.AddHours(-2));
            try
            {
                // With mode On and state Busy, the needed task is reported NotUrgent and does not
                // run, so the file stays.
                Assert.Equal("NotUrgent", _host.RunTask(82, "On", "BackupConsistency", "Busy")[2]);
                Assert.True(File.Exists(unknown));

                // Mode Off runs the task even while Busy, and the unnamed file is deleted.
                Assert.Equal("Succeeded", _host.RunTask(83, "Off", "BackupConsistency", "Busy")[2]);
                Assert.False(File.Exists(unknown));
            }
            finally
            {
                File.Delete(unknown);
            }
        }
    }
}
