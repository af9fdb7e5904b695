/*
 * Builds and posts a usage report each time it runs. The report holds the database's total stored
 * size, a per-process summary of file extensions and average sizes for processes seen since the
 * previous recorded run, and the call and insertion counters from TelemetryData. It is always
 * reported as needed and never as urgent or critical. In busy or critical idle states ProcessTask
 * therefore holds it back with NotUrgent unless the mode is Off or Silent. GetFileExtensionsInfo
 * is shared with PurgeProcedure for its post-purge report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BackupAndRestoration.DataLayer;
using BackupAndRestoration.Extensions;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Threading;
using static BackupAndRestoration.DataLayer.DataAccessConstants;
using EPNetUtils.Helper;
using BackupAndRestoration.Policy;
using EPNetUtils.Core;
using LogLevel = EPNetUtils.Core.LogLevel;
using System.Collections.Specialized;
using Telemetry;

namespace BackupAndRestoration.SystemInternalProcedures
{
    public class TelemetryProcedure : MaintenanceTaskProcedure
    {
        private const int TimeIntervalMinutes = 1440;

        /// <summary>
        /// Adds the directory named by the InstallDir value under a software registry key to the
        /// assembly resolver's search list before any telemetry call.
        /// </summary>
        public TelemetryProcedure()
        {
            string registryKey = "WeldeVel\\Endpoint Security\\TPCommon";
            AssemblyResolverHelper.AddDirectoryFromSoftwareRegistry(registryKey, "InstallDir");
        }

        public override MaintenanceEnumerations.SystemInternalProcedures InternalProceduresType
        {
            get
            {
                return MaintenanceEnumerations.SystemInternalProcedures.TelemetryProcedure;
            }
        }

        public override bool Process(object state)
        {
            var result = true;
            SystemState.Flush();
            var sb = new StringBuilder(String.Empty);
            long totalDbFileSize;

            //Extension info
            using (var sql = new BackupRestoreDataAccess())
            {
                totalDbFileSize = sql.Connection.ExecuteScalar<Int64>(DataAccessConstants.SQLCommands.GetCurrentTotalFileSize);
                // The time last recorded for this procedure bounds which process paths are
                // reported. ProcessTask writes that time on every outcome, not only after a run.
                var lastTelemetryTime = sql.Connection.ExecuteScalar<Int64>(DataAccessConstants.SQLCommands.GetSystemInternalProceduresLastTimeActivated, (int)MaintenanceEnumerations.SystemInternalProcedures.TelemetryProcedure);

                var rows = sql.Connection.ExecuteReader(DataAccessConstants.SQLCommands.GetDifferentProcessPaths , lastTelemetryTime);
                foreach (var row in rows)
                {
                    var processPath = row["ProcessPath"];
                    var indexes = sql.Connection.ExecuteReader(DataAccessConstants.SQLCommands.GetFilesIndexAndSizePerProcess, processPath);

                    // Each entry is the process path, a colon and its extension summary, followed
                    // by a space; the whole text is lowercased before posting.
                    sb.Append(processPath);
                    sb.Append(": ");
                    sb.Append(GetFileExtensionsInfo(indexes));
                    sb.Append(" ");
                }
            }

            // 1. TotalCalls
            var totalCallsToDriver = 0;
            //2. TotalMongoInsertions
            var totalInsertionToDB = 0;
            //3. TotalMongoViolet
            var totalInsertionToNetworkDB = 0;;

            var remediationIndex = String.Empty;

            // The counters are drained before the post, so a failed post does not restore them.
            TelemetryData.getCounters(ref totalCallsToDriver, ref totalInsertionToDB, ref totalInsertionToNetworkDB);
            //Now we got the number of entries and then the TelemetryData counters drop them, keeping what came since.
            TelemetryData.InitializeCounters(totalCallsToDriver, totalInsertionToDB, totalInsertionToNetworkDB);

            //Telemetry
            try
            {
                // The stored total travels in the slot commented OperationTypeCode.
                EPTelemetry.Instance.PostTelemetry(
                    BackupEnumerations.TelemetryInformation.BackupUpdate, // BackupCategory.
                    "", // timeStr.
                    "", // Extensions.
                    sb.ToString().ToLower(), // Extensions.
                    "", // MachineAddress.
                    remediationIndex, // RemediationIndex.
                    "", // WeldeVel.
                    "", // FileState.
                    (int)totalDbFileSize, // OperationTypeCode.
                    totalCallsToDriver, // TotalCalls.
                    totalInsertionToDB, // TotalMongoInsertions.
                    totalInsertionToNetworkDB, // TotalMongoVioletInsertions.
                    0, // FileSizeMG.
                    0, // TotalDriverCalls.
                    0, // TotalNetworkDBInsertions.
                    0, // IdleState.
                    0, // TaskPolicyMin.
                    "" // ClientID.
                );
            }
            catch (Exception ex)
            {
                // A failed post makes Process return false, which RunProcess turns into Failed.
                result = false;
                Logger.Instance.WriteLog(GetType(), LogLevel.DEBUG, "Telemetry post failed. Error is " + ex.Message);
            }

            // Finish.
            Logger.Instance.WriteLog(typeof(TelemetryProcedure), LogLevel.DEBUG, "TelemetryProcedure has finished");
            return result;
        }
        /// <summary>
        /// Groups rows by the extension of their Name column, sorted by extension, and writes
        /// "extension-count files, average size N. " for each group. An extension enters the result
        /// only when one of its rows has a parsed size above 100 bytes. Averages use truncating
        /// integer division: rows of 300 and 500 bytes under one extension give a count of 2 and an
        /// average of 400.
        /// </summary>
        public static StringBuilder GetFileExtensionsInfo(IEnumerable<NameValueCollection> rows)
        {
            StringBuilder sb = new StringBuilder(String.Empty);
            var dict = new SortedDictionary<string, FileExtensionData>();
            foreach (var row in rows)
            {
                string name = row["Name"];
                string extension = name.GetFileExtension(false);
                var data = dict.ContainsKey(extension) ? dict[extension] : new FileExtensionData();

                data.Count += 1;
                ulong size = 0;
                if (UInt64.TryParse(row["FileSize"], out size))
                {
                    if (size > 100)
                    {
                        data.TotalSize += size;
                        dict[extension] = data;
                    }
                }
            }

            foreach (var item in dict)
            {
                UInt64 average = (item.Value.TotalSize / item.Value.Count);
                sb.Append(item.Key);
                sb.Append("-");
                sb.Append(item.Value.Count);
                sb.Append(" files, average size ");
                sb.Append(average);
                sb.Append(". ");
            }

            return sb;
        }

        public override bool IsProcedureNeeded
        {
            get
            {
                //allways need because this procedure get the state
                return true;
            }
        }

        public override bool IsProcedureUrgent
        {
            get
            {
                //the state is not change
                return false;
            }
        }

        public override bool IsProcedureCritical
        {
            get
            {
                //the state is not change
                return false;
            }
        }
    }
}
