using System;
using System.Diagnostics;
using System.IO;

namespace MDT4000CommandLineUtility.Tests
{
    /// <summary>
    /// A temporary folder of stand-in units (one file per serial number) and a working folder
    /// beside it, and runs of the built mdt4000util against them, as the README starts it.
    /// </summary>
    public sealed class StandInUnits : IDisposable
    {
        public StandInUnits(params string[] serialNumbers)
        {
            WorkDir = Path.Combine(Path.GetTempPath(), "mdt4000-" + Guid.NewGuid().ToString("N"));
            UnitDir = Path.Combine(WorkDir, "units");
            Directory.CreateDirectory(UnitDir);
            foreach (string serialNumber in serialNumbers)
            {
                File.WriteAllText(UnitFile(serialNumber), "");
            }
        }

        public string WorkDir { get; }
        public string UnitDir { get; }

        public string UnitFile(string serialNumber)
        {
            return Path.Combine(UnitDir, serialNumber);
        }

        /// <summary>
        /// Runs the program to its end and returns what it printed and its exit code.
        /// </summary>
        public (string Output, int ExitCode) Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = WorkDir,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "mdt4000util.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            start.Environment["MDT4000_STANDIN_DIR"] = UnitDir;

            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (output, process.ExitCode);
            }
        }

        public void Dispose()
        {
            Directory.Delete(WorkDir, true);
        }
    }
}
