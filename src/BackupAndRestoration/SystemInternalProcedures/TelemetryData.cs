/*
 * Process-wide counters of driver calls, database insertions and network database insertions,
 * raised atomically from any thread. The telemetry report reads them with getCounters and then
 * passes the same values to InitializeCounters. InitializeCounters subtracts them rather than
 * zeroing, so increments that land between the read and the reset stay for the next report.
 */
using System.Threading;

namespace BackupAndRestoration.SystemInternalProcedures
{
    public class TelemetryData
    {
        private static int DriverCallsCount = 0;
        private static int DBInsertions = 0;
        private static int NetworkDBInsertions = 0;

        public static void getCounters(ref int driverCalls, ref int dbInsertions, ref int networkInsertions)
        {
            driverCalls = DriverCallsCount;
            dbInsertions = DBInsertions;
            networkInsertions = NetworkDBInsertions;
        }

        public static void InitializeCounters(int driverCalls, int dbInsertions, int networkInsertions)
        {
            Interlocked.Add(ref DriverCallsCount, -driverCalls);
            Interlocked.Add(ref DBInsertions, -dbInsertions);
            Interlocked.Add(ref NetworkDBInsertions, -networkInsertions);
        }

        public static void IncrementDriverCalls()
        {
            Interlocked.Increment(ref DriverCallsCount);
        }

        public static void IncrementDBInsertions()
        {
            Interlocked.Increment(ref DBInsertions);
        }

        public static void IncrementNetworkDBInsertions()
        {
            Interlocked.Increment(ref NetworkDBInsertions);
        }
    }
}
