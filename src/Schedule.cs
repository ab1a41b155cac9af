/*
 * A fixed dialog that creates a new row in the Schedules table or edits an existing one, doing all
 * database work through the pgm helper and its shared pgm.conn connection. The caller sets Editing
 * and ScheduleID before the form loads. Schedule_Load fills the status, category and audio-file
 * lists and, when editing, copies the stored row into the controls. btnOk_Click checks the inputs,
 * then runs an insert or an update and sets refreshit. prevfile is shared state: Schedule_Load
 * must read it before LoadFiles runs, and LoadFiles then rewrites it into the combo's "FileName,
 * Description" form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Data.OleDb;

namespace TORBEVIK
{
    public class Schedule : Form
    {
        private IContainer components = null;
        private DateTimePicker StartDate;
        private Label label1;
        private Label label2;
        private DateTimePicker EndDate;
        private Label label3;
        private ComboBox cboFiles;
        private Button btnCancel;
        private Button btnOk;
        private Label label4;
        private CheckBox checkBox1;
        private CheckBox checkBox2;
        private CheckBox checkBox3;
        private CheckBox checkBox4;
        private CheckBox checkBox5;
        private CheckBox checkBox6;
        private CheckBox checkBox7;
        private Label label5;
        private ComboBox cboCat;
        private ComboBox cboStatus;
        private Label label6;
        private Button button3;
        private Button button4;
        private DateTimePicker dateTimePicker2;
        private DateTimePicker dateTimePicker3;
        private Label label7;
        private TextBox txtDescription;
        private Label label8;
        private CheckBox chkOrder;

        /// <summary>
        /// Holds the AudioFile value of the schedule being edited. LoadFiles replaces it with the
        /// matching list entry text, and Schedule_Load uses that text to preselect the file.
        /// </summary>
        private string prevfile = "";
        public Schedule()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be set before the form loads: it chooses update over insert, adds the "File Not
        /// Found" status and skips the start/end date check.
        /// </summary>
        public bool Editing;
        /// <summary>
        /// Key of the row that is read and updated when Editing is true; it is concatenated
        /// directly into the SQL text.
        /// </summary>
        public int ScheduleID;
        /// <summary>
        /// Set to true only on the save path of btnOk_Click; Cancel leaves it false, so the caller
        /// can read it after the dialog closes.
        /// </summary>
        public bool refreshit = false;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// StartDate (date only) pairs with dateTimePicker2 (time only) to form the stored start,
        /// while dateTimePicker3 stays hidden. chkOrder starts checked, so the first LoadFiles
        /// sorts by Created descending. AcceptButton makes Enter run btnOk_Click.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Schedule));
            this.StartDate = new DateTimePicker();
            this.label1 = new Label();
            this.label2 = new Label();
            this.EndDate = new DateTimePicker();
            this.label3 = new Label();
            this.cboFiles = new ComboBox();
            this.btnCancel = new Button();
            this.btnOk = new Button();
            this.label4 = new Label();
            this.checkBox1 = new CheckBox();
            this.checkBox2 = new CheckBox();
            this.checkBox3 = new CheckBox();
            this.checkBox4 = new CheckBox();
            this.checkBox5 = new CheckBox();
            this.checkBox6 = new CheckBox();
            this.checkBox7 = new CheckBox();
            this.label5 = new Label();
            this.cboCat = new ComboBox();
            this.cboStatus = new ComboBox();
            this.label6 = new Label();
            this.button3 = new Button();
            this.button4 = new Button();
            this.dateTimePicker2 = new DateTimePicker();
            this.dateTimePicker3 = new DateTimePicker();
            this.label7 = new Label();
            this.txtDescription = new TextBox();
            this.label8 = new Label();
            this.chkOrder = new CheckBox();
            this.SuspendLayout();
            // 
            // StartDate
            // 
            this.StartDate.Format = DateTimePickerFormat.Short;
            this.StartDate.Location = new Point(138, 96);
            this.StartDate.MinDate = new DateTime(2012, 3, 1, 0, 0, 0, 0);
            this.StartDate.Name = "StartDate";
            this.StartDate.Size = new Size(92, 20);
            this.StartDate.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(35, 100);
            this.label1.Name = "label1";
            this.label1.Size = new Size(86, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Start Date/Time:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(35, 126);
            this.label2.Name = "label2";
            this.label2.Size = new Size(55, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "End Date:";
            // 
            // EndDate
            // 
            this.EndDate.Format = DateTimePickerFormat.Short;
            this.EndDate.Location = new Point(138, 122);
            this.EndDate.MinDate = new DateTime(2012, 3, 1, 0, 0, 0, 0);
            this.EndDate.Name = "EndDate";
            this.EndDate.Size = new Size(92, 20);
            this.EndDate.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(38, 155);
            this.label3.Name = "label3";
            this.label3.Size = new Size(56, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Audio File:";
            // 
            // cboFiles
            // 
            this.cboFiles.DropDownWidth = 400;
            this.cboFiles.FormattingEnabled = true;
            this.cboFiles.Location = new Point(138, 149);
            this.cboFiles.Name = "cboFiles";
            this.cboFiles.Size = new Size(200, 21);
            this.cboFiles.TabIndex = 5;
            // 
            // btnCancel
            // 
            this.btnCancel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Image = ((Image)(resources.GetObject("btnCancel.Image")));
            this.btnCancel.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new Point(207, 274);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "&Cancel ";
            this.btnCancel.TextAlign = ContentAlignment.MiddleRight;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnOk.Image = ((Image)(resources.GetObject("btnOk.Image")));
            this.btnOk.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnOk.Location = new Point(117, 274);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 6;
            this.btnOk.Text = "&Ok ";
            this.btnOk.TextAlign = ContentAlignment.MiddleRight;
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(38, 210);
            this.label4.Name = "label4";
            this.label4.Size = new Size(34, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Days:";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.CheckAlign = ContentAlignment.MiddleRight;
            this.checkBox1.Location = new Point(145, 209);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(48, 17);
            this.checkBox1.TabIndex = 9;
            this.checkBox1.Text = "Sun:";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.CheckAlign = ContentAlignment.MiddleRight;
            this.checkBox2.Location = new Point(199, 209);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new Size(50, 17);
            this.checkBox2.TabIndex = 10;
            this.checkBox2.Text = "Mon:";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // checkBox3
            // 
            this.checkBox3.AutoSize = true;
            this.checkBox3.CheckAlign = ContentAlignment.MiddleRight;
            this.checkBox3.Location = new Point(255, 209);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new Size(48, 17);
            this.checkBox3.TabIndex = 11;
            this.checkBox3.Text = "Tue:";
            this.checkBox3.UseVisualStyleBackColor = true;
            // 
            // checkBox4
            // 
            this.checkBox4.AutoSize = true;
            this.checkBox4.CheckAlign = ContentAlignment.MiddleRight;
            this.checkBox4.Location = new Point(314, 209);
            this.checkBox4.Name = "checkBox4";
            this.checkBox4.Size = new Size(52, 17);
            this.checkBox4.TabIndex = 12;
            this.checkBox4.Text = "Wed:";
            this.checkBox4.UseVisualStyleBackColor = true;
            // 
            // checkBox5
            // 
            this.checkBox5.AutoSize = true;
            this.checkBox5.CheckAlign = ContentAlignment.MiddleRight;
            this.checkBox5.Location = new Point(201, 232);
            this.checkBox5.Name = "checkBox5";
            this.checkBox5.Size = new Size(48, 17);
            this.checkBox5.TabIndex = 13;
            this.checkBox5.Text = "Thu:";
            this.checkBox5.UseVisualStyleBackColor = true;
            // 
            // checkBox6
            // 
            this.checkBox6.AutoSize = true;
            this.checkBox6.CheckAlign = ContentAlignment.MiddleRight;
            this.checkBox6.Location = new Point(255, 232);
            this.checkBox6.Name = "checkBox6";
            this.checkBox6.Size = new Size(48, 17);
            this.checkBox6.TabIndex = 14;
            this.checkBox6.Text = "Fri:";
            this.checkBox6.UseVisualStyleBackColor = true;
            // 
            // checkBox7
            // 
            this.checkBox7.AutoSize = true;
            this.checkBox7.CheckAlign = ContentAlignment.MiddleRight;
            this.checkBox7.Location = new Point(318, 232);
            this.checkBox7.Name = "checkBox7";
            this.checkBox7.Size = new Size(48, 17);
            this.checkBox7.TabIndex = 15;
            this.checkBox7.Text = "Sat:";
            this.checkBox7.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(38, 18);
            this.label5.Name = "label5";
            this.label5.Size = new Size(52, 13);
            this.label5.TabIndex = 16;
            this.label5.Text = "Category:";
            // 
            // cboCat
            // 
            this.cboCat.FormattingEnabled = true;
            this.cboCat.Location = new Point(138, 15);
            this.cboCat.Name = "cboCat";
            this.cboCat.Size = new Size(200, 21);
            this.cboCat.TabIndex = 17;
            // 
            // cboStatus
            // 
            this.cboStatus.FormattingEnabled = true;
            this.cboStatus.Location = new Point(138, 42);
            this.cboStatus.Name = "cboStatus";
            this.cboStatus.Size = new Size(200, 21);
            this.cboStatus.TabIndex = 19;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(38, 48);
            this.label6.Name = "label6";
            this.label6.Size = new Size(40, 13);
            this.label6.TabIndex = 18;
            this.label6.Text = "Status:";
            // 
            // button3
            // 
            this.button3.Location = new Point(38, 226);
            this.button3.Name = "button3";
            this.button3.Size = new Size(39, 23);
            this.button3.TabIndex = 20;
            this.button3.Text = "All";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.button3_Click);
            // 
            // button4
            // 
            this.button4.Location = new Point(79, 226);
            this.button4.Name = "button4";
            this.button4.Size = new Size(42, 23);
            this.button4.TabIndex = 21;
            this.button4.Text = "None";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new EventHandler(this.button4_Click);
            // 
            // dateTimePicker2
            // 
            this.dateTimePicker2.Format = DateTimePickerFormat.Time;
            this.dateTimePicker2.Location = new Point(246, 96);
            this.dateTimePicker2.MinDate = new DateTime(2012, 3, 1, 0, 0, 0, 0);
            this.dateTimePicker2.Name = "dateTimePicker2";
            this.dateTimePicker2.ShowUpDown = true;
            this.dateTimePicker2.Size = new Size(92, 20);
            this.dateTimePicker2.TabIndex = 22;
            // 
            // dateTimePicker3
            // 
            this.dateTimePicker3.Format = DateTimePickerFormat.Time;
            this.dateTimePicker3.Location = new Point(246, 122);
            this.dateTimePicker3.MinDate = new DateTime(2012, 3, 1, 0, 0, 0, 0);
            this.dateTimePicker3.Name = "dateTimePicker3";
            this.dateTimePicker3.ShowUpDown = true;
            this.dateTimePicker3.Size = new Size(92, 20);
            this.dateTimePicker3.TabIndex = 23;
            this.dateTimePicker3.Visible = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(38, 74);
            this.label7.Name = "label7";
            this.label7.Size = new Size(63, 13);
            this.label7.TabIndex = 24;
            this.label7.Text = "Description:";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new Point(138, 70);
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new Size(200, 20);
            this.txtDescription.TabIndex = 25;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(38, 183);
            this.label8.Name = "label8";
            this.label8.Size = new Size(69, 13);
            this.label8.TabIndex = 26;
            this.label8.Text = "Sort by Date:";
            // 
            // chkOrder
            // 
            this.chkOrder.AutoSize = true;
            this.chkOrder.CheckAlign = ContentAlignment.MiddleRight;
            this.chkOrder.Checked = true;
            this.chkOrder.CheckState = CheckState.Checked;
            this.chkOrder.Location = new Point(138, 183);
            this.chkOrder.Name = "chkOrder";
            this.chkOrder.Size = new Size(15, 14);
            this.chkOrder.TabIndex = 27;
            this.chkOrder.UseVisualStyleBackColor = true;
            this.chkOrder.CheckedChanged += new EventHandler(this.chkOrder_CheckedChanged);
            // 
            // Schedule
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(403, 309);
            this.ControlBox = false;
            this.Controls.Add(this.chkOrder);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.txtDescription);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.dateTimePicker3);
            this.Controls.Add(this.dateTimePicker2);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.cboStatus);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.cboCat);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.checkBox7);
            this.Controls.Add(this.checkBox6);
            this.Controls.Add(this.checkBox5);
            this.Controls.Add(this.checkBox4);
            this.Controls.Add(this.checkBox3);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.cboFiles);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.EndDate);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.StartDate);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Schedule";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Create New Schedule";
            this.TopMost = true;
            this.Load += new EventHandler(this.Schedule_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Each check stops at the first failing field with a message box, and nothing is written
        /// until every check passes.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (cboCat.Text.Length <= 0)
            {
                MessageBox.Show("A 'Category' is required.", "Cannot Save");
                return;
            }

            //Validate
            if (cboStatus.Text.Length <= 0)
            {
                MessageBox.Show("A 'Status' is required.", "Cannot Save");
                return;
            }

            if (!pgm.IsDate(StartDate.Text))
            {
                MessageBox.Show("The 'Start Date' is invalid.", "Cannot Save");
                return;
            }

            if (!pgm.IsDate(EndDate.Text))
            {
                MessageBox.Show("The 'End Date' is invalid.", "Cannot Save");
                return;
            }

            if (!Editing)
            {
                // Only the date texts are compared, because the time from dateTimePicker2 is not
                // included; a start and end on the same day pass.
                if (Convert.ToDateTime(StartDate.Text) > Convert.ToDateTime(EndDate.Text))
                {
                    MessageBox.Show("The 'Start Date' cannot be less than the 'End Date'.", "Cannot Save");
                    return;
                }
            }

            if (!checkBox1.Checked && !checkBox2.Checked && !checkBox3.Checked && !checkBox4.Checked &&
                !checkBox5.Checked && !checkBox6.Checked && !checkBox7.Checked)
            {
                MessageBox.Show("At least one of the 'Days' must be checked.", "Cannot Save");
                return;
            }

            if (cboStatus.Text.Length <= 0)
            {
                MessageBox.Show("A 'Status' is required.", "Cannot Save");
                return;
            }

            if (cboFiles.Text.Length <= 0)
            {
                MessageBox.Show("An 'Audio File' is required.", "Cannot Save");
                return;
            }

            if (txtDescription.Text.Length <= 0)
            {
                MessageBox.Show("A 'Description' is required.", "Cannot Save");
                return;
            }

            // Each checked day appends a three-letter name and a comma in Sun..Sat order; Mon and
            // Fri give "Mon,Fri,". Schedule_Load reads the days back by substring search.
            string days = "";
            if (checkBox1.Checked)
                days += "Sun,";

            if (checkBox2.Checked)
                days += "Mon,";

            if (checkBox3.Checked)
                days += "Tue,";

            if (checkBox4.Checked)
                days += "Wed,";

            if (checkBox5.Checked)
                days += "Thu,";

            if(checkBox6.Checked)
                days += "Fri,";

            if (checkBox7.Checked)
                days += "Sat,";

            string sno = "Insert into Schedules ";
            // The category is looked up by its display text; an empty result is stored as
            // CategoryID 0.
            string catid = pgm.getDBValue("Select ListID from Lists Where [Description] = '" + pgm.HandleQuotes(cboCat.Text) + "'");
            if (catid.Length <= 0)
            {
                catid = "0";
            }

            // LoadFiles builds entries as "FileName, Description", so the file name is the text
            // before the first comma; "intro.wav, Morning" gives "intro.wav". With no comma, or a
            // comma at position 0, fstr stays a single space.
            string fstr = " ";
            if (cboFiles.Text.IndexOf(",") > 0)
            {
                fstr = cboFiles.Text.Substring(0, cboFiles.Text.IndexOf(","));
            }

            if (!Editing)
            {   
                // Created takes the current time, StartDate joins the date text with the time
                // text, and EndDate carries the date only.
                sno += " ([AudioFile], [Created], [Description], CategoryID, StartDate, EndDate, [Status], DaysOfWeek)";
                sno += " Values('" + pgm.HandleQuotes(fstr)
                    + "', '" + System.DateTime.Now
                    + "', '" + pgm.HandleQuotes(txtDescription.Text)
                    + "', " + catid + ", '" + StartDate.Text + " " + dateTimePicker2.Text
                    + "', '" + EndDate.Text + "', '" + pgm.HandleQuotes(cboStatus.Text) + "', '" + days + "')";

                pgm.Execute(sno, ref pgm.conn);
            }
            else
            {
                // Created is not part of the update, so the original creation time is kept.
                sno = "Update Schedules Set [AudioFile] = '" + pgm.HandleQuotes(fstr)
                    + "', [Description] = '" + pgm.HandleQuotes(txtDescription.Text)
                    + "', CategoryID = " + catid + ", StartDate = '" + StartDate.Text + " " + dateTimePicker2.Text
                    + "', EndDate = '" + EndDate.Text + "', [Status] = '" + pgm.HandleQuotes(cboStatus.Text)
                    + "', DaysOfWeek = '" + days + "' Where ScheduleID = " + ScheduleID;

                pgm.Execute(sno, ref pgm.conn);
            }

            refreshit = true;

            this.Close();

        }

        /// <summary>
        /// The order matters: in edit mode prevfile is read before LoadFiles so that it can be
        /// matched, and new-schedule defaults are applied after the lists are filled.
        /// </summary>
        private void Schedule_Load(object sender, EventArgs e)
        {
            btnOk.Image = pgm.IList.Images[3];
            btnCancel.Image = pgm.IList.Images[2];

            cboStatus.Items.Add("Disabled");
            cboStatus.Items.Add("Enabled");

            // "File Not Found" is offered only for existing schedules.
            if (Editing)
            {
                cboStatus.Items.Add("File Not Found");
            }

            pgm.PopulateListbox(ref cboCat, 1);

            if (Editing)
            {
                string sno = "Select * From Schedules Where ScheduleID = " + ScheduleID.ToString();
                OleDbDataAdapter a = new OleDbDataAdapter();
                DataSet ds1 = new DataSet("ds2");
                pgm.OpenDataAdapter(ref a, sno, ref pgm.conn);
                pgm.OpenDataSet(ref a, ref ds1);
                // prevfile stays empty if no row matches ScheduleID.
                if (ds1.Tables[0].Rows.Count > 0)
                {
                    DataRow dr = ds1.Tables[0].Rows[0];
                    prevfile = dr["AudioFile"].ToString();
                }
            }

            LoadFiles();

            // Defaults are applied only for a new schedule with at least one category: the status
            // is Enabled and the first category is selected.
            if (cboCat.Items.Count >  0 && !Editing)
            {
                cboStatus.SelectedText = "Enabled";
                cboCat.SelectedIndex = 0;
            }

            if (Editing)
            {
                string sno = "Select * From Schedules Where ScheduleID = " + ScheduleID.ToString();
                OleDbDataAdapter a = new OleDbDataAdapter();
                DataSet ds = new DataSet("ds");
                pgm.OpenDataAdapter(ref a, sno, ref pgm.conn);
                pgm.OpenDataSet(ref a, ref ds);
                DataRow dr = ds.Tables[0].Rows[0];
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // After LoadFiles, a matched prevfile has the form "FileName, Description"; it
                    // is written into the combo's edit text only when it is longer than three
                    // characters.
                    if (prevfile.Length > 3)
                    {
                       cboFiles.SelectedText = prevfile;
                    }
                    
                    // The stored day list is searched by substring, so "Mon,Fri," checks checkBox2
                    // and checkBox6. Boxes are only ever set to true, since they start unchecked.
                    if (dr["DaysOfWeek"].ToString().IndexOf("Sun") > -1)
                    {
                        checkBox1.Checked = true;
                    }
                    if (dr["DaysOfWeek"].ToString().IndexOf("Mon") > -1)
                    {
                        checkBox2.Checked = true;
                    }
                    if (dr["DaysOfWeek"].ToString().IndexOf("Tue") > -1)
                    {
                        checkBox3.Checked = true;
                    }
                    if (dr["DaysOfWeek"].ToString().IndexOf("Wed") > -1)
                    {
                        checkBox4.Checked = true;
                    }
                    if (dr["DaysOfWeek"].ToString().IndexOf("Thu") > -1)
                    {
                        checkBox5.Checked = true;
                    }
                    if (dr["DaysOfWeek"].ToString().IndexOf("Fri") > -1)
                    {
                        checkBox6.Checked = true;
                    }
                    if (dr["DaysOfWeek"].ToString().IndexOf("Sat") > -1)
                    {
                        checkBox7.Checked = true;
                    }

                    // Maps the stored CategoryID back to its description and leaves the combo
                    // alone when the lookup returns nothing.
                    if (dr["CategoryID"].ToString().Length > 0)
                    {
                        string strCat = pgm.getDBValue("Select [Description] from Lists Where ListID = " + dr["CategoryID"].ToString());
                        if (strCat.Length > 0)
                            cboCat.SelectedText = strCat;
                    }

                    txtDescription.Text = dr["Description"].ToString();

                    if (pgm.IsDate(dr["StartDate"].ToString()))
                    {
                        // The stored start value is split between the date picker and the time
                        // picker, the reverse of how btnOk_Click joins them.
                        StartDate.Text = Convert.ToDateTime(dr["StartDate"].ToString()).ToShortDateString();
                        dateTimePicker2.Text = Convert.ToDateTime(dr["StartDate"].ToString()).ToShortTimeString();
                    }

                    if (pgm.IsDate(dr["EndDate"].ToString()))
                    {
                        // Unlike the start, the end text is assigned as stored, without being
                        // reformatted to a short date.
                        EndDate.Text = dr["EndDate"].ToString();
                    }

                    // The status is set as text, so a stored value such as "File Not Found" shows
                    // even though it was added as an item only in edit mode.
                    cboStatus.Text = dr["Status"].ToString();


                }
            }
        }

        /// <summary>
        /// Refills cboFiles from AudioFiles, newest Created first when chkOrder is checked and by
        /// FileName otherwise. Each entry is "FileName, Description". When a FileName equals
        /// prevfile, prevfile becomes that full entry; once converted, later reloads find no match
        /// and leave it unchanged.
        /// </summary>
        void LoadFiles()
        {
            cboFiles.Items.Clear();
            string sno = "Select * From AudioFiles";
            if (chkOrder.Checked)
            {
                sno += " Order by Created desc";
            }
            else
            {
                sno += " Order by FileName";
            }
            OleDbDataAdapter a = new OleDbDataAdapter();
            DataSet ds = new DataSet("ds");
            pgm.OpenDataAdapter(ref a, sno, ref pgm.conn);
            pgm.OpenDataSet(ref a, ref ds);

            for (int i = 0; i <= ds.Tables[0].Rows.Count - 1; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                string strFile = dr["FileName"].ToString();
                if (strFile == prevfile)
                {
                    prevfile = strFile + ", " + dr["Description"].ToString();
                }
                strFile = strFile + ", " + dr["Description"].ToString();
                cboFiles.Items.Add(strFile);
            }
        }

        /// <summary>
        /// Every query, lookup, image list and connection in this form goes through this Contents
        /// instance.
        /// </summary>
        private Contents pgm = new Contents();

        /// <summary>
        /// Sets all seven day boxes to the same state; the All and None buttons call it with true
        /// and false.
        /// </summary>
        void ToggleDays(bool enab)
        {
            checkBox1.Checked = enab;
            checkBox2.Checked = enab;
            checkBox3.Checked = enab;
            checkBox4.Checked = enab;
            checkBox5.Checked = enab;
            checkBox6.Checked = enab;
            checkBox7.Checked = enab;
        }

        private void button3_Click(object sender, EventArgs e)
        {
            ToggleDays(true);
        }

        private void button4_Click(object sender, EventArgs e)
        {
            ToggleDays(false);
        }

        /// <summary>
        /// Closes without saving, so refreshit keeps its value.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reloads the file list in the newly chosen sort order.
        /// </summary>
        private void chkOrder_CheckedChanged(object sender, EventArgs e)
        {
            LoadFiles();
        }
    }
}
