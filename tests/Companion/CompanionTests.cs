using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Mortal.Tests.Companion
{
    // Runs the built companion under Mono on a game root made here. The game is a copy of sleep named Mortal (Mono's
    // Process.GetProcessesByName reads the name Linux gives a process; `mono Mortal.exe` is named Mortal the same way).
    // The stand-ins of stubs/native/ speak into <root>/speech and read <root>/keys and <root>/foreground.
    public sealed class CompanionTests : IDisposable
    {
        const int Escape = 0x1B, Enter = 0x0D, Up = 0x26, Down = 0x28;
        static readonly string Exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../LegendOfMortalAccessibilityCompanion/bin",
            new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48/LegendOfMortalAccessibilityCompanion.exe"));
        readonly string _root = Path.Combine(Path.GetTempPath(), "companion-" + Guid.NewGuid().ToString("N"));
        Process _game;
        Process _companion;
        int _marks;

        public CompanionTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "Mortal_Data"));
            File.Copy("/bin/sleep", P("Mortal"));
            StartGame();
        }

        void StartGame()
        {
            _game = Process.Start(P("Mortal"), "60");
            File.WriteAllText(P("foreground"), _game.Id.ToString());
        }

        public void Dispose()
        {
            foreach (Process process in new[] { _game, _companion })
                if (process != null && !process.HasExited) process.Kill();
            Directory.Delete(_root, true);
        }

        string P(string name) => Path.Combine(_root, name);

        void Start(params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false };
            info.EnvironmentVariables["TOLK_STUB_OUTPUT"] = P("speech");
            info.EnvironmentVariables["USER32_STUB_KEYS"] = P("keys");
            info.EnvironmentVariables["USER32_STUB_FOREGROUND"] = P("foreground");
            _companion = Process.Start(info);
            WaitFor(() => AllSpeech().Count > 0);
        }

        // Complete lines "<interrupt>\t<text>" the Tolk stand-in wrote.
        List<string> AllSpeech()
        {
            string text = File.Exists(P("speech")) ? File.ReadAllText(P("speech")) : "";
            return text.Split('\n').Reverse().Skip(1).Reverse().ToList();
        }

        List<string> Speech() => AllSpeech().Where(line => !line.StartsWith("0\tmark")).ToList();

        static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                Thread.Sleep(5);
            }
        }

        // Two queued marks spoken in turn: each file and key change made before has been seen by a whole poll.
        void Sync()
        {
            for (int i = 0; i < 2; i++)
            {
                string mark = "mark" + ++_marks;
                File.AppendAllText(P("LegendOfMortalAccessibilityRuntime.queue"), "0\tqueued\t" + mark + "\n");
                WaitFor(() => AllSpeech().Contains("0\t" + mark));
            }
        }

        void Write(string name, string text) { File.WriteAllText(P(name), text); Sync(); }

        void Press(int key) { Write("keys", key.ToString()); Write("keys", ""); }

        int StopGame()
        {
            _game.Kill();
            Assert.True(_companion.WaitForExit(10000));
            return _companion.ExitCode;
        }

        [Fact]
        public void SecondInstanceReturnsAtOnceWithZero()
        {
            // Mono keeps named mutexes within one process, so both instances run in this process, each in its own domain.
            var exitCodes = new int[] { -1, -1 };
            var first = new Thread(() => exitCodes[0] = AppDomain.CreateDomain("first").ExecuteAssembly(Exe, new[] { _root }));
            var second = new Thread(() => exitCodes[1] = AppDomain.CreateDomain("second").ExecuteAssembly(Exe, new[] { _root }));
            first.Start();
            WaitFor(() => File.Exists(P("LegendOfMortalAccessibilityCompanion.log")));
            second.Start();
            Assert.True(second.Join(2000) && first.IsAlive);
            _game.Kill();
            Assert.True(first.Join(10000));
            Assert.Equal(new[] { 0, 0 }, exitCodes);
            Assert.Single(File.ReadAllLines(P("LegendOfMortalAccessibilityCompanion.log")), line => line.Contains("Companion starting."));
        }

        [Fact]
        public void SpeaksStartAndTitleLabelsOnKeyEdgesWhileRootMenuIsActive()
        {
            File.WriteAllText(P("Mortal_Data/sharedassets0.assets"), "\0\u0001System/Start/StartGame = 开始\n\0System/Start/Exit = 离开\r\n");
            Start(_root);
            Press(Up);                                   // first entry: stops
            Press(Down); Press(Down); Press(Down);        // 环境设定, 讲经堂 (fallbacks), 离开 (asset)
            Press(Down);                                 // last entry: stops
            Write("keys", Up.ToString()); Write("keys", Up.ToString()); Write("keys", ""); // held: once
            Write("foreground", "0"); Press(Down); Write("foreground", _game.Id.ToString()); // not foreground
            Write("LegendOfMortalAccessibilityCompanion.state", "inactive"); Press(Down);
            Press(Escape); Press(Down);                  // back to the first entry: 环境设定
            Press(Enter); Press(Down);
            Write("LegendOfMortalAccessibilityCompanion.state", "root"); Press(Down); Press(Up);
            Press(0x20); Press(Down);
            Assert.Equal(new[] { "0\t无障碍模组已加载", "1\t环境设定", "1\t讲经堂", "1\t离开", "1\t讲经堂", "1\t环境设定", "1\t环境设定", "1\t开始" }, Speech());
            Assert.Equal(0, StopGame());
            Assert.Contains("Companion exiting.", File.ReadAllText(P("LegendOfMortalAccessibilityCompanion.log")));
        }

        [Fact]
        public void SpeaksRuntimeEventsAndEachQueuedLineOnce()
        {
            Start(_root);
            Write("LegendOfMortalAccessibilityRuntime.event", "1\tselection\t选中");
            Press(Down);                                 // a selection leaves the root menu
            Write("LegendOfMortalAccessibilityRuntime.event", "2\tstory\t故事");
            Write("LegendOfMortalAccessibilityRuntime.event", "2\tstory\t故事");
            Write("LegendOfMortalAccessibilityRuntime.event", "3\tstate\troot");
            Press(Down);
            File.AppendAllText(P("LegendOfMortalAccessibilityRuntime.queue"), "4\tqueued\t甲\r\n5\tstory\t不\r\n6\tqueued\t乙\r\n");
            Sync();
            Write("LegendOfMortalAccessibilityRuntime.queue", "7\tqueued\t丙\n");
            Assert.Equal(new[] { "0\t无障碍模组已加载", "1\t选中", "0\t故事", "1\t环境设定", "0\t甲", "0\t乙", "0\t丙" }, Speech());
            Assert.Equal(0, StopGame());
        }

        [Fact]
        public void UnverifiedCopiesTheRequestToTheClipboardOrSpeaksTheReadFailure()
        {
            // Under X11 the clipboard's owner answers other programs only from a message loop, which the companion
            // does not run, so the copy is seen by its spoken and logged outcome.
            File.WriteAllText(P("request.txt"), "machine 本机");
            Start(_root, "--UNVERIFIED", P("request.txt"));
            WaitFor(() => Speech().Count == 2);
            Assert.Equal("0\t模组未验证，本机信息已复制到剪贴板", Speech()[1]);
            Assert.Contains("copied to clipboard. path=" + P("request.txt") + " length=10", File.ReadAllText(P("LegendOfMortalAccessibilityCompanion.log")));
            Assert.Equal(0, StopGame());

            StartGame();
            File.Delete(P("speech"));
            Start(_root, "--unverified", P("missing.txt"));
            WaitFor(() => Speech().Count == 2);
            Assert.Equal("0\t模组未验证，读取本机信息失败", Speech()[1]);
            Assert.Equal(0, StopGame());
        }
    }
}
