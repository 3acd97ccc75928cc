using System;
using System.IO;
using System.Linq;

namespace Mars.Common.Tools
{
    public static class OSUtils
    {
        /// <summary>
        /// Text-to-speech is spoken by espeak-ng, so the system supports it when espeak-ng is on
        /// the PATH.
        /// </summary>
        public static bool IsTtsSupportedByOS()
        {
            var path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            return path.Split(Path.PathSeparator)
                .Where(dir => dir.Length > 0)
                .Any(dir => File.Exists(Path.Combine(dir, "espeak-ng")) || File.Exists(Path.Combine(dir, "espeak-ng.exe")));
        }
    }
}
