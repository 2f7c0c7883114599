/*
 * Dialog that opens the database in a folder or creates one there. A database means both
 * file_001.fs (data) and file_001.idx (index). For an existing database, OpenOrCreate checks the
 * password against the hash in the data file header. For a new one, it writes an 80-byte data
 * header and an index with a root record and a "My Files" record. In both cases it then opens both
 * files read/write into the GlobalFunctions streams used by the rest of the program. It also
 * creates the attachments and temp subfolders and sets CurrentPassword. Any failure returns a
 * message, which the OK handler shows while keeping the dialog open.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace SecurePrivacy
{
    /// <summary>
    /// Open the DB of a folder after checking its password, or create a new DB there with its password
    /// </summary>
    public class CreateDB : Form
    {
        internal TextBox txtFolder = new TextBox();
        internal TextBox txtPassword = new TextBox();
        internal TextBox txtConfirm = new TextBox();
        /// <summary>
        /// When false, a folder that already holds a database is refused instead of opened.
        /// </summary>
        private bool openExisting;

        public CreateDB(bool openExisting)
        {
            this.openExisting = openExisting;
            this.Text = openExisting ? "Open or create a database" : "Create a new database";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(420, 160);
            // The default folder is "db" under the application's startup folder.
            txtFolder.Text = Path.Combine(Application.StartupPath, "db");
            txtPassword.PasswordChar = '*';
            txtConfirm.PasswordChar = '*';
            string[] labels = { "Database folder:", "Password:", "Confirm (new database):" };
            TextBox[] boxes = { txtFolder, txtPassword, txtConfirm };
            for (int i = 0; i < 3; i++)
            {
                this.Controls.Add(new Label { Text = labels[i], Location = new Point(10, 14 + i * 30), Size = new Size(150, 20) });
                boxes[i].Location = new Point(160, 10 + i * 30);
                boxes[i].Width = 250;
                this.Controls.Add(boxes[i]);
            }
            Button btnOK = new Button { Text = "OK", Location = new Point(250, 120) };
            Button btnCancel = new Button { Text = "Cancel", Location = new Point(335, 120), DialogResult = DialogResult.Cancel };
            btnOK.Click += delegate
            {
                // All checks and file work happen in OpenOrCreate, and the dialog closes with OK
                // only when it returns null.
                string err = OpenOrCreate(txtFolder.Text, txtPassword.Text, txtConfirm.Text);
                if (err != null)
                {
                    MessageBox.Show(err);
                    return;
                }
                this.DialogResult = DialogResult.OK;
            };
            this.Controls.Add(btnOK);
            this.Controls.Add(btnCancel);
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// Open the DB in folder if there is one (and openExisting), else create it; then set the DB streams,
        /// the attachment and temp folders and CurrentPassword.
        /// </summary>
        /// <returns>null when done, else the reason</returns>
        internal string OpenOrCreate(string folder, string password, string confirm)
        {
            string dataFile = Path.Combine(folder, "file_001.fs");
            string idxFile = Path.Combine(folder, "file_001.idx");
            // Both files must be present. If only one is, the folder counts as new, and the create
            // branch below truncates that file with File.Create.
            bool exists = File.Exists(dataFile) && File.Exists(idxFile);
            // The empty-password check comes first, so it applies to opening and creating alike.
            if (password == "")
            {
                return "Please enter a password.";
            }
            if (exists && !openExisting)
            {
                return "There is already a database in this folder.";
            }
            if (exists)
            {
                // The read-only stream is closed at the end of this block, before both files are
                // reopened read/write below.
                using (FileStream fs = File.OpenRead(dataFile))
                {
                    if (!CheckDbPassword(fs, password))
                    {
                        return "Password incorrect!";
                    }
                }
            }
            else
            {
                // The confirmation is compared only when a database is created.
                if (password != confirm)
                {
                    return "The two passwords are not the same.";
                }
                Directory.CreateDirectory(folder);
                using (BinaryWriter bw = new BinaryWriter(File.Create(dataFile)))
                {
                    // The data header starts with a reserved 0 int at offset 0, then begin_pos at
                    // offset 4.
                    bw.Write(0);
                    bw.Write(80);//begin_pos: the first container follows the header
                    // WriteDbPassword seeks to offset 8 itself. getRandomValue(5) gives a type
                    // code from 1 to 5, so it can be any of the hash types that GetHashValue
                    // handles.
                    WriteDbPassword(bw.BaseStream, password, GlobalFunctions.getRandomValue(5));
                    // This pads the header to 80 bytes, so the first container starts at the
                    // begin_pos written above. The longest hash, SHA512, ends at byte 72 (1 type
                    // byte at 8, then 64 bytes).
                    bw.BaseStream.SetLength(80);
                }
                // The root is record 0: parent -1 means none, and sub_folder 1 points at record 1.
                // "My Files" is record 1: its parent is 0, and it has no sub folder (-1).
                GlobalFunctions.StructSecureFile root = new GlobalFunctions.StructSecureFile("Secure Privacy", 0, 0, 0, 0, -1, 1, -1, "", 0, (char)1, (char)1, "");
                GlobalFunctions.StructSecureFile folder1 = new GlobalFunctions.StructSecureFile("My Files", 0, 0, 0, 0, 0, -1, -1, "", 0, (char)1, (char)1, "");
                using (BinaryWriter bw = new BinaryWriter(File.Create(idxFile)))
                {
                    // The index header is a reserved 0 int, then the record count of 2. The
                    // records follow from offset 8, as getDbIndexFileSeekPosition expects.
                    bw.Write(0);
                    bw.Write(2);
                    // StructToByteArray writes len_StructSecureFile bytes per record, so every
                    // record has the same fixed size.
                    bw.Write(GlobalFunctions.StructToByteArray(root));
                    bw.Write(GlobalFunctions.StructToByteArray(folder1));
                }
            }
            // These streams stay open after the dialog closes. FileShare.Read lets other processes
            // read the files but not write to them while they are open.
            GlobalFunctions.db_fs = File.Open(dataFile, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            GlobalFunctions.db_fs_bw = new BinaryWriter(GlobalFunctions.db_fs);
            GlobalFunctions.db_fs_br = new BinaryReader(GlobalFunctions.db_fs);
            GlobalFunctions.db_idx_fs = File.Open(idxFile, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            GlobalFunctions.db_idx_fs_bw = new BinaryWriter(GlobalFunctions.db_idx_fs);
            GlobalFunctions.db_attachment_folder = Path.Combine(folder, "attachments");
            GlobalFunctions.temp_folder = Path.Combine(folder, "temp");
            Directory.CreateDirectory(GlobalFunctions.db_attachment_folder);
            Directory.CreateDirectory(GlobalFunctions.temp_folder);
            GlobalFunctions.CurrentPassword = password;
            return null;
        }

        /// <summary>
        /// Compare a password with the DB password hash kept at offset 8 of the data file
        /// </summary>
        internal static bool CheckDbPassword(Stream dataFs, string password)
        {
            // The type byte at offset 8 chooses the algorithm, and the hash is read from offset 9
            // with that algorithm's length. For example, type 3 (SHA256) reads 32 bytes, offsets 9
            // to 40.
            dataFs.Seek(8, SeekOrigin.Begin);
            char hashType = (char)dataFs.ReadByte();
            byte[] hash = GlobalFunctions.GetHashValue(password, hashType);
            byte[] stored = new byte[hash.Length];
            dataFs.Read(stored, 0, stored.Length);
            return CEncryptFile.CheckByteArrays(hash, stored);
        }

        /// <summary>
        /// Writes the type code at offset 8 and the hash right after it, wherever the stream was
        /// before. Flushing puts the header on disk before the stream is closed or read again.
        /// </summary>
        internal static void WriteDbPassword(Stream dataFs, string password, char hashType)
        {
            byte[] hash = GlobalFunctions.GetHashValue(password, hashType);
            dataFs.Seek(8, SeekOrigin.Begin);
            dataFs.WriteByte((byte)hashType);
            dataFs.Write(hash, 0, hash.Length);
            dataFs.Flush();
        }
    }
}
