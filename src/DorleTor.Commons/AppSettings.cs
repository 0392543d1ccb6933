/*
 * Application settings, read from the process environment; a key that is not set gives null.
 */
using System;

namespace DorleTor.Commons
{
    public class AppSettings
    {
        public static AppSettings Instance { get; } = new AppSettings();

        public string Get(string key) => Environment.GetEnvironmentVariable(key);
    }
}
