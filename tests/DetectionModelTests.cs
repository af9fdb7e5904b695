/*
 * Tests of the detection policy models that need no running component. They check default rank
 * ranges derived from a policy's maximum, parsing of a "min-max:rank" string with its failure log,
 * and grouping of pot-file paths by folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackupAndRestoration.Entities.Policy;
using BackupAndRestoration.Entities.Rank;
using BackupAndRestoration.Helpers.Logging;
using Xunit;
using static BackupAndRestoration.Globals.Enumerations;

namespace BackupAndRestoration.Tests
{
    /// <summary>Detection policy models</summary>
    public class DetectionModelTests
    {
        /// <summary>
        /// Prints a rank in the same min-max:rank shape that Set parses.
        /// </summary>
        private static string Describe(RangRank<int> rank)
        {
            return rank.Range.Min + "-" + rank.Range.Max + ":" + rank.Rank;
        }

        [Fact]
        public void PoliciesComputeTheirDefaultRankRangesFromTheirMaximum()
        {
            // With a maximum of 100, the ranges start at 20, 40, 60 and 80, each 10 wide and
            // ranked 2, 4, 6, 8; the last starts at the maximum, is ranked 10 and is open to
            // int.MaxValue. A maximum of 10 scales the same way.
            Assert.Equal(new[] { "20-30:2", "40-50:4", "60-70:6", "80-90:8", "100-2147483647:10" },
                new ModifiedFilesPerMinutePolicy(100, DetectionMode.Block).RangeRanks.Select(Describe));
            Assert.Equal(new[] { "2-3:2", "4-5:4", "6-7:6", "8-9:8", "10-2147483647:10" },
                new TotalModifiedFilesPolicy(10, DetectionMode.Silent).RangeRanks.Select(Describe));
            Assert.Empty(new MBRPolicy(10, DetectionMode.Block).RangeRanks);
        }

        [Fact]
        public void RangRankParsesRangeAndRankAndLogsAMalformedString()
        {
            var rank = new RangRank<int>();
            Assert.True(rank.Set("10-20:10"));
            Assert.Equal("10-20:10", Describe(rank));

            // A failed Set returns false and leaves the earlier range and rank unchanged.
            Assert.False(rank.Set("10-20"));
            Assert.False(rank.Set(null));
            Assert.Equal("10-20:10", Describe(rank));
            Assert.Contains("Set method is failed...", File.ReadAllText(Logger.Instance.LogFilePath));
        }

        [Fact]
        public void DummyPotFilesPolicyGroupsKnownExtensionsByFolder()
        {
            var policy = new DummyPotFilesFilesPolicy(10, DetectionMode.Note);
            policy.SetPolicyFullPaths(new List<string> { "/pot/one/docx", "/pot/one/PDF", "/pot/two/xlsx", "/pot/two/unknown" });

            // The last path segment is read as the extension, ignoring case (PDF becomes pdf); an
            // unknown extension is dropped.
            Assert.Equal(new[] { "/pot/one", "/pot/two" }, policy.PolicyExtensionsPerPath.Keys);
            Assert.Equal(new List<Extension> { Extension.docx, Extension.pdf }, policy.PolicyExtensionsPerPath["/pot/one"]);
            Assert.Equal(new List<Extension> { Extension.xlsx }, policy.PolicyExtensionsPerPath["/pot/two"]);
        }
    }
}
