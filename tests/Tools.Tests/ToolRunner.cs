/*
 * Shared launcher for the tool tests. It builds a mono command line for an exe found beside the
 * test binaries, can override HOME, and returns the exit code together with stdout followed by
 * stderr. NewTempDir gives each caller a folder of its own.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tools.Tests
{
    // Starts one of the console tools under Mono, as a user does, and collects what it printed.
    internal static class ToolRunner
    {
        public static int Run(string sExe, string sArgs, string sHome, string sWorkDir, out string sOutput)
        {
            // Only the exe path is quoted; sArgs is appended as given, so callers must quote
            // arguments that contain spaces.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sExe) + "\" " + sArgs)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = sWorkDir ?? Path.GetTempPath()
            };
            if (sHome != null) psi.EnvironmentVariables["HOME"] = sHome;
            // MONO_IOMAP=all makes Mono map Windows-style paths, such as backslashes and differing
            // case, to the files on disk.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                // stderr is read in the background while stdout is read here, so neither pipe can
                // fill and stall the child.
                var err = p.StandardError.ReadToEndAsync();
                sOutput = p.StandardOutput.ReadToEnd() + err.Result;
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public static string NewTempDir()
        {
            // The "N" format gives 32 hex digits without dashes, so names don't collide between
            // runs.
            string s = Path.Combine(Path.GetTempPath(), "tools-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(s);
            return s;
        }
    }
}
