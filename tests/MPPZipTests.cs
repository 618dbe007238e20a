/*
 * Exercises the MPPZip program through the Tool fixture, which runs it with export, job, step and
 * marshal arguments followed by option tokens such as -p, -t and -d. Each test builds the sample
 * export, runs the program one or more times and opens the result with SharpZipLib to check that
 * the archive holds the export's two files under paths relative to the export folder. Later runs
 * in a test write over the archive a previous run left, so each check reflects the most recent
 * run. Failures are checked through the fixture's log entries and by the state left on disk.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Tests
{
    public class MPPZipTests
    {
        // Opens the archive and checks that it holds the export's files, encrypted when a password
        // is given.
        private static void AssertZip(string zip, string password = null, string text = "a")
        {
            // A null Password opens the archive without decryption, so the unencrypted case relies
            // on the default.
            using (var file = new ZipFile(zip) { Password = password })
            {
                // Exactly two entries, the two sample files, so the archive holds no separate
                // entries for folders.
                Assert.Equal(2, file.Count);
                Assert.Equal(password != null, file.GetEntry("a.txt").IsCrypted);
                using (var reader = new StreamReader(file.GetInputStream(file.GetEntry("a.txt"))))
                {
                    Assert.Equal(text, reader.ReadToEnd());
                }
                using (var reader = new StreamReader(file.GetInputStream(file.GetEntry("sub/b.txt"))))
                {
                    Assert.Equal("b", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void ZipsTheExportBesideIt()
        {
            using (var tool = new Tool())
            {
                string export = tool.MakeExport();

                tool.Run("MPPZip", export, "job", "step", "marshal");

                AssertZip(export + ".zip");
                Assert.True(Directory.Exists(export));

                // A trailing separator still puts the archive beside the export, not inside it.
                File.Delete(export + ".zip");
                tool.Run("MPPZip", export + "/", "job", "step", "marshal");

                AssertZip(export + ".zip");
                Assert.Empty(tool.Entries());
            }
        }

        [Fact]
        public void ProtectsTheArchiveWithThePasswordAndAnEmptyOneWithNone()
        {
            using (var tool = new Tool())
            {
                string export = tool.MakeExport();

                // The option and its value arrive as one argument token, separated by a space.
                tool.Run("MPPZip", export, "job", "step", "marshal", "-p top-pass");

                AssertZip(export + ".zip", "top-pass");

                // A bare -p gives no password, and this run replaces the encrypted archive left by
                // the previous one.
                tool.Run("MPPZip", export, "job", "step", "marshal", "-p");

                AssertZip(export + ".zip");
                Assert.Empty(tool.Entries());
            }
        }

        [Fact]
        public void ReplacesAnOlderArchiveInTheTargetOnOneDriveAndAcross()
        {
            using (var tool = new Tool())
            {
                string export = tool.MakeExport("one");
                string target = Directory.CreateDirectory(Path.Combine(tool.Dir, "my-tests")).FullName;
                File.WriteAllText(Path.Combine(target, "data.zip"), "older");

                // Option tokens compare ignoring case.
                tool.Run("MPPZip", export, "job", "step", "marshal", "-T " + target);

                AssertZip(Path.Combine(target, "data.zip"), text: "one");
                // With a target given, no archive is written beside the export.
                Assert.False(File.Exists(export + ".zip"));

                // Changing a.txt lets the second check prove the archive was rebuilt rather than
                // left from the first run; the trailing separator on the target is accepted.
                File.WriteAllText(Path.Combine(export, "a.txt"), "two");

                // A relative export path has no root, so it counts as another drive.
                tool.Run("MPPZip", "exp/data", "job", "step", "marshal", "-t " + target + "/");

                AssertZip(Path.Combine(target, "data.zip"), text: "two");
                Assert.False(File.Exists(export + ".zip"));
                Assert.True(Directory.Exists(export));
                Assert.Empty(tool.Entries());
            }
        }

        [Fact]
        public void DeletesTheExportAfterZipping()
        {
            using (var tool = new Tool())
            {
                string export = tool.MakeExport();

                tool.Run("MPPZip", export, "job", "step", "marshal", "-d");

                AssertZip(export + ".zip");
                Assert.False(Directory.Exists(export));
                Assert.Empty(tool.Entries());
            }
        }

        [Fact]
        public void LogsEachRefusalAndFailureAndZipsNothing()
        {
            using (var tool = new Tool())
            {
                string export = tool.MakeExport();
                string missing = Path.Combine(tool.Dir, "missing");

                tool.Run("MPPZip", export, "job", "step");
                // A missing export with -d is refused before anything is zipped or deleted.
                tool.Run("MPPZip", missing, "job", "step", "marshal", "-d");
                tool.Run("MPPZip", export, "job", "step", "marshal", "-t " + missing, "-d");
                // A folder stands where the archive would be written.
                Directory.CreateDirectory(export + ".zip");
                // Writing the archive fails here, so -d must not delete the export; this failure
                // is logged as the fourth entry, whose text is not matched.
                tool.Run("MPPZip", export, "job", "step", "marshal", "-d");

                string[] entries = tool.Entries();
                Assert.Equal(4, entries.Length);
                Assert.All(entries, e => Assert.Contains("EntryType: 1\nSource: MPPZip", e));
                Assert.Contains("Invalid argumens, args.Length = 3.", entries[0]);
                Assert.Contains("The export directory \"" + missing + "\" does not exist.", entries[1]);
                Assert.Contains("The target directory \"" + missing + "\" does not exist.", entries[2]);
                Assert.True(File.Exists(Path.Combine(export, "sub", "b.txt")));
                Assert.Empty(Directory.GetFileSystemEntries(export + ".zip"));
                // The exp folder holds only the export and the blocking folder, so none of the
                // failed runs left an archive or other file beside the export.
                Assert.Equal(2, Directory.GetFileSystemEntries(Path.Combine(tool.Dir, "exp")).Length);
            }
        }
    }
}
