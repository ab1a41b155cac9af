/*
 * Checks the Schedule dialog's validation, saving and editing by queuing answers before the modal
 * dialog opens. Ok builds a step that fills the open Schedule dialog and clicks OK. Each rejected
 * OK raises a message box, which the following Message step records and closes. Seven OK attempts
 * each fill one more field, so six messages come in a fixed order before the last attempt saves
 * the schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TORBEVIK.Tests
{
    public class ScheduleTests
    {
        private static Func<bool> Ok(Action<Form> fill)
        {
            return Ui.Dialog("Schedule", fill, "btnOk");
        }

        /// <summary>
        /// Looks a control up by name among the dialog's own controls and casts it; a name that is
        /// not found gives null.
        /// </summary>
        private static T C<T>(Form d, string name) where T : Control
        {
            return (T)d.Controls[name];
        }

        [Fact]
        public void NewScheduleIsValidatedThenSavedAndEditUpdatesIt()
        {
            Ui.Run(f =>
            {
                // The audio file row must exist first so that the dialog's file list offers it.
                Ui.Db("Insert into AudioFiles (FileName, Description, Created) Values('sched18.wav', 'Morning', '01/02/2026 08:00:00')");
                List<string> said = new List<string>();
                // The steps are queued before btnNew is clicked because ShowDialog blocks, and the
                // timer answers them while the dialog is open. A start date three days ahead
                // triggers the date message; the next step sets it back to today.
                Ui.Steps(
                    Ok(d => C<ComboBox>(d, "cboCat").Text = ""), Ui.Message(said),
                    Ok(d => { C<ComboBox>(d, "cboCat").Text = "General"; C<ComboBox>(d, "cboStatus").Text = ""; }), Ui.Message(said),
                    Ok(d => { C<ComboBox>(d, "cboStatus").Text = "Enabled"; ((DateTimePicker)d.Controls["StartDate"]).Value = DateTime.Today.AddDays(3); }), Ui.Message(said),
                    Ok(d => ((DateTimePicker)d.Controls["StartDate"]).Value = DateTime.Today), Ui.Message(said),
                    Ok(d => { C<CheckBox>(d, "checkBox2").Checked = true; C<CheckBox>(d, "checkBox4").Checked = true; }), Ui.Message(said),
                    Ok(d => { ComboBox files = C<ComboBox>(d, "cboFiles"); files.SelectedItem = files.Items.Cast<string>().First(i => i.StartsWith("sched18.wav")); }), Ui.Message(said),
                    Ok(d => C<TextBox>(d, "txtDescription").Text = "Morning reading"));
                Ui.Click(f, Ui.Get<Button>(f, "btnNew"));
                Assert.Equal(new[]
                {
                    "A 'Category' is required.", "A 'Status' is required.", "The 'Start Date' cannot be less than the 'End Date'.",
                    "At least one of the 'Days' must be checked.", "An 'Audio File' is required.", "A 'Description' is required."
                }, said);

                ListView list = Ui.Get<ListView>(f, "lvSchedules");
                // Single fails if the description matches no row or more than one.
                ListViewItem row = list.Items.Cast<ListViewItem>().Single(i => i.SubItems[5].Text == "Morning reading");
                // With checkBox2 and checkBox4 ticked, the days column reads Mon,Wed.
                Assert.Equal(new[] { "Enabled", "sched18.wav", "Mon,Wed", "General" }, new[] { row.Text, row.SubItems[1].Text, row.SubItems[4].Text, row.SubItems[6].Text });

                string seen = null;
                row.Selected = true;
                // The edit dialog opens filled from the selected row; the step records what it
                // shows before it changes the description.
                Ui.Steps(Ok(d =>
                {
                    ComboBox files = C<ComboBox>(d, "cboFiles");
                    seen = files.Text + "|" + files.Items.Contains(files.Text) + "|" + C<TextBox>(d, "txtDescription").Text + "|" + C<CheckBox>(d, "checkBox4").Checked;
                    C<TextBox>(d, "txtDescription").Text = "Evening reading";
                }));
                Ui.Click(f, Ui.Get<Button>(f, "btnEdit"));
                // The file box shows the entry as file name and description, and that text is one
                // of its items.
                Assert.Equal("sched18.wav, Morning|True|Morning reading|True", seen);
                Assert.Equal("Evening reading", Ui.Db("Select Description from Schedules Where AudioFile = 'sched18.wav'"));
                Assert.Contains(list.Items.Cast<ListViewItem>(), i => i.SubItems[5].Text == "Evening reading");
            });
        }
    }
}
