/*
 * Starts the built host executable under mono against this test's node and reads its standard
 * output line by line. It checks that the host reaches GameReady and answers the first launch with
 * alice. It also checks that alice's registration reaches the node and that the host logs the
 * block mined after it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Treatfighter.Tests
{
    public class HostTests
    {
        [Fact]
        public void TheHostReachesGameReadyAnswersTheFirstLaunchAndFollowsTheBlocks()
        {
            // Only the node is started here; the game runs in the host process, not in this one.
            using (var p = new Platform())
            {
                // The host's build output sits where this test's does, under host/.
                var testDir = AppDomain.CurrentDomain.BaseDirectory;
                // The repository root sits six directories above the test output directory.
                var repo = Path.GetFullPath(Path.Combine(testDir, "../../../../../.."));
                // The output path is taken from "/bin/" onward, so the host is looked up under
                // host/ with the same build layout as the tests.
                var output = testDir.Substring(testDir.IndexOf("/bin/", StringComparison.Ordinal));
                var exe = Path.Combine(repo, "host" + output, "TreatFighterHost.exe");
                var lines = new BlockingCollection<string>();
                var start = new ProcessStartInfo("mono", $"\"{exe}\" --data \"{Path.Combine(p.Folder, "host")}\" --player alice " +
                    $"--node http://{p.Wallet.host} --notifier {p.Wallet.walletNotifierAddress} --user user --password password")
                { UseShellExecute = false, RedirectStandardOutput = true };
                using (var host = Process.Start(start))
                {
                    // A null Data marks the end of the stream and is skipped.
                    host.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
                    host.BeginOutputReadLine();
                    Func<string, bool> waitFor = text =>
                    {
                        var end = DateTime.UtcNow.AddSeconds(60);
                        // Matched and earlier lines are consumed, so each wait only sees lines
                        // after the previous match, and the order of waits matters.
                        while (lines.TryTake(out var line, end - DateTime.UtcNow))
                            if (line.Contains(text)) return true;
                        return false;
                    };
                    // The host is killed even when an assertion fails.
                    try
                    {
                        Assert.True(waitFor("[host] GameReady"));
                        Assert.True(waitFor("[host] OnFirstLaunch: answering with alice"));
                        // Waits up to 30 seconds for the host's registration to reach the node's
                        // pending name updates.
                        var end = DateTime.UtcNow.AddSeconds(30);
                        while (!p.Node.NamePending().Any() && DateTime.UtcNow < end) System.Threading.Thread.Sleep(50);
                        Assert.Equal("p/alice", (string)p.Node.NamePending().Single()["name"]);

                        // Mine runs before GetBlockCount, so this is the new tip: from a tip of 5,
                        // mining one gives 1 + 6 - 1 = 6.
                        var height = p.Node.Mine(1).Count + p.Node.GetBlockCount() - 1;
                        Assert.True(waitFor($"[host] OnBlock {height}"));
                    }
                    finally { host.Kill(); }
                }
            }
        }
    }
}
