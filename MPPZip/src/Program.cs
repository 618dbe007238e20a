/*
 * Zips an export directory into a .zip archive beside it, optionally with a password. It can then
 * move the archive to a target directory and delete the export. Main takes four positional
 * arguments and reads optional flags from the fifth argument onward through GetCommandValue and
 * HasCommand. Problems are written to the Windows Application event log through LogEvents rather
 * than signalled by an exit code, because Main catches every exception.
 */
using System;

using System.IO;

using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;

namespace MPPZip
{
    class Program
    {
        /// <summary>
        /// Event source that LogEvents writes under; when it is missing, it is registered in the
        /// log named by sLog.
        /// </summary>
        public const string sSource = "MPPZip";
        public const string sLog = "Application";

        /// <summary>
        /// Flags are matched case-insensitively against the space-separated words of each optional
        /// argument, so "-P" also counts as the password flag.
        /// </summary>
        public class Commands
        {
            public const string ZipPassword = "-p";
            public const string DeleteExport = "-d";
            public const string TargetDirectory = "-t";
        }

        /// <summary>
        /// Creates the event source on first use, then writes the entry. Any exception from the
        /// check, the creation or the write is discarded, so logging never throws into the caller,
        /// including Main's catch block.
        /// </summary>
        private static void LogEvents(EventLogEntryType logType, string message)
        {
            try
            {
                if (!EventLog.SourceExists(sSource))
                {
                    EventLog.CreateEventSource(sSource, sLog);
                }

                EventLog.WriteEntry(sSource, message, logType);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Returns the trimmed text after the flag, taken from the same argument. For example, the
        /// argument "-t D:\archive" gives "D:\archive". A flag passed alone as "-t", with its value
        /// in the next argument, gives an empty string, because following arguments are not read.
        /// Null means no argument holds the flag.
        /// </summary>
        private static string GetCommandValue(string[] args, string command)
        {
            if (args.Length >= 5)
            {
                // Indices 0 to 3 hold the positional arguments, so only later ones are scanned,
                // and the first matching argument wins.
                for (int i = 4; i < args.Length; i++)
                {
                    string sArg = args[i];

                    if (!string.IsNullOrEmpty(sArg))
                    {
                        string[] sCmds = sArg.Split(' ');
                        foreach (string each in sCmds)
                        {
                            if (string.Compare(each, command, true) == 0)
                            {
                                return sArg.Substring(sArg.IndexOf(each, StringComparison.Ordinal) + each.Length).Trim();
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same scan as GetCommandValue but only reports whether the flag is present, so
        /// "-d" works with or without text after it.
        /// </summary>
        private static bool HasCommand(string[] args, string command)
        {
            if (args.Length >= 5)
            {
                for (int i = 4; i < args.Length; i++)
                {
                    string sArg = args[i];

                    if (!string.IsNullOrEmpty(sArg))
                    {
                        string[] sCmds = sArg.Split(' ');

                        foreach (string each in sCmds)
                        {
                            if (string.Compare(each, command, true) == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        private static string GetPassword(string[] args)
        {
            string sPassword = GetCommandValue(args, Commands.ZipPassword);

            // Collapses an empty value to null, which FastZip takes as no password.
            if (string.IsNullOrEmpty(sPassword))
                return null;

            return sPassword;
        }

        static void Main(string[] args)
        {
            try
            {
                // With fewer than four arguments the program only logs an error; nothing is zipped
                // and the process ends normally.
                if (args.Length < 4)
                {
                    LogEvents(EventLogEntryType.Error, "Invalid argumens, args.Length = " + args.Length.ToString() + ". args.Length >= 4 expected (<export directory>, <job name>, <step name>, <marshal structure> + optional arguments).");
                }
                else
                {
                    string sDirectory = args[0];
                    string sJobName = args[1];
                    string sStepName = args[2];
                    string sMarshalStructure = args[3];
                    string sTargetDirectory = GetCommandValue(args, Commands.TargetDirectory);

                    #region verify directories

                    // The export directory is checked before the target, and either failure stops
                    // the run before any file is written.
                    if (!Directory.Exists(sDirectory))
                    {
                        LogEvents(EventLogEntryType.Error, "The export directory \"" + sDirectory + "\" does not exist.");
                    }
                    else if (!string.IsNullOrEmpty(sTargetDirectory) && !Directory.Exists(sTargetDirectory))
                    {
                        LogEvents(EventLogEntryType.Error, "The target directory \"" + sTargetDirectory + "\" does not exist.");
                    }
                    else
                    {
                        #endregion

                        #region zip export

                        DirectoryInfo dirInfo = new System.IO.DirectoryInfo(sDirectory);

                        // The zip goes next to the export directory, e.g. C:\exp\data gives
                        // C:\exp\data.zip. This keeps it out of the folder being zipped and lets
                        // it survive deleting the export. A trailing separator is trimmed first, so
                        // C:\exp\data\ gives the same.
                        string sZipFullName = Path.GetDirectoryName(dirInfo.FullName.TrimEnd('\\', '/')) + "\\" + dirInfo.Name + ".zip";
                        string sZipFileName = dirInfo.Name + ".zip";

                        #region create export zip

                        FastZip fz = new FastZip();

                        fz.Password = GetPassword(args);

                        // Passing true includes subdirectories, and the null filter applies no
                        // file-name filter.
                        fz.CreateZip(sZipFullName, sDirectory, true, null);

                        #endregion

                        #region move zip to target if needed

                        if (!string.IsNullOrEmpty(sTargetDirectory))
                        {
                            // Separators are normalised before the file name is appended, e.g.
                            // "D:/archive/" with export "data" gives "D:\archive\data.zip".
                            string sTarget = sTargetDirectory.Replace("/", @"\").TrimEnd('\\') + "\\" + sZipFileName;

                            // Roots are compared case-insensitively, so "c:\" and "C:\" count as
                            // the same drive.
                            if (string.Compare(Path.GetPathRoot(sTargetDirectory), Path.GetPathRoot(sDirectory), true) == 0) // do move if same root
                            {
                                // An older archive at the target is removed first, because
                                // File.Move does not overwrite an existing file.
                                if (File.Exists(sTarget))
                                {
                                    File.Delete(sTarget);
                                }

                                File.Move(sZipFullName, sTarget);
                            }
                            else // copy and delete if on different drives
                            {
                                // The overwrite flag replaces an older archive, as the move
                                // branch does.
                                File.Copy(sZipFullName, sTarget, true);
                                File.Delete(sZipFullName);
                            }
                        }

                        #endregion

                        #endregion

                        #region delete export

                        // Runs only after the archive has been created and placed, so an exception
                        // in those steps leaves the export in place; the recursive delete removes
                        // all its contents.
                        if (HasCommand(args, Commands.DeleteExport))
                        {
                            Directory.Delete(sDirectory, true);
                        }

                        #endregion

                    }
                }
            }
            catch (System.Exception ex)
            {
                // Only the message is logged. Steps that already finished, such as a written
                // archive, are not undone.
                LogEvents(EventLogEntryType.Error, ex.Message);
            }
        }
    }
}
