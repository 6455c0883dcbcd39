/*
 * Gets the current day as a string by reflectively invoking EnvMan's non-public GetCurrentDay on
 * EnvMan.instance.
 */
using System.Reflection;

namespace StatsMyGameValheim
{
    class Lib
    {
        public static string getCurrentDay()
        {
            return typeof(EnvMan).GetMethod("GetCurrentDay", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(EnvMan.instance, new object[] { }).ToString();
        }
    }
}
