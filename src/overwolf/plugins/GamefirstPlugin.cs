/*
 * Lets a host program drive the process named GameTurbo through calls that take callbacks. A
 * registry key supplies the install check, the executable path and the version. Commands are sent
 * as empty signal files created in fixed folders. Status is read back from the shared map through
 * the ShareMemSink singleton. Most calls run on the thread pool and report -1 or null to the
 * callback when an exception occurs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using Microsoft.Win32;
using MileDex.Lib;
using GameTurbo;
using GameTurbo.Helpers;
using System.IO;
using System.Globalization;

namespace overwolf.plugins
{
    public class GamefirstPlugin
    {
        public event Action<object, object> onGlobalEvent;
        /// <summary>
        /// Key under the 32-bit registry view of the local machine hive. Its Start value holds the
        /// executable path and also serves as the install check.
        /// </summary>
        private const string REG_PATH_GF = @"SOFTWARE\WOW6432Node\ASUS\GameFirst";
        private const string REG_FIELD_START = "Start";
        private const string PROCESS_NAME = "GameTurbo";

        private IntPtr _window = IntPtr.Zero;

        public GamefirstPlugin(int window)
        {
            isGameFirstInstalled = checkGameFirstInstalled();
            _window = new IntPtr(window);
        }
        public GamefirstPlugin()
        {
            isGameFirstInstalled = checkGameFirstInstalled();
        }

        public bool isGameFirstInstalled { get; set; }
        /// <summary>
        /// True only when the key opens and has a Start value. A missing key or any exception
        /// yields false.
        /// </summary>
        private bool checkGameFirstInstalled()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(REG_PATH_GF))
                {
                    if (key?.GetValue(REG_FIELD_START) != null)
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
        public void Dispose()
        {
        }
        /// <summary>
        /// Does nothing when Start is missing or names a file that does not exist. The runas verb
        /// asks Windows to start the program elevated. Registry and Process.Start exceptions are
        /// not caught here, and the caller's thread is blocked for one second after the launch.
        /// </summary>
        public void start(string args = null)
        {
            string exePath;
            using (var key = Registry.LocalMachine.OpenSubKey(REG_PATH_GF))
            {
                exePath = key?.GetValue(REG_FIELD_START)?.ToString();
            }
            if (exePath == null || !File.Exists(exePath)) return;
            Process.Start(new ProcessStartInfo()
            {
                FileName = exePath,
                Arguments = args,
                Verb = "runas"
            });
            System.Threading.Thread.Sleep(1000);
        }
        /// <summary>
        /// Reports the number of matching processes and the id of the first one. It reports (0, 0)
        /// when none are running and (-1, 0) on error.
        /// </summary>
        public void isStart(Action<object, object> callback)
        {
            Task.Run(() =>
            {
                try
                {
                    var processes = Process.GetProcessesByName(PROCESS_NAME);
                    callback(processes.Length, processes.Length > 0 ? processes[0].Id : 0);
                }
                catch (Exception)
                {
                    callback(-1, 0);
                }
            });
        }
        /// <summary>
        /// Launches only when no matching process is running, passing the type as a slash switch,
        /// so "abc" becomes "/abc". Launch errors are swallowed.
        /// </summary>
        public void openWindow(string type)
        {
            try
            {
                var processes = Process.GetProcessesByName(PROCESS_NAME);
                if (processes.Length == 0)
                {
                    start("/" + type);
                }
            }
            catch { }
        }

        public void getVersion(Action<object> callback)
        {
            if (callback == null) return;
            Task.Run(() =>
            {
                try
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(REG_PATH_GF))
                    {
                        // If the key is missing, the null-conditional chain yields null. If
                        // Version is missing, ToString throws and the catch also reports null.
                        callback(key?.GetValue("Version").ToString());
                    }
                }
                catch (Exception)
                {
                    callback(null);
                }
            });
        }
        public void getTotalDuration(Action<object, object> callback)
        {
            if (callback == null) return;
            Task.Run(() =>
            {
                try
                {
                    // Boot time is now minus the time since system start, read from the 64-bit
                    // timestamp counter. Both dates are sent as MM/dd/yyyy whatever the user's locale.
                    DateTime bootTime = DateTime.Now.AddSeconds(-(double)Stopwatch.GetTimestamp() / Stopwatch.Frequency);
                    callback(bootTime.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                    callback(null, null);
                }
            });
        }
        public void setMode(int mode, Action<object> callback)
        {
            // Returns without a callback when the shared map already shows this mode. When the map
            // is not open, GetProfile gives 0, which matches none of the allowed modes.
            if ((int)GHelper<ShareMemSink>.Instance.GetProfile() == mode) return;
            int[] modes = { 1, 2, 3, 4, 6, 7 };
            // Any mode outside the listed values also returns without a callback.
            if (!modes.Contains(mode)) return;
            Task.Run(() =>
            {
                try
                {
                    // Per-user local application data; mode 3, for example, gives
                    // ...\signal\setmode_3. A missing signal folder makes CreateText throw, which
                    // is reported as -1.
                    var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ASUS\\GameFirst\\signal\\setmode_" + mode;
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    // Any old file is deleted first, so the file is created anew; the empty writer
                    // is closed at once.
                    using (File.CreateText(path)) { }
                    callback(mode);
                }
                catch (Exception)
                {
                    callback(-1);
                }
            });
        }
        public void getProcessID(Action<object> callback)
        {
            if (callback == null) return;
            Task.Run(() =>
            {
                try
                {
                    // The id comes from the map as a ulong and is 0 when the map is not open.
                    // getActiveMode below likewise reports the raw profile number from offset 8.
                    callback(GHelper<ShareMemSink>.Instance.GetPID());
                }
                catch (Exception)
                {
                    callback(-1);
                }
            });
        }
        public void getActiveMode(Action<object> callback)
        {
            if (callback == null) return;
            Task.Run(() =>
            {
                try
                {
                    callback(GHelper<ShareMemSink>.Instance.GetProfile());
                }
                catch (Exception)
                {
                    callback(-1);
                }
            });
        }
        public void getNicFlow(Action<object, object> callback)
        {
            if (callback == null) return;
            Task.Run(() =>
            {
                try
                {
                    var values = GHelper<ShareMemSink>.Instance.GetNetBytes();
                    // Download comes first and upload second. Each count is cast to long, so a
                    // value above long.MaxValue would arrive negative.
                    callback((long)values[0], (long)values[1]);
                }
                catch (Exception)
                {
                    callback(-1, -1);
                }
            });
        }
        public void triggerGlobalEvent()
        {
            // Raises the event with two fixed strings on the thread pool, and only when a handler
            // is attached.
            if (onGlobalEvent != null)
            {
                Task.Run(() =>
                {
                    onGlobalEvent("first value", "second value");
                });
            }
        }
        public void getCpuUsage(Action<object> callback)
        {
            if (callback == null) return;
            Task.Run(() =>
            {
                try
                {
                    // Reports 0.0 when the map is not open. getNetworkSmoothness works the same
                    // way using offset 40.
                    callback(GHelper<ShareMemSink>.Instance.GetCpuUsage());
                }
                catch (Exception)
                {
                    callback(-1);
                }
            });
        }
        public void getNetworkSmoothness(Action<object> callback)
        {
            if (callback == null) return;
            Task.Run(() =>
            {
                try
                {
                    callback(GHelper<ShareMemSink>.Instance.GetNetworkSmoothness());
                }
                catch (Exception)
                {
                    callback(-1);
                }
            });
        }
        /// <summary>
        /// Only the four listed names do anything; any other name returns without a callback. The
        /// file goes in the all-users application data folder, not the per-user one setMode uses.
        /// "power" with true gives .signal_power_1, for example. On success the callback receives
        /// the setting name, and on failure it receives -1.
        /// </summary>
        public void setSetting(string setting, bool is_enabled, Action<object> callback = null)
        {
            Task.Run(() =>
            {
                try
                {
                    switch (setting)
                    {
                        case "foreground":
                        case "power":
                        case "rwin":
                        case "no_delay":
                            {
                                var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                                    + "\\ASUS\\GameFirst\\signal\\.signal_" + setting + "_" + (is_enabled ? "1" : "0");
                                if (File.Exists(path))
                                {
                                    File.Delete(path);
                                }
                                using (File.CreateText(path)) { }
                                callback?.Invoke(setting);
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception)
                {
                    callback?.Invoke(-1);
                }
            });
        }
        public void getSetting(string setting, Action<object> callback = null)
        {
            if (callback == null) return;
            Task.Run(() =>
            {
                try
                {
                    // Reads the flag from the shared map, not from the signal files setSetting
                    // writes. An unknown name gets no callback.
                    switch (setting)
                    {
                        case "foreground":
                            callback(GHelper<ShareMemSink>.Instance.GetForegroundEnabled());
                            break;
                        case "power":
                            callback(GHelper<ShareMemSink>.Instance.GetPowerEnabled());
                            break;
                        case "rwin":
                            callback(GHelper<ShareMemSink>.Instance.GetRWinEnabled());
                            break;
                        case "no_delay":
                            callback(GHelper<ShareMemSink>.Instance.GetNoDelayEnabled());
                            break;
                    }
                }
                catch (Exception)
                {
                    callback(-1);
                }
            });
        }
    }
}
