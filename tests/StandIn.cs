using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    // Runs one of the stand-ins of stubs/ (built beside the tests) as a process of its own and hands
    // on the lines it prints.
    public sealed class StandIn : IDisposable
    {
        private readonly Process process;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public StandIn(string name, string arguments = "")
        {
            process = Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, name), arguments) { RedirectStandardOutput = true });
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Add(e.Data); };
            process.BeginOutputReadLine();
        }

        public string Next()
        {
            if (!lines.TryTake(out string line, TimeSpan.FromSeconds(20)))
                throw new TimeoutException("the stand-in printed nothing more");
            return line;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
