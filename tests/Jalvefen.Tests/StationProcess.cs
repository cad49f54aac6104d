using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Jalvefen.Tests
{
    /// <summary>
    /// The station stand-in run as its own program in the current folder, so a test can switch it
    /// off (kill it) and on again as a workshop does. What it says is kept.
    /// </summary>
    internal sealed class StationProcess : IDisposable
    {
        private readonly Process process;
        private readonly List<string> said = new List<string>();

        public StationProcess(string serialNumber, string address = "127.0.0.1")
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KonfortStation.exe");
            process = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {serialNumber} {address}") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true } };
            process.OutputDataReceived += (sender, e) => { lock (said) said.Add(e.Data ?? ""); };
            process.Start();
            process.BeginOutputReadLine();
            FakeKonfortConnection.WaitFor(() => HasSaid("listening on"));
        }

        public bool HasSaid(string text)
        {
            lock (said) return said.Any(line => line.Contains(text));
        }

        /// <summary>The operator's typed command; what the station said before it is forgotten.</summary>
        public void Operate(string line)
        {
            lock (said) said.Clear();
            process.StandardInput.WriteLine(line);
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }
    }
}
