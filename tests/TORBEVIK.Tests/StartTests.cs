/*
 * Covers start-up and message handling: creating the database when it is missing, counting runs,
 * showing coded messages once, and logging caught database errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace TORBEVIK.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartMakesTheDatabaseAndCountsEachRunUnregistered()
        {
            // Deleting the file before the window starts makes the program build it again; later
            // tests in the process then use this new database.
            File.Delete(Path.Combine(Ui.Dir, "Publications.mdb"));
            Ui.Run(f =>
            {
                Assert.True(File.Exists(Path.Combine(Ui.Dir, "Publications.mdb")));
                Assert.Equal(1L, Ui.Db("Select NumberOfRuns from System"));
                Assert.False(f.pgm.IsRegistered);
            });
            // A second window in the same process increments the count.
            Ui.Run(f => Assert.Equal(2L, Ui.Db("Select NumberOfRuns from System")));
        }

        [Fact]
        public void MessageWithACodeIsShownTheFirstTimeOnly()
        {
            Ui.Run(f =>
            {
                List<string> shown = new List<string>();
                // Two message steps are queued but only one box should appear; the second one
                // keeps waiting and would catch any extra box.
                Ui.Steps(Ui.Message(shown), Ui.Message(shown));
                f.pgm.ShowMsg("Select a file first.", "Tip", 77);
                f.pgm.ShowMsg("Select a file first.", "Tip", 77);
                // Code 3 is recorded without a box, as MsgsShown of a fresh Contents shows.
                f.pgm.ShowMsg("Never shown, only noted.", "Tip", 3);
                Assert.Equal(new[] { "Select a file first." }, shown);
                Assert.Contains(",77,", (string)Ui.Db("Select Messages from System"));
                Assert.Contains(",3,", new Contents().MsgsShown);
            });
        }

        [Fact]
        public void CaughtErrorIsWrittenToTheLogBesideTheProgram()
        {
            Ui.Run(f =>
            {
                // Bad SQL yields an empty string instead of an exception, and a line naming
                // GetDBValue is appended to the log in the program's folder.
                Assert.Equal("", f.pgm.getDBValue("Select Nothing from Nowhere"));
                string last = File.ReadAllLines(Path.Combine(Ui.Dir, "TORBEVIK.log")).Last();
                Assert.StartsWith("- Error: ", last);
                Assert.Contains(", GetDBValue, ", last);

                // A log that can't be written is left out; the error is still caught.
                string folder = f.pgm.appPath;
                // appPath is pointed at a folder that does not exist so that writing the log
                // fails; it is restored afterwards.
                f.pgm.appPath = Path.Combine(Ui.Dir, "missing22") + Path.DirectorySeparatorChar;
                Assert.Equal("", f.pgm.getDBValue("Select Nothing from Nowhere"));
                f.pgm.appPath = folder;
            });
        }
    }
}
