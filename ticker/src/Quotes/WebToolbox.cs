using System;
using System.Net.Configuration;
using System.Reflection;

namespace ticker.Quotes
{
    public static class WebToolbox
    {
        /// <summary>
        /// The Unix epoch, with DateTimeKind left unspecified. Results are UTC times, but they are
        /// not marked as such.
        /// </summary>
        private static readonly DateTime _unixStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        /// <summary>
        /// Seconds since the epoch, for example 86400 gives 1970-01-02 00:00.
        /// </summary>
        public static DateTime UnixToDateTime(this long v)
        {
            return _unixStart.AddSeconds(v);
        }
        public static long DateTimeToUnix(this DateTime d)
        {
            // Fractional seconds are truncated toward zero, so 1.9 s after the epoch gives 1.
            return (long)d.Subtract(_unixStart).TotalSeconds;
        }

        /// <summary>
        /// Sets the framework's internal unsafe-header-parsing switch through reflection for the
        /// whole process. It returns false, changing nothing, when the internal type, instance or
        /// field cannot be found.
        /// </summary>
        public static bool ToggleAllowUnsafeHeaderParsing(bool enable)
        {
            //Get the assembly that contains the internal class
            Assembly assembly = Assembly.GetAssembly(typeof(SettingsSection));
            if (assembly != null)
            {
                //Use the assembly in order to get the internal type for the internal class
                Type settingsSectionType = assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (settingsSectionType != null)
                {
                    //Use the internal static property to get an instance of the internal settings class.
                    //If the static instance isn't created already invoking the property will create it for us.
                    object anInstance = settingsSectionType.InvokeMember("Section",
                    BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { });
                    if (anInstance != null)
                    {
                        //Locate the private field that controls the AllowUnsafeHeaderParsing property
                        FieldInfo aUseUnsafeHeaderParsing = settingsSectionType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (aUseUnsafeHeaderParsing != null)
                        {
                            aUseUnsafeHeaderParsing.SetValue(anInstance, enable);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
