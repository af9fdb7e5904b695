// Stands in for the agent's telemetry service client (Telemetry.EPTelemetry). Each post becomes one
// tab-separated line (UTC time, category name=value, every field as name=value) appended to Telemetry.log
// in the working folder and kept in memory for this process (Posts returns a copy).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Telemetry
{
    public class EPTelemetry
    {
        private readonly List<string> posts = new List<string>();

        public static EPTelemetry Instance { get; } = new EPTelemetry();

        public IList<string> Posts
        {
            get
            {
                lock (posts)
                {
                    return posts.ToArray();
                }
            }
        }

        public void PostTelemetry(Enum category, string timeStr, string extensions, string extensionsInfo, string machineAddress, string remediationIndex, string weldeVel, string fileState, int operationTypeCode, int totalCalls, int totalMongoInsertions, int totalMongoVioletInsertions, int fileSizeMG, int totalDriverCalls, int totalNetworkDBInsertions, int idleState, int taskPolicyMin, string clientId)
        {
            string line = string.Join("\t",
                DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                category + "=" + Convert.ToInt64(category, CultureInfo.InvariantCulture),
                "timeStr=" + timeStr, "extensions=" + extensions, "extensionsInfo=" + extensionsInfo,
                "machineAddress=" + machineAddress, "remediationIndex=" + remediationIndex, "weldeVel=" + weldeVel,
                "fileState=" + fileState, "operationTypeCode=" + operationTypeCode, "totalCalls=" + totalCalls,
                "totalMongoInsertions=" + totalMongoInsertions, "totalMongoVioletInsertions=" + totalMongoVioletInsertions,
                "fileSizeMG=" + fileSizeMG, "totalDriverCalls=" + totalDriverCalls,
                "totalNetworkDBInsertions=" + totalNetworkDBInsertions, "idleState=" + idleState,
                "taskPolicyMin=" + taskPolicyMin, "clientId=" + clientId);
            lock (posts)
            {
                File.AppendAllText(Path.Combine(Environment.CurrentDirectory, "Telemetry.log"), line + Environment.NewLine);
                posts.Add(line);
            }
        }
    }
}
