using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Points the user's application-data folder at a new empty folder before any test runs, so
    /// that settings, logs and captures of one run never meet another's.
    /// </summary>
    public abstract class IsolatedTest
    {
        static IsolatedTest()
        {
            var home = Path.Combine(Path.GetTempPath(), "mars-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        }
    }
}
