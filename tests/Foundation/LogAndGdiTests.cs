/*
 * Checks that the NLog-based loggers write their marker lines to the logs folder beside the test
 * binary, that cached entries can be saved to a file, and how Caller.mergePoints groups nearby
 * points.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using GDICpp;
using SysaLix.Log;
using Xunit;

namespace Tests.Foundation
{
    public class LogAndGdiTests
    {
        [Fact]
        public void LoggerWritesItsLogFiles()
        {
            var marker = "log-test-" + Guid.NewGuid().ToString("N");
            LoggerHelper.Info(marker);
            DbLogger.Info(marker + "-db");
            // Flushing makes NLog write buffered entries before the files are read.
            NLog.LogManager.Flush();

            var logs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
            var files = Directory.GetFiles(logs, "*.log");
            // The general logs and the database logger's files are told apart by the db- prefix,
            // and each must hold its own marker.
            Assert.Contains(files, f => !Path.GetFileName(f).StartsWith("db-") && File.ReadAllText(f).Contains(marker));
            Assert.Contains(files, f => Path.GetFileName(f).StartsWith("db-") && File.ReadAllText(f).Contains(marker + "-db"));
        }

        [Fact]
        public void CacheIsSavedToFile()
        {
            // The GUID folder does not exist yet, so SaveToFile has to create it; an empty string
            // returned means success.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "cache.log");
            LoggerHelper.Info2Cache("cached line");
            Assert.Equal(string.Empty, LoggerHelper.SaveToFile(file));
            Assert.Contains("[ Info]", File.ReadAllText(file));
        }

        [Fact]
        public void MergePointsMergesNearPointsOnly()
        {
            var points = new[] { new PointF(0, 0), new PointF(1, 0), new PointF(2, 0), new PointF(10, 0), new PointF(10, 1), new PointF(30, 30) };
            // With distance 3, the first three points average to (1, 0), the pair at x = 10
            // averages to (10, 0.5), and (30, 30) stays alone; at 0.5 nothing merges.
            var merged = Caller.mergePoints(points, 3);
            Assert.Equal(new[] { new PointF(1, 0), new PointF(10, 0.5f), new PointF(30, 30) }, merged);

            Assert.Equal(points.Length, Caller.mergePoints(points, 0.5f).Length);
        }
    }
}
