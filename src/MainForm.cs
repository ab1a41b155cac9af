/*
 * A four-tab main window (documents, bookmarks, audio and schedules) that hands most work to a
 * Contents object and an iSpeechTTS object. Selecting a section or chapter node sets currentTextID
 * and currentPubID, which search, the right-click text menu and font changes then use. The audio
 * controls belong to isp and are only positioned and wired here. Every SQL this form runs goes
 * through Command, which opens pgm.conn when needed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TORBEVIK
{
    /// <summary>
    /// The main window: joins the documents, bookmarks, audio and schedule jobs of Contents and
    /// iSpeechTTS to their controls.
    /// </summary>
    public class MainForm : Form
    {
        private IContainer components = null;
        private TabControl tabMain;
        private TabPage tabDocuments;
        private TabPage tabBookmarks;
        private TabPage tabAudio;
        private TabPage tabSchedules;
        private StatusStrip statusStrip1;
        private TextBox txtSearch;
        private ComboBox cboSearchIn;
        private Button btnFind;
        private Button btnImport;
        private Button btnPrint;
        private ComboBox cboFontArea;
        private Button btnFont;
        private TreeView tvDocs;
        private GroupBox grpText;
        private RichTextBox rtText;
        private ComboBox cboSort;
        private ComboBox cboView;
        private Button btnDelete;
        private ListView lvBookmarks;
        private RichTextBox txtListen;
        private Label label1;
        private TextBox txtFileName;
        private Label label2;
        private ComboBox cboVoice;
        private Button btnTextToVoice;
        private CheckBox chkSortByDate;
        private Button btnPlayMeter;
        private Label label3;
        private ListView lvSchedules;
        private Button btnNew;
        private Button btnEdit;

        internal Contents pgm = new Contents();
        /// <summary>
        /// Its controls (lv, the buttons, trackbars and meter panel) must already exist when
        /// InitializeComponent runs, because this form only positions and wires them.
        /// </summary>
        internal iSpeechTTS isp = new iSpeechTTS("", true);
        /// <summary>
        /// Filled by LoadTree; tvDocs_AfterSelect does a substring search of it for the selected
        /// document's top-level title.
        /// </summary>
        private string editabledocs = "";
        /// <summary>
        /// Flips only when a newly selected document's editability differs from the current mode,
        /// and each flip reloads the search scopes.
        /// </summary>
        private bool editable = false;
        /// <summary>
        /// Both IDs are 0 until a SY- or CY- node is selected, and the right-click menu is skipped
        /// while the text ID is 0.
        /// </summary>
        private int currentTextID = 0;
        private int currentPubID = 0;
        /// <summary>
        /// Holds the name of the file being recorded; btnStop_Click stores it in AudioFiles and
        /// then clears it.
        /// </summary>
        private string recording = "";

        public MainForm()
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
            this.tabMain = new TabControl();
            this.tabDocuments = new TabPage();
            this.tabBookmarks = new TabPage();
            this.tabAudio = new TabPage();
            this.tabSchedules = new TabPage();
            this.statusStrip1 = new StatusStrip();
            this.txtSearch = new TextBox();
            this.cboSearchIn = new ComboBox();
            this.btnFind = new Button();
            this.btnImport = new Button();
            this.btnPrint = new Button();
            this.cboFontArea = new ComboBox();
            this.btnFont = new Button();
            this.tvDocs = new TreeView();
            this.grpText = new GroupBox();
            this.rtText = new RichTextBox();
            this.cboSort = new ComboBox();
            this.cboView = new ComboBox();
            this.btnDelete = new Button();
            this.lvBookmarks = new ListView();
            this.txtListen = new RichTextBox();
            this.label1 = new Label();
            this.txtFileName = new TextBox();
            this.label2 = new Label();
            this.cboVoice = new ComboBox();
            this.btnTextToVoice = new Button();
            this.chkSortByDate = new CheckBox();
            this.btnPlayMeter = new Button();
            this.label3 = new Label();
            this.lvSchedules = new ListView();
            this.btnNew = new Button();
            this.btnEdit = new Button();
            this.tabMain.SuspendLayout();
            this.tabDocuments.SuspendLayout();
            this.tabBookmarks.SuspendLayout();
            this.tabAudio.SuspendLayout();
            this.tabSchedules.SuspendLayout();
            this.grpText.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tabDocuments);
            this.tabMain.Controls.Add(this.tabBookmarks);
            this.tabMain.Controls.Add(this.tabAudio);
            this.tabMain.Controls.Add(this.tabSchedules);
            this.tabMain.Dock = DockStyle.Fill;
            this.tabMain.Name = "tabMain";
            this.tabMain.Size = new Size(890, 602);
            this.tabMain.SelectedIndex = 0;
            this.tabMain.TabIndex = 0;
            // 
            // tabDocuments
            // 
            this.tabDocuments.Controls.Add(this.txtSearch);
            this.tabDocuments.Controls.Add(this.cboSearchIn);
            this.tabDocuments.Controls.Add(this.btnFind);
            this.tabDocuments.Controls.Add(this.btnImport);
            this.tabDocuments.Controls.Add(this.btnPrint);
            this.tabDocuments.Controls.Add(this.cboFontArea);
            this.tabDocuments.Controls.Add(this.btnFont);
            this.tabDocuments.Controls.Add(this.tvDocs);
            this.tabDocuments.Controls.Add(this.grpText);
            this.tabDocuments.Name = "tabDocuments";
            this.tabDocuments.Size = new Size(882, 576);
            this.tabDocuments.Text = "Documents";
            // 
            // txtSearch
            // 
            this.txtSearch.Location = new Point(6, 8);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new Size(150, 20);
            this.txtSearch.TabIndex = 0;
            // 
            // cboSearchIn
            // 
            this.cboSearchIn.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboSearchIn.Location = new Point(162, 7);
            this.cboSearchIn.Name = "cboSearchIn";
            this.cboSearchIn.Size = new Size(120, 21);
            this.cboSearchIn.TabIndex = 1;
            // 
            // btnFind
            // 
            this.btnFind.Location = new Point(288, 6);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new Size(60, 23);
            this.btnFind.TabIndex = 2;
            this.btnFind.Text = "&Find";
            this.btnFind.Click += new EventHandler(this.btnFind_Click);
            // 
            // btnImport
            // 
            this.btnImport.Location = new Point(370, 6);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new Size(70, 23);
            this.btnImport.TabIndex = 3;
            this.btnImport.Text = "&Import...";
            this.btnImport.Click += new EventHandler(this.btnImport_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.Location = new Point(446, 6);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new Size(60, 23);
            this.btnPrint.TabIndex = 4;
            this.btnPrint.Text = "&Print";
            this.btnPrint.Click += new EventHandler(this.btnPrint_Click);
            // 
            // cboFontArea
            // 
            this.cboFontArea.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboFontArea.Items.AddRange(new object[] { "Tags", "Notes", "Verse Numbers" });
            this.cboFontArea.Location = new Point(530, 7);
            this.cboFontArea.Name = "cboFontArea";
            this.cboFontArea.Size = new Size(110, 21);
            this.cboFontArea.TabIndex = 5;
            // 
            // btnFont
            // 
            this.btnFont.Location = new Point(646, 6);
            this.btnFont.Name = "btnFont";
            this.btnFont.Size = new Size(60, 23);
            this.btnFont.TabIndex = 6;
            this.btnFont.Text = "F&ont...";
            this.btnFont.Click += new EventHandler(this.btnFont_Click);
            // 
            // tvDocs
            // 
            this.tvDocs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.tvDocs.HideSelection = false;
            this.tvDocs.Location = new Point(6, 36);
            this.tvDocs.Name = "tvDocs";
            this.tvDocs.Size = new Size(260, 530);
            this.tvDocs.TabIndex = 7;
            this.tvDocs.AfterSelect += new TreeViewEventHandler(this.tvDocs_AfterSelect);
            // 
            // grpText
            // 
            this.grpText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.grpText.Controls.Add(this.rtText);
            this.grpText.Location = new Point(272, 32);
            this.grpText.Name = "grpText";
            this.grpText.Size = new Size(600, 534);
            this.grpText.TabIndex = 8;
            this.grpText.TabStop = false;
            // 
            // rtText
            // 
            this.rtText.Dock = DockStyle.Fill;
            this.rtText.HideSelection = false;
            this.rtText.Name = "rtText";
            this.rtText.TabIndex = 0;
            this.rtText.KeyPress += new KeyPressEventHandler(this.rtText_KeyPress);
            this.rtText.MouseUp += new MouseEventHandler(this.rtText_MouseUp);
            // 
            // tabBookmarks
            // 
            this.tabBookmarks.Controls.Add(this.cboSort);
            this.tabBookmarks.Controls.Add(this.cboView);
            this.tabBookmarks.Controls.Add(this.btnDelete);
            this.tabBookmarks.Controls.Add(this.lvBookmarks);
            this.tabBookmarks.Name = "tabBookmarks";
            this.tabBookmarks.Size = new Size(882, 576);
            this.tabBookmarks.Text = "Bookmarks";
            // 
            // cboSort
            // 
            this.cboSort.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboSort.Items.AddRange(new object[] {
                "Abbreviation, Description", "Description, Abbreviation", "Category, Abbreviation", "Abbreviation, Category",
                "Document, Abbreviation", "Document, Description", "Created, Description", "Newest, Description",
                "Created, Abbreviation", "Newest, Abbreviation", "Created, Document", "Newest, Document" });
            this.cboSort.Location = new Point(6, 7);
            this.cboSort.Name = "cboSort";
            this.cboSort.Size = new Size(180, 21);
            this.cboSort.TabIndex = 0;
            this.cboSort.SelectedIndexChanged += new EventHandler(this.LoadBookmarks);
            // 
            // cboView
            // 
            this.cboView.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboView.Items.AddRange(new object[] { "Bookmarks and Notes", "Bookmarks", "Notes", "All Types" });
            this.cboView.Location = new Point(192, 7);
            this.cboView.Name = "cboView";
            this.cboView.Size = new Size(150, 21);
            this.cboView.TabIndex = 1;
            this.cboView.SelectedIndexChanged += new EventHandler(this.LoadBookmarks);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new Point(348, 6);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new Size(60, 23);
            this.btnDelete.TabIndex = 2;
            this.btnDelete.Text = "&Delete";
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            // 
            // lvBookmarks
            // 
            this.lvBookmarks.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvBookmarks.FullRowSelect = true;
            this.lvBookmarks.HideSelection = false;
            this.lvBookmarks.Location = new Point(6, 36);
            this.lvBookmarks.Name = "lvBookmarks";
            this.lvBookmarks.Size = new Size(866, 530);
            this.lvBookmarks.TabIndex = 3;
            // 
            // tabAudio
            // 
            this.tabAudio.Controls.Add(this.txtListen);
            this.tabAudio.Controls.Add(this.label1);
            this.tabAudio.Controls.Add(this.txtFileName);
            this.tabAudio.Controls.Add(this.label2);
            this.tabAudio.Controls.Add(this.cboVoice);
            this.tabAudio.Controls.Add(this.btnTextToVoice);
            this.tabAudio.Controls.Add(this.chkSortByDate);
            this.tabAudio.Controls.Add(this.isp.lv);
            this.tabAudio.Controls.Add(this.isp.btnPlay);
            this.tabAudio.Controls.Add(this.isp.btnPause);
            this.tabAudio.Controls.Add(this.isp.btnStop);
            this.tabAudio.Controls.Add(this.isp.btnRecord);
            this.tabAudio.Controls.Add(this.isp.btnConvert);
            this.tabAudio.Controls.Add(this.isp.btnJoin);
            this.tabAudio.Controls.Add(this.btnPlayMeter);
            this.tabAudio.Controls.Add(this.isp.lblAudioStatus);
            this.tabAudio.Controls.Add(this.isp.gbPosition);
            this.tabAudio.Controls.Add(this.label3);
            this.tabAudio.Controls.Add(this.isp.tbVol);
            this.tabAudio.Controls.Add(this.isp.pnlGraphic);
            this.tabAudio.Name = "tabAudio";
            this.tabAudio.Size = new Size(882, 576);
            this.tabAudio.Text = "Audio";
            // 
            // txtListen
            // 
            this.txtListen.Location = new Point(6, 6);
            this.txtListen.Name = "txtListen";
            this.txtListen.Size = new Size(866, 150);
            this.txtListen.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(6, 168);
            this.label1.Name = "label1";
            this.label1.Text = "File Name:";
            // 
            // txtFileName
            // 
            this.txtFileName.Location = new Point(72, 165);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.Size = new Size(160, 20);
            this.txtFileName.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(244, 168);
            this.label2.Name = "label2";
            this.label2.Text = "Voice:";
            // 
            // cboVoice
            // 
            this.cboVoice.Items.AddRange(new object[] { "usenglishfemale", "usenglishmale", "ukenglishfemale", "ukenglishmale" });
            this.cboVoice.Location = new Point(288, 165);
            this.cboVoice.Name = "cboVoice";
            this.cboVoice.Size = new Size(140, 21);
            this.cboVoice.TabIndex = 2;
            this.cboVoice.Text = "usenglishfemale";
            // 
            // btnTextToVoice
            // 
            this.btnTextToVoice.Location = new Point(440, 164);
            this.btnTextToVoice.Name = "btnTextToVoice";
            this.btnTextToVoice.Size = new Size(100, 23);
            this.btnTextToVoice.TabIndex = 3;
            this.btnTextToVoice.Text = "&Text to Voice";
            this.btnTextToVoice.Click += new EventHandler(this.btnTextToVoice_Click);
            // 
            // chkSortByDate
            // 
            this.chkSortByDate.AutoSize = true;
            this.chkSortByDate.Checked = true;
            this.chkSortByDate.Location = new Point(560, 167);
            this.chkSortByDate.Name = "chkSortByDate";
            this.chkSortByDate.TabIndex = 4;
            this.chkSortByDate.Text = "Sort by Date";
            this.chkSortByDate.CheckedChanged += new EventHandler(this.LoadAudio);
            // 
            // isp.lv
            // 
            this.isp.lv.FullRowSelect = true;
            this.isp.lv.HideSelection = false;
            this.isp.lv.Location = new Point(6, 196);
            this.isp.lv.Size = new Size(560, 250);
            this.isp.lv.TabIndex = 5;
            // 
            // isp.btnPlay
            // 
            this.isp.btnPlay.Location = new Point(580, 196);
            this.isp.btnPlay.Size = new Size(110, 23);
            this.isp.btnPlay.Text = "Play";
            this.isp.btnPlay.Click += new EventHandler(this.btnPlay_Click);
            // 
            // isp.btnPause
            // 
            this.isp.btnPause.Enabled = false;
            this.isp.btnPause.Location = new Point(580, 225);
            this.isp.btnPause.Size = new Size(110, 23);
            this.isp.btnPause.Text = "|";
            this.isp.btnPause.Click += new EventHandler(this.btnPause_Click);
            // 
            // isp.btnStop
            // 
            this.isp.btnStop.Enabled = false;
            this.isp.btnStop.Location = new Point(580, 254);
            this.isp.btnStop.Size = new Size(110, 23);
            this.isp.btnStop.Text = "Stop";
            this.isp.btnStop.Click += new EventHandler(this.btnStop_Click);
            // 
            // isp.btnRecord
            // 
            this.isp.btnRecord.Location = new Point(580, 283);
            this.isp.btnRecord.Size = new Size(110, 23);
            this.isp.btnRecord.Text = "Record";
            this.isp.btnRecord.Click += new EventHandler(this.btnRecord_Click);
            // 
            // isp.btnConvert
            // 
            this.isp.btnConvert.Location = new Point(580, 312);
            this.isp.btnConvert.Size = new Size(110, 23);
            this.isp.btnConvert.Text = "Convert";
            this.isp.btnConvert.Click += new EventHandler(this.btnConvert_Click);
            // 
            // isp.btnJoin
            // 
            this.isp.btnJoin.Location = new Point(580, 341);
            this.isp.btnJoin.Size = new Size(110, 23);
            this.isp.btnJoin.Text = "Join";
            this.isp.btnJoin.Click += new EventHandler(this.btnJoin_Click);
            // 
            // btnPlayMeter
            // 
            this.btnPlayMeter.Location = new Point(580, 370);
            this.btnPlayMeter.Name = "btnPlayMeter";
            this.btnPlayMeter.Size = new Size(110, 23);
            this.btnPlayMeter.Text = "Play with Meter";
            this.btnPlayMeter.Click += new EventHandler(this.btnPlayMeter_Click);
            // 
            // isp.lblAudioStatus
            // 
            this.isp.lblAudioStatus.Location = new Point(6, 452);
            this.isp.lblAudioStatus.Size = new Size(560, 18);
            this.isp.lblAudioStatus.Text = "Status: waiting...";
            // 
            // isp.gbPosition
            // 
            this.isp.gbPosition.Controls.Add(this.isp.lblPosition);
            this.isp.gbPosition.Controls.Add(this.isp.tb);
            this.isp.gbPosition.Location = new Point(6, 474);
            this.isp.gbPosition.Size = new Size(560, 80);
            this.isp.gbPosition.Text = "Position:";
            this.isp.lblPosition.Location = new Point(8, 18);
            this.isp.lblPosition.Size = new Size(200, 16);
            this.isp.tb.Location = new Point(8, 34);
            this.isp.tb.Size = new Size(540, 40);
            this.isp.tb.TickStyle = TickStyle.None;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(580, 410);
            this.label3.Name = "label3";
            this.label3.Text = "Volume:";
            // 
            // isp.tbVol
            // 
            this.isp.tbVol.Location = new Point(580, 428);
            this.isp.tbVol.Size = new Size(150, 40);
            this.isp.tbVol.Value = 5;
            // 
            // isp.pnlGraphic
            // 
            this.isp.pnlGraphic.Controls.Add(this.isp.peakMeterCtrl1);
            this.isp.pnlGraphic.Location = new Point(700, 196);
            this.isp.pnlGraphic.Size = new Size(170, 200);
            this.isp.pnlGraphic.Visible = false;
            this.isp.peakMeterCtrl1.Dock = DockStyle.Fill;
            // 
            // tabSchedules
            // 
            this.tabSchedules.Controls.Add(this.btnNew);
            this.tabSchedules.Controls.Add(this.btnEdit);
            this.tabSchedules.Controls.Add(this.lvSchedules);
            this.tabSchedules.Name = "tabSchedules";
            this.tabSchedules.Size = new Size(882, 576);
            this.tabSchedules.Text = "Schedules";
            // 
            // btnNew
            // 
            this.btnNew.Location = new Point(6, 6);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new Size(60, 23);
            this.btnNew.TabIndex = 0;
            this.btnNew.Text = "&New...";
            this.btnNew.Click += new EventHandler(this.btnNew_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Location = new Point(72, 6);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new Size(60, 23);
            this.btnEdit.TabIndex = 1;
            this.btnEdit.Text = "&Edit...";
            this.btnEdit.Click += new EventHandler(this.btnEdit_Click);
            // 
            // lvSchedules
            // 
            this.lvSchedules.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvSchedules.FullRowSelect = true;
            this.lvSchedules.HideSelection = false;
            this.lvSchedules.Location = new Point(6, 36);
            this.lvSchedules.MultiSelect = false;
            this.lvSchedules.Name = "lvSchedules";
            this.lvSchedules.Size = new Size(866, 530);
            this.lvSchedules.TabIndex = 2;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.Add(this.pgm.StatusLabel);
            this.statusStrip1.Items.Add(this.isp.StatusLabel);
            this.statusStrip1.Name = "statusStrip1";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(890, 624);
            this.Controls.Add(this.tabMain);
            this.Controls.Add(this.statusStrip1);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "TORBEVIK";
            this.Load += new EventHandler(this.MainForm_Load);
            this.tabMain.ResumeLayout(false);
            this.tabDocuments.ResumeLayout(false);
            this.tabDocuments.PerformLayout();
            this.tabBookmarks.ResumeLayout(false);
            this.tabAudio.ResumeLayout(false);
            this.tabAudio.PerformLayout();
            this.tabSchedules.ResumeLayout(false);
            this.grpText.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            pgm.IsRegistered = pgm.CheckRegistration();
            pgm.HandlePCName(true);
            pgm.HandlePCName(false);
            pgm.HandleInstallDate();
            LoadDocuments();
            pgm.LoadSearchIn(ref cboSearchIn, false);
            // Index 0 needs LoadSearchIn to have added at least one item; on an empty list this
            // throws ArgumentOutOfRangeException.
            cboSearchIn.SelectedIndex = 0;
            cboFontArea.SelectedIndex = 0;
            // This first change fires LoadBookmarks while cboSort is still at -1, so that call
            // returns at once. The next line sets cboSort to 0 and performs the actual load.
            cboView.SelectedIndex = 0;
            cboSort.SelectedIndex = 0;
            // LoadAudio ignores its arguments, so nulls are passed.
            LoadAudio(null, null);
            pgm.LoadSchedule(lvSchedules, 0);
        }

        /// <summary>
        /// New SQL of this window, its values passed as parameters.
        /// </summary>
        private OleDbCommand Command(string sql, params object[] values)
        {
            // The connection is passed by ref so OpenConnection can assign pgm.conn.
            if (pgm.conn == null || pgm.conn.State != ConnectionState.Open) { pgm.OpenConnection(ref pgm.conn); }
            OleDbCommand cmd = new OleDbCommand(sql, pgm.conn);
            // OleDb binds parameters by position, not by name, so the values must follow the order
            // of the ? marks in the SQL.
            foreach (object value in values) { cmd.Parameters.AddWithValue("?", value); }
            return cmd;
        }

        // ------------------------------------------------ Documents

        private void LoadDocuments()
        {
            // Cleared before each reload so names from an earlier tree are kept only if LoadTree
            // adds them again.
            editabledocs = "";
            pgm.LoadTree(ref editabledocs, ref tvDocs);
        }

        /// <summary>
        /// Shows the PubText row of a section (SY-) or chapter (CY-) node, formatted by its
        /// publication's type.
        /// </summary>
        private void tvDocs_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // For a tag such as "SY-12~3", IndexOf("~") is 5, Substring(3, 2) gives text ID 12 and
            // Substring(6) gives publication ID 3. A node with a null Tag, or a SY-/CY- tag
            // without "~", throws here.
            string tag = e.Node.Tag.ToString();
            // Any other node leaves the previous text and IDs in place.
            if (!tag.StartsWith("SY-") && !tag.StartsWith("CY-")) { return; }
            currentTextID = Convert.ToInt32(tag.Substring(3, tag.IndexOf("~") - 3));
            currentPubID = Convert.ToInt32(tag.Substring(tag.IndexOf("~") + 1));
            // A missing row or a NULL gives "" here, because Convert.ToString turns null and
            // DBNull into an empty string.
            pgm.doctype = Convert.ToString(Command("Select [Type] from Publications Where PublicationID = ?", currentPubID).ExecuteScalar());
            pgm.ChapName = e.Node.Text;
            TreeNode top = e.Node;
            // The root node's text is the document title, which is used for the editability check
            // and for the group caption.
            while (top.Parent != null) { top = top.Parent; }
            // Compares the current mode with whether this document's title appears in
            // editabledocs; the scope list is rebuilt and reset to its first entry only when the
            // two differ.
            if (editable != (editabledocs.IndexOf(top.Text) > -1))
            {
                editable = !editable;
                pgm.LoadSearchIn(ref cboSearchIn, editable);
                cboSearchIn.SelectedIndex = 0;
            }
            grpText.Enabled = true;
            grpText.Text = top.Text.Trim() + " - " + e.Node.Text;
            rtText.Enabled = true;
            // The text is replaced before HandleDocFormat runs, so the formatting applies to the
            // new text.
            rtText.Text = Convert.ToString(Command("Select [Text] from PubText Where PubTextID = ?", currentTextID).ExecuteScalar());
            pgm.HandleDocFormat(rtText, pgm.doctype, true, true);
        }

        private void rtText_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting Handled to true suppresses the key. The decision is left to StopDataEntry,
            // which receives the editable mode.
            e.Handled = pgm.StopDataEntry(e.KeyChar, editable);
        }

        private void rtText_MouseUp(object sender, MouseEventArgs e)
        {
            // Only right clicks open the menu, and only once a text has been loaded.
            if (e.Button != MouseButtons.Right || currentTextID <= 0) { return; }
            bool selBK = false, selNote = false;
            pgm.GetRTFText(0, rtText, ref selBK, ref selNote);
            // Cleared so that only a value set during ShowTextMenu triggers the bookmark reload
            // below.
            pgm.menuationtaken = "";
            pgm.ShowTextMenu(txtListen, e, rtText, editable, rtText.SelectionLength > 0, selBK, selNote, tvDocs, currentTextID, currentPubID, ref grpText, ref rtText);
            if (pgm.menuationtaken.Length > 0) { LoadBookmarks(null, null); }
        }

        private void btnFind_Click(object sender, EventArgs e)
        {
            string[] scopes = { "This Chapter", "This Section", "This Document", "All Bibles", "All Documents" };
            // For example, "This Document" gives 2; a text not in the array gives -1.
            int searchType = Array.IndexOf(scopes, cboSearchIn.Text);
            // No selection or a root node gives ""; a chapter (CY-) node gives its parent's text;
            // any other child node gives its own text.
            string section = tvDocs.SelectedNode == null || tvDocs.SelectedNode.Parent == null ? "" : tvDocs.SelectedNode.Tag.ToString().StartsWith("CY-") ? tvDocs.SelectedNode.Parent.Text : tvDocs.SelectedNode.Text;
            int inDoc = currentTextID, outPubTextID = 0;
            string outText = "";
            System.Windows.Forms.RichTextBox text = rtText;
            // The start position is the end of the current selection: SelectionStart 40 with
            // length 5 passes 45.
            if (!pgm.SearchText(txtSearch.Text, ref inDoc, 0, currentPubID, rtText.SelectionStart + rtText.SelectionLength, searchType, ref text, section, ref tvDocs, ref outText, false, ref outPubTextID))
            {
                pgm.StatusLabel.Text = "'" + txtSearch.Text + "' was not found in " + cboSearchIn.Text + ".";
            }
            else
            {
                pgm.StatusLabel.Text = "";
            }
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Import a Document";
            if (dlg.ShowDialog() == DialogResult.OK) { ImportFile(dlg.FileName); }
            dlg.Dispose();
        }

        /// <summary>
        /// A .txt file is read as it is; another file goes through ExtractText first.
        /// </summary>
        internal void ImportFile(string file)
        {
            string text;
            // The extension is lowercased, so ".TXT" is also read directly.
            if (Path.GetExtension(file).ToLower() == ".txt")
            {
                text = pgm.ReadTextFile(file);
            }
            else
            {
                if (!pgm.ExtractText(file, "")) { pgm.StatusLabel.Text = "Could not read the text of " + file; return; }
                // The extracted text is read back from the file C\o.txt under appPath.
                text = pgm.ReadTextFile(pgm.appPath + "C\\o.txt");
            }
            string title = Path.GetFileNameWithoutExtension(file);
            // The abbreviation is the first six characters of the title: "Genesis" gives "Genesi".
            if (pgm.ImportNewDoc(title, title.Length > 6 ? title.Substring(0, 6) : title, text))
            {
                LoadDocuments();
                pgm.StatusLabel.Text = "Imported " + title;
            }
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            try
            {
                pgm.stringToPrint = rtText.Text;
                pgm.PrintFont = rtText.Font;
                pgm.printDocument1.Print();
                pgm.StatusLabel.Text = "Printed " + grpText.Text;
            }
            catch (Exception exc) { pgm.Er(0, exc, "btnPrint_Click"); pgm.StatusLabel.Text = "Cannot print: " + exc.Message; }
        }

        private void btnFont_Click(object sender, EventArgs e)
        {
            FontDialog dlg = new FontDialog();
            dlg.ShowColor = true;
            // The area is 8 plus the list position: Tags 8, Notes 9, Verse Numbers 10.
            if (dlg.ShowDialog() == DialogResult.OK) { SaveFont(8 + cboFontArea.SelectedIndex, dlg.Font, dlg.Color); }
            dlg.Dispose();
        }

        /// <summary>
        /// Saves the font of tags (8), notes (9) or verse numbers (10) in System, reads it back
        /// as a restart would, and shows the text with it.
        /// </summary>
        internal void SaveFont(int area, Font font, Color color)
        {
            string acolor = pgm.ColorToHexDecimal(color);
            // The first call saves; the second reads back. acolor is passed by ref, so after the
            // read it holds the stored colour string.
            pgm.HandleFont(false, area, ref acolor, font);
            Font saved = pgm.HandleFont(true, area, ref acolor, font);
            Color savedColor = pgm.HexStringToColor(acolor);
            if (area == 8) { pgm.TagFont = saved; pgm.TagFontColor = savedColor; }
            if (area == 9) { pgm.NoteFont = saved; pgm.NoteFontColor = savedColor; }
            if (area == 10) { pgm.VerseNoFont = saved; pgm.VerseNoFontColor = savedColor; }
            // Selecting the node again redraws the text with the new font.
            if (tvDocs.SelectedNode != null) { tvDocs_AfterSelect(tvDocs, new TreeViewEventArgs(tvDocs.SelectedNode)); }
        }

        // ------------------------------------------------ Bookmarks

        private void LoadBookmarks(object sender, EventArgs e)
        {
            // Both lists fire this handler, so it waits until each has a selection.
            if (cboSort.SelectedIndex < 0 || cboView.SelectedIndex < 0) { return; }
            pgm.LoadBKLists(false, lvBookmarks, pgm.GetBKSortOrder(cboSort.SelectedIndex), "", "", pgm.HandleViewChecked(cboView.SelectedIndex));
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem li in lvBookmarks.SelectedItems)
            {
                // SubItems[1].Tag holds the PubText ID; the tag string is built from stag, "n" or
                // "b", the name in SubItems[1] and etag.
                int pubtextid = Convert.ToInt32(li.SubItems[1].Tag);
                if (li.Text == "Note")
                {
                    pgm.DeleteNote(pgm.stag + "n" + li.SubItems[1].Text + pgm.etag, pubtextid, Convert.ToInt32(li.Tag));
                }
                else
                {
                    pgm.DeleteBookmark(pgm.stag + "b" + li.SubItems[1].Text + pgm.etag, pubtextid, Convert.ToInt32(li.Tag));
                }
            }
            LoadBookmarks(null, null);
            // The shown text is reloaded because its note or bookmark markers may have changed.
            if (tvDocs.SelectedNode != null) { tvDocs_AfterSelect(tvDocs, new TreeViewEventArgs(tvDocs.SelectedNode)); }
        }

        // ------------------------------------------------ Audio

        private string AudioPath(string file)
        {
            return pgm.appPath + "Audio Files\\" + file;
        }

        private string SelectedAudio()
        {
            // Only the first selected row is used; with no selection this returns "".
            return isp.lv.SelectedItems.Count > 0 ? isp.lv.SelectedItems[0].Text : "";
        }

        /// <summary>
        /// The file name typed in, as a .wav when it names no .wav or .mp3.
        /// </summary>
        private string NewAudioName()
        {
            string file = txtFileName.Text.Trim();
            string ext = Path.GetExtension(file).ToLower();
            // "talk" gives "talk.wav" and "talk.mp3" is kept, but "talk.ogg" gives "talk.ogg.wav".
            return ext == ".wav" || ext == ".mp3" ? file : file + ".wav";
        }

        private void LoadAudio(object sender, EventArgs e)
        {
            pgm.LoadAudioFiles(isp.lv, 0, 0, chkSortByDate.Checked, false);
        }

        private void AddAudioFile(string file, string description)
        {
            // Created is stored as the current culture's text form of DateTime.Now.
            Command("Insert into AudioFiles ([FileName], [Description], [Created]) Values(?, ?, ?)", file, description, DateTime.Now.ToString()).ExecuteNonQuery();
            LoadAudio(null, null);
            // This runs after the reload so the new row is already in isp.lv.
            pgm.findingrid(isp.lv, file, 0);
        }

        private void btnTextToVoice_Click(object sender, EventArgs e)
        {
            string file = NewAudioName();
            // An empty name would have become ".wav", so it is rejected here.
            if (txtFileName.Text.Trim().Length == 0) { pgm.StatusLabel.Text = "Type a file name for the audio file."; return; }
            if (isp.TextToVoice(txtListen.Text, AudioPath(file), cboVoice.Text, 0, 0, 0, false))
            {
                // The description keeps at most the first 50 characters of the text.
                AddAudioFile(file, txtListen.Text.Length > 50 ? txtListen.Text.Substring(0, 50) : txtListen.Text);
                pgm.ShowMsg("The text was saved as " + file + " in the Audio Files folder. Select it and click Play to hear it.", "Text to Voice", 1);
            }
        }

        private void btnPlay_Click(object sender, EventArgs e)
        {
            if (SelectedAudio().Length > 0) { isp.PlayIt(AudioPath(SelectedAudio())); }
        }

        private void btnPause_Click(object sender, EventArgs e)
        {
            // PlayState 1 pauses and 2 resumes; any other value does nothing.
            if (isp.PlayState == 1) { isp.PauseAudio(); }
            else if (isp.PlayState == 2) { isp.UnPauseAudio(); }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            isp.StopAudio();
            // A row is added only when btnRecord_Click started a recording successfully.
            if (recording.Length > 0) { AddAudioFile(recording, "Recording"); }
            recording = "";
        }

        private void btnRecord_Click(object sender, EventArgs e)
        {
            if (txtFileName.Text.Trim().Length == 0) { pgm.StatusLabel.Text = "Type a file name for the recording."; return; }
            string file = NewAudioName();
            if (isp.StartRecording(AudioPath(file))) { recording = file; }
        }

        private void btnConvert_Click(object sender, EventArgs e)
        {
            string file = SelectedAudio();
            string ext = Path.GetExtension(file).ToLower();
            // Also returns when nothing is selected, because "" has no extension.
            if (ext != ".wav" && ext != ".mp3") { return; }
            // "a.wav" gives "a.mp3", and "a.mp3" gives "a.wav".
            string dest = Path.GetFileNameWithoutExtension(file) + (ext == ".wav" ? ".mp3" : ".wav");
            // Conversion passes an empty first argument with the source and destination after it,
            // while a join passes the destination first.
            if (pgm.ConvertAudio("", AudioPath(file), AudioPath(dest))) { AddAudioFile(dest, "Converted from " + file); }
            else { pgm.StatusLabel.Text = "Could not convert " + file; }
        }

        private void btnJoin_Click(object sender, EventArgs e)
        {
            string files = "";
            // Bare names are joined with a trailing comma, without the Audio Files path:
            // "a.wav,b.wav,".
            foreach (ListViewItem li in isp.lv.SelectedItems) { files = files + li.Text + ","; }
            if (isp.lv.SelectedItems.Count < 2 || txtFileName.Text.Trim().Length == 0) { pgm.StatusLabel.Text = "Select two or more files and type a file name for the joined file."; return; }
            string joined = NewAudioName();
            if (pgm.ConvertAudio(AudioPath(joined), files, "")) { AddAudioFile(joined, "Joined " + files); }
            else { pgm.StatusLabel.Text = "Could not join " + files; }
        }

        private void btnPlayMeter_Click(object sender, EventArgs e)
        {
            if (SelectedAudio().Length == 0) { return; }
            // The meter panel starts hidden and is shown before playback begins.
            isp.pnlGraphic.Visible = true;
            isp.peakMeterCtrl1.Visible = true;
            isp.playit2(AudioPath(SelectedAudio()));
        }

        // ------------------------------------------------ Schedules

        private void btnNew_Click(object sender, EventArgs e)
        {
            ShowSchedule(new Schedule());
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (lvSchedules.SelectedItems.Count == 0) { return; }
            Schedule s = new Schedule();
            s.Editing = true;
            // The schedule's ID is read from the selected row's SubItems[1].Tag.
            s.ScheduleID = Convert.ToInt32(lvSchedules.SelectedItems[0].SubItems[1].Tag);
            ShowSchedule(s);
        }

        private void ShowSchedule(Schedule s)
        {
            // ShowDialog blocks until the dialog closes, so refreshit is read only afterwards; the
            // form is then disposed, because ShowDialog does not dispose it.
            s.ShowDialog();
            if (s.refreshit) { pgm.LoadSchedule(lvSchedules, 0); }
            s.Dispose();
        }
    }
}
