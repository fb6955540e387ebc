// Stand-in for App Center's Microsoft.AppCenter.Analytics.Analytics: each event is a line in log.txt in the
// data folder (DALTARA_DATA, default ./data).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static readonly object gate = new object();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var folder = Environment.GetEnvironmentVariable("DALTARA_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} Analytics {name}"
                + string.Concat((properties ?? new Dictionary<string, string>()).Select(p => $" {p.Key}={p.Value}")) + Environment.NewLine;
            lock (gate)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "log.txt"), line);
            }
        }
    }
}
