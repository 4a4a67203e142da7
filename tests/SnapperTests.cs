/*
 * Tests Snapper's two outputs. With no SynchronizationContext, Snap writes formatted lines to a
 * snap file whose name holds the Prefix and the process id. Enable scopes can switch that writing
 * off, and an inner disabled scope wins over an outer enabled one. With a SynchronizationContext
 * set, the logger passed to SetLogger receives whole lines: parts without a newline are held and
 * joined with the next part, and each message carries its level and the number given to Snap. Both
 * tests restore the global state they change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Solrovia.Utilities;
using Xunit;

namespace Solrovia.Utilities.Tests
{
    public class SnapperTests
    {
        [Fact]
        public void SnapWritesHeaderAndMessageToTheSnapFile()
        {
            var context = SynchronizationContext.Current;
            var workingFolder = Directory.GetCurrentDirectory();
            var otherFolder = Directory.CreateTempSubdirectory("solrovia-snap").FullName;
            SynchronizationContext.SetSynchronizationContext(null);
            // Changing the current directory shows that the snap file is located from the base
            // directory, not the working directory.
            Directory.SetCurrentDirectory(otherFolder);
            try
            {
                Snapper.Prefix = "tests";
                Snapper.Snap(Snapper.LoggingLevel.Info, "hello {0}\n", 1);
                using (Snapper.Enable(false))
                    Snapper.Snap(Snapper.LoggingLevel.Info, "hidden\n");
                using (Snapper.Enable(true))
                using (Snapper.Enable(false))
                    Snapper.Snap(Snapper.LoggingLevel.Info, "hidden inside an enabled scope\n");
                Snapper.Snap(Snapper.LoggingLevel.Error, "second\n");

                // Path.Combine returns c:\tmp itself when that path is rooted, as on Windows. The
                // process id ends the file name, so files from other processes are not matched.
                var file = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, @"c:\tmp"), "snap-*-tests-*-" + Environment.ProcessId + ".txt")
                    .OrderBy(File.GetLastWriteTimeUtc).Last();
                var lines = File.ReadAllLines(file);
                // Only the two enabled calls reach the file; both disabled scopes kept their text
                // out.
                Assert.Equal(2, lines.Length);
                // The header is six digits, a dash, six digits and milliseconds, then a bracketed
                // number, the level and one more field. The {0} is filled with 1 and the trailing
                // newline is gone.
                Assert.Matches(@"^\d{6}-\d{6}\.\d{3} \[[ \d]\d+\] Info \S+ hello 1$", lines[0]);
                Assert.Matches(@"\] Error \S+ second$", lines[1]);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                Directory.SetCurrentDirectory(workingFolder);
                Directory.Delete(otherFolder, true);
            }
        }

        [Fact]
        public void SnapJoinsPartsForTheContextsLogger()
        {
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                var received = new List<string>();
                Snapper.SetLogger((level, message) => received.Add(level + ":" + message));
                // The first part has no newline, so nothing is passed on until b\n completes the
                // line as a1b.
                Snapper.Snap(5, Snapper.LoggingLevel.Warning, "a{0}", 1);
                Snapper.Snap(5, Snapper.LoggingLevel.Warning, "b\n");
                Snapper.Snap(6, Snapper.LoggingLevel.Debug, "c\n");

                // Each message is the number in brackets between tabs, followed by the text
                // without its newline.
                Assert.Equal(new[] { "Warning:\t[5]\ta1b", "Debug:\t[6]\tc" }, received);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
