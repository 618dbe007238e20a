/*
 * Exercises the MPPMove program through a Tool fixture: each test builds a sample export, runs the
 * program with export, job, step, marshal and target arguments, then checks the files on disk and
 * the log entries the fixture collects. The success paths expect the export folder to end up under
 * the target as a folder of the same name, with the source gone and no log entries. The failure
 * path expects one error entry per bad run and no files moved.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class MPPMoveTests
    {
        /// <summary>
        /// Shared success check: the export's two sample files must sit under target/data with
        /// their contents intact, the source folder must be gone, and a clean run must leave no log
        /// entries.
        /// </summary>
        private static void AssertMoved(Tool tool, string target)
        {
            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "data", "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "data", "sub", "b.txt")));
            Assert.False(Directory.Exists(Path.Combine(tool.Dir, "exp", "data")));
            Assert.Empty(tool.Entries());
        }

        [Fact]
        public void MovesOnOneDrive()
        {
            using (var tool = new Tool())
            {
                string export = tool.MakeExport();
                string target = Directory.CreateDirectory(Path.Combine(tool.Dir, "t")).FullName;

                tool.Run("MPPMove", export, "job", "step", "marshal", target);

                AssertMoved(tool, target);
            }
        }

        [Fact]
        public void CopiesAcrossDrivesIntoAFolderOfTheExportsName()
        {
            using (var tool = new Tool())
            {
                tool.MakeExport();
                string target = Directory.CreateDirectory(Path.Combine(tool.Dir, "t")).FullName;

                // A relative export path has no root, so it counts as another drive.
                tool.Run("MPPMove", "exp/data", "job", "step", "marshal", target);

                AssertMoved(tool, target);
            }
        }

        [Fact]
        public void LogsEachRefusalAndFailureAndMovesNothing()
        {
            using (var tool = new Tool())
            {
                string export = tool.MakeExport();
                string target = Directory.CreateDirectory(Path.Combine(tool.Dir, "t")).FullName;
                Directory.CreateDirectory(Path.Combine(target, "data"));
                string missing = Path.Combine(tool.Dir, "missing");

                // Only four program arguments, with no target, which the program refuses by
                // reporting that argument count.
                tool.Run("MPPMove", export, "job", "step", "marshal");
                tool.Run("MPPMove", "", "job", "step", "marshal", target);
                tool.Run("MPPMove", missing, "job", "step", "marshal", target);
                tool.Run("MPPMove", export, "job", "step", "marshal", "");
                tool.Run("MPPMove", export, "job", "step", "marshal", missing);
                // The destination already exists.
                tool.Run("MPPMove", export, "job", "step", "marshal", target);

                string[] entries = tool.Entries();
                // Six runs give six entries in run order; the last one, for the existing
                // destination, is only counted and its text is not matched.
                Assert.Equal(6, entries.Length);
                Assert.All(entries, e => Assert.Contains("EntryType: 1\nSource: MPPMove", e));
                Assert.Contains("Invalid argumens, args.Length = 4.", entries[0]);
                Assert.Contains("No export directory was specified.", entries[1]);
                Assert.Contains("The export directory \"" + missing + "\" does not exist.", entries[2]);
                Assert.Contains("No target directory was specified.", entries[3]);
                Assert.Contains("The target directory \"" + missing + "\" does not exist.", entries[4]);
                // None of the runs moved the export, so its nested file is still in place and the
                // pre-created destination stays empty.
                Assert.True(File.Exists(Path.Combine(export, "sub", "b.txt")));
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(target, "data")));
            }
        }
    }
}
