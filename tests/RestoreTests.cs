/*
 * Tests of restoring backups by incident id through the blade actions, by pid and creation time,
 * and by operation RIDs through RecoveryProvider directly. Each test stores backups through the
 * fixture and starts a restore. It then reads the callback recorded under the correlation id,
 * whose fourth field is the JSON list of items. A custom location receives a RestoredFiles folder
 * that mirrors each original's full path. An in-place restore quarantines the present file and
 * writes over it, or takes a free name beside it when the original is left in place. Also covered
 * are all versions versus the closest one, symbolic links, policy skips and failure reports.
 */
using System;
using System.IO;
using System.Linq;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Entities.RestorationRequests;
using BackupAndRestoration.Interfaces;
using BackupAndRestoration.Providers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackupAndRestoration.Tests
{
    /// <summary>Restore by incident, by process and by operation ids</summary>
    [Collection("Component")]
    public class RestoreTests
    {
        private readonly ComponentFixture _host;

        public RestoreTests(ComponentFixture host)
        {
            _host = host;
        }

        /// <summary>The incident's list as the EDR UI writes it</summary>
        private string NewIncident(params (string path, long time)[] files)
        {
            // A new id per call keeps the incident lists of different tests apart.
            string id = Guid.NewGuid().ToString("N");
            // Anonymous objects make the JSON keys exactly path and time.
            string list = JsonConvert.SerializeObject(files.Select(file => new { path = file.path, time = file.time }));
            // On Mono this Windows-style path is not rooted, so it stays a name under the working
            // folder, which is the component's current directory.
            File.WriteAllText(Path.Combine(_host.WorkDir, @"C:\ProgramData\WeldeVel\DBStore\Events\" + id + @"\json\AR\RestorationList.js"), list);
            return id;
        }

        /// <summary>Where a custom location restore puts the files of a folder</summary>
        private string RestoredFolder(string target, string folder)
        {
            // Concatenated rather than combined, because Path.Combine would return the absolute
            // original folder alone. For a working folder /tmp/bar-tests-x this gives
            // target/RestoredFiles/tmp/bar-tests-x/incident.
            return Path.Combine(target, "RestoredFiles") + Path.Combine(_host.WorkDir, folder);
        }

        private static JArray Items(string[] feedback)
        {
            // Field 1 is the success flag as bool.ToString() and field 3 is the items JSON.
            Assert.Equal("True", feedback[1]);
            return JArray.Parse(feedback[3]);
        }

        [Fact]
        public void RestoreByIncidentCopiesTheBackupsUnderTheCustomLocation()
        {
            long now = ComponentFixture.Now;
            string a = _host.Original("incident/a.docx", "encrypted a");
            string b = _host.Original("incident/b.xlsx", "encrypted b");
            _host.Backup(a, "backup of a", 901, now, now);
            _host.Backup(b, "backup of b", 901, now, now + 1);
            _host.Store(2);
            string incident = NewIncident((a, now), (b, now + 1));
            string target = Path.Combine(_host.WorkDir, "incident-target");
            // the UI may name the location with environment variables
            Environment.SetEnvironmentVariable("BAR_TEST_FOLDER", _host.WorkDir);

            // The target uses a %VAR% placeholder and '/' separators; the files are expected under
            // target, so the variable must be expanded.
            _host.Blade.RestoreByIncidentId(incident, false, "%BAR_TEST_FOLDER%/incident-target", false, "UI");

            Assert.All(Items(_host.WaitRestore(incident)), item => Assert.Equal(1, (int)item["RestoreStatus"]));
            Assert.Equal("backup of a", File.ReadAllText(Path.Combine(RestoredFolder(target, "incident"), "a.docx")));
            Assert.Equal("backup of b", File.ReadAllText(Path.Combine(RestoredFolder(target, "incident"), "b.xlsx")));
            // A restore to a custom location leaves the original's current content in place.
            Assert.Equal("encrypted a", File.ReadAllText(a));
        }

        [Fact]
        public void RestoreByProcessRestoresEveryFileOfThatProcess()
        {
            // created is the process creation time stored with the backups; RestoreByPID takes
            // "pid_created" as both the request and the correlation id.
            long now = ComponentFixture.Now, created = now - 60000;
            _host.Backup(_host.Original("process/a.docx", "encrypted"), "backup of a", 902, created, now);
            _host.Backup(_host.Original("process/b.docx", "encrypted"), "backup of b", 902, created, now + 1);
            // Same creation time but another pid, so this backup must not be restored.
            _host.Backup(_host.Original("process/other.docx", "encrypted"), "backup of other", 903, created, now);
            _host.Store(3);
            string target = Path.Combine(_host.WorkDir, "process-target");

            _host.Blade.RestoreByPID("902_" + created, target);

            Assert.Equal(2, Items(_host.WaitRestore("902_" + created)).Count);
            string restored = RestoredFolder(target, "process");
            Assert.Equal(new[] { "a.docx", "b.docx" }, Directory.GetFiles(restored).Select(Path.GetFileName).OrderBy(name => name));
            Assert.Equal("backup of b", File.ReadAllText(Path.Combine(restored, "b.docx")));
        }

        [Fact]
        public void RecoveryByOperationIdsRestoresThoseOperationsInPlace()
        {
            long now = ComponentFixture.Now;
            string a = _host.Original("recovery/a.docx", "encrypted");
            _host.Backup(a, "backup of a", 904, now, now);
            _host.Store(1);
            // The view row is found by the original's folder, which holds only this test's file.
            string rid = _host.Query("SELECT RID FROM ViewAllOriginalFiles WHERE Org_FilePath = '" + Path.GetDirectoryName(a) + "'").Single()["RID"];
            FinishEventArgs finished = null;

            var provider = new RecoveryProvider(new RecoveryRequestEntity("recovery") { RecoveryRIDs = new[] { rid } });
            provider.FinishProcessEvent += (sender, args) => finished = args;
            // The assertions right after this call rely on FinishProcessEvent having fired by the
            // time ProcessRequest returns.
            provider.ProcessRequest();

            Assert.True(finished.IsSuccess);
            Assert.Equal(1, finished.ItemsProcessed);
            Assert.Equal("backup of a", File.ReadAllText(a));

            provider = new RecoveryProvider(new RecoveryRequestEntity("recovery-empty") { RecoveryRIDs = new string[0] });
            provider.FinishProcessEvent += (sender, args) => finished = args;
            provider.ProcessRequest();

            // An empty RID array ends the request as a failure with a message, not as an empty
            // success.
            Assert.False(finished.IsSuccess);
            Assert.Equal("RecoveryProvider - RId's array is empty", finished.FailedMessage);

            // a file now stands where the folder was: the copy fails and the item says so
            Directory.Delete(Path.GetDirectoryName(a), true);
            File.WriteAllText(Path.GetDirectoryName(a), "not a folder");
            provider = new RecoveryProvider(new RecoveryRequestEntity("recovery-blocked") { RecoveryRIDs = new[] { rid } });
            provider.FinishProcessEvent += (sender, args) => finished = args;
            provider.ProcessRequest();

            // The per-item list in Data shows the copy failure on its single item.
            Assert.Equal(RestoreEnumerations.RestoreItemStatus.GeneralError, ((System.Collections.Generic.List<RestorationEntity>)finished.Data).Single().RestoreStatus);
        }

        [Fact]
        public void InPlaceRestoreBesideAnOriginalLeftInPlaceTakesTheNextFreeName()
        {
            long now = ComponentFixture.Now;
            string a = _host.Original("left/a.docx", "encrypted");
            string folder = Path.GetDirectoryName(a);
            // The (Restored1) name is already taken, so the restore has to go on to (Restored2).
            File.WriteAllText(Path.Combine(folder, "a (Restored1).docx"), "an earlier restore");
            _host.Backup(a, "backup of a", 909, now, now);
            _host.Store(1);
            string rid = _host.Query("SELECT RID FROM ViewAllOriginalFiles WHERE Org_FilePath = '" + folder + "'").Single()["RID"];
            // QuarantineFailed marks the original as still present, so the restore writes beside
            // it rather than over it.
            var item = new RestorationEntity(rid) { RemediationStatus = RestoreEnumerations.RemediationStatus.QuarantineFailed };

            // Calls the per-item step directly, without ProcessRequest, and reads the destination
            // back from the item.
            new RecoveryProvider(new RecoveryRequestEntity("left")).RecoveryAndUpdateEntities(new System.Collections.Generic.List<RestorationEntity> { item });

            Assert.Equal(Path.Combine(folder, "a (Restored2).docx"), item.RestoreDestination);
            Assert.Equal("backup of a", File.ReadAllText(item.RestoreDestination));
            Assert.Equal("encrypted", File.ReadAllText(a));
        }

        [Fact]
        public void InPlaceRestoreQuarantinesThePresentFileFirst()
        {
            long now = ComponentFixture.Now;
            string a = _host.Original("inplace/a.docx", "encrypted a");
            _host.Backup(a, "backup of a", 905, now, now);
            _host.Store(1);
            string incident = NewIncident((a, now));

            // true selects an in-place restore, so no target folder is given.
            _host.Blade.RestoreByIncidentId(incident, true, null, false, "UI");

            Assert.Equal(1, (int)Items(_host.WaitRestore(incident)).Single()["RestoreStatus"]);
            Assert.Equal("backup of a", File.ReadAllText(a));
            // The replaced file is kept under Quarantine/<incident id> in the working folder.
            string quarantined = Directory.GetFiles(Path.Combine(_host.WorkDir, "Quarantine", incident)).Single();
            Assert.Equal("encrypted a", File.ReadAllText(quarantined));
        }

        [Fact]
        public void AllVersionsRestoresEveryBackupAndOtherwiseTheClosestOnly()
        {
            long now = ComponentFixture.Now;
            string a = _host.Original("versions/a.docx", "encrypted");
            // Version 1 is backed up at now - 1000 and version 2 at now.
            _host.Backup(a, "version 1", 906, now, now - 1000);
            _host.Backup(a, "version 2", 906, now, now);
            _host.Store(2);

            // The incident time now matches version 2, which is the only copy restored when all
            // versions are not asked for.
            string recommended = NewIncident((a, now));
            string recommendedTarget = Path.Combine(_host.WorkDir, "recommended-target");
            _host.Blade.RestoreByIncidentId(recommended, false, recommendedTarget, false, "UI");
            Assert.Single(Items(_host.WaitRestore(recommended)));
            string[] files = Directory.GetFiles(RestoredFolder(recommendedTarget, "versions"));
            Assert.Equal(new[] { "version 2" }, files.Select(File.ReadAllText));

            string all = NewIncident((a, now));
            string allTarget = Path.Combine(_host.WorkDir, "all-target");
            // With all versions asked for, both copies are restored and the second takes a _1
            // suffix.
            _host.Blade.RestoreByIncidentId(all, false, allTarget, true, "UI");
            Assert.Equal(2, Items(_host.WaitRestore(all)).Count);
            files = Directory.GetFiles(RestoredFolder(allTarget, "versions")).OrderBy(file => file).ToArray();
            Assert.Equal(new[] { "a.docx", "a_1.docx" }, files.Select(Path.GetFileName));
            // The contents are compared after sorting, because the test does not fix which version
            // gets the plain name.
            Assert.Equal(new[] { "version 1", "version 2" }, files.Select(File.ReadAllText).OrderBy(text => text));
        }

        [Fact]
        public void AllVersionsOfALinkedFileStayInItsRestoredFilesFolder()
        {
            long now = ComponentFixture.Now;
            string folder = Path.Combine(_host.WorkDir, "linked");
            Directory.CreateDirectory(folder);
            string a = Path.Combine(folder, "a.docx");
            // the original's name is now a link to another folder: an in-place restore goes to the folder's RestoredFiles
            System.Diagnostics.Process.Start("ln", "-s " + _host.WorkDir + " " + a).WaitForExit();
            _host.Backup(a, "version 1", 908, now, now - 1000);
            _host.Backup(a, "version 2", 908, now, now);
            _host.Store(2);
            string incident = NewIncident((a, now));

            _host.Blade.RestoreByIncidentId(incident, true, null, true, "UI");

            Assert.Equal(2, Items(_host.WaitRestore(incident)).Count);
            // No version may land beside the link; both go into the folder's RestoredFiles with
            // the same naming as before.
            Assert.False(File.Exists(Path.Combine(folder, "a_1.docx")));
            string[] files = Directory.GetFiles(Path.Combine(folder, "RestoredFiles")).OrderBy(file => file).ToArray();
            Assert.Equal(new[] { "a.docx", "a_1.docx" }, files.Select(Path.GetFileName));
        }

        [Fact]
        public void FilesThatThePolicyDoesNotBackUpAreReportedAndNotRestored()
        {
            long now = ComponentFixture.Now;
            string notes = _host.Original("policy/notes.txt", "encrypted");
            string excluded = _host.Original("policy-excluded/e.docx", "encrypted");
            // Set before the backups; notes.txt is also not one of the .docx and .xlsx types that
            // the fixture configures.
            _host.Policy.SetBackupFolderExclusion(Path.GetDirectoryName(excluded), true);
            _host.Backup(notes, "backup of notes", 907, now, now);
            _host.Backup(excluded, "backup of e", 907, now, now);
            _host.Store(2);
            string incident = NewIncident((notes, now), (excluded, now));
            string target = Path.Combine(_host.WorkDir, "policy-target");

            _host.Blade.RestoreByIncidentId(incident, false, target, false, "UI");

            var items = Items(_host.WaitRestore(incident)).OrderBy(item => (string)item["OriginalPath"]).ToArray();
            // Every item carries status 8, and each description names its own skip reason.
            Assert.All(items, item => Assert.Equal(8, (int)item["RestoreStatus"]));
            Assert.Equal(new[] { "File not backed up by policy (BackupReasonSkipDueTypeExtensions)", "File not backed up by policy (BackupReasonSkipDueFolderExclusions)" },
                items.Select(item => (string)item["ResultDescription"]));
            // The working folder lies under the temp path, so a copied file would have created
            // RestoredFiles/tmp; its absence shows nothing was copied.
            Assert.False(Directory.Exists(Path.Combine(target, "RestoredFiles", "tmp")));
        }

        [Fact]
        public void MissingIncidentListAndMalformedApidAreReportedAsFailures()
        {
            string target = Path.Combine(_host.WorkDir, "failure-target");

            // A missing incident list still ends in a callback, with success False and a not-found
            // message.
            _host.Blade.RestoreByIncidentId("no-such-incident", false, target, false, "UI");
            string[] feedback = _host.WaitRestore("no-such-incident");
            Assert.Equal("False", feedback[1]);
            Assert.Contains("RestorationList.js' not found", feedback[2]);

            // An id with no underscore and creation time fails with an IndexOutOfRangeException,
            // which the callback reports.
            _host.Blade.RestoreByPID("no-creation-time", target);
            feedback = _host.WaitRestore("no-creation-time");
            Assert.Equal("False", feedback[1]);
            Assert.Contains("IndexOutOfRangeException", feedback[2]);
        }
    }
}
