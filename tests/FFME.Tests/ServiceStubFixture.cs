/*
 * Starts the built ServiceStub as a child dotnet process for the tests, and lets them wait for
 * lines it prints, such as sign-in codes. The constructor returns only after the stub reports that
 * it is listening. Dispose kills the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FFME.Properties;

namespace FFME.Tests
{
    /// <summary>
    /// Starts the built stubs/ServiceStub on the settings' address and collects what it prints.
    /// </summary>
    public class ServiceStubFixture : IDisposable
    {
        private readonly Process process;
        private readonly List<string> output = new List<string>();

        public ServiceStubFixture()
        {
            string testDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            // The configuration is taken from the test output path. For example, a path ending in
            // bin/Debug/net48 gives Debug, so the stub must be built in the same configuration.
            string configuration = Path.GetFileName(Path.GetDirectoryName(testDir));
            string dll = Path.Combine(TestPaths.Root, "stubs", "ServiceStub", "bin", configuration, "net10.0", "ServiceStub.dll");
            process = new Process { StartInfo = new ProcessStartInfo("dotnet", "\"" + dll + "\" --urls " + Settings.Default.ApiURI) { UseShellExecute = false, RedirectStandardOutput = true } };
            // Output arrives on another thread, so every access to output is locked.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            TakeLine("ServiceStub listening on ");
        }

        /// <summary>
        /// Waits for the first line not yet taken that starts with prefix, and takes it.
        /// </summary>
        public string TakeLine(string prefix)
        {
            // 300 tries of 100 ms each give about 30 seconds before the timeout.
            for (int i = 0; i < 300; i++)
            {
                lock (output)
                {
                    int index = output.FindIndex(l => l.StartsWith(prefix));
                    if (index >= 0)
                    {
                        string line = output[index];
                        // Removing the taken line means a later call with the same prefix waits
                        // for a new line, such as the next code.
                        output.RemoveAt(index);
                        return line;
                    }
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("ServiceStub printed no line starting with " + prefix);
        }

        public void Dispose()
        {
            // Kill stops the stub at once, so the codes and tokens it held are gone.
            process.Kill();
            process.WaitForExit();
        }
    }
}
