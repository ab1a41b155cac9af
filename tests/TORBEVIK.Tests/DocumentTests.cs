/*
 * Exercises the main window's document features through the Ui helper. Each test runs inside a
 * live MainForm, picks tree nodes by their visible text, drives buttons, menus and message boxes,
 * and checks results both in controls and in the Publications.mdb database. Imported text files
 * become editable publications, and their nodes read as the title followed by its first six
 * letters. Documents that were not imported stay read-only. The database file persists between
 * tests in a run, so a test that changes a stored setting, such as a saved font, puts it back
 * before it ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace TORBEVIK.Tests
{
    public class DocumentTests
    {
        [Fact]
        public void TreeListsPublicationsSectionsAndChapters()
        {
            Ui.Run(f =>
            {
                TreeView tv = Ui.Get<TreeView>(f, "tvDocs");
                // Root texts are trimmed before comparing, as Ui.Select also does, so padding
                // around publication names does not matter.
                TreeNode kjv = tv.Nodes.Cast<TreeNode>().First(n => n.Text.Trim() == "King James Bible (KJV)");
                Assert.Equal("Genesis", kjv.Nodes[0].Text);
                Assert.Equal(new[] { "Chapter 1", "Chapter 2" }, kjv.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                // A chapter node carries a key in its Tag; only its shape is checked: CY-, digits,
                // a tilde, digits.
                Assert.Matches("^CY-\\d+~\\d+$", kjv.Nodes[0].Nodes[1].Tag.ToString());
                Assert.Contains(tv.Nodes.Cast<TreeNode>(), n => n.Text.Trim() == "Bible Words (BW)");
                // No Progress window may still be visible once the tree has been filled.
                Assert.Null(Ui.Open("Progress"));
            });
        }

        [Fact]
        public void ChapterIsShownInTheFontsOfItsType()
        {
            Ui.Run(f =>
            {
                // The verse-number colour is set before the chapter is shown, so the text must
                // read it when it is displayed.
                f.pgm.VerseNoFontColor = Color.Red;
                Ui.Select(f, "King James Bible (KJV)", "Genesis", "Chapter 1");
                RichTextBox rt = Ui.Get<RichTextBox>(f, "rtText");
                Assert.StartsWith("1 In the beginning God created", rt.Text);
                // IndexOf("\n2 ") + 1 lands on the verse number 2 at the start of the second line,
                // and one character is selected to read its colour.
                rt.Select(rt.Text.IndexOf("\n2 ") + 1, 1);
                Assert.Equal(Color.Red.ToArgb(), rt.SelectionColor.ToArgb());
                // In Bible Words a headword such as Amen is bold while ordinary text such as truly
                // is not, showing that fonts follow the publication's type.
                Ui.Select(f, "Bible Words (BW)", "A to S");
                rt.Select(rt.Text.IndexOf("Amen"), 4);
                Assert.True(rt.SelectionFont.Bold);
                rt.Select(rt.Text.IndexOf("truly"), 5);
                Assert.False(rt.SelectionFont.Bold);
            });
        }

        /// <summary>
        /// Each row gives a scope, a search text and the chapter expected to be selected after
        /// Find, or null when nothing should be found. SEVENTH against This Document shows that the
        /// search ignores case and can move on to Chapter 2. An empty search text counts as not
        /// found.
        /// </summary>
        [Theory]
        [InlineData("This Chapter", "seventh", null)]
        [InlineData("This Document", "SEVENTH", "Chapter 2")]
        [InlineData("All Bibles", "Selah", null)]
        [InlineData("All Documents", "Selah", "A to S")]
        [InlineData("All Documents", "", null)]
        public void SearchFindsTheNextHitInItsScope(string scope, string text, string chapter)
        {
            Ui.Run(f =>
            {
                // Every case starts from Genesis chapter 1, so the next hit is measured from the
                // same place.
                Ui.Select(f, "King James Bible (KJV)", "Genesis", "Chapter 1");
                Ui.Get<ComboBox>(f, "cboSearchIn").SelectedItem = scope;
                Ui.Get<TextBox>(f, "txtSearch").Text = text;
                Ui.Click(f, Ui.Get<Button>(f, "btnFind"));
                TreeView tv = Ui.Get<TreeView>(f, "tvDocs");
                // On a miss the selection must stay on Chapter 1, and the status names the scope,
                // as in "was not found in All Bibles".
                if (chapter == null)
                {
                    Assert.Equal("Chapter 1", tv.SelectedNode.Text);
                    Assert.Contains("was not found in " + scope, f.pgm.StatusLabel.Text);
                }
                else
                {
                    Assert.Equal(chapter, tv.SelectedNode.Text);
                    // Both sides are upper-cased because the selected hit keeps the document's own
                    // casing.
                    Assert.Equal(text.ToUpper(), Ui.Get<RichTextBox>(f, "rtText").SelectedText.ToUpper());
                }
            });
        }

        [Fact]
        public void ImportedTextBecomesAnEditableDocument()
        {
            Ui.Run(f =>
            {
                RichTextBox rt = Ui.Import(f, "Proverbs3", "Trust in the LORD with all thine heart.\nIn all thy ways acknowledge him.");
                Assert.Equal("Trust in the LORD with all thine heart.\nIn all thy ways acknowledge him.", rt.Text);
                // An import is stored with Type 5; Db returns SQLite integers as long, hence 5L.
                Assert.Equal(5L, Ui.Db("Select [Type] from Publications Where Title = ?", "Proverbs3"));
                ComboBox searchIn = Ui.Get<ComboBox>(f, "cboSearchIn");
                // The This Section scope must find the word inside the imported chapter and select
                // exactly that word.
                searchIn.SelectedItem = "This Section";
                Ui.Get<TextBox>(f, "txtSearch").Text = "ways";
                Ui.Click(f, Ui.Get<Button>(f, "btnFind"));
                Assert.Equal("ways", rt.SelectedText);

                // The same title again: the text goes to the new publication.
                File.WriteAllText(Path.Combine(Path.GetTempPath(), "Proverbs3.txt"), "Lean not unto thine own understanding.");
                f.ImportFile(Path.Combine(Path.GetTempPath(), "Proverbs3.txt"));
                // Several rows may now share the title, and Max(PublicationID) picks the latest of
                // them.
                Assert.Equal("Lean not unto thine own understanding.", Ui.Db("Select [Text] from PubText Where PublicationID = (Select Max(PublicationID) from Publications Where Title = ?)", "Proverbs3"));

                // Other files go through ExtractText, whose C\C.Exe is not here.
                f.ImportFile(Path.Combine(Ui.Dir, "Publications.sql"));
                // The failure is reported in the status bar rather than thrown, so the test can go
                // on.
                Assert.StartsWith("Could not read the text of", f.pgm.StatusLabel.Text);
            });
        }

        [Fact]
        public void EditingAnImportedDocumentIsSavedAndAChapterBreakSplitsIt()
        {
            Ui.Run(f =>
            {
                // Edit6 has fewer than seven letters, so its node reads "Edit6 (Edit6)".
                RichTextBox rt = Ui.Import(f, "Edit6", "First line's.\nSecond line's.");
                Assert.Equal("First line's.\nSecond line's.", Ui.Text("Edit6"));
                KeyPressEventArgs key = new KeyPressEventArgs('x');
                // Handled stays false, so the key reaches the box and the imported text can be
                // typed into.
                Ui.Call(f, "rtText_KeyPress", rt, key);
                Assert.False(key.Handled);

                // At offset 5, right after "First", the command stores two newlines, giving
                // "First\n\n line's.". The next step selects those two characters from offset 5
                // and deletes them, which restores the original.
                Ui.TextMenu(f, 5, 0, "Insert Return at Cursor");
                Assert.Equal("First\n\n line's.\nSecond line's.", Ui.Text("Edit6"));
                Ui.TextMenu(f, 5, 2, "Delete Highlighted Return(s)");
                Assert.Equal("First line's.\nSecond line's.", Ui.Text("Edit6"));

                List<string> asked = new List<string>();
                // The chapter break asks for confirmation; the queued message step answers Yes and
                // records the question.
                Ui.TextMenu(f, rt.Text.IndexOf("Second"), 0, "Insert Chapter Break", Ui.Message(asked, DialogResult.Yes));
                // The menu and the message are answered from timers, so the test polls until the
                // question was seen and the Chapter 2 row exists.
                Assert.True(Ui.Wait(() => asked.Count == 1 && Ui.Text("Edit6", "Chapter 2") != null));
                // Chapter 1 keeps the text before the cursor including its newline, and the rest
                // becomes Chapter 2.
                Assert.Equal("First line's.\n", Ui.Text("Edit6"));
                Assert.Equal("Second line's.", Ui.Text("Edit6", "Chapter 2"));
                // The new chapter must also appear in the tree; Select throws if it does not.
                Ui.Select(f, "Edit6 (Edit6)", "Chapter 2");

                // Documents that were not imported stay read-only.
                Ui.Select(f, "Bible Words (BW)", "A to S");
                // The same args object is reused; Handled switching to true shows that the
                // read-only document swallows the key.
                Ui.Call(f, "rtText_KeyPress", rt, key);
                Assert.True(key.Handled);
            });
        }

        [Fact]
        public void PrintWritesTheChapterOverAsManyPagesAsItNeeds()
        {
            Ui.Run(f =>
            {
                // The PDF lands in a PDF folder under the user profile; files already there are
                // noted so that only a new one counts.
                string pdfs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
                Directory.CreateDirectory(pdfs);
                string[] before = Directory.GetFiles(pdfs);
                // 150 numbered lines are more than one page holds.
                string text = string.Join("\n", Enumerable.Range(1, 150).Select(i => i + " Line of the long chapter to print."));
                Ui.Import(f, "Print19", text);
                Ui.Click(f, Ui.Get<Button>(f, "btnPrint"));
                Assert.StartsWith("Printed", f.pgm.StatusLabel.Text);
                string pdf = null;
                // The test waits up to 60 seconds for the new file, then up to 30 for the %%EOF
                // trailer, so the file is complete before it is parsed.
                Assert.True(Ui.Wait(() => (pdf = Directory.GetFiles(pdfs).Except(before).FirstOrDefault()) != null, 60));
                Ui.Wait(() => File.ReadAllText(pdf).Contains("%%EOF"), 30);
                // The first /Count entry in the PDF is read as the page count.
                int pages = int.Parse(Regex.Match(File.ReadAllText(pdf), "/Count (\\d+)").Groups[1].Value);
                Assert.True(pages >= 2, pages + " pages");
            });
        }

        [Fact]
        public void FontIsSavedAndUsedAgainAfterARestart()
        {
            Ui.Run(f =>
            {
                // Slot 10 is stored as one comma-separated string: family, size, colour as
                // #RRGGBB, B for bold, then a trailing field.
                f.SaveFont(10, new Font("DejaVu Sans", 11, FontStyle.Bold), Color.Red);
                Assert.Equal("DejaVu Sans,11,#FF0000,B, ", Ui.Db("Select Font10 from System"));
                // A new Contents reads the saved settings as a restart would, and slot 10 comes
                // back as VerseNoFont.
                Contents restarted = new Contents();
                Assert.Equal("DejaVu Sans", restarted.VerseNoFont.FontFamily.Name);
                Assert.True(restarted.VerseNoFont.Bold);
                Assert.Equal(Color.Red.ToArgb(), restarted.VerseNoFontColor.ToArgb());
                Ui.Select(f, "King James Bible (KJV)", "Genesis", "Chapter 2");
                RichTextBox rt = Ui.Get<RichTextBox>(f, "rtText");
                // The verse number of Genesis 2 must use the saved family and colour.
                rt.Select(rt.Text.IndexOf("\n2 ") + 1, 1);
                Assert.Equal("DejaVu Sans", rt.SelectionFont.FontFamily.Name);
                Assert.Equal(Color.Red.ToArgb(), rt.SelectionColor.ToArgb());
                // Restores slot 10 because the database outlives this test.
                f.SaveFont(10, new Font("DejaVu Sans", 10), Color.Black);
            });
        }
    }
}
