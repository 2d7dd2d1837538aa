/*
 * Covers the verification gate from two sides. The first test launches the example host as a
 * separate mono process against a fresh temp root and checks the state, request, companion and log
 * files that an unverified start leaves behind. The second test drives the runtime in-process
 * through ModWorld. It shows that a missing verify file and a forged one both stop the hooks from
 * writing anything, and it reads the reason from the runtime log each time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LegendOfMortalAccessibilityMod;
using Xunit;

namespace Mortal.Tests.Mod
{
    public class StartAndGateTests
    {
        /// <summary>
        /// The plug-in's start as the host example plays it: no verify file, so the start ends in its unverified
        /// branch and the companion is started in unverified mode.
        /// </summary>
        [Fact]
        public void PluginStartWithoutVerifyFileEndsUnverified()
        {
            // A unique directory under the temp path serves as the game root, so runs never share
            // files.
            string root = Path.Combine(Path.GetTempPath(), "mortal-start-" + Guid.NewGuid().ToString("N"));
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "Mortal.sln"))) repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
            string exe = Path.Combine(repo, "examples", "Mortal", "bin", "Debug", "net48", "Mortal.exe");
            try
            {
                // The host gets the root and 60 as its arguments. The test allows up to 60000 ms
                // for it to exit with code 0.
                Process host = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" \"" + root + "\" 60") { UseShellExecute = false });
                Assert.True(host.WaitForExit(60000));
                Assert.Equal(0, host.ExitCode);

                // The reason for the state is written on the third line of the state file.
                string[] state = File.ReadAllLines(Path.Combine(root, "LegendOfMortalAccessibilityVerification.state"));
                Assert.Equal("state=unverified", state[0]);
                Assert.Equal("reason=verification file missing", state[2]);
                string[] request = File.ReadAllLines(Path.Combine(root, "BepInEx", "plugins", "LegendOfMortalAccessibilityMod.request.txt"));
                Assert.Equal("LegendOfMortalAccessibilityMod Verification Request v2", request[0]);
                Assert.StartsWith("request=", request[1]);
                // The companion's state file reads inactive in unverified mode.
                Assert.Equal("inactive", File.ReadAllText(Path.Combine(root, "LegendOfMortalAccessibilityCompanion.state")));
                Assert.Contains("Companion process start requested.", File.ReadAllText(Path.Combine(root, "LegendOfMortalAccessibilityMod.log")));
                // The companion follows the host (a process named Mortal); its log is read once it has exited.
                string companionLog = Path.Combine(root, "LegendOfMortalAccessibilityCompanion.log");
                // Polls for up to 200 × 100 ms, or 20 s, until the companion logs that it is
                // exiting. The loop ends quietly on timeout, and the following Assert then reports
                // the failure.
                for (int i = 0; i < 200 && !(File.Exists(companionLog) && File.ReadAllText(companionLog).Contains("Companion exiting.")); i++) Thread.Sleep(100);
                Assert.Contains("Companion entered unverified passive loop.", File.ReadAllText(companionLog));
            }
            finally
            {
                // Cleanup runs even when an assert fails. An IOException, such as a file still
                // held open, is swallowed so that it does not hide the test's own result.
                try { Directory.Delete(root, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// The runtime's gate refuses with no verify file and with a forged one (right fingerprint hash, signature
        /// not made with the key): nothing is written for the game's hooks.
        /// </summary>
        [Fact]
        public void GateRefusesMissingAndForgedVerifyFiles()
        {
            using (ModWorld world = new ModWorld())
            {
                // With no verify file, the hook writes no queue file and the log records the
                // missing file.
                AccessibilityRuntime.NotifyGameMessage("获得 银两 100");
                Assert.False(File.Exists(world.QueuePath));
                Assert.Contains("reason=verification file missing", LastGateLine(world));

                // The gate type is reached through reflection. The test uses it to build a verify
                // text with this machine's first fingerprint and a signature that was not made
                // with the key.
                Type gate = typeof(AccessibilityRuntime).Assembly.GetType("LegendOfMortalAccessibilityMod.VerificationGate");
                object[] args = { null };
                string fingerprint = ((string[])gate.GetMethod("BuildCurrentMachineFingerprints").Invoke(null, args))[0];
                string forged = (string)gate.GetMethod("BuildVerificationText").Invoke(null, new object[] { fingerprint, Convert.ToBase64String(new byte[256]) });
                Directory.CreateDirectory(Path.Combine(world.Root, "BepInEx", "plugins"));
                File.WriteAllText(Path.Combine(world.Root, "BepInEx", "plugins", "LegendOfMortalAccessibilityMod.verify"), forged);
                // Clearing the flag makes the gate check again on the next hook, so the new file
                // is read.
                ModWorld.SetRuntime("_verificationChecked", false);

                AccessibilityRuntime.NotifyGameMessage("获得 银两 100");
                Assert.False(File.Exists(world.QueuePath));
                Assert.Contains("reason=signature mismatch", LastGateLine(world));
            }
        }

        /// <summary>
        /// Returns the most recent refusal line from the runtime log. Last throws if no refusal was
        /// ever logged, which fails the calling test.
        /// </summary>
        private static string LastGateLine(ModWorld world)
        {
            return File.ReadAllLines(Path.Combine(world.Root, "LegendOfMortalAccessibilityRuntime.log"))
                .Last(line => line.Contains("Verification gate verified=False"));
        }
    }
}
