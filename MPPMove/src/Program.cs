using System;
using System.IO;

namespace MPPMove
{
    class Program
    {
        public const string sSource = "MPPMove";
        public const string sLog = "Application";

        private static void LogEvents(System.Diagnostics.EventLogEntryType logType, string message)
        {
            try
            {
                // Creating an event source needs administrator rights; any failure here only drops
                // the message.
                if (!System.Diagnostics.EventLog.SourceExists(sSource))
                {
                    System.Diagnostics.EventLog.CreateEventSource(sSource, sLog);
                }

                System.Diagnostics.EventLog.WriteEntry(sSource, message, logType);
            }
            catch (Exception)
            {
                // caused by access security issue.  ok to ignore
            }
        }

        public static void CopyAll(DirectoryInfo sourceDirectory, DirectoryInfo targetDirectory)
        {
            foreach (FileInfo file in sourceDirectory.GetFiles())
            {
                // File.Copy without overwrite throws if the target already holds a file of that
                // name, so rerunning into a filled target stops the whole run.
                File.Copy(file.FullName, targetDirectory + "\\" + file.Name);
            }
            foreach (DirectoryInfo directory in sourceDirectory.GetDirectories())
            {
                DirectoryInfo nextTargetDirectory = targetDirectory.CreateSubdirectory(directory.Name);
                CopyAll(directory, nextTargetDirectory);
            }
        }

        static void Main(string[] args)
        {
            try
            {
                // Exactly five arguments are required, although only the first and last are used.
                if (args.Length != 5)
                {
                    LogEvents(System.Diagnostics.EventLogEntryType.Error, "Invalid argumens, args.Length = " + args.Length + ". Expected arguments: <export directory>, <job name>, <step name>, <marshal structure>, <target directory>.");
                    return;
                }

                // Parse the arguments into variables 
                string exportDirectory = args[0];
                string jobName = args[1];
                string stepName = args[2];
                string marshalStructure = args[3];
                string targetDirectory = args[4];

                if (string.IsNullOrEmpty(exportDirectory))
                {
                    LogEvents(System.Diagnostics.EventLogEntryType.Error, "No export directory was specified.");
                    return;
                }

                if (!Directory.Exists(exportDirectory))
                {
                    LogEvents(System.Diagnostics.EventLogEntryType.Error, "The export directory \"" + exportDirectory + "\" does not exist.");
                    return;
                }

                if (string.IsNullOrEmpty(targetDirectory))
                {
                    LogEvents(System.Diagnostics.EventLogEntryType.Error, "No target directory was specified.");
                    return;
                }

                if (!Directory.Exists(targetDirectory))
                {
                    LogEvents(System.Diagnostics.EventLogEntryType.Error, "The target directory \"" + targetDirectory + "\" does not exist.");
                    return;
                }

                // Roots compare case-insensitively, so "c:\" and "C:\" count as the same drive.
                if (String.Compare(Path.GetPathRoot(exportDirectory), Path.GetPathRoot(targetDirectory), true) == 0)
                {
                    // we are copying to the same root drive (say to other directories); we can just move the directory
                    Directory.Move(exportDirectory, targetDirectory.Replace("/", "\\").TrimEnd(new char[] { '\\' }) + "\\" + Path.GetFileName(exportDirectory.TrimEnd(new char[] { '\\', '/' })));
                }
                else
                {
                    // we are crossing physical drives (i.e. tt to sds) where we cannot move; therefore, we need to copy and delete the source directory
                    CopyAll(new DirectoryInfo(exportDirectory), new DirectoryInfo(targetDirectory).CreateSubdirectory(Path.GetFileName(exportDirectory.TrimEnd(new char[] { '\\', '/' }))));

                    // The source is removed only after CopyAll returns, so a failed copy leaves it
                    // in place. As in the move branch, the export folder's contents land in a
                    // subfolder of the target named after it.
                    Directory.Delete(exportDirectory, true);
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, not the stack trace.
                LogEvents(System.Diagnostics.EventLogEntryType.Error, e.Message);
            }
        }
    }
}
