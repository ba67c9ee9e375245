// Stand-in for the host: it creates the plugin as the host does and makes the app script's calls,
// one a line from standard input: the method's name, then its arguments as words. Mono keeps a
// named map inside one process, so the utility's side of the map (ShareMemSource) runs here too,
// and a GMemFile opened on that map answers the library's calls.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using GameTurbo.Helpers;
using MileDex.Lib;
using overwolf.plugins;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Each Print sets this, and the loop resets it before a call, so the wait after a void
        /// call only ends on output produced during that call.
        /// </summary>
        private static readonly AutoResetEvent Answered = new AutoResetEvent(false);

        private static void Print(string name, params object[] values)
        {
            // Values are joined with spaces in invariant culture and null shows as the word null,
            // so Print("getCpuUsage", 12.5) writes "getCpuUsage 12.5".
            Console.WriteLine(name + " " + string.Join(" ", values.Select(v => v == null ? "null" : Convert.ToString(v, CultureInfo.InvariantCulture))));
            Answered.Set();
        }

        public static void Main()
        {
            // The source's singleton is taken before the GMemFile below opens the map by the same
            // name.
            var source = ShareMemSource.Instance;
            var plugin = new GamefirstPlugin();
            var map = new GMemFile(ShareMemSource.MEM_FILE_NAME);
            // If OpenExisting finds no map, its result is ignored here, and the map's ReadString
            // then answers null and WriteString 0.
            map.OpenExisting();
            Print("isGameFirstInstalled", plugin.isGameFirstInstalled);
            plugin.onGlobalEvent += (a, b) => Print("onGlobalEvent", a, b);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                var name = words[0];
                // Targets are tried in the order plugin, source, map, so a name that two of them
                // declare is called on the first.
                var target = new object[] { plugin, source, map }.FirstOrDefault(t => t.GetType().GetMethod(name) != null);
                if (target == null)
                {
                    Console.WriteLine(name + ": no such method");
                    continue;
                }
                var method = target.GetType().GetMethod(name);
                var parameters = method.GetParameters();
                var args = new object[parameters.Length];
                // Argument words start after the method name at index 0.
                var word = 1;
                try
                {
                    for (var i = 0; i < parameters.Length; i++)
                    {
                        var type = parameters[i].ParameterType;
                        // Callback parameters take no words; they get delegates that print, so
                        // "setMode 3" passes 3 and a printing callback.
                        if (type == typeof(Action<object>)) args[i] = (Action<object>)(v => Print(name, v));
                        else if (type == typeof(Action<object, object>)) args[i] = (Action<object, object>)((a, b) => Print(name, a, b));
                        else if (word >= words.Length) args[i] = parameters[i].DefaultValue;
                        else if (type.IsEnum) args[i] = Enum.Parse(type, words[word++]);
                        else args[i] = Convert.ChangeType(words[word++], type, CultureInfo.InvariantCulture);
                    }
                    Answered.Reset();
                    var result = method.Invoke(target, args);
                    // A returned value is printed at once and nothing is awaited.
                    if (method.ReturnType != typeof(void)) Print(name, result);
                    else if (args.Any(a => a is Delegate) || name == nameof(GamefirstPlugin.triggerGlobalEvent))
                    {
                        // A void call that got a callback, or triggerGlobalEvent, whose answer
                        // comes through onGlobalEvent, may answer later or on another thread, so
                        // the loop waits up to one second before reading the next line.
                        if (!Answered.WaitOne(1000)) Console.WriteLine(name + ": no callback");
                    }
                }
                catch (Exception e)
                {
                    // Invoke wraps what the method throws, so the inner exception's message is
                    // shown; conversion errors have no inner exception and show their own message.
                    Console.WriteLine(name + ": " + (e.InnerException ?? e).Message);
                }
            }
        }
    }
}
