// Stand-in for a part of Windows Forms' RichTextBox that Mono lacks. On Windows, Find selects the
// text it finds, and "\r" finds the end of a paragraph (RichEdit keeps paragraphs ending in "\r");
// Mono's Find only returns the position. The program's code in namespace TORBEVIK names
// RichTextBox and so gets this one, whose Find does as Windows' does.
namespace TORBEVIK
{
    public class RichTextBox : System.Windows.Forms.RichTextBox
    {
        public new int Find(string str)
        {
            return Find(str, 0, System.Windows.Forms.RichTextBoxFinds.None);
        }

        public new int Find(string str, int start, System.Windows.Forms.RichTextBoxFinds options)
        {
            int found = base.Find(str.Replace("\r", "\n"), start, options);
            if (found >= 0) { Select(found, str.Length); }
            return found;
        }
    }
}
