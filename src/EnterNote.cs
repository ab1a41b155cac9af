/*
 * A fixed dialog that collects a text and a short name and shows a category list. The caller sets
 * pgm and atype before showing it. Load then sets the button images, relabels the form when atype
 * is 2, and fills cboCategory2 through pgm. Ok copies both text boxes into pgm before closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TORBEVIK
{
    /// <summary>
    /// Asks for a note (atype 0) or a bookmark (atype 2): its text or description goes to
    /// pgm.svalue1, its short name to pgm.svalue2. Cancel leaves both empty.
    /// </summary>
    public class EnterNote : Form
    {
        private IContainer components = null;
        private Label label1;
        private TextBox txtText;
        private Label label2;
        private TextBox txtName;
        private Label label3;
        public ComboBox cboCategory2;
        private Button btnOk;
        private Button btnCancel;

        /// <summary>
        /// Ok writes its results into this object, so a caller that reads svalue1 or svalue2
        /// afterwards must read the same instance it assigned here.
        /// </summary>
        public Contents pgm = new Contents();
        /// <summary>
        /// Only the value 2 changes the form; any other value keeps the note labels set in
        /// InitializeComponent.
        /// </summary>
        public int atype = 0;

        public EnterNote()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.txtText = new TextBox();
            this.label2 = new Label();
            this.txtName = new TextBox();
            this.label3 = new Label();
            this.cboCategory2 = new ComboBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(20, 18);
            this.label1.Name = "label1";
            this.label1.Size = new Size(33, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Note:";
            // 
            // txtText
            // 
            this.txtText.Location = new Point(110, 15);
            this.txtText.Multiline = true;
            this.txtText.Name = "txtText";
            this.txtText.Size = new Size(260, 60);
            this.txtText.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(20, 88);
            this.label2.Name = "label2";
            this.label2.Size = new Size(65, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Note Name:";
            // 
            // txtName
            // 
            this.txtName.Location = new Point(110, 85);
            this.txtName.Name = "txtName";
            this.txtName.Size = new Size(120, 20);
            this.txtName.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(20, 118);
            this.label3.Name = "label3";
            this.label3.Size = new Size(52, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Category:";
            // 
            // cboCategory2
            // 
            this.cboCategory2.FormattingEnabled = true;
            this.cboCategory2.Location = new Point(110, 115);
            this.cboCategory2.Name = "cboCategory2";
            this.cboCategory2.Size = new Size(200, 21);
            this.cboCategory2.TabIndex = 5;
            // 
            // btnOk
            // 
            this.btnOk.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnOk.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnOk.Location = new Point(117, 152);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 6;
            this.btnOk.Text = "&Ok ";
            this.btnOk.TextAlign = ContentAlignment.MiddleRight;
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new Point(207, 152);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "&Cancel ";
            this.btnCancel.TextAlign = ContentAlignment.MiddleRight;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // EnterNote
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(400, 190);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.cboCategory2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtText);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnterNote";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Insert Note";
            this.TopMost = true;
            this.Load += new EventHandler(this.EnterNote_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void EnterNote_Load(object sender, EventArgs e)
        {
            // Indexes 3 and 2 must exist in pgm.IList, or the ImageList indexer throws while the
            // form loads.
            btnOk.Image = pgm.IList.Images[3];
            btnCancel.Image = pgm.IList.Images[2];
            if (atype == 2)
            {
                this.Text = "Bookmark Highlighted Text";
                label1.Text = "Description:";
                label2.Text = "Bookmark Name:";
            }
            pgm.PopulateListbox(ref cboCategory2, 1);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The category choice is not copied; it stays readable through the public cboCategory2
            // after Close.
            pgm.svalue1 = txtText.Text;
            pgm.svalue2 = txtName.Text;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closes without assigning pgm.svalue1 or pgm.svalue2.
            this.Close();
        }
    }
}
