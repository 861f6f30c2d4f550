/*
 * Shared by the strip tests. Start writes a settings file into My Documents with a PageDn timeout
 * placed ahead of the given body, clears Quit and Reset, points Program at that file and calls the
 * private loadForms, then returns the default strip. Stop closes the forms through CleanupForms.
 * Call and Field reach private members by reflection, and PumpUntil keeps messages and repaints
 * going while a test waits. Parallel runs are turned off for the whole assembly because the tests
 * share Program's static state and the same settings file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ticker;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// Starts the strips the way Program.Main does, from a settings file in My Documents, and
    /// reaches the members the program keeps private. Tests run inside stubs/run.
    /// </summary>
    static class TickerRun
    {
        public static string SettingsPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "stocksTicker options.xml");

        public static ScrollerForm Start(string settingsBody)
        {
            // Every strip test gets a 300 ms PageDn timeout written ahead of its own settings.
            File.WriteAllText(SettingsPath, "<settings><PageDn><timeout>300</timeout></PageDn>" + settingsBody + "</settings>");
            // Quit and Reset are static and an earlier test may have set them, as QuoteSourceTests
            // sets Quit to true, so both are cleared before the forms load.
            Program.Quit = false;
            Program.Reset = false;
            Program.SettingsFilePath = SettingsPath;
            Call(typeof(Program), null, "loadForms");
            return Program.DefaultScroller;
        }

        public static void Stop()
        {
            Program.CleanupForms();
        }

        public static object Call(Type type, object target, string method, params object[] args)
        {
            // A null target selects static methods and any other target selects instance methods,
            // whether public or private.
            var flags = BindingFlags.NonPublic | BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            // Overloads are chosen by name and argument count only, taking the first match. If
            // nothing matches, First throws.
            return type.GetMethods(flags).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);
        }

        public static object Call(ScrollerForm form, string method, params object[] args)
        {
            return Call(typeof(ScrollerForm), form, method, args);
        }

        public static T Field<T>(object target, string name)
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
            // The field is looked up on the target's runtime type. If the name is not found,
            // GetField returns null and the GetValue call throws.
            return (T)target.GetType().GetField(name, flags).GetValue(target);
        }

        public static TickingList Ticks(ScrollerForm form) => Field<TickingList>(form, "_ticks");

        /// <summary>
        /// Pumps messages and repaints every strip until the condition holds, for at most
        /// the given time.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition, int milliseconds = 20000)
        {
            // Each pass pumps pending messages, repaints every strip so its ticks draw and move,
            // checks the condition, then sleeps 20 ms. The default of 20000 ms allows at most
            // about 1000 passes.
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                // ToList takes a snapshot, so the loop still works if a handler run by DoEvents
                // changes the set of strips.
                foreach (var f in Program.AllScrollers.ToList())
                    f.Refresh();
                if (condition())
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }
    }
}
