// Stand-ins for two behaviours of Windows Forms that Mono's lacks. The program's code in namespace
// TORBEVIK names RichTextBox and DateTimePicker and so gets these, which do as Windows' do:
// - RichTextBox.Find selects the text it finds, and "\r" finds the end of a paragraph (RichEdit
//   keeps paragraphs ending in "\r"); Mono's Find only returns the position.
// - DateTimePicker.Text takes any date or time that DateTime.Parse reads; Mono's takes only the
//   picker's own format, so a short time such as "13:06" throws.
using System;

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

    public class DateTimePicker : System.Windows.Forms.DateTimePicker
    {
        public override string Text
        {
            get { return base.Text; }
            set { if (string.IsNullOrEmpty(value)) { base.Text = value; } else { Value = DateTime.Parse(value); } }
        }
    }
}
