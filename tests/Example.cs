using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests
{
    // The example host run as a player runs it: a data folder of its own, the commands typed, what it printed.
    public sealed class Example : IDisposable
    {
        /// <summary>
        /// A fresh folder for every instance, so tests never share saves. Dispose deletes it with
        /// everything the host wrote.
        /// </summary>
        public readonly string Data = Path.Combine(Path.GetTempPath(), "multisave-" + Guid.NewGuid().ToString("N"));

        public string Saves => Path.Combine(Data, "ProperSave", "Saves");

        public string Fallback => Path.Combine(Data, "ProperSaveMultiSave");

        // Starts the host on the data folder, types the commands and gives what it printed.
        public string Run(params string[] commands)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Example.dll")}\" \"{Data}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using (Process host = Process.Start(start))
            {
                // The appended quit ends the host after the last command.
                host.StandardInput.Write(string.Join("\n", commands.Append("quit")) + "\n");
                // Input is closed before reading so the host sees its end even if it never quits.
                // All output is read before WaitForExit, so a full output pipe cannot stall both
                // processes.
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                // Any run that printed "error:" fails the test here, whatever it returns.
                Xunit.Assert.DoesNotContain("error:", output);
                return output;
            }
        }

        // What the last `show` printed.
        public static string LastShow(string output) => output.Substring(output.LastIndexOf("> show", StringComparison.Ordinal));

        /// <summary>
        /// Info files sit beside the .bin saves and share the Saves folder.
        /// </summary>
        public string[] InfoFiles() => Directory.GetFiles(Saves, "*.multisave.json");

        public void Dispose()
        {
            if (Directory.Exists(Data))
            {
                Directory.Delete(Data, true);
            }
        }
    }
}
