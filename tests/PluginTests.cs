/*
 * Drives GamefirstPlugin through the host's callback style and checks each result against its
 * source: a registry key for install state, version and launch path, a launched utility's command
 * line under /proc, signal files for mode and setting changes, and the shared map that
 * ShareMemSource writes. Helpers set up and undo the registry key and kill launched utilities, and
 * Wait turns a callback into a value or null.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using GameTurbo;
using GameTurbo.Helpers;
using Microsoft.Win32;
using overwolf.plugins;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Calls the plugin as the host does and waits for its callbacks. The utility's side of the map
    /// runs in this process and is created before anything opens ShareMemSink.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// The plugin reads Start and Version from this key; WithKey creates it when needed and
        /// restores it afterwards.
        /// </summary>
        private const string KEY = @"SOFTWARE\WOW6432Node\ASUS\GameFirst";
        /// <summary>
        /// ShareMemSource is a singleton, so values one test publishes stay in the map for the
        /// next; tests that depend on the profile set it first.
        /// </summary>
        private readonly ShareMemSource source = ShareMemSource.Instance;
        private readonly GamefirstPlugin plugin = new GamefirstPlugin();

        /// <summary>
        /// The callback's values, or null when none came in time.
        /// </summary>
        private static object[] Wait(Action<Action<object, object>> call, int ms = 2000)
        {
            var done = new TaskCompletionSource<object[]>();
            // TrySetResult keeps the first callback's values and ignores any later call.
            call((a, b) => done.TrySetResult(new[] { a, b }));
            return done.Task.Wait(ms) ? done.Task.Result : null;
        }
        private static object[] Wait(Action<Action<object>> call, int ms = 2000)
        {
            // One-value callbacks are padded with null, so getVersion with no Version gives {null,
            // null}.
            return Wait(cb => call(a => cb(a, null)), ms);
        }

        /// <summary>
        /// Sets Start and Version (null removes one) for the body, then puts the key back as found.
        /// </summary>
        private static void WithKey(string start, string version, Action body)
        {
            // Existence is checked before CreateSubKey makes the key, so the key is deleted at the
            // end only when this call created it.
            var existed = Registry.LocalMachine.OpenSubKey(KEY) != null;
            using (var key = Registry.LocalMachine.CreateSubKey(KEY))
            {
                // The old values are read first so finally can put them back; an old null removes
                // the value again.
                var old = new[] { key.GetValue("Start"), key.GetValue("Version") };
                try
                {
                    Put(key, "Start", start);
                    Put(key, "Version", version);
                    body();
                }
                finally
                {
                    Put(key, "Start", old[0]);
                    Put(key, "Version", old[1]);
                }
            }
            if (!existed) Registry.LocalMachine.DeleteSubKeyTree(KEY);
        }
        private static void Put(RegistryKey key, string name, object value)
        {
            // DeleteValue with false does not throw when the value is already absent.
            if (value == null) key.DeleteValue(name, false);
            else key.SetValue(name, value);
        }

        /// <summary>
        /// A stub program four directories above the test output folder stands in for the utility.
        /// </summary>
        private static readonly string StandIn =
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/GameTurbo"));

        /// <summary>
        /// Runs the body with Start naming the given file, then stops every utility it started.
        /// </summary>
        private static void WithLaunch(string start, Action body)
        {
            try
            {
                WithKey(start, null, body);
            }
            finally
            {
                // Processes are matched by name, so every process named GameTurbo is stopped, and
                // WaitForExit keeps later tests from still seeing them.
                foreach (var process in Process.GetProcessesByName("GameTurbo"))
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
        }
        /// <summary>
        /// Asserts that isStart reports one utility whose command line holds arg, and gives the report.
        /// </summary>
        private object[] AssertOneRunning(string arg)
        {
            var found = Wait(plugin.isStart);
            // The report is {count, process id}; /proc/<id>/cmdline holds the launched arguments,
            // and Contains checks them as a substring.
            Assert.Equal(1, found[0]);
            Assert.Contains(arg, File.ReadAllText("/proc/" + found[1] + "/cmdline"));
            return found;
        }

        private static string SignalFolder(Environment.SpecialFolder root)
        {
            var folder = Path.Combine(Environment.GetFolderPath(root), "ASUS", "GameFirst", "signal");
            // Creating the folder lets tests delete a signal file before it exists, since
            // File.Delete throws only when the folder is missing.
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void InstalledWhenKeyHoldsStart()
        {
            // Start alone counts as installed, while Version alone does not.
            WithKey("/any/path", null, () => Assert.True(new GamefirstPlugin().isGameFirstInstalled));
            WithKey(null, "1.0.0", () => Assert.False(new GamefirstPlugin().isGameFirstInstalled));
        }

        [Fact]
        public void VersionComesFromKeyAndIsNullWhenMissing()
        {
            WithKey(null, "1.0.0", () => Assert.Equal("1.0.0", Wait(plugin.getVersion)[0]));
            WithKey("/any/path", null, () => Assert.Equal(new object[] { null, null }, Wait(plugin.getVersion)));
        }

        [Fact]
        public void StartLaunchesUtilityWithArgs()
        {
            WithLaunch(StandIn, () =>
            {
                plugin.start("/a");
                AssertOneRunning("/a");
            });
        }

        [Fact]
        public void StartWithMissingFileLaunchesNothing()
        {
            WithLaunch("/no/such/GameTurbo", () =>
            {
                plugin.start("/a");
                // {0, 0} is the report for no utility running.
                Assert.Equal(new object[] { 0, 0 }, Wait(plugin.isStart));
            });
        }

        [Fact]
        public void OpenWindowLaunchesOnlyWhenNoneRuns()
        {
            WithLaunch(StandIn, () =>
            {
                plugin.openWindow("settings");
                // The window name reaches the utility as "/settings".
                var found = AssertOneRunning("/settings");
                plugin.openWindow("other");
                // A second openWindow while one runs launches nothing, so the count and id stay
                // the same.
                Assert.Equal(found, Wait(plugin.isStart));
            });
        }

        [Fact]
        public void TotalDurationGivesBootDateAndToday()
        {
            var dates = Wait(plugin.getTotalDuration);
            // Both dates use two-digit month and day with a four-digit year in invariant culture.
            var today = DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            Assert.Equal(today, dates[1]);
            var boot = DateTime.ParseExact((string)dates[0], "MM/dd/yyyy", CultureInfo.InvariantCulture);
            Assert.True(boot <= DateTime.Today);
        }

        [Fact]
        public void SetModeWritesModeSignal()
        {
            var file = Path.Combine(SignalFolder(Environment.SpecialFolder.LocalApplicationData), "setmode_3");
            File.Delete(file);
            // Under GAME_FIRST mode 3 is not active, so it is accepted; the callback echoes 3 and
            // setmode_3 appears in the user's local signal folder.
            source.SetProfile(ProfileType.GAME_FIRST);
            Assert.Equal(3, Wait(cb => plugin.setMode(3, cb))[0]);
            Assert.True(File.Exists(file));
            File.Delete(file);
        }

        [Fact]
        public void SetModeIgnoresActiveAndUnlistedModes()
        {
            source.SetProfile(ProfileType.STREAM_FIRST);
            // Under STREAM_FIRST mode 3 gets no callback, and 5 gets none under any profile here;
            // 300 ms is enough to decide no answer came.
            Assert.Null(Wait(cb => plugin.setMode(3, cb), 300));
            Assert.Null(Wait(cb => plugin.setMode(5, cb), 300));
        }

        [Fact]
        public void SetSettingWritesSettingSignal()
        {
            var file = Path.Combine(SignalFolder(Environment.SpecialFolder.CommonApplicationData), ".signal_power_1");
            File.Delete(file);
            // Setting signals go to the machine-wide folder and are named after the setting and 1
            // for true; an unknown setting such as volume gets no callback.
            Assert.Equal("power", Wait(cb => plugin.setSetting("power", true, cb))[0]);
            Assert.True(File.Exists(file));
            File.Delete(file);
            Assert.Null(Wait(cb => plugin.setSetting("volume", true, cb), 300));
        }

        [Fact]
        public void ReadersSeeWhatUtilityPublishes()
        {
            source.SetPID(4321);
            source.SetProfile(ProfileType.LIVESTREAM_FIRST);
            source.SetNetBytes(1000, 200);
            source.SetCpuUsage(12.5);
            source.SetNetworkSmoothness(0.75);
            source.SetForegroundEnabled(true);
            source.SetPowerEnabled(false);
            source.SetRWinEnabled(true);
            source.SetNoDelayEnabled(false);
            // Assert.Equal on boxed values compares types too, so the id must be the ulong 4321UL
            // and the flow values longs.
            Assert.Equal(4321UL, Wait(plugin.getProcessID)[0]);
            // LIVESTREAM_FIRST reads back as active mode 2.
            Assert.Equal(2UL, Wait(plugin.getActiveMode)[0]);
            Assert.Equal(new object[] { 1000L, 200L }, Wait(plugin.getNicFlow));
            Assert.Equal(12.5, Wait(plugin.getCpuUsage)[0]);
            Assert.Equal(0.75, Wait(plugin.getNetworkSmoothness)[0]);
            Assert.Equal(true, Wait(cb => plugin.getSetting("foreground", cb))[0]);
            Assert.Equal(false, Wait(cb => plugin.getSetting("power", cb))[0]);
            Assert.Equal(true, Wait(cb => plugin.getSetting("rwin", cb))[0]);
            Assert.Equal(false, Wait(cb => plugin.getSetting("no_delay", cb))[0]);
        }

        [Fact]
        public void GlobalEventReachesSubscriber()
        {
            Assert.Equal(new object[] { "first value", "second value" },
                Wait(cb => { plugin.onGlobalEvent += cb; plugin.triggerGlobalEvent(); }));
        }
    }
}
