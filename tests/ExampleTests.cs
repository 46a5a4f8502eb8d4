/*
 * Runs the example host as a separate mono process on the shipped world file. It types a command
 * and quit on the host's standard input, then checks its output and the settings file it leaves
 * behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ACPlus.Tests
{
    /// <summary>
    /// The start: the example host runs the plugin on the shipped world file.
    /// </summary>
    public class ExampleTests
    {
        [Fact]
        public void ExampleHostLoadsPluginRunsTypedLinesAndLogsOff()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder to the folder that holds the solution, to find
            // the example world file.
            while (!File.Exists(Path.Combine(root, "ACPlus.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            ProcessStartInfo start = new ProcessStartInfo("mono", "Example.exe \"" + Path.Combine(root, "example", "world.xml") + "\"")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // Points the host's settings at the test settings folder, where the saved character
            // file is then looked for.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Game.Settings;
            // HTTP requests that honour http_proxy go to a port on the local machine instead of
            // out.
            start.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:9/";
            using (Process host = Process.Start(start))
            {
                host.StandardInput.WriteLine("/ac+ nosuch");
                host.StandardInput.WriteLine("quit");
                // Closing input ends the host's reading. Reading all output before waiting keeps a
                // full pipe from stalling the child.
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                Assert.True(host.WaitForExit(30000));

                Assert.Contains("chat 5 AC+ ", output);
                Assert.Contains("chat 0 <AC+> Unknown command.", output);
                Assert.True(File.Exists(Path.Combine(Game.Settings, "ACPlus", "Example-Aerin.xml")));
            }
        }
    }
}
