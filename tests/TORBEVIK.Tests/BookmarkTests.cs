/*
 * Drives the editor's context menu to insert notes and bookmarks, then checks the stored text and
 * the Bookmarks table. The expected strings show the tag forms: a note goes in at the cursor as
 * <n, its abbreviation, >, its text and </n>, while a bookmark wraps the highlighted span in <b,
 * its abbreviation, > and </b>. Enter supplies the EnterNote dialog's entries for each insertion.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TORBEVIK.Tests
{
    public class BookmarkTests
    {
        private static Func<bool> Enter(string text, string name, string button = "btnOk")
        {
            // The button is btnOk unless given; the first test passes btnCancel to check that
            // nothing is inserted.
            return Ui.Dialog("EnterNote", d => { d.Controls["txtText"].Text = text; d.Controls["txtName"].Text = name; }, button);
        }

        [Fact]
        public void NoteIsInsertedAtTheCursorAndDeletedWithItsRow()
        {
            Ui.Run(f =>
            {
                const string text = "Blessed is the man that walketh not in the counsel of the ungodly.";
                Ui.Import(f, "Notes7", text);
                Ui.TextMenu(f, 5, 0, "Insert Note at Cursor", Enter("Left alone", "nx7", "btnCancel"));
                Assert.Equal(text, Ui.Text("Notes7"));

                Ui.TextMenu(f, 20, 0, "Insert Note at Cursor", Enter("A happy man", "nt7"));
                Assert.Equal(text.Insert(20, "<nnt7>A happy man</n>"), Ui.Text("Notes7"));
                Assert.Equal("Note", Ui.Db("Select TypeCode from Bookmarks Where Abbreviation = 'nt7'"));

                // Position 25 lies inside the note inserted at 20, which spans 20 to 41, so Delete
                // Note removes the whole tag and its Bookmarks row.
                Ui.TextMenu(f, 25, 0, "Delete Note");
                Assert.Equal(text, Ui.Text("Notes7"));
                Assert.Equal(0L, Ui.Db("Select Count(*) from Bookmarks Where Abbreviation = 'nt7'"));

                Ui.TextMenu(f, 0, 0, "Insert Note at Cursor", Enter("Opening", "ns7"));
                Assert.Equal("<nns7>Opening</n>" + text, Ui.Text("Notes7"));
                // A cursor just past the opening tag at the very start of the text must still find
                // that note.
                Ui.TextMenu(f, "<nns7>".Length, 0, "Delete Note");
                Assert.Equal(text, Ui.Text("Notes7"));
                Assert.Equal(0L, Ui.Db("Select Count(*) from Bookmarks Where Abbreviation = 'ns7'"));
            });
        }

        [Fact]
        public void BookmarksAreListedInEveryOrderAndViewAndDeletedWithTheirTags()
        {
            Ui.Run(f =>
            {
                const string text = "In the beginning was the Word, and the Word was with God.";
                RichTextBox rt = Ui.Import(f, "Marks8", text);
                Ui.TextMenu(f, 0, 16, "Bookmark Highlighted", Enter("The Word", "bw8"));
                // The closing tag is inserted first, at 16, the end of "In the beginning", so the
                // opening tag at 0 does not shift its index.
                string marked = text.Insert(16, "</b>").Insert(0, "<bbw8>");
                Assert.Equal(marked, Ui.Text("Marks8"));
                Ui.TextMenu(f, rt.Text.IndexOf("and the"), 0, "Insert Note at Cursor", Enter("With God", "nw8"));
                Assert.Equal(marked.Insert(marked.IndexOf("and the"), "<nnw8>With God</n>"), Ui.Text("Marks8"));

                ListView list = Ui.Get<ListView>(f, "lvBookmarks");
                ComboBox sort = Ui.Get<ComboBox>(f, "cboSort"), view = Ui.Get<ComboBox>(f, "cboView");
                Ui.Show(f, list);
                // Views 0 and 3 are expected to list both marks, view 1 only the bookmark and view
                // 2 only the note; each view is checked under all twelve sort orders, and the
                // abbreviations are sorted first, so only which marks appear is compared.
                string[] shown = { "bw8 nw8", "bw8", "nw8", "bw8 nw8" };
                for (int v = 0; v < 4; v++)
                {
                    view.SelectedIndex = v;
                    for (int s = 0; s < 12; s++)
                    {
                        sort.SelectedIndex = s;
                        string abbrs = string.Join(" ", list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).Where(a => a.EndsWith("w8")).OrderBy(a => a));
                        Assert.True(shown[v] == abbrs, "view " + v + ", order " + s + ": " + abbrs);
                    }
                }
                // Column 3 is expected to hold the name of the document the mark is in.
                Assert.Equal("Marks8", list.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == "bw8").SubItems[3].Text);

                view.SelectedIndex = 0;
                foreach (ListViewItem item in list.Items) { item.Selected = item.SubItems[1].Text.EndsWith("w8"); }
                Ui.Click(f, Ui.Get<Button>(f, "btnDelete"));
                Assert.Equal(text, Ui.Text("Marks8"));
                Assert.DoesNotContain(list.Items.Cast<ListViewItem>(), i => i.SubItems[1].Text.EndsWith("w8"));
                Assert.Equal(0L, Ui.Db("Select Count(*) from Bookmarks Where Abbreviation like '%w8'"));
            });
        }

        [Fact]
        public void ListenSendsTheTextWithoutTagsAndWithTheDictionaryApplied()
        {
            Ui.Run(f =>
            {
                RichTextBox rt = Ui.Import(f, "Listen9", "And God made the firmament, and divided the waters.");
                // 8 to 26 covers "made the firmament"; the listened text shows it as "made the
                // sky", so the dictionary is applied to a bookmark's text too and its tags are
                // dropped.
                Ui.TextMenu(f, 8, 18, "Bookmark Highlighted", Enter("Made", "bl9"));
                RichTextBox listen = Ui.Get<RichTextBox>(f, "txtListen");

                Ui.TextMenu(f, 0, rt.Text.Length, "Listen to Highlighted");
                Assert.Equal("And God made the sky, and divided the waters.", listen.Text);

                listen.Text = "";
                Ui.TextMenu(f, rt.Text.IndexOf("made") + 3, 0, "Listen to Bookmark");
                Assert.Equal("made the sky", listen.Text);

                listen.Text = "";
                Ui.TextMenu(f, 0, 3, "Bookmark Highlighted", Enter("And", "bs9"));
                // With a bookmark now at the very start, a cursor just past its opening tag must
                // pick it, and the last check shows the other bookmark is still found as before.
                Ui.TextMenu(f, "<bbs9>".Length, 0, "Listen to Bookmark");
                Assert.Equal("And", listen.Text);

                listen.Text = "";
                Ui.TextMenu(f, rt.Text.IndexOf("made") + 3, 0, "Listen to Bookmark");
                Assert.Equal("made the sky", listen.Text);
            });
        }
    }
}
