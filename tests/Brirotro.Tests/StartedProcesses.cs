using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Brirotro.Tests
{
    /// <summary>
    /// The processes that this test process started, directly or through the programs it started (read from /proc).
    /// </summary>
    internal static class StartedProcesses
    {
        internal static int[] Ids()
        {
            var parents = new Dictionary<int, int>();
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(dir), out pid))
                    continue;
                try
                {
                    var stat = File.ReadAllText(Path.Combine(dir, "stat"));
                    parents[pid] = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
                }
                catch (IOException) { }
            }

            var ids = new List<int> { Process.GetCurrentProcess().Id };
            for (var i = 0; i < ids.Count; i++)
                ids.AddRange(parents.Where(p => p.Value == ids[i]).Select(p => p.Key));
            return ids.Skip(1).ToArray();
        }

        /// <summary>Ends the processes started since <paramref name="before"/> was taken.</summary>
        internal static void EndSince(int[] before)
        {
            foreach (var id in Ids().Except(before))
                try { Process.GetProcessById(id).Kill(); } catch (Exception) { }
        }
    }
}
