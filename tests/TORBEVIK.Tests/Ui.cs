/*
 * Test harness for the WinForms program. Run hosts a MainForm on an STA thread, runs the test body
 * once the window is shown, and rethrows any failure on the test thread. Dialogs, message boxes
 * and context menus block the UI thread, so tests queue Steps first; each step is polled on a
 * WinForms timer until its window is visible and then answers it. Reflection helpers reach private
 * fields and handlers by name, and Db reads the same SQLite file the program uses. Tests are not
 * run in parallel because they share that file and the open forms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORBEVIK.Tests
{
    /// <summary>
    /// Runs a test on its own thread inside Application.Run, so that timers, message boxes, dialogs
    /// and menus work as in the program; modal steps are answered from a timer.
    /// </summary>
    internal static class Ui
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Lets Get and Call reach private and static members as well as public ones.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        // Each run starts from a fresh database, made again from Publications.sql.
        static Ui()
        {
            File.Delete(Path.Combine(Dir, "Publications.mdb"));
            // The audio working folder is created up front; CreateDirectory does nothing if it
            // already exists.
            Directory.CreateDirectory(Path.Combine(Dir, "Audio Files", "Working"));
        }

        public static void Run(Action<MainForm> body)
        {
            // Set on the UI thread and read after Join, so a failure crosses back to the test
            // thread.
            Exception error = null;
            Thread t = new Thread(() =>
            {
                MainForm form = new MainForm();
                // The body runs from Shown so that the window and its controls exist. The finally
                // block closes the form even when an assertion fails, which ends Application.Run.
                form.Shown += (s, e) =>
                {
                    try { body(form); }
                    catch (Exception ex) { error = ex; }
                    finally { form.Close(); }
                };
                Application.Run(form);
                form.isp.Dispose();
            });
            // The WinForms UI thread must be a single-threaded apartment.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // A window still open after three minutes fails the test instead of hanging it.
            if (!t.Join(TimeSpan.FromMinutes(3))) { throw new TimeoutException("The window did not close."); }
            // Capture keeps the original stack trace when rethrowing.
            if (error != null) { ExceptionDispatchInfo.Capture(error).Throw(); }
        }

        public static T Get<T>(object o, string name)
        {
            // Throws NullReferenceException when no field has that name, since GetField then
            // returns null.
            return (T)o.GetType().GetField(name, Any).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args)
        {
            // Used for private event handlers such as rtText_KeyPress; the arguments must match
            // the parameters in order.
            return o.GetType().GetMethod(method, Any).Invoke(o, args);
        }

        /// <summary>Clicks a button of the window as a user does, on the tab that holds it.</summary>
        public static void Click(MainForm f, Button b)
        {
            Show(f, b);
            b.PerformClick();
        }

        public static void Show(MainForm f, Control c)
        {
            Control p = c;
            // Walks up the parents to the nearest TabPage; a control outside the tabs leaves the
            // selected tab unchanged.
            while (p != null && !(p is TabPage)) { p = p.Parent; }
            if (p != null) { Get<TabControl>(f, "tabMain").SelectedTab = (TabPage)p; }
            // DoEvents lets the tab switch and layout finish before the caller acts.
            Application.DoEvents();
        }

        public static bool Wait(Func<bool> done, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Pumps messages while waiting so that timers and UI updates keep running on this
            // thread, polling every 20 ms.
            while (!done() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(20); }
            // Checks once more, so a condition met right at the deadline still counts.
            return done();
        }

        /// <summary>Answers modal steps in order, each tried until what it waits for is shown.</summary>
        public static void Steps(params Func<bool>[] steps)
        {
            Queue<Func<bool>> queue = new Queue<Func<bool>>(steps);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (s, e) =>
            {
                // Only the head step is tried on each 100 ms tick. A step that returns false is
                // retried on the next tick, so later steps never run before earlier ones succeed.
                if (queue.Count > 0 && queue.Peek()()) { queue.Dequeue(); }
                // Separate Steps calls get separate timers that poll side by side.
                if (queue.Count == 0) { timer.Stop(); }
            };
            timer.Start();
        }

        public static Form Open(string typeName)
        {
            // Takes the last visible form of that type name in OpenForms.
            return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == typeName && f.Visible);
        }

        /// <summary>Closes the next message box with the given answer, keeping its text.</summary>
        public static Func<bool> Message(List<string> texts, DialogResult answer = DialogResult.OK)
        {
            return () =>
            {
                // The box's text is read from its private msgbox_text field.
                Form box = Open("MessageBoxForm");
                if (box == null) { return false; }
                texts.Add(Get<string>(box, "msgbox_text"));
                // Setting DialogResult ends the modal loop and closes the box with that answer.
                box.DialogResult = answer;
                return true;
            };
        }

        /// <summary>Fills a dialog's controls by name and clicks its button.</summary>
        public static Func<bool> Dialog(string typeName, Action<Form> fill, string button)
        {
            return () =>
            {
                Form d = Open(typeName);
                if (d == null) { return false; }
                fill(d);
                // The click is posted with BeginInvoke so it runs after the timer tick returns,
                // not inside it.
                d.BeginInvoke((Action)Get<Button>(d, button).PerformClick);
                return true;
            };
        }

        /// <summary>Chooses an item of the open context menu, as a click on it does.</summary>
        public static Func<bool> Menu(string text)
        {
            return () =>
            {
                // Open menus are found through the internal Hwnd window table of the WinForms
                // implementation, by looking for a visible PopUpWindow.
                Type hwnd = typeof(Form).Assembly.GetType("System.Windows.Forms.Hwnd");
                // ToList iterates a copy of the table's values.
                foreach (object w in ((Hashtable)hwnd.GetField("windows", Any).GetValue(null)).Values.Cast<object>().ToList())
                {
                    Control c = Control.FromHandle((IntPtr)hwnd.GetField("handle", Any).GetValue(w));
                    if (c == null || c.GetType().Name != "PopUpWindow" || !c.Visible) { continue; }
                    System.Windows.Forms.Menu menu = Get<System.Windows.Forms.Menu>(c, "menu");
                    MenuItem item = menu.MenuItems.Cast<MenuItem>().First(i => i.Text == text);
                    // A disabled item fails the test rather than being clicked.
                    Assert.True(item.Enabled, text + " is not enabled");
                    object tracker = typeof(System.Windows.Forms.Menu).GetField("tracker", Any).GetValue(menu);
                    // Deactivating the menu's tracker closes the popup before the item's click
                    // runs.
                    tracker.GetType().GetMethod("Deactivate", Any).Invoke(tracker, null);
                    item.PerformClick();
                    return true;
                }
                // With no popup yet, returning false makes Steps try again on the next tick.
                return false;
            };
        }

        /// <summary>
        /// Right-clicks the text at the given selection and chooses a menu item; the steps that
        /// follow answer what the item opens.
        /// </summary>
        public static void TextMenu(MainForm f, int start, int length, string item, params Func<bool>[] then)
        {
            RichTextBox rt = Get<RichTextBox>(f, "rtText");
            Show(f, rt);
            rt.Select(start, length);
            // Both sets of steps are queued before the handler runs, so they are already polling
            // when the menu opens; the later steps wait for whatever the chosen item opens.
            Steps(Menu(item));
            if (then.Length > 0) { Steps(then); }
            // The handler is called directly with a right-button release at (5, 5), and the test
            // relies on this to open the text menu.
            Call(f, "rtText_MouseUp", rt, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
            Application.DoEvents();
        }

        public static void Select(MainForm f, params string[] path)
        {
            TreeView tv = Get<TreeView>(f, "tvDocs");
            Show(f, tv);
            TreeNodeCollection nodes = tv.Nodes;
            TreeNode node = null;
            foreach (string text in path)
            {
                // Each name is matched against trimmed node texts at one level only; First throws
                // if that level lacks it.
                node = nodes.Cast<TreeNode>().First(n => n.Text.Trim() == text);
                nodes = node.Nodes;
            }
            // Setting SelectedNode raises the tree's selection events, so the chapter loads as if
            // the node had been clicked.
            tv.SelectedNode = node;
            Application.DoEvents();
        }

        /// <summary>Imports a text file as a new editable document and shows its first chapter.</summary>
        public static RichTextBox Import(MainForm f, string title, string text)
        {
            string file = Path.Combine(Path.GetTempPath(), title + ".txt");
            File.WriteAllText(file, text);
            f.ImportFile(file);
            // The node text is the title followed by its first six letters in brackets:
            // "Proverbs3" becomes "Proverbs3 (Prover)", while "Edit6" gives "Edit6 (Edit6)".
            Select(f, title + " (" + (title.Length > 6 ? title.Substring(0, 6) : title) + ")", "Chapter 1");
            return Get<RichTextBox>(f, "rtText");
        }

        public static string Text(string title, string chapter = "Chapter 1")
        {
            // Returns null when the publication has no row for that chapter.
            return (string)Db("Select t.[Text] from PubText t inner join Publications p on t.PublicationID = p.PublicationID Where p.Title = ? and t.[Section] = ?", title, chapter);
        }

        public static object Db(string sql, params object[] values)
        {
            // Each call opens its own connection to the program's database file.
            using (SqliteConnection c = new SqliteConnection("Data Source=" + Path.Combine(Dir, "Publications.mdb")))
            {
                c.Open();
                SqliteCommand cmd = new SqliteCommand(sql, c);
                // Values bind to the ? placeholders in order.
                foreach (object v in values) { cmd.Parameters.Add(new SqliteParameter { Value = v }); }
                // ExecuteScalar returns the first column of the first row, with integers coming
                // back as long.
                return cmd.ExecuteScalar();
            }
        }
    }
}
