using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Runs the device stand-in (stubs/DeviceStandIn, copied next to the tests) on a loopback
    /// address until disposed: starts it, waits until it listens, and ends its input to stop it.
    /// </summary>
    public class StandIn : IDisposable
    {
        private readonly Process mProcess;

        public StandIn(string Address, string Options)
        {
            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(StandIn).Assembly.CodeBase).LocalPath), "DeviceStandIn.exe");
            mProcess = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --address " + Address + " " + Options)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            var started = mProcess.StandardOutput.ReadLineAsync();
            if (!started.Wait(20000) || started.Result != "Listening on " + Address)
            {
                Dispose();
                throw new InvalidOperationException("The device stand-in did not start on " + Address);
            }
        }

        public void Dispose()
        {
            mProcess.StandardInput.Close();
            if (!mProcess.WaitForExit(5000))
            {
                mProcess.Kill();
            }
        }
    }
}
