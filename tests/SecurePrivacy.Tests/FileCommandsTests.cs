/*
 * Drives the secure-file form through its private event handlers, called by reflection, while Run
 * answers each modal dialog a handler opens, in order, and records the dialog texts. Each test
 * gets a fresh temp folder, a new DB created through the CreateDB dialog at startup, and four
 * source files added to the first folder. Several helpers share the form's selected tree node and
 * current grid row: Row sets the row, Open types a password and clicks Open, and most checks
 * reload from the DB or reopen files to prove changes were stored. Tests also read static state
 * brought in from GlobalFunctions, such as m_StructSecureFiles, begin_pos, db_fs and temp_folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SecurePrivacy;
using static SecurePrivacy.GlobalFunctions;
using Xunit;

namespace SecurePrivacy.Tests
{
    /// <summary>
    /// The file, folder, editor and viewer commands, run through the form's own handlers and dialogs on one DB holding a text,
    /// a PNG, a file of 3,072,000 bytes or more (kept through an attachment) and a PDF
    /// </summary>
    public class FileCommandsTests : IDisposable
    {
        /// <summary>
        /// A new Guid per instance, and xUnit builds one instance per test, so tests never share a
        /// DB folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "spf-" + Guid.NewGuid());
        readonly string src;
        /// <summary>
        /// 4321 bytes over 3,072,000 puts this file at or past the size the class summary gives for
        /// files kept through an attachment.
        /// </summary>
        readonly byte[] big = new byte[3072000 + 4321];
        readonly FrmSecureFiles frm;

        /// <summary>
        /// The order matters: the source files exist before the DB is created, and the tree has
        /// nodes before Node is set and files are added.
        /// </summary>
        public FileCommandsTests()
        {
            src = Path.Combine(dir, "src");
            Directory.CreateDirectory(src);
            File.WriteAllText(In("note.txt"), "hello world");
            using (Bitmap b = new Bitmap(40, 30))
                b.Save(In("pic.png"), ImageFormat.Png);
            // A fixed seed makes the contents the same in every run.
            new Random(1).NextBytes(big);
            File.WriteAllBytes(In("big.bin"), big);
            File.WriteAllText(In("doc.pdf"), "%PDF-1.4 stand-alone document");
            IndexManagement.InitializeSecureFileArray();
            // Run shows the form and pumps messages until the tree fills, for at most 30 seconds.
            // The CreateDB dialog that opens meanwhile gets a folder and matching passwords before
            // OK is pressed.
            frm = new FrmSecureFiles();
            // program start: a new DB is created with its password
            Run(() => { frm.Show(); for (DateTime end = DateTime.Now.AddSeconds(30); frm.treeViewFolders.Nodes.Count == 0 && DateTime.Now < end; ) Application.DoEvents(); },
                Dlg<CreateDB>(d => { d.txtFolder.Text = Path.Combine(dir, "db"); d.txtPassword.Text = d.txtConfirm.Text = "secret"; Press("OK")(d); }));
            // The first child of the root is the folder every test starts in.
            Node = frm.treeViewFolders.Nodes[0].Nodes[0];
            foreach (string f in new[] { "note.txt", "pic.png", "big.bin", "doc.pdf" })
                Call("AddExistedFileIntoAFolder", In(f));
        }

        public void Dispose()
        {
            frm.Dispose();
            // The DB streams are static, so they are closed here for the folder to be deletable.
            db_fs.Close();
            db_idx_fs.Close();
            Directory.Delete(dir, true);
        }

        string In(string name) => Path.Combine(src, name);
        /// <summary>
        /// Finds a private instance method by name. Exceptions thrown inside it come back wrapped
        /// in TargetInvocationException, which ImageSaveAsJpeg_OpenOutside relies on.
        /// </summary>
        object Call(string method, params object[] args) => typeof(FrmSecureFiles).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, args);
        /// <summary>
        /// Event handlers are called with a null sender and empty event args.
        /// </summary>
        void Click(string handler) => Call(handler, null, EventArgs.Empty);
        List<string> Click(string handler, params Action<Form>[] answers) => Run(() => Click(handler), answers);
        /// <summary>
        /// Setting SelectedNode is what switches folders, just as a click in the tree would.
        /// </summary>
        TreeNode Node { get => frm.treeViewFolders.SelectedNode; set => frm.treeViewFolders.SelectedNode = value; }
        /// <summary>
        /// Sorted, so duplicate names and order changes compare predictably.
        /// </summary>
        string[] Names() => frm.secureDt.Rows.Cast<DataRow>().Select(r => (string)r["FileName"]).OrderBy(n => n).ToArray();

        // runs an action, answering the modal dialogs it opens in turn as a user would; returns their texts
        static List<string> Run(Action act, params Action<Form>[] answers)
        {
            // A System.Windows.Forms timer ticks only while messages are pumped, which happens
            // inside a modal dialog's own loop. The tick runs on the UI thread while act is
            // blocked in that dialog.
            List<string> seen = new List<string>();
            Form last = null;
            Timer t = new Timer { Interval = 20 };
            t.Tick += delegate
            {
                // The topmost visible modal form is the latest dialog. Skipping the one already
                // handled keeps a dialog from being answered twice while it closes.
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible);
                if (f == null || f == last)
                    return;
                last = f;
                // Message boxes keep their text in a private msgbox_text field, so that is
                // recorded instead of the title.
                FieldInfo msg = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                seen.Add(msg != null ? (string)msg.GetValue(f) : f.Text);
                // Answers are used in the order the dialogs appear. A dialog with no answer left,
                // or an assertion failing inside an answer, is recorded as "error: ..." and
                // closed, so act returns and the test fails on the list it gets back.
                try { answers[seen.Count - 1](f); }
                catch (Exception ex) { seen.Add("error: " + ex.Message); f.Close(); }
            };
            t.Start();
            // The timer is disposed even if act throws, so it never answers dialogs in a later
            // test.
            try { act(); }
            finally { t.Dispose(); }
            return seen;
        }

        /// <summary>
        /// Flattens the control tree depth first, parent before children, so nested buttons and
        /// boxes are found.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        static Action<Form> Dlg<T>(Action<T> act) where T : Form => f => act((T)f);
        /// <summary>
        /// Presses the first button whose text is any of those given; this lets one answer serve
        /// both Open and Save dialogs.
        /// </summary>
        static Action<Form> Press(params string[] buttons) => f => ((Button)All(f).First(c => c is Button && buttons.Contains(c.Text))).PerformClick();
        // types a path into a file dialog and presses Open/Save, once the dialog's thumbnails are made (Mono deadlocks if it closes meanwhile)
        static Action<Form> Pick(string path) => f =>
        {
            // The file dialog's editable combo box is its file-name box.
            All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            // Pumps messages for about 300 ms before pressing the button.
            for (int i = 0; i < 30; i++, System.Threading.Thread.Sleep(10))
                Application.DoEvents();
            Press("Open", "Save")(f);
        };
        /// <summary>
        /// The same folder dialog serves import, export and folder encryption. Its password box
        /// takes the DB password or the one to encrypt with.
        /// </summary>
        static Action<Form> Folder(string path, string pwd) => Dlg<ChooseFolderforEncryption>(d => { d.txtFolder.Text = path; d.txtPwd.Text = pwd; d.btnOK.PerformClick(); });

        // makes the file of this name the current row of the list; returns its index
        int Row(string name)
        {
            // The second cell holds the file name, and the first holds the entry's index in
            // m_StructSecureFiles. If names are duplicated, the first matching row in grid order
            // is taken.
            frm.dataGridViewFiles.CurrentCell = frm.dataGridViewFiles.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[1].Value == name).Cells[0];
            return (int)frm.dataGridViewFiles.CurrentCell.Value;
        }

        // opens a stored file from the list's Open item with the typed password; returns the messages shown
        List<string> Open(string name, string pwd = "secret")
        {
            // The form reads the file password from its own password box.
            frm.txtPassword.Text = pwd;
            Row(name);
            // Any message shown, such as a wrong password, is closed with OK and returned.
            return Click("openToolStripMenuItem_Click", Press("OK"));
        }

        /// <summary>
        /// Returns null whenever a message appeared, so a refused open never passes for empty text.
        /// </summary>
        string Text(string name, string pwd = "secret") => Open(name, pwd).Count == 0 ? frm.textBoxEdit.Text : null;
        const string WrongPwd = "File Password incorrect!", SaveText = "Do you want to save edited text content<Yes/No>?";

        [Fact]
        public void NewFolderNamedInTree_DeleteOnlyWhenEmpty()
        {
            TreeNode myFiles = Node;
            // The new folder becomes the selected node; its default name shows up later as "New
            // folder".
            Click("toolStripMenuItemNewFolder_Click");
            TreeNode first = Node;
            Node = myFiles;
            Click("toolStripMenuItemNewFolder_Click");
            All(frm.treeViewFolders).OfType<TextBox>().Last().Text = "Photos";
            // EndEdit(false) commits the typed label instead of cancelling it.
            Node.EndEdit(false);
            Node = myFiles;
            // The parent folder still holds the new folder and the four files, so deletion is
            // refused.
            Assert.Equal(new[] { "Only an empty folder can be deleted." }, Click("toolStripMenuItemDelFolder_Click", Press("OK")));
            Node = first;
            Assert.Equal(new[] { "Delete folder \"New folder\"<Yes/No>?" }, Click("toolStripMenuItemDelFolder_Click", Press("Yes")));
            // Reloading from the DB proves the rename and delete were stored.
            Call("readDbFolderAndFiles");
            Assert.Equal(new[] { "Photos" }, frm.treeViewFolders.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
        }

        [Fact]
        public void AddFileFromMenu_LargeFileKeptThroughAttachment()
        {
            File.WriteAllText(In("more.txt"), "more text");
            // The only dialog recorded is the file dialog itself.
            Assert.Single(Click("addNewFileToolStripMenuItem_Click", Pick(In("more.txt"))));
            Assert.Equal("more text", Text("more.txt"));
            StructSecureFile f = m_StructSecureFiles[Row("big.bin")];
            byte[] gsa = File.ReadAllBytes(Path.Combine(db_attachment_folder, f.attachment));
            // The attachment has the same length as the source file, but its first 1024 bytes
            // differ, so it does not hold the plain bytes.
            Assert.True(f.attach_flag == 1 && gsa.Length == big.Length);
            Assert.NotEqual(big.Take(1024), gsa.Take(1024));
        }

        [Fact]
        public void ImportFolder_ReplaceOrCopyOnNameClash()
        {
            string imp = Path.Combine(dir, "imp");
            Directory.CreateDirectory(imp);
            File.WriteAllText(Path.Combine(imp, "note.txt"), "replaced");
            File.WriteAllText(Path.Combine(imp, "new.txt"), "new");
            // Only note.txt clashes with a stored name, so one "File exists" question is asked.
            Assert.Equal(new[] { "Choose a folder", "File exists" }, Click("importFolderToolStripMenuItem_Click", Folder(imp, "secret"), Press("Replace")));
            Assert.Equal(new[] { "big.bin", "doc.pdf", "new.txt", "note.txt", "pic.png" }, Names());
            // On the second import both files clash, so Copy is pressed twice and each name
            // appears twice.
            Assert.Equal(new[] { "Choose a folder", "File exists", "File exists" }, Click("importFolderToolStripMenuItem_Click", Folder(imp, "secret"), Press("Copy"), Press("Copy")));
            Assert.Equal(new[] { "big.bin", "doc.pdf", "new.txt", "new.txt", "note.txt", "note.txt", "pic.png" }, Names());
            // Text opens the first note.txt row, which holds the replaced contents.
            Assert.Equal("replaced", Text("note.txt"));
        }

        [Fact]
        public void OpenTextImageLargeAndOtherFile_WrongPasswordRefused()
        {
            Assert.Equal(new[] { WrongPwd }, Open("note.txt", "wrong"));
            Assert.Equal("hello world", Text("note.txt"));
            Open("pic.png");
            Assert.True(frm.pictureBoxPreview.Visible && frm.FullImg.Width == 40);
            double rate = frm.rateXY;
            Click("btnZoomIn_Click");
            // Zoom in lowers rateXY, and two zoom-outs take it above its starting value.
            Assert.True(frm.rateXY < rate);
            Click("btnZoomOut_Click");
            Click("btnZoomOut_Click");
            Assert.True(frm.rateXY > rate);
            // the desktop's opener is missing here, so these two end with its message; the decrypted file is handed over
            using (Bitmap b = new Bitmap(1024, 1000, PixelFormat.Format24bppRgb))
                b.Save(In("photo.png"), ImageFormat.Bmp);// 3,072,054 bytes: kept through an attachment
            Call("AddExistedFileIntoAFolder", In("photo.png"));
            Assert.Empty(Open("photo.png"));
            Assert.Equal(1024, frm.FullImg.Width);
            Open("big.bin");
            // An opened file that is not shown in the form is written decrypted to temp_folder
            // under its own name.
            Assert.Equal(big, File.ReadAllBytes(Path.Combine(temp_folder, "big.bin")));
            Open("doc.pdf");
            Assert.Equal(File.ReadAllBytes(In("doc.pdf")), File.ReadAllBytes(Path.Combine(temp_folder, "doc.pdf")));
        }

        [Fact]
        public void EditText_CancelSaveAndPromptWhenLeaving()
        {
            Open("note.txt");
            frm.textBoxEdit.Text = "draft";
            // Editing the text turns on the Save button.
            Assert.True(frm.toolStripButtonSaveText.Enabled);
            Click("toolStripButtonCancel_Click");
            Assert.Equal("hello world", frm.textBoxEdit.Text);
            frm.textBoxEdit.Text = "saved once";
            Click("toolStripButtonSaveText_Click");
            Assert.Equal("saved once", Text("note.txt"));
            frm.textBoxEdit.Text = "saved on leaving";
            // Leaving an edited text for another file asks whether to save; Yes stores the edit
            // first.
            Assert.Equal(new[] { SaveText }, Run(() => { Row("pic.png"); Click("openToolStripMenuItem_Click"); }, Press("Yes")));
            Assert.Equal("saved on leaving", Text("note.txt"));
            // grown past its container, a middle and a first text move into deleted files' space and keep their place
            File.WriteAllText(In("mid.txt"), new string('m', 2000));
            File.WriteAllText(In("end.txt"), "end");
            Call("AddExistedFileIntoAFolder", In("mid.txt"));
            Call("AddExistedFileIntoAFolder", In("end.txt"));
            // Row leaves big.bin as the current row, so the delete below removes big.bin, not
            // end.txt.
            int midIdx = Row("mid.txt"), bigIdx = Row("big.bin");
            Click("deleteToolStripMenuItem_Click", Dlg<ConfirmDelete>(d => { d.txtPwd.Text = "secret"; d.btnOK.PerformClick(); }));
            string[] texts = { new string('M', 3000), new string('N', 1500) };
            Open("mid.txt");
            frm.textBoxEdit.Text = new string('m', 3000);
            // 3000 bytes no longer fit in mid.txt's 2000-byte slot.
            Click("toolStripButtonSaveText_Click");
            // saved again where it moved to
            frm.textBoxEdit.Text = texts[0];
            // Saving again at the new size shows no message.
            Assert.Empty(Run(() => Click("toolStripButtonSaveText_Click")));
            Open("note.txt");
            frm.textBoxEdit.Text = texts[1];
            Click("toolStripButtonSaveText_Click");
            // The grown files take over the deleted and moved files' entries: mid.txt takes
            // big.bin's index, and note.txt takes mid.txt's.
            Assert.True(Row("mid.txt") == bigIdx && Row("note.txt") == midIdx);
            Call("readDbFolderAndFiles");
            Node = frm.treeViewFolders.Nodes[0].Nodes[0];
            // The list keeps the order the files were added in, even though their entries moved.
            Assert.Equal(new[] { "note.txt", "pic.png", "doc.pdf", "mid.txt", "end.txt" }, frm.secureDt.Rows.Cast<DataRow>().Select(r => (string)r["FileName"]));
            Assert.Equal(new[] { texts[1], texts[0], "end" }, new[] { "note.txt", "mid.txt", "end.txt" }.Select(f => Text(f)));
            // pic.png was added between note.txt and the moved data, and it still opens after
            // those writes.
            Assert.Empty(Open("pic.png"));
        }

        [Fact]
        public void NewTextFile()
        {
            Click("toolStripMenuItemAddNewTxt_Click", Dlg<CreateNewTextFile>(d => { d.txtFileName.Text = "todo"; d.txtPwd.Text = "todo-pw"; d.btnOK.PerformClick(); }));
            frm.textBoxEdit.Text = "buy milk";
            Click("toolStripButtonSaveText_Click");
            // The DB password does not open a file that has its own password.
            Assert.Equal(new[] { WrongPwd }, Open("todo.txt", "secret"));
            Assert.Equal("buy milk", Text("todo.txt", "todo-pw"));
        }

        [Fact]
        public void DeleteAfterPasswordConfirmed_SpaceReusedByNextAdd()
        {
            int idx = Row("doc.pdf");
            long pos = m_StructSecureFiles[idx].begin_pos;
            // A wrong password leaves the dialog open with a message, so one answer can retry.
            // Only its title is recorded.
            Assert.Equal(new[] { "Confirm delete" }, Click("deleteToolStripMenuItem_Click", Dlg<ConfirmDelete>(d =>
            {
                d.txtPwd.Text = "wrong";
                d.btnOK.PerformClick();
                Assert.Equal("Password incorrect.", d.lblMessage.Text);
                d.txtPwd.Text = "secret";
                d.btnOK.PerformClick();
            })));
            Assert.Equal(new[] { "big.bin", "note.txt", "pic.png" }, Names());
            // begin_pos is the shared end-of-data position, read before the add to show that the
            // add does not move it.
            int end = begin_pos;
            File.WriteAllText(In("memo.txt"), "memo");
            Click("addNewFileToolStripMenuItem_Click", Pick(In("memo.txt")));
            // The small new file takes the freed entry index and byte position of the deleted
            // doc.pdf.
            Assert.Equal(idx, Row("memo.txt"));
            Assert.Equal(pos, m_StructSecureFiles[idx].begin_pos);
            Assert.Equal(end, begin_pos);
        }

        [Fact]
        public void CopyCutPasteBetweenFolders()
        {
            TreeNode myFiles = Node;
            Click("toolStripMenuItemNewFolder_Click");
            // The new folder becomes the selected node and is the paste target.
            TreeNode other = Node;
            // a.txt's copy goes into b.txt's freed space, just before c.txt
            string[] abc = { new string('a', 3000), new string('b', 2800), new string('c', 5000), new string('A', 3600) };
            for (int i = 0; i < 3; i++)
                File.WriteAllText(In("abc"[i] + ".txt"), abc[i]);
            Node = myFiles;
            foreach (string f in new[] { "a.txt", "b.txt", "c.txt" })
                Call("AddExistedFileIntoAFolder", In(f));
            Row("b.txt");
            // b.txt is deleted to free space between a.txt and c.txt.
            Click("deleteToolStripMenuItem_Click", Dlg<ConfirmDelete>(d => { d.txtPwd.Text = "secret"; d.btnOK.PerformClick(); }));
            foreach (string f in new[] { "a.txt", "note.txt", "big.bin" })
            {
                Node = myFiles;
                Row(f);
                Click("copyFileToolStripMenuItem_Click");
                Node = other;
                // Paste is enabled only after a copy or cut.
                Assert.True(frm.toolStripBtnPaste.Enabled);
                Click("pasteToolStripMenuItem_Click");
            }
            Node = myFiles;
            Row("pic.png");
            Click("cutFileToolStripMenuItem_Click");
            Node = other;
            Click("pasteToolStripMenuItem_Click");
            // The cut moves pic.png out of the first folder, and the copies join it.
            Assert.Equal(new[] { "a.txt", "big.bin", "note.txt", "pic.png" }, Names());
            Assert.Equal("hello world", Text("note.txt"));
            Open("a.txt");
            frm.textBoxEdit.Text = abc[3];
            // The copy of a.txt grows to 3600 bytes. The checks below show that neither the
            // original a.txt nor c.txt is overwritten.
            Click("toolStripButtonSaveText_Click");
            // the copy of the file kept through an attachment opens byte for byte, and so does the original
            string opened = Path.Combine(temp_folder, "big.bin");
            Open("big.bin");
            Assert.Equal(big, File.ReadAllBytes(opened));
            // The opened file is deleted so the last open must write it again.
            File.Delete(opened);
            Call("readDbFolderAndFiles");
            // After a reload, the first folder's first child is the new folder.
            Node = frm.treeViewFolders.Nodes[0].Nodes[0].Nodes[0];
            Assert.Equal(abc[3], Text("a.txt"));
            Node = frm.treeViewFolders.Nodes[0].Nodes[0];
            Assert.Equal(new[] { "a.txt", "big.bin", "c.txt", "doc.pdf", "note.txt" }, Names());
            Assert.Equal(new[] { abc[0], abc[2] }, new[] { "a.txt", "c.txt" }.Select(f => Text(f)));
            Open("big.bin");
            Assert.Equal(big, File.ReadAllBytes(opened));
        }

        [Fact]
        public void RenameInList()
        {
            Row("doc.pdf");
            Click("editFileNameToolStripMenuItem_Click");
            // Typing into the grid's editing control and calling EndEdit commits the rename as a
            // user would.
            frm.dataGridViewFiles.EditingControl.Text = "manual.pdf";
            frm.dataGridViewFiles.EndEdit();
            Call("readDbFolderAndFiles");
            Node = frm.treeViewFolders.Nodes[0].Nodes[0];
            Assert.Equal(new[] { "big.bin", "manual.pdf", "note.txt", "pic.png" }, Names());
        }

        [Fact]
        public void ExportFileAndFolderFilesDecrypted()
        {
            string outDir = Path.Combine(dir, "out");
            Directory.CreateDirectory(outDir);
            Row("big.bin");
            Click("exportFileAsToolStripMenuItem_Click", Pick(Path.Combine(outDir, "big-copy.bin")));
            Assert.Equal(big, File.ReadAllBytes(Path.Combine(outDir, "big-copy.bin")));
            // A file of the same name and length already exists, so the comparison shows the
            // export overwrote it.
            File.WriteAllText(Path.Combine(outDir, "note.txt"), "older draft");// as long as note.txt
            Click("exportFilesFromSelectedFolderToolStripMenuItem_Click", Folder(outDir, "secret"));
            foreach (string f in new[] { "note.txt", "pic.png", "big.bin", "doc.pdf" })
                Assert.Equal(File.ReadAllBytes(In(f)), File.ReadAllBytes(Path.Combine(outDir, f)));
        }

        [Fact]
        public void ChangeFilePassword()
        {
            Row("note.txt");
            // Only the dialog's title is recorded, so the change shows no message.
            Assert.Equal(new[] { "Change file password" }, Click("changeFilePasswordToolStripMenuItem_Click", Dlg<ChgFilePs>(d => { d.txtOldPwd.Text = "secret"; d.txtNewPwd.Text = d.txtConfirmPwd.Text = "n3w"; d.btnOK.PerformClick(); })));
            Assert.Equal(new[] { WrongPwd }, Open("note.txt", "secret"));
            Assert.Equal("hello world", Text("note.txt", "n3w"));
        }

        [Fact]
        public void SetDbPassword()
        {
            Click("setDBPasswordToolStripMenuItem_Click", Dlg<SetDbPs>(d => { d.txtOldPs.Text = "secret"; d.txtNewPs.Text = d.txtConfirm.Text = "db-2"; Press("OK")(d); }));
            // CurrentPassword follows the new DB password.
            Assert.Equal("db-2", CurrentPassword);
            // The old password no longer checks against the DB stream, and the new one does.
            Assert.False(CreateDB.CheckDbPassword(db_fs, "secret"));
            Assert.True(CreateDB.CheckDbPassword(db_fs, "db-2"));
        }

        [Fact]
        public void EncryptFileAndFolderToGsp_DecryptGsp()
        {
            frm.txtPassword.Text = "gsp-pw";
            // The password box gives the .gsp password, and the file dialog picks the file.
            Click("encryptSingleFileToolStripMenuItem_Click", Pick(In("note.txt")), Press("OK"));
            File.WriteAllText(In("note.txt"), "hello world, edited later");
            // Decrypting writes note.txt back over the later edit.
            Click("toolStripBtnDecryptSingle_Click", Pick(In("note.txt.gsp")), Press("OK"));
            Assert.Equal("hello world", File.ReadAllText(In("note.txt")));
            Click("encryptFolderToolStripMenuItem_Click", Folder(src, "gsp-pw"));
            // Folder encryption writes one .gsp per source file.
            Assert.Equal(new[] { "big.bin.gsp", "doc.pdf.gsp", "note.txt.gsp", "pic.png.gsp" }, Directory.GetFiles(src, "*.gsp").Select(Path.GetFileName).OrderBy(n => n));
            // A .gsp password does not replace the DB's password.
            Assert.Equal("secret", CurrentPassword);
        }

        [Fact]
        public void ImageSaveAsJpeg_OpenOutside()
        {
            Open("pic.png");
            string jpg = Path.Combine(dir, "pic.jpg");
            // The .jpg extension makes the saved image JPEG data.
            Click("saveAsToolStripMenuItem_Click", Pick(jpg));
            using (Image i = Image.FromFile(jpg))
                Assert.Equal(ImageFormat.Jpeg.Guid, i.RawFormat.Guid);
            // Invoke wraps the error from the missing opener in TargetInvocationException, which
            // is ignored here so the handed-over file can be checked.
            try { Click("openInViewerToolStripMenuItem_Click"); }
            catch (TargetInvocationException) { }// the desktop's opener is missing here
            // The file handed to the viewer is expected to hold JPEG data as well.
            using (Image i = Image.FromFile(Path.Combine(temp_folder, "pic.png")))
                Assert.Equal(ImageFormat.Jpeg.Guid, i.RawFormat.Guid);
        }

        [Fact]
        public void CloseDocument()
        {
            Open("pic.png");
            Click("toolStripBtnCloseDoc_Click");
            // Closing an image frees it and hides the preview.
            Assert.True(frm.FullImg == null && !frm.pictureBoxPreview.Visible);
            Open("note.txt");
            frm.textBoxEdit.Text = "unsaved";
            // Answering No discards the edit: the editor empties, Close turns off, and the stored
            // text is unchanged.
            Assert.Equal(new[] { SaveText }, Click("toolStripBtnCloseDoc_Click", Press("No")));
            Assert.True(frm.textBoxEdit.Text == "" && !frm.toolStripBtnCloseDoc.Enabled);
            Assert.Equal("hello world", Text("note.txt"));
        }

        [Fact]
        public void Lockout_3AFile_6AFolder_15ASession()
        {
            string tooMany = "Too many incorrect passwords entered. You don't have right to open file now.";
            TreeNode myFiles = Node;
            // Three wrong passwords for one file refuse even the right one on the fourth try.
            for (int i = 0; i < 3; i++)
                Assert.Equal(new[] { WrongPwd }, Open("note.txt", "wrong"));
            Assert.Equal(new[] { tooMany }, Open("note.txt"));
            for (int i = 0; i < 3; i++)
                Assert.Equal(new[] { WrongPwd }, Open("pic.png", "wrong"));
            // Three more misses on pic.png make six in the folder, which locks every file there,
            // so doc.pdf is refused too.
            Assert.Equal(new[] { tooMany }, Open("doc.pdf"));
            for (int round = 0; round < 4; round++)
            {
                // Selecting another folder and then this one again resets the folder and file
                // counts, since note.txt takes wrong passwords again afterwards.
                Node = myFiles.Parent;
                Node = myFiles;
                if (round == 3)
                    break;
                // Three misses per round stay under the folder's six. Together with the first six
                // misses (the refused tries not counted), three rounds reach 15 in the session.
                foreach (string name in new[] { "note.txt", "pic.png", "doc.pdf" })
                    Assert.Equal(new[] { WrongPwd }, Open(name, "wrong"));
            }
            // With 15 misses in the session, a file never tried before is refused even with the
            // right password.
            Assert.Equal(new[] { tooMany }, Open("big.bin"));
        }

        [Fact]
        public void Tray_CloseHides_TrayRestores_ExitAsks()
        {
            // (minimising needs a window manager, which Xvfb lacks)
            frm.Close();
            // Closing the form hides it instead of disposing it.
            Assert.False(frm.Visible);
            // A double click on the tray icon shows the form again in its normal state.
            Call("notifyIcon2_MouseDoubleClick", null, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
            Assert.True(frm.Visible && frm.WindowState == FormWindowState.Normal);
            frm.Hide();
            Click("openFromTrayToolStripMenuItem_Click");
            Assert.True(frm.Visible);
            string ask = "Are you really want to exit this program<Yes/No>";
            // No keeps the form open, and Yes disposes it.
            Assert.Equal(new[] { ask }, Click("exitToolStripMenuItem_Click", Press("No")));
            Assert.True(frm.Visible);
            Assert.Equal(new[] { ask }, Click("exitToolStripMenuItem_Click", Press("Yes")));
            Assert.True(frm.IsDisposed);
        }
    }
}
