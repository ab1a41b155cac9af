/*
 * Serves as a shared helper for a Windows Forms reader and editor of publications kept in a Jet
 * .mdb database, where each publication is split into PubText rows grouped by section and chapter.
 * Queries go through the shared conn field, which OpenDataAdapter and Execute reopen whenever it
 * is null or not open, and most writes load rows into a DataSet and push them back through a
 * command builder. Document text carries inline markup, <nKEY>note</n> and <bKEY>text</b>, which
 * the context-menu handlers insert and remove, the Font* methods colour, and RemoveTags strips
 * before text goes to a listen box. ShowTextMenu must run before any menu handler, because it
 * stores the rich text box, tree, text ID and publication ID those handlers act on. Errors are
 * caught close to where they happen and passed to Er, which appends a line to a log file.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.IO;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Globalization;

namespace TORBEVIK
{
    public class Contents
    {
        /// <summary>
        /// Text still to be printed. printDocument1_PrintPage trims off what each page consumed, so
        /// this is empty once printing ends and must be set again, together with PrintFont, before
        /// every Print call.
        /// </summary>
        public string stringToPrint;
        public Font PrintFont;
        public int HelpContextID;
        public int NumberOfRuns;
        public bool IsRegistered;
        public bool IsProduction = true;
        public System.Drawing.Printing.PrintDocument printDocument1 = new System.Drawing.Printing.PrintDocument();
        public string appAbbreviation = "TORBEVIK";
        /// <summary>
        /// Rebuilt by LoadTree as the concatenation of '(abbreviation)' for each publication it
        /// loads, e.g. publications 'AB' and 'CD' give '(AB)(CD)'.
        /// </summary>
        public string OpenDocList = "";
        /// <summary>
        /// Read by mnuChapterBreak. When its first space is past index 3, the text after that space
        /// is parsed as the current chapter number, e.g. 'Chapter 7' gives 7, so the new row is
        /// named 'Chapter 8' with order value '7.5'.
        /// </summary>
        public string ChapName = "";
        /// <summary>
        /// Comma-wrapped list of message codes already shown, e.g. ',3,,13,'. ShowMsg(-1) loads it
        /// from the System table and ShowMsg writes it back each time a new code is added.
        /// </summary>
        public string MsgsShown = "";
        /// <summary>
        /// Filled by the constructor. Index 0 (book.ico) and 1 (book_open.ico) are the images
        /// LoadTree gives unselected and selected nodes, so the order in which icons are added
        /// matters.
        /// </summary>
        public ImageList IList = new ImageList();
        /// <summary>
        /// In RemoveTags, true cuts each note together with its text; false removes only the
        /// literal note markers.
        /// </summary>
        public bool RemoveNotes = true;
        /// <summary>
        /// The listen handlers add new text after a blank line when true and replace the listen box
        /// content when false.
        /// </summary>
        public bool AppendNewText = true;
        public string numbers = "0123456789";
        /// <summary>
        /// Folder, ending in a separator, for the database, images, log and external tools.
        /// GetConnString fills it on first use.
        /// </summary>
        public string appPath = "";
        /// <summary>
        /// The group box and text box passed to ShowTextMenu; the chapter-break handler clears and
        /// disables them.
        /// </summary>
        private GroupBox agrpbox = new GroupBox();
        private RichTextBox atxtbox = new RichTextBox();
        /// <summary>
        /// Tree passed to ShowTextMenu; the chapter-break handler rebuilds it with LoadTree.
        /// </summary>
        public TreeView selectedTV = new TreeView();
        /// <summary>
        /// Code of the last menu action: '1' note inserted, '2' note deleted, '3' bookmark added,
        /// '4' bookmark deleted, '6' and '7' text sent to the listen box, '9' chapter inserted, 'b'
        /// returns deleted.
        /// </summary>
        public string menuationtaken = "";
        /// <summary>
        /// Comma-wrapped PubTextIDs already visited by the running search, such as ',5,,9,'.
        /// SearchText adds to it, its queries skip those rows, and it is cleared when a search runs
        /// out.
        /// </summary>
        public string searchedtextids = "";
        public string doctype = "";
        /// <summary>
        /// Comma-wrapped section names that SearchText's queries skip; cleared together with
        /// searchedtextids.
        /// </summary>
        public string searchedsections = "";
        /// <summary>
        /// When true, TextToListen applies the dictionary substitutions after stripping tags.
        /// </summary>
        public bool DoTranslation = true;

        /// <summary>
        /// Dictionary category that TextToListen passes to TranslateText; 0 or less means every
        /// category.
        /// </summary>
        public int DictCategoryID;
        /// <summary>
        /// The handlers write a short result message to this label.
        /// </summary>
        public System.Windows.Forms.ToolStripStatusLabel StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
        /// <summary>
        /// TagFont, NoteFont and VerseNoFont and their colours are loaded by the constructor and
        /// applied by HandleDocFormat.
        /// </summary>
        public Font TagFont;
        public Font NoteFont;
        public Font VerseNoFont;
        public Font DocumentFont;
        public Font TitleFont;
        public Font TreeFont;
        public Color TagFontColor;
        public Color NoteFontColor;
        public Color VerseNoFontColor;
        public Color DocumentColor;
        public Color TitleColor;
        public Color TreeColor;
        public int val1 = 0;
        /// <summary>
        /// Rich text box and listen box from the last ShowTextMenu call; the menu handlers edit and
        /// fill these.
        /// </summary>
        private RichTextBox richbox = new RichTextBox();
        private RichTextBox listenbox = new RichTextBox();
        public RichTextBox notranslistenbox = new RichTextBox();
        public String svalue1 = "";
        public String svalue2 = "";
        public String svalue3 = "";
        public bool ExcludeVerseListen = true;
        /// <summary>
        /// Set true and back to false by SearchText and BoldDictionaryEntry while they run.
        /// </summary>
        public bool stopthis = false;
        public bool waschanged = false;
        public bool showmessages = false;
        /// <summary>
        /// PubTextID of the last row SearchText examined; reset to 0 at the start of each query
        /// pass.
        /// </summary>
        public int lastpubtextid = 0;
        /// <summary>
        /// Start index that SearchText passes on to FindNodeKey; SearchText resets it to 0 when a
        /// search runs out.
        /// </summary>
        public int NodesToSkip = 0;
        /// <summary>
        /// PubTextID of the text under the context menu. The handlers write to the database only
        /// when it is above 0.
        /// </summary>
        public int ID;
        /// <summary>
        /// PublicationID of that text, used for new chapter rows and for bookmark and note records.
        /// </summary>
        public int ID2;
        public int NewWinFormCount = 0;
        /// <summary>
        /// Markup delimiters used to build the tag strings. Several methods also use a literal
        /// '&lt;' and '&gt;' and the fixed lengths of '&lt;/n&gt;' and '&lt;/b&gt;', so these two
        /// values cannot be changed on their own.
        /// </summary>
        public string stag = "<";
        public string etag = ">";
        public int val2 = 0;
        public int menuactiontaken = 0;
        public int currenttextID = 0;
        /// <summary>
        /// Characters that, when they follow a match, make removecharsnotbefornumber drop that
        /// match.
        /// </summary>
        public string letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVQXYZ!@#$%^&*()_+';:?/.>,<";
        public string justletters = " abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVQXYZ";
        /// <summary>
        /// Shared connection. It is null until the first query and is closed again after each
        /// Execute call.
        /// </summary>
        public OleDbConnection conn = null;
        private bool editabledoc;

        /// <summary>
        /// Loads three display fonts from the System table, hooks the print handler and fills IList
        /// with icons. The first HandleFont call issues the first query, and its connection setup
        /// runs GetConnString, which fills appPath before the icon paths are built from it. With
        /// the icon loading moved above the font loading, the icons would be looked up with an
        /// empty appPath, that is, relative to the process's current directory.
        /// </summary>
        public Contents()
        {
            try
            {
                printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_PrintPage);
                string acolor = "";
                // acolor is shared by the three calls. Each parsed font record overwrites it with
                // that record's colour field before HexStringToColor converts it.
                TagFont = HandleFont(true, 8, ref acolor, TagFont);
                TagFontColor = HexStringToColor(acolor);
                NoteFont = HandleFont(true, 9, ref acolor, NoteFont);
                NoteFontColor = HexStringToColor(acolor);
                VerseNoFont = HandleFont(true, 10, ref acolor, VerseNoFont);
                VerseNoFontColor = HexStringToColor(acolor);
                // The order in which icons are added sets their image indexes, which LoadTree
                // relies on.
                System.Drawing.Icon oIcon = new Icon(appPath + "Images\\book.ico");
                IList.Images.Add(oIcon);
                oIcon = new Icon(appPath + "Images\\book_open.ico");
                IList.Images.Add(oIcon);
                oIcon = new Icon(appPath + "Images\\150.ico");
                IList.Images.Add(oIcon);
                oIcon = new Icon(appPath + "Images\\tick.ico");
                IList.Images.Add(oIcon);
                oIcon = new Icon(appPath + "Images\\pause.ico");
                IList.Images.Add(oIcon);
                // Code -1 only loads the list of message codes already shown from the System
                // table; nothing is displayed.
                ShowMsg("", "", -1);
            }
            catch (Exception exc) { Er(0, exc, "Contents_Load"); }
        }

        /// <summary>
        /// Shows a message box at most once per code, across runs. Shown codes live in MsgsShown as
        /// ',code,' pieces and are written back to System.Messages after each new code. Example:
        /// with MsgsShown ',3,', a call with code 13 searches for ',13,', finds nothing, shows the
        /// box and stores ',3,,13,'. Code 3 is recorded but never displayed, and code -1 reloads
        /// the list instead of showing anything.
        /// </summary>
        public void ShowMsg(string msg, string title, int code)
        { if (code == -1) { MsgsShown = getDBValue("Select Messages from System"); return; } if (MsgsShown.IndexOf("," + code.ToString() + ",") <= -1) { if (code != 3) { MessageBox.Show(msg, title); } MsgsShown = MsgsShown + "," + code.ToString() + ","; Execute("Update System Set Messages = '" + MsgsShown + "'", ref conn); } }

        private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // MeasureString reports in printedgchar how many characters fit in the margin
            // rectangle under the same typographic format used for drawing, and that count is what
            // the trim below removes.
            int printedgchar;
            int pagelines;
            //Calculate the number of lines per page.
            e.Graphics.MeasureString(stringToPrint, PrintFont, e.MarginBounds.Size, StringFormat.GenericTypographic, out printedgchar, out pagelines);
            //Print each line of the file.
            e.Graphics.DrawString(stringToPrint, PrintFont, Brushes.Black, e.MarginBounds, StringFormat.GenericTypographic);
            //	We have to remove the printed out text before we call the PrintPage event.
            //	The HasMorePages property causes to call the PrintPage event again.
            stringToPrint = stringToPrint.Substring(printedgchar);
            e.HasMorePages = (stringToPrint.Length > 0);
        }

        /// <summary>
        /// Removes every occurrence of chars and searches again from the start after each cut, so
        /// occurrences formed by the join are removed too: removing 'ab' from 'aabb' gives 'ab' and
        /// then ''. chars must not be empty, since an empty string is found at index 0 on every
        /// pass. On an exception the error is logged and '' is returned, not the input.
        /// </summary>
        public string removechars(string s, string chars)
        {
            try
            {
                int i = 0;
                i = s.IndexOf(chars);
                while (i >= 0)
                {
                    // A match at index 0 has nothing before it, so only the part after the match
                    // is kept.
                    if (i > 0)
                    { s = s.Substring(0, i) + s.Substring(i + chars.Length); } else { s = s.Substring(chars.Length); }
                    i = s.IndexOf(chars);
                }
                return s;
            }
            catch (Exception exc) { Er(0, exc, "Removechars"); return ""; }
        }

        /// <summary>
        /// Replaces the first occurrence of chars with newchars when justfirst is true, otherwise
        /// every occurrence. The every-occurrence loop searches from the start after each
        /// replacement, so newchars must not contain chars. Example: ('a\nb\n', '\n', '', false)
        /// returns 'ab'. Input without chars is returned unchanged, and an exception gives ''.
        /// </summary>
        public string replacechars(string s, string chars, string newchars, bool justfirst)
        {
            try
            {
                int i = 0;
                i = s.IndexOf(chars);
                if (i <= -1) { return s; }
                if (justfirst)
                {
                    if (i > 0) { s = s.Substring(0, i) + newchars + s.Substring(i + chars.Length); } else { s = newchars + s.Substring(chars.Length); }
                    return s;
                }
                while (i >= 0)
                {
                    if (i > 0) { s = s.Substring(0, i) + newchars + s.Substring(i + chars.Length); } else { s = newchars + s.Substring(chars.Length); }
                    i = s.IndexOf(chars);
                }
                return s;
            }
            catch (Exception exc) { Er(0, exc, "replacechars"); return ""; }
        }

        /// <summary>
        /// Removes occurrences of chars that are followed by letters or punctuation and keeps the
        /// rest. Each occurrence is first swapped for the placeholder '~~' so that the next IndexOf
        /// finds the next occurrence; then the second and third characters after the placeholder
        /// are checked against the letters field. Example with chars '\n': 'A\n xy' becomes 'A~~
        /// xy', s[4] 'x' and s[5] 'y' are both in letters, so the placeholder is cut, giving 'A
        /// xy'. 'A\n 12' keeps it, and the final pass turns '~~' back into '\n'.
        /// </summary>
        public string removecharsnotbefornumber(string s, string chars)
        {
            try
            {
                int i = 0; bool ispresent = false;
                string let1 = ""; string let2 = "";
                // When at least one match was found, any '~~' already in s is also turned into
                // chars by the final restore. chars itself must not contain '~~', or the
                // placeholder would keep being found.
                string tempc = "~~";
                i = s.IndexOf(chars);
                while (i >= 0)
                {
                    s = replacechars(s, chars, tempc, true);
                    ispresent = true;
                    // The length test makes sure indexes i+3 and i+4 exist; an occurrence with a
                    // shorter tail is kept.
                    if ((s.Length >= (i + tempc.Length + 3)))
                    { let1 = s.Substring((i + tempc.Length + 1), 1); let2 = s.Substring((i + tempc.Length + 2), 1); if (letters.IndexOf(let1) >= 0 && letters.IndexOf(let2) >= 0) { if (i > 0) { s = s.Substring(0, i) + s.Substring(i + tempc.Length); } else { s = s.Substring(tempc.Length + 1); } } }
                    i = s.IndexOf(chars);
                }
                if (ispresent == true) { s = replacechars(s, tempc, chars, false); }
                return s;
            }
            catch (Exception exc) { Er(0, exc, "removecharsbeforenum"); return ""; }
        }

        /// <summary>
        /// Returns the whole file as one string, or '' when the file does not exist. The read is
        /// tried up to 550 times; after each failed attempt the UI message queue is pumped and
        /// C\needed2.txt under appPath is refreshed as a copy of C\needed.txt. If every attempt
        /// fails, the result is ''.
        /// </summary>
        public string ReadTextFile(string src)
        {
            try
            {
                if (!System.IO.File.Exists(src)) { return ""; }
                int ctr = 0; string line = "";
                // ctr counts attempts; the break after a successful read is the only other way out
                // of the loop.
                while (ctr < 550)
                {
                    try { ctr = ctr + 1; System.IO.StreamReader sourceFile = new System.IO.StreamReader(src); line = sourceFile.ReadToEnd(); sourceFile.Close(); break; }
                    catch { Application.DoEvents(); if (System.IO.File.Exists(appPath + "C\\needed2.txt")) { System.IO.File.Delete(appPath + "C\\needed2.txt"); } if (System.IO.File.Exists(appPath + "C\\needed.txt")) { System.IO.File.Copy(appPath + "C\\needed.txt", appPath + "C\\needed2.txt"); } }
                }
                return line;
            }
            catch (Exception exc) { Er(0, exc, "ReadTextFile"); return ""; }
        }

        /// <summary>
        /// Runs the external C.Exe from appPath's C folder on src, with C\o.txt as its output path,
        /// then runs it again on needed.txt and waits for o.txt to appear. Returns true only when
        /// o.txt exists within SmallTimer's polling budget, and false on any exception.
        /// </summary>
        public bool ExtractText(string src, string dest)
        {
            try
            {
                string quote = Convert.ToChar(34).ToString();
                // Removing an old o.txt first means the later existence check can succeed only on
                // output from this run.
                if (System.IO.File.Exists(appPath + "C\\o.txt")) { System.IO.File.Delete(appPath + "C\\o.txt"); }
                string shellcommand = quote + appPath + "C\\C.Exe" + quote + " " + quote + src + quote + " " + quote + appPath + "C\\o.txt" + quote;
                string shellcommand1 = quote + appPath + "C\\C.Exe" + quote + " " + quote + "needed.txt" + quote + " " + quote + appPath + "C\\needed2.txt" + quote;
                ProcessStartInfo StartInfo = new System.Diagnostics.ProcessStartInfo(shellcommand);
                StartInfo.RedirectStandardOutput = true; StartInfo.UseShellExecute = false; StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden; StartInfo.RedirectStandardOutput = true;
                // Process.Start does not wait for the tool to finish; the DoEvents calls only let
                // the UI process pending messages before the next step.
                System.Diagnostics.Process.Start(StartInfo); Application.DoEvents(); Application.DoEvents(); Application.DoEvents(); Application.DoEvents(); Application.DoEvents(); Application.DoEvents();
                if (System.IO.File.Exists(appPath + "C\\needed2.txt")) { System.IO.File.Delete(appPath + "C\\needed2.txt"); }
                ProcessStartInfo StartInfo1 = new System.Diagnostics.ProcessStartInfo(shellcommand1);
                StartInfo1.RedirectStandardOutput = true; StartInfo1.UseShellExecute = false; StartInfo1.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden; StartInfo1.RedirectStandardOutput = true;
                System.Diagnostics.Process.Start(StartInfo1);
                if (System.IO.File.Exists(appPath + "C\\needed2.txt")) { System.IO.File.Delete(appPath + "C\\needed2.txt"); }
                if (System.IO.File.Exists(appPath + "C\\needed.txt")) { System.IO.File.Copy(appPath + "C\\needed.txt", appPath + "C\\needed2.txt"); }
                if (System.IO.File.Exists(appPath + "C\\needed2.txt")) { System.IO.File.Delete(appPath + "C\\needed2.txt"); }
                if (System.IO.File.Exists(appPath + "C\\needed.txt")) { System.IO.File.Copy(appPath + "C\\needed.txt", appPath + "C\\needed2.txt"); }
                Application.DoEvents();
                // SmallTimer(4, ...) checks File.Exists up to 400,001 times. If o.txt never shows
                // up, the method reports failure and leaves C\o2.txt in place.
                if (!SmallTimer(4, appPath + "C\\o.txt")) { return false; }
                if (System.IO.File.Exists(appPath + "C\\o2.txt")) { System.IO.File.Delete(appPath + "C\\o2.txt"); }
                return true;
            }
            catch (Exception exc) { Er(0, exc, "ExtractText"); return false; }
        }

        /// <summary>
        /// True when DateTime.Parse accepts the string under the current culture. Any exception,
        /// including the one thrown for null, gives false.
        /// </summary>
        public bool IsDate(string strDate)
        {
            Boolean blnIsDate = false;
            try { DateTime.Parse(strDate); blnIsDate = true; }
            catch { }; return blnIsDate;
        }

        /// <summary>
        /// Returns the first column of the first row as a string, or '' when there are no rows,
        /// when the value is DBNull (whose ToString is empty) or when anything fails. A failed
        /// query leaves the DataSet without tables, so Tables[0] throws and the catch turns that
        /// into ''. Callers cannot tell an empty value from an error.
        /// </summary>
        public string getDBValue(string sql)
        {
            try
            {
                OleDbDataAdapter da1 = new OleDbDataAdapter(); DataSet ds1 = new DataSet("ds"); OpenDataAdapter(ref da1, sql, ref conn); OpenDataSet(ref da1, ref ds1); String strID = ""; if (ds1.Tables[0].Rows.Count > 0)
                {
                    DataRow rowSection1 = ds1.Tables[0].Rows[0];
                    strID = rowSection1[0].ToString();
                }
                ds1.Dispose(); da1.Dispose();
                return strID;
            }
            catch (Exception exc) { Er(0, exc, "GetDBValue"); return ""; }
        }

        /// <summary>
        /// Returns a bold font with the same family and size as tn.
        /// </summary>
        public System.Drawing.Font GetFont(string fontarea, System.Drawing.Font tn)
        {
            return new System.Drawing.Font(tn, FontStyle.Bold);
        }

        /// <summary>
        /// Makes sure the connection is open, creating it when null, then replaces da with a new
        /// adapter whose select command is strSelect on that connection. The conn parameter hides
        /// the field of the same name; callers here pass the field by ref, so a connection opened
        /// here is the one stored on the object. If opening fails, da keeps its previous value, and
        /// the Fill that follows in OpenDataSet fails and is logged there.
        /// </summary>
        public void OpenDataAdapter(ref OleDbDataAdapter da, string strSelect, ref OleDbConnection conn)
        {
            try { if (conn == null) { OpenConnection(ref conn); } if (conn.State != ConnectionState.Open) { OpenConnection(ref conn); } da = new OleDbDataAdapter(strSelect, conn); }
            catch (Exception exc) { Er(0, exc, "OpenDataAdapter"); }
        }

        /// <summary>
        /// Selects the first item whose text equals item exactly, case included, and leaves the
        /// selection as it was when none matches.
        /// </summary>
        public void SelectInList(ListBox lb, string item)
        {
            for (int i = 0; i <= lb.Items.Count - 1; i++)
            { if (lb.Items[i].ToString() == item) { lb.SelectedIndex = i; return; } }
        }

        /// <summary>
        /// Runs a non-query statement and returns true, or logs and returns false. The using block
        /// disposes the connection it wraps, which is the shared one passed by ref, so conn is
        /// closed after each call; the next call here or in OpenDataAdapter sees State != Open and
        /// opens a new connection through OpenConnection.
        /// </summary>
        public bool Execute(string queryString, ref OleDbConnection conn)
        {
            try { if (conn == null) { OpenConnection(ref conn); } if (conn.State != ConnectionState.Open) { OpenConnection(ref conn); } using (OleDbConnection c = conn) { OleDbCommand cmd = new OleDbCommand(queryString, conn); cmd.ExecuteNonQuery(); return true; } }
            catch (Exception exc) { Er(0, exc, "Execute"); return false; }
        }

        /// <summary>
        /// Fills ds from the adapter's select and attaches an OleDbCommandBuilder, which lets a
        /// later da.Update generate INSERT, UPDATE and DELETE statements for a single-table select
        /// that includes the key columns. The bracket quoting lets generated statements use column
        /// names that are reserved words, such as Order. Errors are logged and leave ds without
        /// tables.
        /// </summary>
        public void OpenDataSet(ref OleDbDataAdapter da, ref DataSet ds)
        {
            try
            {
                System.Data.OleDb.OleDbCommandBuilder cmdBldr = new System.Data.OleDb.OleDbCommandBuilder(da);
                cmdBldr.QuotePrefix = "[";
                cmdBldr.QuoteSuffix = "]";
                da.Fill(ds);
            }
            catch (Exception exc) { Er(0, exc, "OpenDataSet"); }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal: it's becomes
        /// it''s.
        /// </summary>
        public string HandleQuotes(string astr)
        { return astr.Replace("'", "''"); }

        /// <summary>
        /// Like OpenDataSet, but it builds the insert command before filling and has no try block,
        /// so a failure reaches the caller.
        /// </summary>
        public void OpenDataSet2(ref System.Data.OleDb.OleDbDataAdapter da3, string sql, ref DataSet ds3)
        {
            System.Data.OleDb.OleDbCommandBuilder cb = new System.Data.OleDb.OleDbCommandBuilder(da3);
            cb.QuotePrefix = "[";
            cb.QuoteSuffix = "]";
            da3.InsertCommand = cb.GetInsertCommand();
            da3.Fill(ds3);
        }

        /// <summary>
        /// Replaces conn with a new connection built from GetConnString and opens it. On failure it
        /// tells the user, logs the error, asks the application to exit and returns false;
        /// Application.Exit returns to its caller, so the code after the failed call still runs.
        /// </summary>
        public bool OpenConnection(ref OleDbConnection conn)
        {
            try
            { string connectionString = GetConnString(false); conn = new OleDbConnection(connectionString); conn.Open(); return true; }

            catch (Exception exc)
            { MessageBox.Show("Cannot open Publications database. Please exit and restart the program.", "Database Error"); Er(0, exc, "OpenConnection"); System.Windows.Forms.Application.Exit(); return false; }
        }

        /// <summary>
        /// Returns true exactly when AllowKeyData is false.
        /// </summary>
        public bool StopDataEntry(int keyCode, bool AllowKeyData)
        {
            if (!AllowKeyData) { return true; }
            else { return false; }
        }

        /// <summary>
        /// Reads (GetIt true) or saves (GetIt false) a font record in the System table column
        /// 'Font' + Area, e.g. Font8. The record has the form 'name,size,colour,style, ' with style
        /// letters B, I, U or R. Reading returns a new font and sets acolor to the stored colour
        /// text; saving writes afont's family, its size rounded to a whole number, the caller's
        /// acolor and the style letters, then returns afont unchanged. Any exception is logged and
        /// afont is returned as given.
        /// </summary>
        public System.Drawing.Font HandleFont(bool GetIt, int Area, ref string acolor, System.Drawing.Font afont)
        {
            try
            {
                // The built-in default record is used when the stored value has five characters or
                // fewer.
                string tn = ""; float ts = 10.0F; string ty = ""; bool found = true; string thestring = "Microsoft Sans Serif,10,6421504,R, ";
                string aarea = Area.ToString();
                if (GetIt)
                {
                    string dbfont = getDBValue("Select Top 1 Font" + aarea + " from System"); if (dbfont.Length > 5) { thestring = dbfont; }
                    // Fields are cut off one comma at a time. Example: 'Serif,12,1A2B3C,BI, '
                    // gives tn 'Serif', ts 12, acolor '1A2B3C' and ty 'BI'. The name must be at
                    // least two characters long for this parse to run; otherwise tn stays '' and
                    // ts 10, and acolor keeps what the caller passed. The size is parsed with the
                    // current culture's number format.
                    if (thestring.IndexOf(",") > 1)
                    {
                        int b = thestring.IndexOf(","); tn = thestring.Substring(0, b); thestring = thestring.Substring(b + 1); b = thestring.IndexOf(","); ts = (float)Convert.ToDouble(thestring.Substring(0, b));
                        thestring = thestring.Substring(b + 1); b = thestring.IndexOf(","); acolor = thestring.Substring(0, b); thestring = thestring.Substring(b + 1); b = thestring.IndexOf(","); ty = thestring.Substring(0, b);
                    }
                    FontStyle fs = FontStyle.Regular; if (ty.IndexOf("B") > -1 && ty.IndexOf("I") > -1 && ty.IndexOf("U") > -1) { fs = FontStyle.Bold | FontStyle.Italic | FontStyle.Underline; found = false; }
                    if (found == true && ty.IndexOf("B") > -1 && ty.IndexOf("I") > -1) { fs = FontStyle.Bold | FontStyle.Italic; found = false; }
                    if (found == true && ty.IndexOf("B") > -1 && ty.IndexOf("U") > -1) { fs = FontStyle.Bold | FontStyle.Underline; found = false; }
                    if (found == true && ty.IndexOf("I") > -1 && ty.IndexOf("U") > -1) { fs = FontStyle.Italic | FontStyle.Underline; found = false; }
                    if (found == true && ty.IndexOf("U") > -1) { fs = FontStyle.Underline; found = false; }
                    if (found == true && ty.IndexOf("I") > -1) { fs = FontStyle.Italic; found = false; }
                    if (found == true && ty.IndexOf("B") > -1) { fs = FontStyle.Bold; found = false; }
                    if (found == true && ty == "I") { fs = FontStyle.Italic; found = false; }
                    if (found == true && ty == "R") { fs = FontStyle.Regular; found = false; }
                    afont = new Font(tn, ts, fs);
                    return afont;

                }

                if (GetIt == false)
                {
                    tn = afont.FontFamily.Name;
                    // Convert.ToInt32 rounds half to even, so an 11.5-point font is stored as 12
                    // and a 10.5-point one as 10.
                    ts = Convert.ToInt32(afont.Size);
                    ty = "";
                    // The style is matched through FontStyle.ToString, e.g. Bold|Italic gives
                    // 'Bold, Italic'. A style that includes Strikeout matches no case, so ty stays
                    // '' and reads back as Regular.
                    FontStyle fs = afont.Style; string fss = fs.ToString();
                    if (fss == (FontStyle.Bold | FontStyle.Italic | FontStyle.Underline).ToString()) { ty = "BIU"; found = false; }
                    if (fss == (FontStyle.Bold | FontStyle.Italic).ToString()) { ty = "BI"; found = false; }
                    if (fss == (FontStyle.Bold | FontStyle.Underline).ToString()) { ty = "BU"; found = false; }
                    if (fss == (FontStyle.Italic | FontStyle.Underline).ToString()) { ty = "IU"; found = false; }
                    if (fss == FontStyle.Underline.ToString()) { ty = "U"; found = false; }
                    if (fss == FontStyle.Italic.ToString()) { ty = "I"; found = false; }
                    if (fss == FontStyle.Bold.ToString()) { ty = "B"; found = false; }
                    if (fss == FontStyle.Underline.ToString()) { ty = "U"; found = false; }
                    if (fss == FontStyle.Regular.ToString()) { ty = "R"; found = false; }
                    // acolor is written as the caller passed it, since the font object carries no
                    // colour.
                    thestring = tn + "," + ts + "," + acolor + "," + ty + ", "; string sql = "Update System Set Font" + aarea + " = '" + thestring + "'"; Execute(sql, ref conn);
                }
                return afont;
            }
            catch (Exception exc) { Er(0, exc, "HandleFont"); return afont; }
        }

        /// <summary>
        /// Keeps only the hex digits of hexColor and needs exactly six of them, read as RRGGBB:
        /// '#1A2B3C' becomes R 26, G 43, B 60 with alpha 255. Any other count returns Color.Empty,
        /// e.g. '0x1A2B3C' keeps its leading 0 and so has seven digits.
        /// </summary>
        public Color HexStringToColor(string hexColor)
        {
            try
            {
                // remove any invalid letters and keep only hex
                string hc = ExtractHexDigits(hexColor);
                if (hc.Length != 6) { return Color.Empty; }
                // 6-character hex?
                string r = hc.Substring(0, 2); string g = hc.Substring(2, 2); string b = hc.Substring(4, 2);
                Color color = Color.Empty;
                try { int ri = int.Parse(r, System.Globalization.NumberStyles.HexNumber); int gi = int.Parse(g, System.Globalization.NumberStyles.HexNumber); int bi = int.Parse(b, System.Globalization.NumberStyles.HexNumber); color = Color.FromArgb(ri, gi, bi); }
                catch { return Color.Empty; }
                return color;
            }
            catch (Exception exc) { Er(0, exc, "HexStrintoColor"); return Color.Empty; }
        }

        /// <summary>
        /// Keeps the characters 0-9, a-f and A-F in their order and drops the rest. The \d class
        /// also matches non-ASCII Unicode digits, which then make the hex parse in HexStringToColor
        /// fail, so that method returns Color.Empty.
        /// </summary>
        public static string ExtractHexDigits(string input)
        {
            try
            {
                Regex isHexDigit
                = new Regex("[abcdefABCDEF\\d]+", RegexOptions.Compiled);
                string newnum = "";
                foreach (char c in input)
                {
                    if (isHexDigit.IsMatch(c.ToString())) { newnum += c.ToString(); }
                }
                return newnum;
            }
            catch
            { return ""; }
        }

        /// <summary>
        /// Formats the RGB channels as '#RRGGBB' with upper-case digits, splitting each channel
        /// into high and low digits with /16 and %16: R 200 gives 12 and 8, i.e. 'C8'. Alpha is
        /// dropped, and the result reads back through HexStringToColor.
        /// </summary>
        public string ColorToHexDecimal(Color color)
        {
            try
            {
                string[] hex = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };
                int divideBy = 16;
                int R = color.R; int G = color.G; int B = color.B; string htmlColor = hex[R / divideBy] + hex[R % divideBy] + hex[G / divideBy] + hex[G % divideBy] + hex[B / divideBy] + hex[B % divideBy];
                return "#" + htmlColor;
            }
            catch (Exception exc)
            { Er(0, exc, "ColorToHex"); return ""; }
        }

        /// <summary>
        /// Works out appPath once, while it is still empty, from the application base directory,
        /// then returns the OLE DB connection string for Publications.mdb in that folder. With
        /// verifyfile true, a Publications.mdb that does not exist produces a message and an exit
        /// request.
        /// </summary>
        public string GetConnString(bool verifyfile)
        {
            try
            {
                // The base directory gets a trailing separator and is cut just after the backslash
                // before its first '\bin', so a build output folder such as C:\App\bin\Debug\ maps
                // to C:\App\, where the database, images and tools are looked up.
                if (appPath.Length <= 0) { appPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + Path.DirectorySeparatorChar; int i = appPath.IndexOf("\\bin"); if (i > -1) { appPath = appPath.Substring(0, i + 1); } i = appPath.IndexOf("\\bin"); if (i > -1) { appPath = appPath.Substring(0, i + 1); } appPath = appPath.Replace("TORBEVIK.EXE", ""); appPath = appPath.Replace("\\VOICE OF THE BIBLE\\VOICE OF THE BIBLE\\", "\\VOICE OF THE BIBLE\\"); }
                if (verifyfile)
                { if (!File.Exists(appPath + "Publications.mdb")) { System.Windows.Forms.MessageBox.Show("The Publications.mdb file is missing. This file should be located in the " + appPath + " folder.", "Cannot Continue, File Missing"); System.Windows.Forms.Application.Exit(); } }
                // The string names the Jet 4.0 provider, a database password and the data source;
                // every connection in this class is made from it.
                return "Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Database Password=YOUR_DATABASE_PASSWORD;Data Source=" + appPath + "Publications.mdb";
            }
            catch (Exception exc) { Er(0, exc, "GetConnString"); System.Windows.Forms.Application.Exit(); return ""; }
        }

        /// <summary>
        /// Looks for a node near the selected node whose Tag (searchtag true) or Text contains tag.
        /// With searchtag the key is wrapped as '-tag~' to match tags such as 'SY-12~3' built by
        /// LoadTree; '-12~' does not occur in 'SY-112~3', so one ID cannot match part of a longer
        /// ID. When nothing is found, or on an error such as no node being selected, a new TreeNode
        /// with empty Text is returned, and that empty Text is the not-found signal.
        /// </summary>
        public System.Windows.Forms.TreeNode FindNode(System.Windows.Forms.TreeView tv, int level, string tag, bool NextNodeAfter, bool searchtag, int NodesToSkip)
        {
            try
            {
                string t = "";
                System.Windows.Forms.TreeNode atn = new System.Windows.Forms.TreeNode();
                bool getnextnode = false;
                if (searchtag) { tag = "-" + tag + "~"; }
                if (level == 3)
                {
                    // Level 3 searches the selected node's siblings, or its own children when
                    // NodesToSkip is positive, starting at index NodesToSkip and returning the
                    // first match.
                    System.Windows.Forms.TreeNode btn = tv.SelectedNode.Parent;
                    if (NodesToSkip > 0) { btn = tv.SelectedNode; }
                    if (btn == null) { return atn; }
                    for (int ctr = NodesToSkip; ctr < btn.Nodes.Count; ctr++)
                    {
                        if (searchtag) { t = btn.Nodes[ctr].Tag.ToString(); } else { t = btn.Nodes[ctr].Text; }
                        if (t.IndexOf(tag) >= 0) { return btn.Nodes[ctr]; }
                    } return atn;
                }
                if (level == 2)
                {
                    // Level 2 searches the grandparent's children and returns the node after the
                    // first match, i.e. the next sibling at that level; a match in the last
                    // position gives the empty node.
                    System.Windows.Forms.TreeNode ctn = tv.SelectedNode.Parent.Parent; if (ctn == null) { return atn; }
                    for (int ctr = NodesToSkip; ctr < ctn.Nodes.Count; ctr++)
                    {
                        if (searchtag) { t = ctn.Nodes[ctr].Tag.ToString(); } else { t = ctn.Nodes[ctr].Text; }
                        if (getnextnode == true) { return ctn.Nodes[ctr]; } if (t.IndexOf(tag) >= 0 && getnextnode == false) { getnextnode = true; }
                    } return atn; }
                return atn;
            }
            catch (Exception exc)
            { Er(0, exc, "FindNode"); return new TreeNode(); }
        }

        /// <summary>
        /// Searches the tree from the roots down to four levels and returns the first node whose
        /// Tag or Text contains tag, checking each node before its children. With searchtag the key
        /// becomes '-tag~', which never matches the 'PN-id' tags of publication nodes, since those
        /// contain no '~'. A null Tag throws, and the catch reports that as the empty node.
        /// </summary>
        public System.Windows.Forms.TreeNode FindNodeKey(System.Windows.Forms.TreeView tv, string tag, bool NextNodeAfter, bool searchtag, int NodesToSkip)
        {
            try
            {
                string t = "";
                System.Windows.Forms.TreeNode atn = new System.Windows.Forms.TreeNode();
                if (searchtag) { tag = "-" + tag + "~"; }
                for (int ctr = 0; ctr <= tv.Nodes.Count - 1; ctr++)
                {
                    if (searchtag) { t = tv.Nodes[ctr].Tag.ToString(); } else { t = tv.Nodes[ctr].Text; }
                    if (t.IndexOf(tag) > -1) { return tv.Nodes[ctr]; }
                    System.Windows.Forms.TreeNode btn = tv.Nodes[ctr]; if (btn == null) { return atn; }
                    for (int dctr = 0; dctr <= btn.Nodes.Count - 1; dctr++)
                    {
                        if (searchtag) { t = btn.Nodes[dctr].Tag.ToString(); } else { t = btn.Nodes[dctr].Text; }
                        if (t.IndexOf(tag) > -1) { return btn.Nodes[dctr]; }
                        if (btn.Nodes[dctr].Nodes.Count > 0)
                        {
                            System.Windows.Forms.TreeNode ctn = btn.Nodes[dctr];
                            if (ctn != null) { for (int ectr = 0; ectr <= ctn.Nodes.Count - 1; ectr++) { if (searchtag) { t = ctn.Nodes[ectr].Tag.ToString(); } else { t = ctn.Nodes[ectr].Text; } if (t.IndexOf(tag) > -1) { return ctn.Nodes[ectr]; } if (ctn.Nodes[ectr].Nodes.Count > 0) { System.Windows.Forms.TreeNode dtn = ctn.Nodes[ectr]; if (dtn != null) { string dname = dtn.Text; for (int fctr = 0; fctr < dtn.Nodes.Count - 1; fctr++) { if (searchtag) { t = dtn.Nodes[fctr].Tag.ToString(); } else { t = dtn.Nodes[fctr].Text; } if (t.IndexOf(tag) > -1) { return dtn.Nodes[fctr]; } } } } } }
                        }
                    }
                }
                return atn;
            }
            catch (Exception exc) { Er(0, exc, "FindNodeKey"); return new System.Windows.Forms.TreeNode(); }
        }

        /// <summary>
        /// Finds searchstr case-insensitively, first in the text box from startat and then, when
        /// SearchType is 1 to 5, in PubText rows, selecting the tree node of a matching row and
        /// highlighting the match. With newwindow true the box is skipped, and the first matching
        /// row's text and ID are returned through outtext and outpubtextid. Returns true on a find.
        /// When the search is exhausted, the node that was selected at the start is selected again
        /// and the search state fields are cleared, so the next call starts over.
        /// </summary>
        public bool SearchText(string searchstr, ref int InDoc, int ParentDoc, int TopDoc, int startat, int SearchType, ref System.Windows.Forms.RichTextBox rtf, string parenNodeText, ref TreeView tv, ref string outtext, bool newwindow, ref int outpubtextid)
        {
            try
            {
                if (searchstr.Length <= 0) { return false; }
                string searchedin = rtf.Text.ToUpper(); string textfound = ""; int offset = 0; string x = "";
                int p = 0; string pdoc = tv.SelectedNode.Tag.ToString();
                System.Windows.Forms.TreeNode parenttn = tv.SelectedNode;
                if (!newwindow)
                {
                    // Cutting the text at startat and adding offset back maps the found index onto
                    // the full text: searching 'ABCABC' for 'abc' from 1 finds index 2 in 'BCABC',
                    // so the selection starts at 3.
                    if (startat > 0)//startat (starts at, 0 based)
                    { if (startat < searchedin.Length) { offset = searchedin.Substring(0, startat).Length; searchedin = searchedin.Substring(startat); } }
                    int x1 = searchedin.IndexOf(searchstr.ToUpper()); if (x1 >= 0)
                    { rtf.SelectionStart = x1 + offset; rtf.SelectionLength = searchstr.Length; rtf.Select(x1 + offset, searchstr.Length); textfound = rtf.SelectedText; rtf.HideSelection = false; return true; }
                    // A SearchType below 1 limits the search to the text already shown.
                    if (SearchType < 1) { return false; }
                }
                // The current text's ID is recorded as searched so that the database queries skip
                // it.
                stopthis = true; searchedtextids = searchedtextids + "," + InDoc + ",";
                System.Windows.Forms.TreeNode tn = new System.Windows.Forms.TreeNode();
                while (SearchType >= 1)
                {
                    lastpubtextid = 0;
                    // Query scope by type: 1 rows of publication TopDoc in section parenNodeText,
                    // 2 all rows of TopDoc, 3 rows of publications whose Type is 1, 4 all rows, 5
                    // only row InDoc. Types 1 to 4 exclude IDs already in searchedtextids and,
                    // when it is set, sections in searchedsections, using Instr on the comma
                    // lists: ID 9 is skipped once ',9,' is in the list.
                    if (SearchType == 1)
                    {
                        if (searchedsections.Length > 0) { x = "Select [Text], PubTextID, [Chapter], [Section] FROM PubText where  Instr([Text], '" + HandleQuotes(searchstr) + "') > 0 and Instr(' " + HandleQuotes(searchedsections) + "',  ',' + [Section] + ',') <= 0 and Instr(' " + HandleQuotes(searchedtextids) + "',  ',' + Cstr(PubTextID) + ',') <= 0 and PublicationID = " + TopDoc + " and [Section] = '" + HandleQuotes(parenNodeText) + "' Order By [ChapterOrder]"; }
                        else { x = "Select [Text], PubTextID, [Chapter], [Section] from PubText where  Instr([Text], '" + HandleQuotes(searchstr) + "') > 0 and Instr(' " + searchedtextids + "',  ',' + Cstr(PubTextID) + ',') <= 0 and PublicationID = " + TopDoc + " and [Section] = '" + HandleQuotes(parenNodeText) + "' Order By  [ChapterOrder]"; }
                    }
                    if (SearchType == 2)
                    {
                        if (searchedsections.Length > 0) { x = "Select [Text], PubTextID, [Chapter], [Section] from PubText where Instr([Text], '" + HandleQuotes(searchstr) + "') > 0 and Instr(' " + HandleQuotes(searchedsections) + "',  ',' + [Section] + ',') <= 0 and Instr(' " + HandleQuotes(searchedtextids) + "',  ',' + Cstr(PubTextID) + ',') <= 0 and PublicationID = " + TopDoc + " Order By  PubTextID, [ChapterOrder]"; }
                        else { x = "Select [Text], PubTextID, [Chapter], [Section] from PubText where " + " Instr([Text], '" + HandleQuotes(searchstr) + "') > 0 and Instr(' " + searchedtextids + "',  ',' + Cstr(PubTextID) + ',') <= 0  and PublicationID = " + TopDoc + " Order By  PubTextID, [ChapterOrder]"; }
                    }
                    if (SearchType == 3)
                    {
                        if (searchedsections.Length > 0)
                        {
                            x = "Select [Text], PubTextID, [Chapter], [Section] ";
                            x = x + " FROM PubText INNER JOIN Publications ON PubText.PublicationID = Publications.PublicationID ";
                            x = x + "where " + " [Type] = 1 and Instr([Text], '" + HandleQuotes(searchstr) + "') > 0 and Instr(' " + HandleQuotes(searchedsections) + "',  ',' + [Section] + ',') <= 0 and Instr(' " + HandleQuotes(searchedtextids) + "',  ',' + Cstr(PubTextID) + ',') <= 0 Order By  PubTextID, [ChapterOrder]";
                        }
                        else
                        {
                            x = "Select [Text], PubTextID, [Chapter], [Section] ";
                            x = x + " FROM PubText INNER JOIN Publications ON PubText.PublicationID = Publications.PublicationID ";
                            x = x + " where " + " [Type] = 1 and Instr([Text], '" + HandleQuotes(searchstr) + "') > 0 and Instr(' " + searchedtextids + "',  ',' + Cstr(PubTextID) + ',') <= 0  Order By  PubTextID, [ChapterOrder]";
                        }
                    }
                    if (SearchType == 4)
                    {
                        if (searchedsections.Length > 0) { x = "Select [Text], PubTextID, [Chapter], [Section] from PubText where " + " Instr([Text], '" + HandleQuotes(searchstr) + "') > 0 and Instr(' " + HandleQuotes(searchedsections) + "',  ',' + [Section] + ',') <= 0 and Instr(' " + HandleQuotes(searchedtextids) + "',  ',' + Cstr(PubTextID) + ',') <= 0 Order By  PubTextID, [ChapterOrder]"; }
                        else { x = "Select [Text], PubTextID, [Chapter], [Section] from PubText where " + " Instr([Text], '" + HandleQuotes(searchstr) + "') > 0 and Instr(' " + searchedtextids + "',  ',' + Cstr(PubTextID) + ',') <= 0  Order By  PubTextID, [ChapterOrder]"; }
                    }
                    if (SearchType == 5)
                    { x = "Select [Text], PubTextID, [Chapter], [Section] "; x = x + " FROM PubText "; x = x + " where " + " PubTextID = " + InDoc + " Order By [ChapterOrder]"; }
                    stopthis = false; OleDbDataAdapter da = new OleDbDataAdapter(); DataSet ds = new DataSet("ds"); OpenDataAdapter(ref da, x, ref conn); OpenDataSet(ref da, ref ds);
                    // No rows left means the scope is exhausted; this ends the outer loop and
                    // falls through to the reset below.
                    if (ds.Tables[0].Rows.Count <= 0) { break; }
                    for (int ctr = 0; ctr < ds.Tables[0].Rows.Count; ctr++)
                    {
                        DataRow rowSection = ds.Tables[0].Rows[ctr];
                        // Each examined row's ID is added, so a repeated query at this level no
                        // longer returns it.
                        if (searchedtextids.IndexOf("," + rowSection["PubTextID"].ToString() + ",") == -1) { searchedtextids = searchedtextids + "," + rowSection["PubTextID"].ToString() + ","; }
                        p = System.Convert.ToInt32(rowSection["PubTextID"].ToString()); lastpubtextid = p;
                        offset = 0; searchedtextids = searchedtextids + ";" + rowSection["PubTextID"].ToString() + ",";
                        textfound = rowSection["Text"].ToString().ToUpper();
                        string otextfound = rowSection["Text"].ToString();
                        int inthis = textfound.IndexOf(searchstr.ToUpper());
                        // In new-window mode the first row containing the text is returned without
                        // touching the tree or the box.
                        if (newwindow == true && inthis > -1) { outtext = otextfound; rtf.HideSelection = false; outpubtextid = System.Convert.ToInt32(rowSection["PubTextID"]); return true; }
                        if (inthis > -1)
                        {
                            // The row's node is found by the PubTextID in its tag. The box is then
                            // searched again from its start, so a match is reported only if rtf
                            // contains searchstr after the node is selected; otherwise the next
                            // row is tried.
                            tn = FindNodeKey(tv, rowSection["PubTextID"].ToString(), false, true, NodesToSkip);
                            string firstchars = tn.Text;
                            if (firstchars.Length > 0)
                            {
                                stopthis = false; tv.SelectedNode = tn;
                                textfound = rtf.Text.ToUpper();
                                inthis = textfound.IndexOf(searchstr.ToUpper());
                                if (inthis > -1) { rtf.SelectionStart = inthis + offset; rtf.SelectionLength = searchstr.Length; rtf.Select(inthis + offset, searchstr.Length); textfound = rtf.SelectedText; rtf.HideSelection = false; return true; }
                            }
                        }
                    }
                    // Types 1 and 5 run their query once. Types 2 to 4 run it again, now excluding
                    // every row just examined, until a query returns nothing or a match is shown.
                    if (SearchType == 1) { break; } else if (SearchType == 5) { break; } else if (SearchType == 1) { break; }
                }
                // Clearing searchedtextids and searchedsections here is what lets a later search
                // visit the same rows again.
                stopthis = false; tv.SelectedNode = parenttn; searchedsections = ""; searchedtextids = ""; NodesToSkip = 0;
                return false;
            }
            catch (Exception exc) { Er(0, exc, "SearchText"); return false; }
        }

        /// <summary>
        /// Applies the stored tag, note and verse-number styles to rt, hiding the box during the
        /// many selection changes and showing it again on both the normal and the error path. Verse
        /// numbers are styled only for doctype '1', and dictionary entries are bolded only for
        /// doctype '2' with BoldDictionaryEntries set. The doctype parameter hides the field of the
        /// same name.
        /// </summary>
        public void HandleDocFormat(RichTextBox rt, string doctype, bool boldversenos, bool BoldDictionaryEntries)
        {
            try
            {
                rt.Visible = false; Application.DoEvents(); Application.DoEvents();
                if (doctype == "1") { FontVerseNumbers(rt, VerseNoFont, VerseNoFontColor); }
                FontTags(rt, TagFont, TagFontColor);
                FontNotes(rt, NoteFont, NoteFontColor);
                if (doctype == "2") { if (BoldDictionaryEntries) { rt.Font = new System.Drawing.Font(rt.Font, FontStyle.Bold); rt.Font = new System.Drawing.Font(rt.Font, FontStyle.Regular); BoldDictionaryEntry(rt); } }
                rt.HideSelection = false;
                rt.Visible = true;
            }
            catch (Exception exc) { Er(0, exc, "HandleDocFormat"); rt.Visible = true; }
        }

        /// <summary>
        /// Builds and shows a new context menu at the mouse position over rt. The boxes, tree, text
        /// ID and publication ID are stored in fields first, because the Click handlers take no
        /// arguments and read them from there. Return and chapter-break items appear only when
        /// iseditable is true. Always returns 0.
        /// </summary>
        public int ShowTextMenu(RichTextBox listenb, System.Windows.Forms.MouseEventArgs e, RichTextBox rt, bool iseditable, bool HasHighlight, bool isOverBK, bool isOverBKNote, System.Windows.Forms.TreeView tv, int currenttextid, int PubID, ref GroupBox gb, ref RichTextBox tb)
        {
            try
            {
                agrpbox = gb;
                atxtbox = tb;
                selectedTV = tv;
                ID = currenttextid;
                ID2 = PubID;
                editabledoc = iseditable;
                System.Windows.Forms.MenuItem mnuInsertReturn = new System.Windows.Forms.MenuItem(); mnuInsertReturn.Text = "Insert Return at Cursor"; mnuInsertReturn.Click += new System.EventHandler(this.mnuInsertReturn_Click);
                // Enabling rules: items that insert at the cursor require that nothing is
                // highlighted, items that act on a selection require a highlight, and the
                // delete-note, delete-bookmark and listen-to-bookmark items require the caret to
                // be over the matching tag, as reported by isOverBKNote and isOverBK.
                mnuInsertReturn.Enabled = !(HasHighlight);
                System.Windows.Forms.MenuItem mnuDeleteReturns = new System.Windows.Forms.MenuItem(); mnuDeleteReturns.Text = "Delete Highlighted Return(s)"; mnuDeleteReturns.Click += new System.EventHandler(this.mnuDeleteReturns_Click); mnuDeleteReturns.Enabled = HasHighlight;
                System.Windows.Forms.MenuItem mnuInsertNote = new System.Windows.Forms.MenuItem(); mnuInsertNote.Enabled = !(HasHighlight); mnuInsertNote.Text = "Insert Note at Cursor"; mnuInsertNote.Click += new System.EventHandler(this.mnuInsertNote_Click);
                System.Windows.Forms.MenuItem mnuDeleteNote = new System.Windows.Forms.MenuItem(); mnuDeleteNote.Text = "Delete Note"; mnuDeleteNote.Enabled = isOverBKNote; mnuDeleteNote.Click += new System.EventHandler(this.mnuDeleteNote_Click);
                System.Windows.Forms.MenuItem mnuBookmark = new System.Windows.Forms.MenuItem(); mnuBookmark.Text = "Bookmark Highlighted"; mnuBookmark.Enabled = HasHighlight; mnuBookmark.Click += new System.EventHandler(this.mnuBookmark_Click);
                System.Windows.Forms.MenuItem mnuDeleteBookmark = new System.Windows.Forms.MenuItem(); mnuDeleteBookmark.Enabled = isOverBK; mnuDeleteBookmark.Text = "Delete Bookmark"; mnuDeleteBookmark.Click += new System.EventHandler(this.mnuDeleteBookmark_Click);
                System.Windows.Forms.MenuItem bar1 = new System.Windows.Forms.MenuItem(); bar1.Enabled = false; bar1.Text = "-";
                System.Windows.Forms.MenuItem mnuListenHighlighted = new System.Windows.Forms.MenuItem(); mnuListenHighlighted.Enabled = HasHighlight; mnuListenHighlighted.Text = "Listen to Highlighted"; mnuListenHighlighted.Click += new System.EventHandler(this.mnuListenHighlighted_Click);
                // The second Enabled assignment overrides the first, so this item follows isOverBK
                // alone.
                System.Windows.Forms.MenuItem mnuListenBookmark = new System.Windows.Forms.MenuItem(); mnuListenBookmark.Enabled = isOverBK || !(HasHighlight); mnuListenBookmark.Text = "Listen to Bookmark"; mnuListenBookmark.Enabled = isOverBK; mnuListenBookmark.Click += new System.EventHandler(this.mnuListenBookmark_Click);
                System.Windows.Forms.MenuItem bar2 = new System.Windows.Forms.MenuItem(); bar2.Enabled = false; bar2.Text = "-";
                System.Windows.Forms.MenuItem mnuChapterBreak = new System.Windows.Forms.MenuItem(); mnuChapterBreak.Enabled = true; mnuChapterBreak.Text = "Insert Chapter Break"; mnuChapterBreak.Click += new System.EventHandler(this.mnuChapterBreak_Click);
                System.Windows.Forms.ContextMenu textMenu = new System.Windows.Forms.ContextMenu();
                if (iseditable) { textMenu.MenuItems.Add(mnuInsertReturn); textMenu.MenuItems.Add(mnuDeleteReturns); }
                textMenu.MenuItems.Add(mnuInsertNote); textMenu.MenuItems.Add(mnuDeleteNote); textMenu.MenuItems.Add(mnuBookmark); textMenu.MenuItems.Add(mnuDeleteBookmark); textMenu.MenuItems.Add(bar1);
                textMenu.MenuItems.Add(mnuListenHighlighted); textMenu.MenuItems.Add(mnuListenBookmark);
                if (iseditable) { textMenu.MenuItems.Add(bar2); textMenu.MenuItems.Add(mnuChapterBreak); }
                richbox = rt;
                listenbox = listenb;
                textMenu.Show(rt, new Point(e.Location.X, e.Location.Y)); return 0;
            }
            catch (Exception exc) { Er(0, exc, "ShowTreeMenu"); return 0; }
        }

        /// <summary>
        /// Replaces any selection with two newlines and saves the whole box text to PubText row ID.
        /// Text is moved through the clipboard with Cut and Paste, so the user's clipboard ends up
        /// holding the inserted text, and the cut selection is not kept.
        /// </summary>
        private void mnuInsertReturn_Click(object sender, System.EventArgs e)
        {
            try
            {
                string rt = "\n\n"; richbox.Cut(); richbox.SelectionLength = 0;
                if (rt.Length <= 0) { rt = rt + " "; }
                System.Windows.Forms.Clipboard.SetText(rt);
                richbox.Paste();
                // ID 0 means no database row is tied to the box, and the edit then stays on screen
                // only; the other handlers follow the same rule.
                if (ID > 0)
                {
                    string newtext = richbox.Text;
                    string sql = "select * from PubText Where PubTextID = " + ID; UpdateDB(sql, "[Text]", newtext);
                }
                StatusLabel.Text = "Inserted return";
            }
            catch (Exception exc) { Er(0, exc, "mnuInsertReturn_Click"); }
        }

        /// <summary>
        /// Splits the current PubText row at the caret: the part before stays in row ID, the part
        /// after becomes a new row of publication ID2, and then every row of that publication is
        /// renumbered in ChapterOrder order. The text boxes are cleared and disabled during the
        /// work and are left cleared and disabled at the end, after the tree has been rebuilt with
        /// LoadTree.
        /// </summary>
        private void mnuChapterBreak_Click(object sender, System.EventArgs e)
        {
            try
            {
                // l is the number of characters from the caret to the end of the text, i.e. the
                // size of the new chapter.
                string l = (richbox.Text.Length - richbox.SelectionStart).ToString();
                string label = "Are you sure you want to create a new chapter starting at the cursor position?"; label = label + "\n\nThe new chapter will contain " + l + " characters.";
                DialogResult result2 = MessageBox.Show(label, "Insert Chapter Break?", MessageBoxButtons.YesNo);
                if (result2 != System.Windows.Forms.DialogResult.Yes) { return; }
                richbox.HideSelection = true;
                int i = richbox.SelectionStart;
                richbox.SelectionStart = 0; richbox.SelectionLength = i;
                string nt1 = richbox.SelectedText;
                richbox.SelectionStart = i; richbox.SelectionLength = richbox.Text.Length - richbox.SelectionStart;
                string nt2 = richbox.SelectedText;
                TreeNode thenode = selectedTV.SelectedNode;
                agrpbox.Enabled = false; atxtbox.Text = ""; atxtbox.Enabled = false; richbox.Text = ""; richbox.Enabled = false;
                atxtbox.Update(); richbox.Update();
                string sql = "Select Count(PubTextID) as cnt from PubText where PublicationID = " + ID2.ToString();
                string numchapters = getDBValue(sql);
                if (numchapters.Length <= 0) { return; }
                // By default the new row is named 'Chapter n+1' for n existing rows of the
                // publication.
                int max = System.Convert.ToInt32(numchapters) + 1; 
                string segment = "";
                // Example: ChapName 'Chapter 7' has its space at index 7, so max becomes 8 and
                // segment '7.5', which is used as the new row's Order and ChapterOrder.
                if (ChapName.IndexOf(" ")>3) //If current node is a chapter, then insert a half chapter between two chapters
                { max = System.Convert.ToInt32(ChapName.Substring(ChapName.IndexOf(" ") + 1).Trim()) + 1; segment = (max - 1).ToString() + ".5"; }
                sql = "select * from PubText Where PubTextID = " + ID; UpdateDB(sql, "[Text]", nt1);
                // InsertDB uses the select of row ID only for the table schema, so that row must
                // exist.
                sql = "Select * from PubText Where PubTextID = " + ID; InsertDB(sql, "Text", nt2, "PublicationID", ID2.ToString(), "Section", "Chapter " + max, "Chapter", " ", "Order", segment, "ChapterOrder", segment);
                sql = "Select * from PubText Where PublicationID = " + ID2.ToString() + " Order by [ChapterOrder] asc";
                OleDbDataAdapter da = new OleDbDataAdapter(); DataSet ds = new DataSet("ds"); OpenDataAdapter(ref da, sql, ref conn); OpenDataSet(ref da, ref ds);
                // Renumbering rewrites every row in ChapterOrder order: row k, counting from 1,
                // gets Section 'Chapter k', ChapterOrder k padded to three digits, e.g. '007',
                // Chapter ' ' and Order k-1. Rows past 999 get four digits with no padding.
                for (int ctr = 0; ctr <= ds.Tables[0].Rows.Count - 1; ctr++)
                {
                    DataRow r = ds.Tables[0].Rows[ctr];
                    string n = (ctr + 1).ToString();
                    r["Section"] = "Chapter " + n;
                    if (n.Length == 2) { n = "0" + n; } else if (n.Length == 1) { n = "00" + n; }
                    r["ChapterOrder"] = n; r["Chapter"] = " "; r["Order"] = ctr.ToString();
                }
                // One Update call writes all changed rows through the command builder attached in
                // OpenDataSet.
                da.Update(ds);
                ds.Dispose(); da.Dispose();
                // nt1 is passed as LoadTree's ref editabledocs accumulator.
                LoadTree(ref nt1, ref selectedTV);
                StatusLabel.Text = "Inserted chapter";
                selectedTV.SelectedNode = thenode;
                richbox.SelectionStart = 0; richbox.SelectionLength = 0;
                agrpbox.Enabled = false; atxtbox.Text = ""; atxtbox.Enabled = false; richbox.Text = ""; richbox.Enabled = false;
                richbox.HideSelection = false; menuationtaken = "9";
            }
            catch (Exception exc) { Er(0, exc, "mnuChapterBreak_Click"); }
        }

        /// <summary>
        /// Removes every '\n' from the selection, puts the result back in its place and saves the
        /// box text, e.g. 'a\nb\n' becomes 'ab'.
        /// </summary>
        private void mnuDeleteReturns_Click(object sender, System.EventArgs e)
        {
            try
            {
                string rt = richbox.SelectedText;
                richbox.Cut(); richbox.SelectionLength = 0; rt = replacechars(rt, "\n", "", false);
                // Clipboard.SetText rejects an empty string, so a selection made only of newlines
                // is replaced by a single space.
                if (rt.Length <= 0) { rt = rt + " "; }
                System.Windows.Forms.Clipboard.SetText(rt);
                richbox.Paste();
                if (ID > 0)
                {
                    string newtext = richbox.Text;
                    string sql = "Select * from PubText Where PubTextID = " + ID; UpdateDB(sql, "Text", newtext); menuationtaken = "b";
                }
            }
            catch (Exception exc) { Er(0, exc, "mnuDeleteReturns_Click"); }
        }

        /// <summary>
        /// Asks for a note through EnterNote and, when both values are filled in, inserts
        /// '&lt;nKEY&gt;TEXT&lt;/n&gt;' at the caret, KEY being svalue2 and TEXT svalue1. With ID
        /// set it saves the box text and adds a Bookmarks row with TypeCode 'Note'; its
        /// Abbreviation holds KEY, the value mnuDeleteNote later deletes by, and its Description is
        /// the first 30 characters of TEXT.
        /// </summary>
        private void mnuInsertNote_Click(object sender, System.EventArgs e)
        {
            try
            {
                EnterNote p = new EnterNote(); p.ShowDialog();
                if (p.pgm.svalue1.Length > 0 && p.pgm.svalue2.Length > 0)
                {
                    richbox.SelectionLength = 0; System.Windows.Forms.Clipboard.SetText(stag + "n" + p.pgm.svalue2 + etag + p.pgm.svalue1 + stag + "/n" + etag);
                    richbox.Paste(); 
                    if (ID > 0)
                    {
                        string newtext = richbox.Text; string sql = "select * from PubText Where PubTextID = " + ID; UpdateDB(sql, "[Text]", newtext);

                        string dname = p.pgm.svalue1; string notetext = p.pgm.svalue2; if (p.pgm.svalue1.Length > 30) { dname = p.pgm.svalue1.Substring(0, 30); } string catid = "0"; string sql2 = "";
                        // The category is looked up in Lists by its description; no selection or
                        // no match stores '0'.
                        if (p.cboCategory2.Text.Length > 0) { sql2 = getDBValue("Select ListID from Lists Where [Description] = '" + HandleQuotes(p.cboCategory2.Text) + "'"); if (sql2.Length > 0) { catid = sql2; } }
                        // Enabled -1 is Jet's value for true, and Created is written in the
                        // current culture's date format.
                        string chapname = " "; string sectionname = " "; sql = "Insert into Bookmarks ([Created], [Description], CategoryID, TypeCode, Abbreviation, PubTextID, PublicationID, Enabled, [Section], [Chapter]) Values('" + System.DateTime.Now.ToString() + "', '" + HandleQuotes(dname) + "','" + catid + "', 'Note', '" + HandleQuotes(notetext) + "', " + ID.ToString() + ", " + ID2.ToString() + ", -1, '" + chapname + "', '" + sectionname + "')";
                        Execute(sql, ref conn); menuationtaken = "1";
                    }
                    StatusLabel.Text = "Insreted Note";
                }
            }
            catch (Exception exc) { Er(0, exc, "mnuInsertNote_Click"); }
        }

        /// <summary>
        /// True when s3 occurs before s2 in s1 and both first occurrences lie past index 0; an
        /// occurrence at index 0 counts as absent. Example: s1 'x&lt;/n&gt;y&lt;n&gt;' with s2
        /// '&lt;n&gt;' and s3 '&lt;/n&gt;' gives positions 6 and 1, so true.
        /// </summary>
        private bool ContainsTwoStrings(string s1, string s2, string s3)
        {
            int first = s1.IndexOf(s2); int second = s1.IndexOf(s3);
            if (first > 0 && second > 0 && second < first) { return true; }
            return false;
        }

        /// <summary>
        /// Deletes the note around the caret. It looks for '&lt;n' in the 20 characters starting 10
        /// before the caret, takes the opening tag text up to '&gt;', e.g. '&lt;nK', selects that
        /// text's first occurrence in the box and grows the selection one character at a time until
        /// it holds the whole closing '&lt;/n&gt;'. It then cuts that span, so both tags and the
        /// note text go. With ID set it saves the text and deletes the Bookmarks rows whose
        /// Abbreviation is the key, here 'K'.
        /// </summary>
        private void mnuDeleteNote_Click(object sender, System.EventArgs e)
        {
            try
            {
                richbox.HideSelection = true; richbox.SelectionStart = Math.Max(0, richbox.SelectionStart - 10); richbox.SelectionLength = 20;
                string str = richbox.SelectedText; int x1 = str.IndexOf(stag + "n"); string intag = ""; int posadd = 0; int maxstart = 0;
                if (x1 >= 0)
                {
                    str = str.Substring(x1); int tag1 = str.IndexOf(etag); if (x1 > -1) { intag = str.Substring(0, tag1); } richbox.Find(intag);
                    int maxloc = richbox.Text.Length - richbox.SelectionStart - 2; richbox.SelectionLength = maxloc;
                    bool istwo = ContainsTwoStrings(richbox.SelectedText, stag + "n" + etag, stag + "/n" + etag);
                    // The closing tag must lie within 1500 characters of the opening one;
                    // otherwise nothing is removed.
                    while (posadd < 1500)
                    {
                        posadd = posadd + 1; richbox.SelectionLength = posadd; str = richbox.SelectedText; maxstart = str.IndexOf(stag + "/n" + etag);
                        if (maxstart > 0)
                        {
                            richbox.SelectionLength = posadd; richbox.Cut(); richbox.SelectionLength = 0;
                            richbox.HideSelection = false;
                            if (ID > 0)
                            {
                                string newtext = richbox.Text; string sql = "select * from PubText Where PubTextID = " + ID; UpdateDB(sql, "[Text]", newtext);

                                // The key is recovered by stripping '<n', '<' and '>' from the tag
                                // text, which matches the Abbreviation stored by mnuInsertNote.
                                intag = intag.Replace("<n", "");
                                intag = intag.Replace("<", ""); intag = intag.Replace(">", ""); Execute("Delete From Bookmarks Where Abbreviation = '" + HandleQuotes(intag) + "'", ref conn);
                                richbox.Cut(); menuationtaken = "2";
                            }
                            break;
                        }
                        richbox.HideSelection = false;
                        StatusLabel.Text = "Deleted Note";
                    }
                }
            }
            catch (Exception exc)
            { Er(0, exc, "mnuDeleteNote_Click"); }
        }

        /// <summary>
        /// Fills lv with AudioFiles rows joined to their category name. A catfilter above 0 limits
        /// the list to one category; Selected 0 shows every row, -1 shows rows whose Selected is
        /// not -1 (Jet true), and any other value shows only selected rows. Rows are ordered by
        /// [Order] with naturalorder, otherwise by newest Created first or by FileName.
        /// SubItems[1].Tag holds AudioFilesID and SubItems[2].Tag holds CategoryID.
        /// </summary>
        public void LoadAudioFiles(ListView lv, int catfilter, int Selected, bool SortByDate, bool naturalorder)
        {
            try
            {
                string sql = "SELECT Lists.Description as Category, * FROM AudioFiles LEFT JOIN Lists ON AudioFiles.CategoryID = Lists.ListID ";
                if (catfilter > 0) { sql = sql + " Where CategoryID = " + catfilter; }
                // Whether the query already holds ' Where ' decides if the next condition is
                // joined with 'and' or starts the clause.
                if (Selected != 0)
                { if (sql.IndexOf(" Where ") > 0) { if (Selected == -1) { sql = sql + " and [Selected] <> -1 "; } else { sql = sql + " and [Selected] = -1 "; } }
                    else { if (Selected == -1) { sql = sql + " Where [Selected] <> -1 "; } else { sql = sql + " Where [Selected] = -1 "; } }
                }
                if (!naturalorder)
                { if (SortByDate) { sql = sql + " Order by [Created] desc"; } else { sql = sql + " Order by [FileName]"; } }
                else { sql = sql + " Order by [Order]"; }
                OleDbDataAdapter da = new OleDbDataAdapter(); DataSet ds = new DataSet("ds"); OpenDataAdapter(ref da, sql, ref conn); OpenDataSet(ref da, ref ds);
                lv.Items.Clear(); lv.Columns.Clear(); lv.View = System.Windows.Forms.View.Details; lv.GridLines = true;
                System.Windows.Forms.ColumnHeader col1 = new ColumnHeader(); col1.Text = "File"; col1.Width = 135; lv.Columns.Add(col1);
                System.Windows.Forms.ColumnHeader col4 = new ColumnHeader(); col4.Text = "Description"; col4.Width = 170; lv.Columns.Add(col4);
                System.Windows.Forms.ColumnHeader col5 = new ColumnHeader(); col5.Text = "Category"; col5.Width = 120; lv.Columns.Add(col5);
                System.Windows.Forms.ColumnHeader col2 = new ColumnHeader(); col2.Text = "Created"; col2.Width = 110; lv.Columns.Add(col2);
                for (int ctr = 0; ctr < ds.Tables[0].Rows.Count; ctr++)
                {
                    DataRow mybk = ds.Tables[0].Rows[ctr];
                    System.Windows.Forms.ListViewItem li = new System.Windows.Forms.ListViewItem(); li.Text = mybk["Filename"].ToString(); li.SubItems.Add(mybk["Description"].ToString());
                    li.SubItems[1].Tag = mybk["AudioFilesID"].ToString(); li.SubItems.Add(mybk["Category"].ToString()); li.SubItems[2].Tag = mybk["CategoryID"].ToString();
                    li.SubItems.Add(mybk["Created"].ToString());
                    lv.Items.Add(li);
                }
            }
            catch (Exception exc) { Er(0, exc, "LoadAudioFiles"); }
        }

        /// <summary>
        /// Fills lv with Schedules rows, newest StartDate first, optionally for one category only,
        /// keeping ScheduleID in SubItems[1].Tag.
        /// </summary>
        public void LoadSchedule(ListView lv, int catfilter)
        {
            try
            {
                string sql = "SELECT Lists.Description as Category, * FROM Schedules LEFT JOIN Lists ON Schedules.CategoryID = Lists.ListID ";
                if (catfilter > 0) { sql = sql + " Where CategoryID = " + catfilter; }
                sql = sql + " Order by [StartDate] desc";
                OleDbDataAdapter da = new OleDbDataAdapter(); DataSet ds = new DataSet("ds"); OpenDataAdapter(ref da, sql, ref conn); OpenDataSet(ref da, ref ds);
                lv.Items.Clear(); lv.Columns.Clear(); lv.View = System.Windows.Forms.View.Details; lv.GridLines = true;
                System.Windows.Forms.ColumnHeader col1 = new ColumnHeader(); col1.Text = "Status"; col1.Width = 80; lv.Columns.Add(col1);
                System.Windows.Forms.ColumnHeader colf = new ColumnHeader(); colf.Text = "Audio File"; colf.Width = 110; lv.Columns.Add(colf);
                System.Windows.Forms.ColumnHeader col2 = new ColumnHeader(); col2.Text = "Start Date"; col2.Width = 110; lv.Columns.Add(col2);
                System.Windows.Forms.ColumnHeader col3 = new ColumnHeader(); col3.Text = "End Date"; col3.Width = 110; lv.Columns.Add(col3);
                System.Windows.Forms.ColumnHeader col12 = new ColumnHeader(); col12.Text = "Days"; col12.Width = 140; lv.Columns.Add(col12);
                System.Windows.Forms.ColumnHeader col15 = new ColumnHeader(); col15.Text = "Description"; col15.Width = 140; lv.Columns.Add(col15);
                System.Windows.Forms.ColumnHeader col17 = new ColumnHeader(); col17.Text = "Category"; col17.Width = 100; lv.Columns.Add(col17);
                System.Windows.Forms.ColumnHeader col18 = new ColumnHeader(); col18.Text = "Times Played"; col18.Width = 90; lv.Columns.Add(col18);
                System.Windows.Forms.ColumnHeader col4 = new ColumnHeader(); col4.Text = "Last Played"; col4.Width = 90; lv.Columns.Add(col4);
                System.Windows.Forms.ColumnHeader col5 = new ColumnHeader(); col5.Text = "Created"; col5.Width = 100; lv.Columns.Add(col5);
                for (int ctr = 0; ctr < ds.Tables[0].Rows.Count; ctr++)
                {
                    DataRow mybk = ds.Tables[0].Rows[ctr];
                    System.Windows.Forms.ListViewItem li = new System.Windows.Forms.ListViewItem();

                    string d = "";
                    li.Text = mybk["Status"].ToString(); li.SubItems.Add(mybk["AudioFile"].ToString()); li.SubItems[1].Tag = mybk["ScheduleID"].ToString(); li.SubItems.Add(mybk["StartDate"].ToString()); li.SubItems.Add(mybk["EndDate"].ToString());
                    // DaysOfWeek is shown without its trailing comma, e.g. 'Mon,Wed,' as
                    // 'Mon,Wed'. A value of two characters or fewer, or one that does not end in a
                    // comma, shows as blank.
                    if (mybk["DaysOfWeek"].ToString().Length > 2)
                    { if (mybk["DaysOfWeek"].ToString().Substring(mybk["DaysOfWeek"].ToString().Length - 1, 1) == ",") { d = mybk["DaysOfWeek"].ToString().Substring(0, mybk["DaysOfWeek"].ToString().Length - 1); } }
                    li.SubItems.Add(d); li.SubItems.Add(mybk["Description"].ToString()); li.SubItems.Add(mybk["Category"].ToString()); li.SubItems.Add(mybk["TimesPlayed"].ToString()); li.SubItems.Add(mybk["LastPlayed"].ToString());
                    li.SubItems.Add(mybk["Created"].ToString());
                    lv.Items.Add(li);
                }
            }
            catch (Exception exc) { Er(0, exc, "LoadSchedule"); }
        }

        /// <summary>
        /// Wraps the highlighted text as '&lt;bKEY&gt;text&lt;/b&gt;', KEY being the dialog's
        /// svalue2. With ID set it saves the box text and adds a Bookmarks row with TypeCode
        /// 'Bookmark', Abbreviation KEY and Description svalue1.
        /// </summary>
        private void mnuBookmark_Click(object sender, System.EventArgs e)
        {
            try
            {
                EnterNote p = new EnterNote(); p.atype = 2; p.ShowDialog();
                if (p.pgm.svalue1.Length > 0 && p.pgm.svalue2.Length > 0)
                {
                    string hightlighttext = richbox.SelectedText; string lastletter; bool addno = false;
                    // A trailing newline on a selection longer than four characters is moved
                    // outside the closing tag: 'Hello\n' becomes '<bK>Hello</b>\n', so the tag
                    // does not take in the line break.
                    if (hightlighttext.Length > 4) { lastletter = hightlighttext.Substring(hightlighttext.Length - 1, 1); if (lastletter.IndexOf("\n") >= 0) { hightlighttext = hightlighttext.Substring(0, hightlighttext.Length - 1); addno = true; } }
                    richbox.Cut();
                    if (addno)
                        System.Windows.Forms.Clipboard.SetText(stag + "b" + p.pgm.svalue2 + etag + hightlighttext + stag + "/b" + etag + "\n");
                    else
                        System.Windows.Forms.Clipboard.SetText(stag + "b" + p.pgm.svalue2 + etag + hightlighttext + stag + "/b" + etag);
                    richbox.Paste();
                    if (ID > 0)
                    {
                        string newtext = richbox.Text; string sql = "select * from PubText Where PubTextID = " + ID; UpdateDB(sql, "[Text]", newtext);

                        string dname = p.pgm.svalue1; string catid = "0"; string sql2 = "";
                        if (p.cboCategory2.Text.Length > 0) { sql2 = getDBValue("Select ListID from Lists Where [Description] = '" + HandleQuotes(p.cboCategory2.Text) + "'"); if (sql2.Length > 0) { catid = sql2; } }
                        string chapname = " "; string sectionname = " ";
                        sql = "Insert into Bookmarks ([Created], [Description], CategoryID, TypeCode, Abbreviation, PubTextID, PublicationID, Enabled, [Section], [Chapter]) Values('" + System.DateTime.Now.ToString() + "', '" + HandleQuotes(dname) + "','" + catid + "', 'Bookmark', '" + HandleQuotes(p.pgm.svalue2) + "', " + ID.ToString() + ", " + ID2.ToString() + ", -1, '" + chapname + "', '" + sectionname + "')";
                        Execute(sql, ref conn); menuationtaken = "3";
                    }
                    StatusLabel.Text = "Bookmarked Text";
                }
            }
            catch (Exception exc)
            { Er(0, exc, "mnuBookmark_Click"); }
        }

        /// <summary>
        /// Removes the bookmark tags around the caret and the bookmark's row while keeping the
        /// bookmarked text. It first widens the selection backwards, up to 12 steps, until it
        /// contains '&lt;b', then reads the opening tag, which must be at most 18 characters long,
        /// so keys of up to 15 characters. The opening tag is cut and saved; then the selection
        /// grows from the same spot until it reaches the first '&lt;/b&gt;', at most 1500
        /// characters on, and those four characters are cut and saved with an UPDATE statement.
        /// </summary>
        private void mnuDeleteBookmark_Click(object sender, System.EventArgs e)
        {
            try
            {
                richbox.HideSelection = true; int i; for (i = 1; i <= 12; i++) { if (richbox.SelectedText.IndexOf(stag + "b") >= 0) { break; } if (richbox.SelectionStart - 1 >= 0) { richbox.SelectionStart = richbox.SelectionStart - 1; richbox.SelectionLength = i; } }
                string str = richbox.SelectedText;
                int x1 = str.IndexOf(stag + "b");
                int posadd = 0; int maxstart = 0;
                if (x1 >= 0)
                {
                    int x2 = richbox.SelectionStart + x1;
                    richbox.SelectionStart = x2;
                    // Substring(2, Length - 3) drops the two characters '<b' and the final '>':
                    // '<bK12>' gives the key 'K12'.
                    while (posadd < 18) { posadd = posadd + 1; richbox.SelectionLength = posadd; str = richbox.SelectedText; maxstart = str.IndexOf(etag); if (maxstart > 0) { richbox.SelectionLength = posadd; string bkid = richbox.SelectedText.Substring(2, richbox.SelectedText.Length - 3); Execute("Delete From Bookmarks Where [abbreviation] = '" + HandleQuotes(bkid) + "'", ref conn); System.Windows.Forms.Application.DoEvents(); richbox.Cut(); richbox.SelectionLength = 0; if (ID > 0) { string newtext = richbox.Text; string sql = "select * from PubText Where PubTextID = " + ID; UpdateDB(sql, "[Text]", newtext); } break; } }
                    posadd = 0; while (posadd < 1500)
                    {
                        // After '</b>' is found, the selection is narrowed to its last four
                        // characters and checked again before the cut, so only the closing tag is
                        // removed.
                        posadd = posadd + 1; richbox.SelectionLength = posadd; str = richbox.SelectedText; maxstart = str.IndexOf(stag + "/b" + etag); if (maxstart > 0) { richbox.SelectionStart = richbox.SelectionStart + richbox.SelectionLength - 4; richbox.SelectionLength = 4; if (richbox.SelectedText.IndexOf(stag + "/b" + etag) < 0) { break; } richbox.Cut(); richbox.SelectionLength = 0;
                            if (ID > 0)
                            {
                                string newtext = HandleQuotes(richbox.Text);
                                string sql = "Update PubText Set [Text] = '" + newtext + "' Where PubTextID = " + ID;
                                Execute(sql, ref conn);
                                menuationtaken = "4";
                            }
                            StatusLabel.Text = "Deleted Bookmark"; break;
                        }
                    }
                }
                richbox.HideSelection = false;
            }
            catch (Exception exc) { Er(0, exc, "mnuDeleteBookmark_Click"); }
        }

        /// <summary>
        /// Deletes Bookmarks row bkid, then removes from the text of row pubtextid the first
        /// occurrence of tag, the whole opening tag such as '&lt;bK&gt;', and the first
        /// '&lt;/b&gt;' after it: 'x&lt;bK&gt;y&lt;/b&gt;z' becomes 'xyz'. Texts of nine characters
        /// or fewer are left as they are, and a text without tag is not written.
        /// </summary>
        public void DeleteBookmark(string tag, int pubtextid, int bkid)
        {
            try
            {
                Execute("Delete From Bookmarks Where Bookmarkid = " + bkid, ref conn);
                string sql = "select [Text] from PubText Where PubTextID = " + pubtextid.ToString(); string fulltext = getDBValue(sql); if (fulltext.Length <= 9) { return; }
                int i = fulltext.IndexOf(tag); int j = fulltext.IndexOf(stag + "/b" + etag);
                if (i >= 0)
                {
                    if (j > 0 && j > i)
                    { string s1 = fulltext.Substring(0, i); string s2 = fulltext.Substring(i + tag.Length); s2 = replacechars(s2, stag + "/b" + etag, "", true); fulltext = s1 + s2; sql = "select * from PubText Where PubTextID = " + pubtextid; UpdateDB(sql, "[Text]", fulltext); } 
                    else
                    { string s1 = fulltext.Substring(0, i); string s2 = fulltext.Substring(i + tag.Length); s2 = replacechars(s2, stag + "/b" + etag, "", true); fulltext = s1 + s2; sql = "select * from PubText Where PubTextID = " + pubtextid; UpdateDB(sql, "[Text]", fulltext); }
                }
            }
            catch (Exception exc) { Er(0, exc, "Deletebookmark"); }
        }

        /// <summary>
        /// Deletes Bookmarks row bkid and removes the note from the text, from the start of tag
        /// through the first '&lt;/n&gt;' after it, note text included: 'a&lt;nK&gt;hi&lt;/n&gt;b'
        /// becomes 'ab'. The 4 in Substring(j + 4) is the length of '&lt;/n&gt;'. Texts of nine
        /// characters or fewer are left unchanged.
        /// </summary>
        public void DeleteNote(string tag, int pubtextid, int bkid)
        {
            try
            {
                Execute("Delete From Bookmarks Where Bookmarkid = " + bkid, ref conn);
                string sql = "Select [Text] from PubText Where PubTextID = " + pubtextid.ToString(); string fulltext = getDBValue(sql); if (fulltext.Length <= 9) { return; }
                int i = fulltext.IndexOf(tag); if (i >= 0)
                {
                    string s1 = fulltext.Substring(0, i); string s2 = fulltext.Substring(i + tag.Length); int j = s2.IndexOf(stag + "/n" + etag); s2 = s2.Substring(j + 4); fulltext = s1 + s2;
                    sql = "select * from PubText Where PubTextID = " + pubtextid; UpdateDB(sql, "[Text]", fulltext);
                }
            }
            catch (Exception exc)
            { Er(0, exc, "DeleteNote"); }
        }

        private void m5_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Sends the highlighted text, after tag removal and dictionary substitution by
        /// TextToListen, to the listen box. With AppendNewText the text goes after a blank line
        /// when the box holds more than one character; otherwise it replaces the box content.
        /// </summary>
        private void mnuListenHighlighted_Click(object sender, System.EventArgs e)
        {
            try
            {
                string hightlighttext = richbox.SelectedText;
                string str2 = TextToListen(hightlighttext);
                if (AppendNewText)
                {
                    if (listenbox.Text.Length > 1) { listenbox.Text = listenbox.Text + "\n\n" + str2; } else { listenbox.Text = str2; }
                }
                else
                { listenbox.Text = str2; }
                menuationtaken = "6";
                StatusLabel.Text = "Text sent to the Audio tab";
            }
            catch (Exception exc) { Er(0, exc, "mnuListenHighlighted_Click"); }
        }

        /// <summary>
        /// Applies each dictionary entry with Status 'Yes', optionally only those of category
        /// catfilter, as a case-sensitive replacement of Input by Output. Entries run one after
        /// another in Input order, so outputs can feed later entries: with 'A' to 'B' and 'B' to
        /// 'C', an 'A' ends up as 'C'. An entry with an empty Input makes String.Replace throw, and
        /// the method then returns ''.
        /// </summary>
        public string TranslateText(string listn, int catfilter)
        {
            try
            {
                string sql = "SELECT * FROM Dictionary ";
                if (catfilter > 0) { sql = sql + " Where Status = 'Yes' and CategoryID = " + catfilter; }
                else { sql = sql + " Where Status = 'Yes'"; }
                sql = sql + " Order by [Input]";
                OleDbDataAdapter da = new OleDbDataAdapter(); DataSet ds = new DataSet("ds"); OpenDataAdapter(ref da, sql, ref conn); OpenDataSet(ref da, ref ds);
                for (int ctr = 0; ctr < ds.Tables[0].Rows.Count; ctr++)
                { DataRow mybk = ds.Tables[0].Rows[ctr]; listn = listn.Replace(mybk["Input"].ToString(), mybk["Output"].ToString()); }
                return listn;
            }
            catch (Exception exc) { Er(0, exc, "TranslateText"); return ""; }
        }

        /// <summary>
        /// Strips markup with RemoveTags type 0, then applies TranslateText with DictCategoryID
        /// when DoTranslation is set.
        /// </summary>
        public string TextToListen(string listn)
        {
            listn = RemoveTags(listn, 0);
            if (DoTranslation) { listn = TranslateText(listn, DictCategoryID); } return listn;
        }

        /// <summary>
        /// Removes square brackets and markup according to RemoveType: 0 removes everything, 1 only
        /// bookmark tags, 2 only verse numbers, 3 only notes. i is taken from the text as passed
        /// in, before any removal, and it is what type 1 checks for '&lt;b'.
        /// </summary>
        private string RemoveTags(string s, int RemoveType)
        {
            try
            {
                int i = s.IndexOf(stag + "b"); int p = s.IndexOf(etag); string note = "";
                s = removechars(s, "["); s = removechars(s, "]");
                // With RemoveNotes, each '<n' up to the next '</n>' is cut along with the text
                // between them, e.g. 'a<nK>hi</n>b' gives 'ab'. Without it, only the literal
                // strings '</>' and '<n>' are removed, so note text stays in place.
                if (RemoveType == 0 || RemoveType == 3)
                {
                    if (!RemoveNotes)
                    { i = s.IndexOf(stag + "n" + etag); s = removechars(s, stag + "/" + etag); s = removechars(s, stag + "n" + etag); s = removechars(s, stag + "/" + etag); }
                    else
                    { while (true) { i = s.IndexOf(stag + "n"); string zs1 = ""; string zs2 = ""; int l = s.IndexOf(stag + "/n" + etag); if (i > -1 && l > -1 && l > i) { zs1 = s.Substring(0, i); zs2 = s.Substring(l + 4); s = zs1 + zs2; } else { break; } } s = removechars(s, stag + "/n" + etag); s = removechars(s, stag + "n" + etag); s = removechars(s, stag + "/" + etag); }
                }
                if (RemoveType == 0 || RemoveType == 1)
                {
                    if (RemoveType == 1 && i < 0) { return s; }
                    // Every '</b>' is removed first. Then, starting at the first '<b', each
                    // '<...>' span is cut wherever it occurs and the next '<' and '>' are taken,
                    // so remaining tags of any kind go: '<bK>text</b>' becomes 'text'.
                    p = s.IndexOf(etag); i = s.IndexOf(stag + "b"); s = removechars(s, stag + "/b" + etag);
                    while (p >= 1 && (p > i && p < s.Length)) { note = s.Substring(i, p - i + 1); s = removechars(s, note); i = s.IndexOf(stag); p = s.IndexOf(etag); }
                }
                // The doctype field, not a parameter, decides this step. For '1' with type 0 or 2,
                // every digit is removed, verse numbers and any other numbers alike: '3 In the'
                // becomes ' In the'.
                if (doctype == "1")
                {
                    if (RemoveType == 0 || RemoveType == 2)
                    {
                        if (RemoveType == 1 && i < 0) { return s; }
                        s = removechars(s, stag + "/" + etag);
                        for (int ctr = 0; ctr <= 9; ctr++) { s = removechars(s, ctr.ToString()); }
                    }
                }
                return s;
            }
            catch (Exception exc) { Er(0, exc, "RemoveTags"); return ""; }
        }

        /// <summary>
        /// Finds the opening bookmark tag near the caret the same way mnuDeleteBookmark does and
        /// rebuilds it as '&lt;bKEY&gt;'. It then finds that tag's first occurrence in the box and
        /// the next '&lt;/b&gt;', and sends the text between them through TextToListen to the
        /// listen box, with the same append rule as mnuListenHighlighted.
        /// </summary>
        private void mnuListenBookmark_Click(object sender, System.EventArgs e)
        {
            try
            {
                richbox.HideSelection = true;
                int i; for (i = 1; i <= 12; i++) { if (richbox.SelectedText.IndexOf(stag + "b") >= 0) { break; } if (richbox.SelectionStart - 1 >= 0) { richbox.SelectionStart = richbox.SelectionStart - 1; richbox.SelectionLength = i; } }
                string str = richbox.SelectedText;
                int x1 = str.IndexOf(stag + "b"); int posadd = 0; int maxstart = 0;
                if (x1 >= 0)
                {
                    int x2 = richbox.SelectionStart + x1;
                    richbox.SelectionStart = x2;
                    while (posadd < 18)
                    {
                        posadd = posadd + 1; richbox.SelectionLength = posadd; str = richbox.SelectedText; maxstart = str.IndexOf(etag); if (maxstart > 0)
                        {
                            richbox.SelectionLength = posadd;
                            string newtag = richbox.SelectedText.Substring(2, richbox.SelectedText.Length - 3);
                            newtag = stag + "b" + newtag + etag;
                            richbox.SelectionStart = 0; richbox.SelectionLength = 0; richbox.Find(newtag); if (richbox.SelectionStart >= 0) { int x3 = richbox.SelectionStart + newtag.Length; richbox.Find(stag + "/b" + etag, x3, RichTextBoxFinds.None); if (richbox.SelectionStart > x3) { int x4 = richbox.SelectionStart; richbox.SelectionStart = x3; richbox.SelectionLength = x4 - x3; string texttolisten = richbox.SelectedText; string texttolisten2 = TextToListen(texttolisten); if (AppendNewText) { if (listenbox.Text.Length > 1) { listenbox.Text = listenbox.Text + "\n\n" + texttolisten2; } else { listenbox.Text = texttolisten2; } } else { listenbox.Text = texttolisten2; } menuationtaken = "7"; StatusLabel.Text = "Bookmark text was sent to the Audio tab"; richbox.HideSelection = false; return; } }
                        }
                    }
                }
                richbox.HideSelection = false;
            }
            catch (Exception exc)
            { Er(0, exc, "mnuListenBookmark_Click"); }
        }

        public bool DoesFileExist(string thisfile)
        { return System.IO.File.Exists(thisfile); }

        /// <summary>
        /// Checks up to 12 characters before the caret for an opening bookmark '&lt;b' or note
        /// '&lt;n' and reports them through selBK and selNote, then restores the caller's
        /// selection. The flags are only ever set to true, so callers must pass them in as false.
        /// Always returns ''.
        /// </summary>
        public string GetRTFText(int atype, RichTextBox rt, ref bool selBK, ref bool selNote)
        {
            try
            {
                int s = rt.SelectionStart; int x = s; int ctr = 0; int len = rt.SelectionLength; rt.Find(" ", rt.SelectionStart, RichTextBoxFinds.None);
                if (s >= 0)
                {
                    while (x - 1 >= 0 && ctr < 12)
                    {
                        rt.SelectionStart = x - 1;
                        x = rt.SelectionStart; ctr = ctr + 1; rt.SelectionLength = rt.SelectionLength + 1; string mychars = rt.SelectedText;
                        if (mychars.IndexOf(stag + "b") >= 0) { selBK = true; }
                        if (mychars.IndexOf(stag + "n") >= 0) { selNote = true; }
                        if (selBK || selNote) { break; }
                    }
                }
                rt.SelectionStart = s; rt.SelectionLength = len;
                return "";
            }
            catch (Exception exc) { Er(0, exc, "GetRTFText"); return ""; }
        }

        /// <summary>
        /// Adds the Description of each Lists row of the given ListType, sorted by description, to
        /// the combo. Items already in the combo are kept. Returns false on error.
        /// </summary>
        public bool PopulateListbox(ref ComboBox lb, int listtype)
        {
            try
            {
                string sql = "Select * from Lists Where ListType = " + listtype + " Order by [Description]";
                OleDbDataAdapter da = new OleDbDataAdapter(); DataSet ds = new DataSet("ds"); OpenDataAdapter(ref da, sql, ref conn); OpenDataSet(ref da, ref ds);
                for (int ctr = 0; ctr < ds.Tables[0].Rows.Count; ctr++) { DataRow mybk = ds.Tables[0].Rows[ctr]; lb.Items.Add(mybk["Description"].ToString()); }
                return true;
            }
            catch (Exception exc) { Er(0, exc, "PopulateListbox"); return false; }
        }

        /// <summary>
        /// Creates a publication of Type 5, the type LoadTree adds to its editable-documents list,
        /// holding the trimmed stext as a single 'Chapter 1' PubText row. The new PublicationID is
        /// read back by title, taking the highest ID with that title. Returns false if any step
        /// throws, e.g. when the ID read back is '' and Convert.ToInt32 fails.
        /// </summary>
        public bool ImportNewDoc(string sname, string sabr, string stext)
        {
            try
            {
                int myid = 1; string sql = "Insert into Publications ([Title], [Type], [abbreviation], [Created]) Values('" + HandleQuotes(sname) + "', 5, '" + HandleQuotes(sabr) + "', '" + System.DateTime.Now.ToString() + "')";
                Execute(sql, ref conn);
                Application.DoEvents(); Application.DoEvents(); Application.DoEvents(); Application.DoEvents(); System.Windows.Forms.Application.DoEvents(); Application.DoEvents(); System.Windows.Forms.Application.DoEvents();
                Application.DoEvents(); Application.DoEvents(); System.Windows.Forms.Application.DoEvents(); Application.DoEvents(); System.Windows.Forms.Application.DoEvents();
                Application.DoEvents(); Application.DoEvents(); Application.DoEvents();
                string myids = getDBValue("Select PublicationID from Publications Where [Title] = '" + HandleQuotes(sname) + "' Order by PublicationID desc");
                myid = System.Convert.ToInt32(myids);
                string bk = stext; bk = bk.Trim(); string bk2 = bk;
                // 'Select Top 1 *' only supplies the PubText schema for the new row; Fill builds
                // the columns even when the table has no rows.
                OleDbDataAdapter da = new OleDbDataAdapter(); DataSet ds = new DataSet("ds"); OpenDataAdapter(ref da, "Select Top 1 * From PubText", ref conn); OpenDataSet(ref da, ref ds);
                DataRow newRow = ds.Tables[0].NewRow(); newRow["PublicationID"] = myid; newRow["Section"] = "Chapter 1"; newRow["Chapter"] = " "; newRow["Text"] = bk2; newRow["Order"] = 1; newRow["ChapterOrder"] = 1; newRow["Created"] = System.DateTime.Now.ToString();
                ds.Tables[0].Rows.Add(newRow); da.Update(ds);
                ds.Dispose(); da.Dispose();
                return true;
            }
            catch (Exception exc) { Er(0, exc, "ImportnewDoc"); return false; }
        }

        /// <summary>
        /// Maps a sort choice to an ORDER BY list for LoadBKLists; values outside 0 to 11 fall back
        /// to choice 0.
        /// </summary>
        public string GetBKSortOrder(int Sortby1)
        {
            switch (Sortby1)
            {
                case 0: return "[Bookmarks.Abbreviation], [Bookmarks.Description]";
                case 1: return "[Bookmarks.Description], [Bookmarks.Abbreviation]";
                case 2: return "[Category], [Bookmarks.Abbreviation]";
                case 3: return "[Bookmarks.Abbreviation], [Category]";
                case 4: return "[Doc], [Bookmarks.Abbreviation]";
                case 5: return "[Doc], [Bookmarks.Description]";
                case 6: return "[Bookmarks.Created], [Bookmarks.Description]";
                case 7: return "[Bookmarks.Created] DESC, [Bookmarks.Description]";
                case 8: return "[Bookmarks.Created], [Bookmarks.Abbreviation]";
                case 9: return "[Bookmarks.Created] DESC, [Bookmarks.Abbreviation]";
                case 10: return "[Bookmarks.Created], [Doc]";
                case 11: return "[Bookmarks.Created] DESC, [Doc]";
                default: return "[Bookmarks.Abbreviation], [Bookmarks.Description]";
            }
        }

        /// <summary>
        /// Maps a view choice to a WHERE condition on Bookmarks.TypeCode for LoadBKLists: 0 both
        /// types, 1 bookmarks, 2 notes, 3 any non-blank TypeCode. Any other value gives '', which
        /// LoadBKLists treats as no type filter.
        /// </summary>
        public string HandleViewChecked(int ichecked)
        {
            switch (ichecked)
            {
                case 0: return "(Bookmarks.TypeCode = 'Bookmark' or  Bookmarks.TypeCode = 'Note')";
                case 1: return "(Bookmarks.TypeCode = 'Bookmark')";
                case 2: return "(Bookmarks.TypeCode = 'Note')";
                case 3: return "Bookmarks.TypeCode > ' '";
                default: return "";
            }
        }

        /// <summary>
        /// 'This Section' is added only for editable documents, so each later entry's index differs
        /// by one between the two modes.
        /// </summary>
        public void LoadSearchIn(ref ComboBox cbo, bool IsEditable)
        {
            cbo.Items.Clear(); cbo.Items.Add("This Chapter"); if (IsEditable) { cbo.Items.Add("This Section"); }
            cbo.Items.Add("This Document"); cbo.Items.Add("All Bibles"); cbo.Items.Add("All Documents");
        }

        /// <summary>
        /// Marks each run of digits by putting char 8 before and after it and a '0' after that: '12
        /// In' becomes (char)8 + '12' + (char)8 + '0 In'. Other characters are copied unchanged,
        /// and an exception gives ''.
        /// </summary>
        public string tagversenumbers(string s, bool bold)
        {
            try
            {
                string z = ""; string fs = ""; string n = "";
                while (s.Length >= 1)
                {
                    if (numbers.IndexOf(s.Substring(0, 1)) > -1)
                    {
                        n = "";
                        while (s.Length > 0 && numbers.IndexOf(s.Substring(0, 1)) > -1) { z = s.Substring(0, 1); n = n + z; s = s.Substring(1); }
                        fs = fs + (char)8 + n + (char)8 + "0";
                    } else { z = s.Substring(0, 1); s = s.Substring(1); fs = fs + z; }
                }
                return fs;
            }
            catch (Exception exc) { Er(0, exc, "TagVerseNumbers"); return ""; }
        }

        /// <summary>
        /// Sets afield to avalue in the first row returned by sql and writes it back through the
        /// command builder, so sql must select from a single table and include its key. Brackets
        /// are stripped because DataRow columns are addressed by bare name. Returns false when no
        /// row matches; there is no try block, so update errors reach the caller's handler.
        /// </summary>
        public bool UpdateDB(string sql, string afield, string avalue)
        {
            OleDbDataAdapter da = new OleDbDataAdapter(); DataSet ds = new DataSet("ds"); OpenDataAdapter(ref da, sql, ref conn); OpenDataSet(ref da, ref ds);
            if (ds.Tables[0].Rows.Count > 0)
            { afield = afield.Replace("[", ""); afield = afield.Replace("]", ""); DataRow r = ds.Tables[0].Rows[0]; r[afield] = avalue; da.Update(ds); } else { return false; }
            da.Dispose(); ds.Dispose(); return true;
        }

        /// <summary>
        /// Adds one row holding up to six field/value pairs and skips pairs whose field name is
        /// empty. sql is used only to get the table schema and must return at least one row;
        /// otherwise nothing is inserted and false comes back. Values are passed as strings and
        /// converted by the DataRow to each column's type. As in UpdateDB, there is no try block.
        /// </summary>
        public bool InsertDB(string sql, string afield1, string avalue1, string afield2, string avalue2, string afield3, string avalue3, string afield4, string avalue4, string afield5, string avalue5, string afield6, string avalue6)
        {
            OleDbDataAdapter da = new OleDbDataAdapter(); DataSet ds = new DataSet("ds"); OpenDataAdapter(ref da, sql, ref conn); OpenDataSet(ref da, ref ds);
            if (ds.Tables[0].Rows.Count > 0)
            {
                afield1 = afield1.Replace("[", ""); afield1 = afield1.Replace("]", ""); afield2 = afield2.Replace("[", ""); afield2 = afield2.Replace("]", ""); afield3 = afield3.Replace("[", ""); afield3 = afield3.Replace("]", ""); afield4 = afield4.Replace("[", ""); afield4 = afield4.Replace("]", ""); afield5 = afield5.Replace("[", ""); afield5 = afield5.Replace("]", "");
                DataRow newRow = ds.Tables[0].NewRow(); if (afield1.Length > 0) { newRow[afield1] = avalue1; } if (afield2.Length > 0) { newRow[afield2] = avalue2; } if (afield3.Length > 0) { newRow[afield3] = avalue3; } if (afield4.Length > 0) { newRow[afield4] = avalue4; } if (afield5.Length > 0) { newRow[afield5] = avalue5; } if (afield6.Length > 0) { newRow[afield6] = avalue6; }
                ds.Tables[0].Rows.Add(newRow); da.Update(ds);
            }
            else { return false; }
            da.Dispose(); ds.Dispose(); return true;
        }

        /// <summary>
        /// Lists bookmarks and notes with their category, publication abbreviation and the section
        /// and chapter of their PubText row. Selected picks rows whose Selected is -1 or 0.
        /// typefilter, catfilter and docfilter are appended verbatim after 'and', so each must be a
        /// whole condition such as HandleViewChecked returns, and Sortby1 must be a list such as
        /// GetBKSortOrder returns. BookmarkID is kept in the item's Tag and PubTextID in
        /// SubItems[1].Tag.
        /// </summary>
        public void LoadBKLists(bool Selected, System.Windows.Forms.ListView listView1, string Sortby1, string catfilter, string docfilter, string typefilter)
        {
            try
            {
                string sql = "SELECT Bookmarks.PubTextID, Bookmarks.BookmarkID, Lists.Description AS [Category], Bookmarks.Description, Bookmarks.Abbreviation, Bookmarks.TypeCode, Bookmarks.Created, [PubText.Chapter] as achapter, [PubText.Section] as asection, Publications.Abbreviation as [Doc] ";
                sql = sql + "FROM (Bookmarks LEFT JOIN Lists ON Bookmarks.CategoryID = Lists.ListID) INNER JOIN (Publications INNER JOIN PubText ON Publications.PublicationID = PubText.PublicationID) ON Bookmarks.PubTextID = PubText.PubTextID ";
                if (Selected) { sql = sql + " Where Bookmarks.Selected = -1 "; } else { sql = sql + " Where Bookmarks.Selected = 0 "; }
                if (typefilter.Length > 0) { sql = sql + " and " + typefilter; } if (catfilter.Length > 0) { sql = sql + " and " + catfilter; } if (docfilter.Length > 0) { sql = sql + " and " + docfilter; } if (Sortby1.Length > 0) { sql = sql + " Order by " + Sortby1; }
                OleDbDataAdapter da = new OleDbDataAdapter(); DataSet ds = new DataSet("ds"); OpenDataAdapter(ref da, sql, ref conn); OpenDataSet(ref da, ref ds);
                listView1.Columns.Clear(); listView1.Items.Clear(); listView1.View = System.Windows.Forms.View.Details; listView1.GridLines = true;
                System.Windows.Forms.ColumnHeader col1 = new ColumnHeader(); col1.Text = "T"; col1.Width = 25; listView1.Columns.Add(col1);
                System.Windows.Forms.ColumnHeader col2 = new ColumnHeader(); col2.Text = "Abbr."; col2.Width = 65; listView1.Columns.Add(col2);
                System.Windows.Forms.ColumnHeader col5 = new ColumnHeader(); col5.Text = "Description"; col5.Width = 140; listView1.Columns.Add(col5);
                System.Windows.Forms.ColumnHeader col9 = new ColumnHeader(); col9.Text = "Doc"; col9.Width = 50; listView1.Columns.Add(col9);
                System.Windows.Forms.ColumnHeader col6 = new ColumnHeader(); col6.Text = "Category"; col6.Width = 100; listView1.Columns.Add(col6);
                System.Windows.Forms.ColumnHeader col3 = new ColumnHeader(); col3.Text = "Section"; col3.Width = 75; listView1.Columns.Add(col3);
                System.Windows.Forms.ColumnHeader col4 = new ColumnHeader(); col4.Text = "Chapter"; col4.Width = 75; listView1.Columns.Add(col4);
                System.Windows.Forms.ColumnHeader col7 = new ColumnHeader(); col7.Text = "Created"; col7.Width = 90; listView1.Columns.Add(col7);
                for (int ctr = 0; ctr < ds.Tables[0].Rows.Count; ctr++)
                {
                    DataRow mybk = ds.Tables[0].Rows[ctr];
                    System.Windows.Forms.ListViewItem li = new System.Windows.Forms.ListViewItem();
                    li.Text = mybk["TypeCode"].ToString(); li.SubItems.Add(mybk["abbreviation"].ToString()); li.SubItems[1].Tag = mybk["PubTextID"].ToString(); li.SubItems.Add(mybk["Description"].ToString()); li.SubItems.Add(mybk["Doc"].ToString());
                    // 'aSection' and 'aChapter' reach the aliases 'asection' and 'achapter'
                    // because DataRow column lookup falls back to a case-insensitive match.
                    li.SubItems.Add(mybk["Category"].ToString()); li.SubItems.Add(mybk["aSection"].ToString()); li.SubItems.Add(mybk["aChapter"].ToString());
                    li.SubItems.Add(mybk["Created"].ToString()); li.Tag = mybk["BookmarkID"].ToString();
                    listView1.Items.Add(li);
                }
            }
            catch (Exception exc) { Er(0, exc, "LoadBKLists"); }
        }

        /// <summary>
        /// Applies f and thiscolor to each opening tag and to the four characters from the next
        /// '&lt;' after it, which covers closing tags such as '&lt;/b&gt;' and '&lt;/n&gt;'.
        /// Example 'a&lt;bK&gt;x&lt;/b&gt;': '&lt;' at 1 and '&gt;' at 4 style '&lt;bK&gt;', then
        /// the next '&lt;' at 6 styles '&lt;/b&gt;' and the search resumes at 9. The loop handles
        /// at most 500 tags and stops as soon as a Find does not land past j, which is also how
        /// running out of tags ends it.
        /// </summary>
        public void FontTags(RichTextBox rt, Font f, Color thiscolor)
        {
            try
            {
                rt.SelectionStart = 0; int j = 0; int k = 0;
                RichTextBoxFinds findoptions = RichTextBoxFinds.None;
                for (int ctr = 1; ctr <= 500; ctr++)
                {
                    rt.Find(stag, j, findoptions); if (rt.SelectionStart <= j) { break; } j = rt.SelectionStart;
                    rt.Find(etag, j, findoptions); if (rt.SelectionStart <= j) { break; } k = rt.SelectionStart;
                    rt.SelectionStart = j; rt.SelectionLength = k - j; rt.SelectionLength = k - j + 1; rt.SelectionFont = f; rt.SelectionColor = thiscolor; j = k; rt.Find(stag, j, findoptions); if (rt.SelectionStart <= j) { break; }
                    rt.SelectionLength = rt.SelectionLength + 3; rt.SelectionFont = f; rt.SelectionColor = thiscolor; j = rt.SelectionStart + 3;
                }
                rt.SelectionStart = 0; rt.SelectionLength = 0;
            }
            catch (Exception exc) { Er(0, exc, "FontTags"); }
        }

        /// <summary>
        /// Styles the note text between each '&lt;n...&gt;' and the next '&lt;', for at most 50
        /// notes. Example 'a&lt;nK&gt;hi&lt;/n&gt;': '&lt;n' is at 1 and '&gt;' at 4, so j is 5;
        /// the next '&lt;' is at 7, so k is 6, and characters 5 to 6, 'hi', are styled. The next
        /// search starts at 6.
        /// </summary>
        public void FontNotes(RichTextBox rt, Font f, Color thiscolor)
        {
            try
            {
                rt.SelectionStart = 0; int j = 0; int k = 0; int l = 0;
                RichTextBoxFinds findoptions = RichTextBoxFinds.None;
                for (int ctr = 1; ctr <= 50; ctr++)
                {
                    rt.Find(stag + "n", l, findoptions);
                    if (rt.SelectionStart <= 0) { break; }
                    l = rt.SelectionStart + rt.SelectionLength;
                    rt.Find(etag, l, findoptions); if (rt.SelectionStart <= l) { break; } else { j = rt.SelectionStart + 1; } rt.Find(stag, j, findoptions); if (rt.SelectionStart <= j) { break; }

                    else { k = rt.SelectionStart - 1; rt.SelectionStart = j; if (k > j) { rt.SelectionLength = k - j; rt.SelectionLength = k - j + 1; rt.SelectionFont = f; rt.SelectionColor = thiscolor; } l = k; }
                }
                rt.SelectionStart = 0; rt.SelectionLength = 0;
            }
            catch (Exception exc) { Er(0, exc, "FontNotes"); }
        }

        /// <summary>
        /// Tells whether position ss lies inside a '&lt;...&gt;' tag by looking at the next 10
        /// characters, or 7 when only 8 to 10 remain: it is true when a '&gt;' comes before any
        /// '&lt;'. Example: in '&lt;b12&gt;some text', position 2 sees '12&gt;some te' and returns
        /// true. Gives false when neither window fits or ss is out of range.
        /// </summary>
        private bool IsInsideTag(string txt, int ss)
        {
            try
            {
                if (ss > txt.Length || ss <0) { return false; }
                if (txt.Length> ss + 10) { string x = txt.Substring(ss, 10); int start = x.IndexOf(">"); int end = x.IndexOf("<"); if (start <= -1) { return false; } else if (end < start && end > -1) { return false; } else if (start < end && end > -1 && start > -1) { return true; } else if (start > -1) { return true; } return false; }
                if (txt.Length > ss + 7) { string x = txt.Substring(ss, 7); int start = x.IndexOf(">"); int end = x.IndexOf("<"); if (start <= -1) { return false; } else if (end < start && end > -1) { return false; } else if (start < end && end > -1 && start > -1) { return true; } else if (start > -1) { return true; } return false; }
                return false;
            }
            catch (Exception exc) { Er(0, exc, "IsInsideTag"); return false; }
        }

        /// <summary>
        /// Styles the numbers 1, 2, 3 and so on: each number's first occurrence from the start of
        /// the box is found and styled, unless IsInsideTag places it within a tag. The loop stops
        /// at 500 or when a search leaves an empty selection.
        /// </summary>
        public void FontVerseNumbers(RichTextBox rt, Font f, Color thiscolor)
        {
            try
            {
                rt.SelectionStart = 0;
                for (int ctr = 1; ctr <= 500; ctr++)
                {
                    rt.Find(ctr.ToString()); if (rt.SelectionLength <= 0) { break; }
                    if (IsInsideTag(rt.Text, rt.SelectionStart) == false)
                    { rt.SelectionFont = f; rt.SelectionColor = thiscolor; }
                }
                rt.SelectionStart = 0; rt.SelectionLength = 0;
            }
            catch (Exception exc) { Er(0, exc, "FontVerseNumbers"); }
        }

        /// <summary>
        /// Sets the whole box to regular and bolds the start of the first line up to its ' - '
        /// separator. Then, from position 15 on, for each '\r' found, it bolds the text after it up
        /// to the next ' - ', for at most 1000 lines. stopthis is true while it runs.
        /// </summary>
        public void BoldDictionaryEntry(RichTextBox rt)
        {
            try
            {
                stopthis = true; int j = 0; int k = 0; int l = 0; rt.SelectionStart = 0;
                Font newfont = new Font(rt.SelectionFont, FontStyle.Bold);
                rt.SelectionLength = rt.Text.Length;
                rt.SelectionFont = new Font(rt.SelectionFont, FontStyle.Regular);
                rt.SelectionStart = 0; rt.SelectionLength = 1; j = rt.Text.IndexOf(" - "); rt.SelectionLength = j - 1;
                rt.SelectionFont = newfont;
                rt.SelectionStart = 15;
                RichTextBoxFinds findoptions = RichTextBoxFinds.None;
                for (int ctr = 1; ctr <= 1000; ctr++)
                {
                    rt.Find("\r", rt.SelectionStart, findoptions);
                    if (rt.SelectionStart <= 0) { break; }
                    if (rt.SelectionStart >= rt.Text.Length) { break; }
                    k = rt.SelectionStart + 1;
                    rt.Find(" - ", k, findoptions);
                    if (rt.SelectionStart > 0)
                    {
                        l = rt.SelectionStart; rt.SelectionStart = k; if (l > k) { rt.SelectionLength = l - k; } rt.SelectionFont = newfont;
                    }
                    rt.SelectionStart = rt.SelectionStart + 5;
                }
                rt.SelectionStart = 0; rt.SelectionLength = 0;
                stopthis = false;
            }
            catch (Exception exc) { Er(0, exc, "BoldDictionaryEntry"); }
        }

        /// <summary>
        /// Rewrites Order as 0, 1, 2 and so on for publication pubid, keeping the current order and
        /// breaking ties by PubTextID: orders 1, 3, 3 become 0, 1, 2. There is no try block, so
        /// errors reach the caller.
        /// </summary>
        public void RenumberPubOrder(int pubid)
        {
            string sql = "Select * From PubText Where [PublicationID] = " + pubid.ToString();
            sql = sql + " Order by [Order], PubTextID";
            OleDbDataAdapter da = new OleDbDataAdapter(); DataSet ds = new DataSet("ds2"); OpenDataAdapter(ref da, sql, ref conn); OpenDataSet(ref da, ref ds);
            for (int ctr = 0; ctr <= ds.Tables[0].Rows.Count - 1; ctr++)
            {
                DataRow r = ds.Tables[0].Rows[ctr];
                r["Order"] = ctr;
            }
            da.Update(ds);
        }

        /// <summary>
        /// Rebuilds tv as publication, section and chapter nodes for publications with Selected and
        /// Enabled set, showing a Progress window while it works. Node fonts and colours come from
        /// System columns Font3, Font4 and Font5. Tags carry the IDs the search methods look for:
        /// 'PN-pubid' for publications; 'SY-' or 'SN-' plus 'textid~pubid' for sections, depending
        /// on whether the section's first row has text longer than one character; and
        /// 'CY-textid~pubid' for chapters. Titles of Type 5 publications, as displayed, are
        /// appended to editabledocs.
        /// </summary>
        public void LoadTree(ref string editabledocs, ref System.Windows.Forms.TreeView tv)
        {
            try
            {
                string mcolor = ""; Font myfont = HandleFont(true, 3, ref mcolor, tv.Font);
                Color mycolor = HexStringToColor(mcolor);
                string mcolor2 = ""; Font myfont2 = HandleFont(true, 4, ref mcolor2, tv.Font);
                Color mycolor2 = HexStringToColor(mcolor2);
                OpenDocList = ""; tv.ImageList = IList;
                string mcolor3 = ""; Font myfont3 = HandleFont(true, 5, ref mcolor3, tv.Font);
                Color mycolor3 = HexStringToColor(mcolor3);
                string loadedsections = "";
                string sql = "Select * from [Publications] Where [Selected] = -1 and [Enabled] = -1 Order By [Order], [PublicationID] ";
                System.Data.OleDb.OleDbDataAdapter da = new OleDbDataAdapter(); DataSet ds = new DataSet("ds"); OpenDataAdapter(ref da, sql, ref conn); OpenDataSet(ref da, ref ds); 
                tv.Nodes.Clear(); System.Windows.Forms.Application.DoEvents();
                string oldchap = ""; int sectionindex = -1; string prev = "";
                Progress p = new Progress(); 
                p.progressBar1.Maximum = ds.Tables[0].Rows.Count; p.Show(); System.Windows.Forms.Application.DoEvents();
                for (int dx = 0; dx <= ds.Tables[0].Rows.Count - 1; dx++)
                {
                    oldchap = "";prev = "";
                    p.label1.Text = "Loading Document " + (dx + 1).ToString() + " of " + p.progressBar1.Maximum.ToString(); p.label1.Refresh();
                    DataRow mybk = ds.Tables[0].Rows[dx];
                    TreeNode t1 = new System.Windows.Forms.TreeNode();
                    // The trailing spaces become part of the node Text, and so also part of what
                    // is appended to editabledocs.
                    sectionindex = -1; t1.Text = mybk["Title"].ToString() + " (" + mybk["abbreviation"].ToString() + ")                  ";
                    if (mybk["Type"].ToString() == "5") { editabledocs = editabledocs + t1.Text; }
                    t1.Tag = "PN-" + mybk["PublicationID"].ToString(); t1.NodeFont = myfont; t1.ForeColor = mycolor; t1.SelectedImageIndex = 1; t1.ImageIndex = 0; tv.Nodes.Add(t1);
                    OpenDocList = OpenDocList + "(" + mybk["Abbreviation"].ToString() + ")"; loadedsections = "";
                    sql = "Select [Section], PubTextID, [Text] from PubText Where [PublicationID] = " + mybk["PublicationID"].ToString();
                    sql = sql + " Order by [ChapterOrder], [PubTextID]";
                    System.Data.OleDb.OleDbDataAdapter da2 = new OleDbDataAdapter(); DataSet ds2 = new DataSet("ds2"); OpenDataAdapter(ref da2, sql, ref conn); OpenDataSet(ref da2, ref ds2);
                    p.progressBar2.Maximum = ds2.Tables[0].Rows.Count;
                    for (int ctr2 = 0; ctr2 <= ds2.Tables[0].Rows.Count - 1; ctr2++)
                    {
                        p.label2.Text = "Loading Chapter " + (ctr2 + 1).ToString() + " of " + p.progressBar2.Maximum.ToString(); p.label2.Refresh();
                        p.progressBar2.Increment(1);
                        DataRow mybk2 = ds2.Tables[0].Rows[ctr2];
                        string chkstr = mybk2["Section"].ToString();
                        // loadedsections holds '|name|' entries, so each section name gets one
                        // node per publication even when its rows are not next to each other in
                        // ChapterOrder.
                        if (loadedsections.IndexOf("|" + chkstr + "|") == -1)
                        {
                            loadedsections = loadedsections + "|" + chkstr + "|";
                            if (oldchap != mybk2["Section"].ToString() && mybk2["Section"].ToString() != prev && mybk2["Section"].ToString().Length > 0)
                            {
                                oldchap = mybk2["Section"].ToString(); sectionindex = sectionindex + 1; t1 = new System.Windows.Forms.TreeNode(); t1.SelectedImageIndex = 1; t1.ImageIndex = 0;
                                t1.Text = mybk2["Section"].ToString();
                                if (mybk2["Text"].ToString().Length > 1)
                                { t1.Tag = "SY-" + mybk2["PubTextID"].ToString() + "~" + mybk["PublicationID"].ToString(); }
                                else { t1.Tag = "SN-" + mybk2["PubTextID"].ToString() + "~" + mybk["PublicationID"].ToString(); }
                                t1.NodeFont = myfont2; t1.ForeColor = mycolor2; prev = t1.Text; tv.Nodes[dx].Nodes.Add(t1);
                                // Chapters are read per section with a separate query, and only
                                // rows whose Chapter is not blank become chapter nodes;
                                // sectionindex points at the section node just added.
                                string sql2 = "Select ChapterOrder, PubTextID, Chapter + ' ' as Chap from PubText Where [Section] = '" + HandleQuotes(oldchap) + "' and [PublicationID] = " + mybk["PublicationID"].ToString() + " Order by [ChapterOrder]";
                                System.Data.OleDb.OleDbDataAdapter da3 = new OleDbDataAdapter(); DataSet ds3 = new DataSet("ds3"); OpenDataAdapter(ref da3, sql2, ref conn); OpenDataSet(ref da3, ref ds3);
                                for (int ctr3 = 0; ctr3 <= ds3.Tables[0].Rows.Count - 1; ctr3++)
                                {
                                    DataRow mybk3 = ds3.Tables[0].Rows[ctr3];
                                    if (mybk3["Chap"].ToString().Trim().Length > 0)
                                    {
                                        t1 = new System.Windows.Forms.TreeNode(); t1.SelectedImageIndex = 1; t1.ImageIndex = 0;
                                        t1.Text = mybk3["Chap"].ToString().Trim();
                                        t1.Tag = "CY-" + mybk3["PubTextID"].ToString() + "~" + mybk["PublicationID"].ToString();
                                        t1.NodeFont = myfont3; t1.ForeColor = mycolor3; prev = t1.Text; tv.Nodes[dx].Nodes[sectionindex].Nodes.Add(t1);
                                    }
                                }
                            }
                        }
                    }
                    p.progressBar1.Increment(1);
                }
                p.Close(); p.Dispose(); ds.Dispose(); da.Dispose();
            }
            catch (Exception exc) { Er(0, exc, "LoadTree"); }
        }

        /// <summary>
        /// Selects the first item whose text in the given column (0 for the item text) equals item
        /// exactly and scrolls it into view; other selections are not cleared.
        /// </summary>
        public bool findingrid(ListView lv, string item, int column)
        {
            try { string unknown; for (int ctr = 0; ctr < lv.Items.Count; ctr++) { if (column == 0) { unknown = lv.Items[ctr].Text; if (unknown == item) { lv.Items[ctr].Selected = true; lv.SelectedItems[0].EnsureVisible(); return true; } } else { unknown = lv.Items[ctr].SubItems[column].Text; if (unknown == item) { lv.Items[ctr].Selected = true; lv.SelectedItems[0].EnsureVisible(); return true; } } } return false; }
            catch (Exception exc) { Er(0, exc, "FindInGrid"); return false; }
        }

        /// <summary>
        /// With a joinout of one character or less, converts one file with Lame.exe from appPath: a
        /// .wav dest is decoded to, and any other dest is encoded with '-b 32'. Otherwise it joins
        /// the comma-separated files in src, taken from the 'Audio Files' folder, into joinout.
        /// Returns false when Lame.exe, a source or the expected output does not exist, or when
        /// joinout already exists; success means the output appeared within SmallTimer's polling.
        /// </summary>
        public bool ConvertAudio(string joinout, string src, string dest)
        {
            try
            {
                string shellcommand = ""; string src2 = src; if (!File.Exists(appPath + "Lame.exe")) { return false; }
                if (joinout.Length <= 1)
                {
                    if (!File.Exists(src)) { return false; }
                    ProcessStartInfo StartInfo = new System.Diagnostics.ProcessStartInfo(appPath + "Lame.exe");
                    StartInfo.RedirectStandardOutput = true;
                    if (dest.IndexOf(".wav") > 0) { shellcommand = " --decode " + Convert.ToChar(34) + src + Convert.ToChar(34) + " " + Convert.ToChar(34) + dest + Convert.ToChar(34); } else { shellcommand = " -b 32 " + Convert.ToChar(34) + src + Convert.ToChar(34) + " " + Convert.ToChar(34) + dest + Convert.ToChar(34); }
                    StartInfo.Arguments = shellcommand;
                    StartInfo.UseShellExecute = false; StartInfo.WindowStyle = ProcessWindowStyle.Hidden; StartInfo.CreateNoWindow = true; StartInfo.RedirectStandardOutput = true;
                    Process.Start(StartInfo);
                    Application.DoEvents(); return SmallTimer(1, dest);
                }
                else
                {
                    if (File.Exists(joinout)) { return false; }
                    src2 = "";
                    // src must end with a comma: each name before a comma is taken in turn, and
                    // text after the last comma is ignored, so 'a.mp3,b.wav,' gives 'a.mp3' and
                    // then 'b.wav'. The loop stops at a name of two characters or fewer, since it
                    // needs the comma to lie past index 2.
                    string origs = src; int startfind = origs.IndexOf(","); string newsrc = ""; string newsrc2 = ""; src = src + " ";
                    int ctr = 0;
                    // olb records whether any source is a .wav and sets the extension of the o2
                    // scratch copy.
                    string olb = ""; if (src.IndexOf(".wav") > 0) { olb = ".wav"; } else { olb = ".mp3"; }
                    if (File.Exists(appPath + "Audio Files\\Working\\o.mp3")) { File.Delete(appPath + "Audio Files\\Working\\o.mp3"); }
                    if (File.Exists(appPath + "Audio Files\\Working\\o2.mp3")) { File.Delete(appPath + "Audio Files\\Working\\o2.mp3"); }
                    // Numbered scratch files 0 to 19 of both types are cleared before a join.
                    for (int ctr3 = 0; ctr3 < 20; ctr3++) { if (File.Exists(appPath + "Audio Files\\Working\\" + ctr3.ToString() + ".mp3")) { File.Delete(appPath + "Audio Files\\Working\\" + ctr3.ToString() + ".mp3"); } }

                    if (File.Exists(appPath + "Audio Files\\Working\\o.wav")) { File.Delete(appPath + "Audio Files\\Working\\o.wav"); }
                    if (File.Exists(appPath + "Audio Files\\Working\\o2.wav")) { File.Delete(appPath + "Audio Files\\Working\\o2.wav"); }
                    for (int ctr3 = 0; ctr3 < 20; ctr3++) { if (File.Exists(appPath + "Audio Files\\Working\\" + ctr3.ToString() + ".wav")) { File.Delete(appPath + "Audio Files\\Working\\" + ctr3.ToString() + ".wav"); } }

                    while (startfind > 2)
                    {
                        ctr = ctr + 1;
                        src2 = origs.Substring(0, startfind); src2 = appPath + "Audio Files\\" + src2; origs = origs.Substring(startfind + 1); newsrc2 = "o";
                        if (File.Exists(appPath + "Audio Files\\Working\\" + newsrc2)) { File.Delete(appPath + "Audio Files\\Working\\" + newsrc2); }
                        if (!File.Exists(src2)) { return false; }
                        if (File.Exists(appPath + "\\Audio Files\\Working\\" + ctr.ToString())) { File.Delete(appPath + "\\Audio Files\\Working\\" + ctr.ToString()); }
                        // Each source becomes Working\n.mp3, with n counting from 1: a .wav is
                        // encoded by a recursive single-file call, and an mp3 is copied as it is.
                        if (src2.IndexOf(".wav") > 0)
                        {
                            if (File.Exists(appPath + "\\Audio Files\\Working\\" + ctr.ToString() + ".mp3")) { File.Delete(appPath + "\\Audio Files\\Working\\" + ctr.ToString() + ".mp3"); }
                            ConvertAudio("", src2, appPath + "Audio Files\\Working\\" + ctr.ToString() + ".mp3");
                            if (!File.Exists(appPath + "\\Audio Files\\Working\\" + ctr.ToString() + ".mp3")) { return false; }
                            if (File.Exists(appPath + "\\Audio Files\\Working\\" + ctr.ToString() + "2.mp3")) { File.Delete(appPath + "\\Audio Files\\Working\\" + ctr.ToString() + "2.mp3"); }
                            File.Copy(appPath + "\\Audio Files\\Working\\" + ctr.ToString() + ".mp3", appPath + "\\Audio Files\\Working\\" + ctr.ToString() + "2.mp3");
                        }
                        else
                        {
                            if (File.Exists(appPath + "\\Audio Files\\Working\\" + ctr.ToString() + ".mp3")) { File.Delete(appPath + "\\Audio Files\\Working\\" + ctr.ToString() + ".mp3"); }
                            File.Copy(src2, appPath + "\\Audio Files\\Working\\" + ctr.ToString() + ".mp3");
                            if (!File.Exists(appPath + "\\Audio Files\\Working\\" + ctr.ToString() + ".mp3")) { return false; }
                        }
                        startfind = origs.IndexOf(",");
                        newsrc = newsrc + "~" + ctr.ToString() + ".mp3~ + ";
                    }
                    // The list '~1.mp3~ + ~2.mp3~', with tildes turned into double quotes below,
                    // goes into a batch file that changes to the Working folder and runs 'copy /b'
                    // to join the files byte for byte into o.mp3.
                    newsrc = newsrc.Substring(0, newsrc.Length - 3); string joinout2 = joinout;
                    joinout2 = joinout2.Replace(".wav", ".mp3");
                    newsrc = "cd ~" + appPath + "Audio Files\\Working~\n" + "copy /b " + newsrc + " ~o.mp3~ ";
                    newsrc = newsrc.Replace("~", Convert.ToChar(34).ToString());
                    string mystr2 = appPath + "Audio Files\\Working\\CopyFiles.bat"; if (!writefile(mystr2, false, newsrc)) { return false; }
                    System.Diagnostics.ProcessStartInfo StartInfo = new System.Diagnostics.ProcessStartInfo(appPath + "Audio Files\\Working\\CopyFiles.bat");
                    StartInfo.RedirectStandardOutput = true; StartInfo.UseShellExecute = false; StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden; StartInfo.RedirectStandardOutput = true;
                    System.Diagnostics.Process.Start(StartInfo);
                    Application.DoEvents();
                    if (SmallTimer(1, appPath + "Audio Files\\Working\\o.mp3"))
                    {
                        // A .wav joinout is produced by decoding o.mp3; any other joinout is a
                        // plain copy of o.mp3.
                        if (joinout2 != joinout)
                        {
                            if (File.Exists(joinout)) { File.Delete(joinout); } if (File.Exists(appPath + "Audio Files\\Working\\o2.mp3")) { File.Delete(appPath + "Audio Files\\Working\\o2.mp3"); }
                            ConvertAudio("", appPath + "Audio Files\\Working\\o.mp3", joinout);
                            if (File.Exists(appPath + "Audio Files\\Working\\o2" + olb)) { File.Delete(appPath + "Audio Files\\Working\\o2" + olb); } Application.DoEvents(); if (File.Exists(appPath + "Audio Files\\Working\\o2" + olb)) { File.Delete(appPath + "Audio Files\\Working\\o2" + olb); }
                            if (File.Exists(appPath + "Audio Files\\Working\\o2.mp3")) { File.Delete(appPath + "Audio Files\\Working\\o2.mp3"); }
                            if (File.Exists(appPath + "Audio Files\\Working\\o" + olb)) { File.Copy(appPath + "Audio Files\\Working\\o" + olb, appPath + "Audio Files\\Working\\o2" + olb); }
                            if (File.Exists(appPath + "Audio Files\\Working\\o.mp3"))
                            {
                                if (File.Exists(appPath + "Audio Files\\Working\\o2.mp3")) { File.Delete(appPath + "Audio Files\\Working\\o2.mp3"); }
                                File.Copy(appPath + "Audio Files\\Working\\o.mp3", appPath + "Audio Files\\Working\\o2.mp3");
                            }
                        }
                        else
                        {
                            if (File.Exists(appPath + "Audio Files\\Working\\o2" + olb)) { File.Delete(appPath + "Audio Files\\Working\\o2" + olb); } if (File.Exists(appPath + "Audio Files\\Working\\CopyFiles2.bat")) { File.Delete(appPath + "Audio Files\\Working\\CopyFiles2.bat"); }
                            File.Copy(appPath + "Audio Files\\Working\\CopyFiles.bat", appPath + "Audio Files\\Working\\CopyFiles2.bat");
                            File.Copy(appPath + "Audio Files\\Working\\o.mp3", appPath + "Audio Files\\Working\\o2" + olb);
                            if (File.Exists(appPath + "Audio Files\\Working\\CopyFiles2.bat")) { File.Delete(appPath + "Audio Files\\Working\\CopyFiles2.bat"); }
                            File.Copy(appPath + "Audio Files\\Working\\CopyFiles.bat", appPath + "Audio Files\\Working\\CopyFiles2.bat");
                            File.Copy(appPath + "Audio Files\\Working\\o.mp3", joinout);
                        }
                        Application.DoEvents(); if (File.Exists(joinout)) { return true; }
                    }
                    return false;
                }
            }
            catch (Exception exc) { Er(0, exc, "ConvertAudio"); return false; }
        }

        /// <summary>
        /// Appends '- Error: time, area, message, source' to the log named after appAbbreviation in
        /// appPath, and shows it in a message box when IsProduction is false or level is 2 or more.
        /// Every call in this class passes level 0.
        /// </summary>
        public void Er(int level, System.Exception e, string area)
        {
            area = "- Error: " + System.DateTime.Now.ToString() + ", " + area + ", " + e.Message + ", " + e.Source; writefile(appAbbreviation + ".log", true, area);
            if (!IsProduction) { System.Windows.Forms.MessageBox.Show(area, "TORBEVIK Error"); }
            if (level >= 2) { System.Windows.Forms.MessageBox.Show(area, "TORBEVIK Error"); }
        }

        /// <summary>
        /// Writes text plus a line break to fname, which is taken relative to appPath unless it has
        /// a backslash after its first character. append false empties the file first, and names
        /// containing '.bat' are overwritten whatever append says. Failures are logged through Er,
        /// except for the log file itself, so that Er does not call back into a writefile that
        /// keeps failing.
        /// </summary>
        public bool writefile(string fname, bool append, string text)
        {
            try
            {
                if (fname.IndexOf("\\") <= 0) { fname = appPath + fname; }
                if ((File.Exists(fname)) && !append)
                { File.Delete(fname); FileStream fs = File.Create(fname); fs.Close(); }
                if (!File.Exists(fname)) { FileStream fs = File.Create(fname); fs.Close(); }
                if (fname.IndexOf(".bat") > 0)
                {
                    StreamWriter w = new StreamWriter(fname); w.WriteLine(text); w.Close();
                }
                else
                {
                    StreamWriter w = new StreamWriter(fname, true); w.WriteLine(text); w.Close();
                }
                return true;
            }
            catch (Exception exc) { if (fname != appPath + appAbbreviation + ".log") { Er(0, exc, "WriteFile"); } return false; }
        }

        /// <summary>
        /// Polls for findfile by iteration count, not by elapsed time: up to 100,001 File.Exists
        /// checks for an atime of 1 or less, and 100,000 × atime + 1 otherwise, e.g. 400,001 for 4.
        /// Returns true as soon as the file exists, so the wall time depends on disk speed.
        /// </summary>
        public bool SmallTimer(int atime, string findfile)
        {
            int i = 100000;
            if (atime > 1) { i = 100000 * atime; }
            for (int kk = 0; kk <= i; kk++) { if (File.Exists(findfile)) { return true; } }
            return false;
        }

        /// <summary>
        /// Each call adds one to System.NumberOfRuns. Returns false when Exp is '-1'; otherwise
        /// true only when ISPCode is longer than 10 characters.
        /// </summary>
        public bool CheckRegistration() { Execute("Update System Set NumberOfRuns = NumberOfRuns + 1", ref conn); string s = getDBValue("Select [Exp] from System"); if (s == "-1") { return false; } string isp = getDBValue("Select ISPCode from System"); if (isp.Length > 10) { return true; } else { return false; } }

        public bool HandleInstallDate()
        { string x = getDBValue("Select InstDate from System"); return true; }

        /// <summary>
        /// Does nothing for unregistered copies. With checkit, it compares the machine name with
        /// the one stored in System.MN; when a different name is stored, it shows a message and
        /// ends the process with Environment.Exit, so the lines after that call never run. Without
        /// checkit, it stores the current machine name if the stored one has at most one character.
        /// </summary>
        public bool HandlePCName(bool checkit)
        {
            if (!IsRegistered) { return true; } string curname = System.Environment.MachineName; string oldname = getDBValue("Select MN from System");
            if (checkit)
            { if (oldname.Length > 0 && curname != oldname) { System.Windows.Forms.MessageBox.Show(appAbbreviation + " may have been moved to another machine. Please contact www.support.example for assistance using this program. Click 'Ok' to exit.", "Invalid Information Found"); System.Environment.Exit(0); System.Windows.Forms.Application.Exit(); return false; } }
            else
            { if (oldname.Length <= 1) { Execute("Update [System] Set MN = '" + curname + "'", ref conn); } }
            return true;
        }

        /// <summary>
        /// Returns the text between the first tag and the next endtag: 'x&lt;bK&gt;abc&lt;/b&gt;'
        /// with '&lt;bK&gt;' and '&lt;/b&gt;' gives 'abc'. Without tag it returns ''. Without
        /// endtag the Substring call throws, and the catch logs it and returns ''.
        /// </summary>
        public string GetBKText(string str, string tag, string endtag)
        {
            try
            { string header = ""; int i = str.IndexOf(tag); if (i <= -1) { return ""; } i = i + tag.Length; if (i > -1) { header = str.Substring(i); } int j = header.IndexOf(endtag); if (j < header.Length) { return header.Substring(0, j); } return "";
            }
            catch (Exception exc) { Er(0, exc, "GetBKText"); return ""; }
        }

        /// <summary>
        /// Each member is a single distinct bit, so values can be combined with bitwise OR.
        /// </summary>
        public enum MouseEventFlags
        {
            LEFTDOWN = 0x02,
            LEFTUP = 0x04,
            MIDDLEDOWN = 0x20,
            MIDDLEUP = 0x40,
            MOVE = 0x01,
            ABSOLUTE = 0x8000,
            RIGHTDOWN = 0x08,
            RIGHTUP = 0x10
        }
    }
}
