using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace SecurePrivacy
{
    partial class FrmSecureFiles
    {
        private System.ComponentModel.IContainer components = null;

        //password attempts: folder 6, file 3, session 15
        internal int ps_entered_times_folder = 0;
        internal int ps_entered_times_one_file = 0;
        internal int ps_entered_times_system = 0;
        //key material of the file decrypted last
        internal GlobalFunctions.SEncryptedContent m_SDecryptedContent;
        internal bool isTextEditMode = false;
        internal int editing_text_file_index = -1;
        internal string editing_text_file_content_original = "";
        internal string latestFileName = "";
        internal string open_image_file_name = "";
        internal System.IO.MemoryStream msImg = null;
        internal Image FullImg = null;
        internal double rateXY = 1.0;
        internal double zoomRate = 1.0;
        internal Brush imageBack = Brushes.White;
        internal bool forceExit = false;
        internal bool CloseFromExitButton = false;
        internal int copy_cut_folder_sou_index = -1;
        internal int copy_cut_file_sou_index = -1;
        internal bool copy_or_cut = true;//true: copy, false: cut
        internal int[] SecureFileStructDeletedIndexs = new int[10000];
        internal int ActualDeletedFiles = 0;
        internal DataTable secureDt;
        internal AxAcroPDFLib.AxAcroPDF axAcroPDF1 = null;

        internal MenuStrip menuStrip1 = new MenuStrip();
        internal ToolStripMenuItem fileToolStripMenuItem = new ToolStripMenuItem("&File");
        internal ToolStripMenuItem exitToolStripMenuItem = new ToolStripMenuItem("E&xit");
        internal ToolStripMenuItem folderToolStripMenuItem = new ToolStripMenuItem("F&older");
        internal ToolStripMenuItem toolStripMenuItemNewFolder = new ToolStripMenuItem("New folder...");
        internal ToolStripMenuItem toolStripMenuItemDelFolder = new ToolStripMenuItem("Delete folder");
        internal ToolStripMenuItem operationsToolStripMenuItem = new ToolStripMenuItem("&Operations");
        internal ToolStripMenuItem encryptToDBToolStripMenuItem = new ToolStripMenuItem("Encrypt into DB");
        internal ToolStripMenuItem addNewFileToolStripMenuItem = new ToolStripMenuItem("Add file...");
        internal ToolStripMenuItem toolStripMenuItemAddNewTxt = new ToolStripMenuItem("New text file...");
        internal ToolStripMenuItem importFolderToolStripMenuItem = new ToolStripMenuItem("Import files of a folder...");
        internal ToolStripMenuItem decryptFromDBToolStripMenuItem = new ToolStripMenuItem("Decrypt from DB");
        internal ToolStripMenuItem exportFileAsToolStripMenuItem = new ToolStripMenuItem("Export file as...");
        internal ToolStripMenuItem exportFilesFromSelectedFolderToolStripMenuItem = new ToolStripMenuItem("Export files of selected folder...");
        internal ToolStripMenuItem deleteFileToolStripMenuItem = new ToolStripMenuItem("Delete file");
        internal ToolStripMenuItem dbToolStripMenuItem = new ToolStripMenuItem("&DB");
        internal ToolStripMenuItem setDBPasswordToolStripMenuItem = new ToolStripMenuItem("Set DB password...");
        internal ToolStripMenuItem otherFunctionsToolStripMenuItem = new ToolStripMenuItem("O&ther functions");
        internal ToolStripMenuItem encryptSingleFileToolStripMenuItem = new ToolStripMenuItem("Encrypt a file to .gsp...");
        internal ToolStripMenuItem encryptFolderToolStripMenuItem = new ToolStripMenuItem("Encrypt files of a folder to .gsp...");
        internal ToolStripMenuItem decryptGspFileToolStripMenuItem = new ToolStripMenuItem("Decrypt a .gsp file...");
        internal ToolStripMenuItem helpToolStripMenuItem = new ToolStripMenuItem("&Help");
        internal ToolStripMenuItem howToDoToolStripMenuItem = new ToolStripMenuItem("User manual");
        internal ToolStripMenuItem technicalSupportToolStripMenuItem = new ToolStripMenuItem("Technical support...");
        internal ToolStripMenuItem checkForUpdatesToolStripMenuItem = new ToolStripMenuItem("Check for updates...");
        internal ToolStripMenuItem registerToolStripMenuItem = new ToolStripMenuItem("Register...");
        internal ToolStripMenuItem forumToolStripMenuItem = new ToolStripMenuItem("Forum...");
        internal ToolStripMenuItem aboutToolStripMenuItem = new ToolStripMenuItem("About...");

        internal ContextMenuStrip contextMenuStripFiles = new ContextMenuStrip();
        internal ToolStripMenuItem openToolStripMenuItem = new ToolStripMenuItem("Open");
        internal ToolStripMenuItem exportAsToolStripMenuItem = new ToolStripMenuItem("Export as...");
        internal ToolStripMenuItem deleteToolStripMenuItem = new ToolStripMenuItem("Delete");
        internal ToolStripMenuItem cutFileToolStripMenuItem = new ToolStripMenuItem("Cut");
        internal ToolStripMenuItem copyFileToolStripMenuItem = new ToolStripMenuItem("Copy");
        internal ToolStripMenuItem pasteToolStripMenuItem = new ToolStripMenuItem("Paste");
        internal ToolStripMenuItem editFileNameToolStripMenuItem = new ToolStripMenuItem("Rename");
        internal ToolStripMenuItem changeFilePasswordToolStripMenuItem = new ToolStripMenuItem("Change password...");
        internal ContextMenuStrip contextMenuStripEdit = new ContextMenuStrip();
        internal ToolStripMenuItem openInViewerToolStripMenuItem = new ToolStripMenuItem("Open in viewer");
        internal ToolStripMenuItem saveAsToolStripMenuItem = new ToolStripMenuItem("Save as JPEG...");
        internal ContextMenuStrip contextMenuStripTray = new ContextMenuStrip();
        internal ToolStripMenuItem openFromTrayToolStripMenuItem = new ToolStripMenuItem("Open");
        internal ToolStripMenuItem exitFromTrayToolStripMenuItem = new ToolStripMenuItem("Exit");

        internal ToolStrip toolStrip1 = new ToolStrip();
        internal ToolStripButton toolStripBtnAddFileToDB = new ToolStripButton("Add file");
        internal ToolStripButton toolStripBtnAddFolderToDB = new ToolStripButton("Import folder");
        internal ToolStripButton toolStripBtnDecryptSingle = new ToolStripButton("Decrypt .gsp");
        internal ToolStripButton toolStripBtnCut = new ToolStripButton("Cut");
        internal ToolStripButton toolStripBtnCopy = new ToolStripButton("Copy");
        internal ToolStripButton toolStripBtnPaste = new ToolStripButton("Paste");
        internal ToolStripButton toolStripButtonSaveText = new ToolStripButton("Save");
        internal ToolStripButton toolStripButtonCancel = new ToolStripButton("Cancel");
        internal ToolStripButton toolStripBtnCloseDoc = new ToolStripButton("Close");
        internal StatusStrip statusStrip1 = new StatusStrip();
        internal ToolStripStatusLabel toolStripLblCurFolder = new ToolStripStatusLabel();

        internal SplitContainer splitContainer1 = new SplitContainer();
        internal SplitContainer splitContainer2 = new SplitContainer();
        internal TreeView treeViewFolders = new TreeView();
        internal Panel panelPassword = new Panel();
        internal TextBox txtPassword = new TextBox();
        internal DataGridView dataGridViewFiles = new DataGridView();
        internal TextBox textBoxEdit = new TextBox();
        internal PictureBox pictureBoxPreview = new PictureBox();
        internal Button btnZoomIn = new Button();
        internal Button btnZoomOut = new Button();
        internal OpenFileDialog openFileDialog1 = new OpenFileDialog();
        internal SaveFileDialog saveFileDialog1 = new SaveFileDialog();
        internal NotifyIcon notifyIcon2;

        public FrmSecureFiles()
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
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            //file list
            secureDt = new DataTable("SecureFiles");
            secureDt.Columns.Add("FileIdx", typeof(int));
            secureDt.Columns.Add("FileName");
            secureDt.Columns.Add("DateModified");
            secureDt.Columns.Add("Type");
            secureDt.Columns.Add("Size");
            secureDt.PrimaryKey = new DataColumn[] { secureDt.Columns["FileIdx"] };

            //menus
            fileToolStripMenuItem.DropDownItems.Add(exitToolStripMenuItem);
            folderToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { toolStripMenuItemNewFolder, toolStripMenuItemDelFolder });
            encryptToDBToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { addNewFileToolStripMenuItem, toolStripMenuItemAddNewTxt, importFolderToolStripMenuItem });
            decryptFromDBToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { exportFileAsToolStripMenuItem, exportFilesFromSelectedFolderToolStripMenuItem });
            operationsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { encryptToDBToolStripMenuItem, decryptFromDBToolStripMenuItem, deleteFileToolStripMenuItem });
            dbToolStripMenuItem.DropDownItems.Add(setDBPasswordToolStripMenuItem);
            otherFunctionsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { encryptSingleFileToolStripMenuItem, encryptFolderToolStripMenuItem, decryptGspFileToolStripMenuItem });
            helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { howToDoToolStripMenuItem, technicalSupportToolStripMenuItem, checkForUpdatesToolStripMenuItem, registerToolStripMenuItem, forumToolStripMenuItem, aboutToolStripMenuItem });
            menuStrip1.Items.AddRange(new ToolStripItem[] { fileToolStripMenuItem, folderToolStripMenuItem, operationsToolStripMenuItem, dbToolStripMenuItem, otherFunctionsToolStripMenuItem, helpToolStripMenuItem });
            contextMenuStripFiles.Items.AddRange(new ToolStripItem[] { openToolStripMenuItem, exportAsToolStripMenuItem, deleteToolStripMenuItem, cutFileToolStripMenuItem,
                copyFileToolStripMenuItem, pasteToolStripMenuItem, editFileNameToolStripMenuItem, changeFilePasswordToolStripMenuItem });
            contextMenuStripEdit.Items.AddRange(new ToolStripItem[] { openInViewerToolStripMenuItem, saveAsToolStripMenuItem });
            contextMenuStripTray.Items.AddRange(new ToolStripItem[] { openFromTrayToolStripMenuItem, exitFromTrayToolStripMenuItem });
            toolStrip1.Items.AddRange(new ToolStripItem[] { toolStripBtnAddFileToDB, toolStripBtnAddFolderToDB, toolStripBtnDecryptSingle, new ToolStripSeparator(),
                toolStripBtnCut, toolStripBtnCopy, toolStripBtnPaste, new ToolStripSeparator(), toolStripButtonSaveText, toolStripButtonCancel, toolStripBtnCloseDoc });
            statusStrip1.Items.Add(toolStripLblCurFolder);
            //nothing to act on before a folder is selected
            foreach (ToolStripItem item in new ToolStripItem[] { toolStripMenuItemDelFolder, operationsToolStripMenuItem, dbToolStripMenuItem, openToolStripMenuItem, exportAsToolStripMenuItem,
                deleteToolStripMenuItem, cutFileToolStripMenuItem, copyFileToolStripMenuItem, pasteToolStripMenuItem, editFileNameToolStripMenuItem, changeFilePasswordToolStripMenuItem,
                toolStripBtnAddFileToDB, toolStripBtnAddFolderToDB, toolStripBtnCut, toolStripBtnCopy, toolStripBtnPaste, toolStripButtonSaveText, toolStripButtonCancel, toolStripBtnCloseDoc })
            {
                item.Enabled = false;
            }

            //event wiring
            exitToolStripMenuItem.Click += exitToolStripMenuItem_Click;
            exitFromTrayToolStripMenuItem.Click += exitToolStripMenuItem_Click;
            openFromTrayToolStripMenuItem.Click += openFromTrayToolStripMenuItem_Click;
            toolStripMenuItemAddNewTxt.Click += toolStripMenuItemAddNewTxt_Click;
            importFolderToolStripMenuItem.Click += importFolderToolStripMenuItem_Click;
            toolStripBtnAddFolderToDB.Click += importFolderToolStripMenuItem_Click;
            exportFileAsToolStripMenuItem.Click += exportFileAsToolStripMenuItem_Click;
            exportAsToolStripMenuItem.Click += exportFileAsToolStripMenuItem_Click;
            exportFilesFromSelectedFolderToolStripMenuItem.Click += exportFilesFromSelectedFolderToolStripMenuItem_Click;
            deleteFileToolStripMenuItem.Click += deleteToolStripMenuItem_Click;
            deleteToolStripMenuItem.Click += deleteToolStripMenuItem_Click;
            setDBPasswordToolStripMenuItem.Click += setDBPasswordToolStripMenuItem_Click;
            encryptSingleFileToolStripMenuItem.Click += encryptSingleFileToolStripMenuItem_Click;
            encryptFolderToolStripMenuItem.Click += encryptFolderToolStripMenuItem_Click;
            decryptGspFileToolStripMenuItem.Click += toolStripBtnDecryptSingle_Click;
            toolStripBtnDecryptSingle.Click += toolStripBtnDecryptSingle_Click;
            helpToolStripMenuItem.Click += helpToolStripMenuItem_Click;
            howToDoToolStripMenuItem.Click += howToDoToolStripMenuItem_Click;
            technicalSupportToolStripMenuItem.Click += technicalSupportToolStripMenuItem_Click;
            checkForUpdatesToolStripMenuItem.Click += checkForUpdatesToolStripMenuItem_Click;
            registerToolStripMenuItem.Click += registerToolStripMenuItem_Click;
            forumToolStripMenuItem.Click += forumToolStripMenuItem_Click;
            aboutToolStripMenuItem.Click += aboutToolStripMenuItem_Click;
            openToolStripMenuItem.Click += openToolStripMenuItem_Click;
            cutFileToolStripMenuItem.Click += cutFileToolStripMenuItem_Click;
            toolStripBtnCut.Click += cutFileToolStripMenuItem_Click;
            copyFileToolStripMenuItem.Click += copyFileToolStripMenuItem_Click;
            toolStripBtnCopy.Click += copyFileToolStripMenuItem_Click;
            pasteToolStripMenuItem.Click += pasteToolStripMenuItem_Click;
            toolStripBtnPaste.Click += pasteToolStripMenuItem_Click;
            editFileNameToolStripMenuItem.Click += editFileNameToolStripMenuItem_Click;
            changeFilePasswordToolStripMenuItem.Click += changeFilePasswordToolStripMenuItem_Click;
            openInViewerToolStripMenuItem.Click += openInViewerToolStripMenuItem_Click;
            saveAsToolStripMenuItem.Click += saveAsToolStripMenuItem_Click;
            toolStripButtonSaveText.Click += toolStripButtonSaveText_Click;
            toolStripButtonCancel.Click += toolStripButtonCancel_Click;
            toolStripMenuItemNewFolder.Click += toolStripMenuItemNewFolder_Click;
            toolStripMenuItemDelFolder.Click += toolStripMenuItemDelFolder_Click;
            addNewFileToolStripMenuItem.Click += addNewFileToolStripMenuItem_Click;
            toolStripBtnAddFileToDB.Click += addNewFileToolStripMenuItem_Click;
            toolStripBtnCloseDoc.Click += toolStripBtnCloseDoc_Click;

            //folder tree | file list over editor/viewer
            treeViewFolders.Dock = DockStyle.Fill;
            treeViewFolders.HideSelection = false;
            treeViewFolders.AfterSelect += treeViewFolders_AfterSelect;
            treeViewFolders.AfterLabelEdit += treeViewFolders_AfterLabelEdit;
            txtPassword.Dock = DockStyle.Fill;
            txtPassword.UseSystemPasswordChar = true;
            panelPassword.Dock = DockStyle.Top;
            panelPassword.Height = 24;
            panelPassword.Controls.Add(txtPassword);
            panelPassword.Controls.Add(new Label() { Text = "Password:", Dock = DockStyle.Left, Width = 70, TextAlign = ContentAlignment.MiddleLeft });
            dataGridViewFiles.Dock = DockStyle.Fill;
            dataGridViewFiles.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridViewFiles.MultiSelect = false;
            dataGridViewFiles.AllowUserToAddRows = false;
            dataGridViewFiles.AllowUserToDeleteRows = false;
            dataGridViewFiles.EditMode = DataGridViewEditMode.EditProgrammatically;
            dataGridViewFiles.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridViewFiles.ContextMenuStrip = contextMenuStripFiles;
            dataGridViewFiles.DataSource = secureDt;
            dataGridViewFiles.RowHeaderMouseDoubleClick += dataGridViewFiles_RowHeaderMouseDoubleClick;
            dataGridViewFiles.CellDoubleClick += dataGridViewFiles_CellDoubleClick;
            dataGridViewFiles.CellEndEdit += dataGridViewFiles_CellEndEdit;
            dataGridViewFiles.RowEnter += dataGridViewFiles_RowEnter;
            textBoxEdit.Dock = DockStyle.Fill;
            textBoxEdit.Multiline = true;
            textBoxEdit.ScrollBars = ScrollBars.Both;
            textBoxEdit.WordWrap = false;
            textBoxEdit.TextChanged += textBoxEdit_TextChanged;
            pictureBoxPreview.Dock = DockStyle.Fill;
            pictureBoxPreview.Visible = false;
            pictureBoxPreview.ContextMenuStrip = contextMenuStripEdit;
            pictureBoxPreview.Paint += pictureBoxPreview_Paint;
            pictureBoxPreview.Resize += pictureBoxPreview_Resize;
            btnZoomIn.Text = "+";
            btnZoomIn.SetBounds(4, 4, 28, 24);
            btnZoomIn.Visible = false;
            btnZoomIn.Click += btnZoomIn_Click;
            btnZoomOut.Text = "-";
            btnZoomOut.SetBounds(36, 4, 28, 24);
            btnZoomOut.Visible = false;
            btnZoomOut.Click += btnZoomOut_Click;
            splitContainer2.Dock = DockStyle.Fill;
            splitContainer2.Orientation = Orientation.Horizontal;
            splitContainer2.Panel1.Controls.Add(dataGridViewFiles);
            splitContainer2.Panel1.Controls.Add(panelPassword);
            splitContainer2.Panel2.Controls.AddRange(new Control[] { btnZoomIn, btnZoomOut, pictureBoxPreview, textBoxEdit });
            splitContainer2.Panel2.Resize += splitContainer2_Panel2_Resize;
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Panel1.Controls.Add(treeViewFolders);
            splitContainer1.Panel2.Controls.Add(splitContainer2);

            notifyIcon2 = new NotifyIcon(this.components);
            notifyIcon2.Icon = SystemIcons.Application;
            notifyIcon2.Text = "Secure Privacy";
            notifyIcon2.ContextMenuStrip = contextMenuStripTray;
            notifyIcon2.Visible = true;
            notifyIcon2.MouseDoubleClick += notifyIcon2_MouseDoubleClick;

            this.ClientSize = new Size(900, 600);
            this.Controls.Add(splitContainer1);
            this.Controls.Add(statusStrip1);
            this.Controls.Add(toolStrip1);
            this.Controls.Add(menuStrip1);
            this.MainMenuStrip = menuStrip1;
            this.Name = "FrmSecureFiles";
            this.Text = "Secure Privacy";
            this.Shown += FrmSecureFiles_Shown;
            this.Resize += FrmSecureFiles_Resize;
            this.FormClosing += FrmSecureFiles_FormClosing;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
