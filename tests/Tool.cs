/*
 * Runs the tool executables under mono in a fresh temp folder and reads back the event log entries
 * they write as files. A test makes a Tool, may build a sample export with MakeExport, calls Run,
 * then checks Entries; Dispose removes the folder with the export and log inside.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests
{
    // Runs a tool as its users do: mono <tool>.exe <args>, with its event log kept as files in a
    // temp folder of the test's own.
    public sealed class Tool : IDisposable
    {
        public readonly string Dir = Directory.CreateTempSubdirectory("mpp-").FullName;

        private string LogDir => Path.Combine(Dir, "log");

        public string MakeExport(string text = "a")
        {
            // The export sits one level down, so MPPZip's sibling archive lands at exp/data.zip,
            // still inside Dir.
            string export = Path.Combine(Dir, "exp", "data");
            Directory.CreateDirectory(Path.Combine(export, "sub"));
            File.WriteAllText(Path.Combine(export, "a.txt"), text);
            File.WriteAllText(Path.Combine(export, "sub", "b.txt"), "b");
            return export;
        }

        public void Run(string tool, params string[] args)
        {
            // The tests are built in tests/bin/<configuration>/net10.0/, the tools in
            // <tool>/bin/<configuration>/net48/.
            DirectoryInfo output = new DirectoryInfo(AppContext.BaseDirectory);
            // E.g. root/tests/bin/Debug/net10.0 gives root, and output.Parent.Name gives Debug.
            string root = output.Parent.Parent.Parent.Parent.FullName;
            string exe = Path.Combine(root, tool, "bin", output.Parent.Name, "net48", tool + ".exe");

            var start = new ProcessStartInfo("mono") { WorkingDirectory = Dir };
            start.ArgumentList.Add(exe);
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            start.Environment["MONO_IOMAP"] = "all";
            // Mono's local event log keeps one folder per log name, which Entries reads.
            start.Environment["MONO_EVENTLOG_TYPE"] = "local:" + LogDir;
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
            }
        }

        // Each entry's file, in the order written.
        public string[] Entries()
        {
            string application = Path.Combine(LogDir, "Application");
            if (!Directory.Exists(application))
            {
                // No Application folder means no entry was written.
                return new string[0];
            }
            // Numeric sorting keeps 10.log after 9.log.
            return Directory.GetFiles(application, "*.log")
                .OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f)))
                .Select(File.ReadAllText)
                .ToArray();
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
