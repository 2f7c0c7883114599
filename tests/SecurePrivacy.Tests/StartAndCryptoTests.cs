/*
 * These tests create a database, reopen it and run the file ciphers, using the CreateDB and
 * FrmSecureFiles dialogs and reaching the form's private methods through reflection. Database
 * state lives in static fields of GlobalFunctions and IndexManagement, so each test resets the
 * secure file array first and closes the static database streams when it is done. Within the
 * database test, the order matters: OpenOrCreate, then readDbFolderAndFiles, then selecting a
 * folder node, then adding or opening a file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SecurePrivacy;
using Xunit;

// the program keeps its DB state in static fields
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SecurePrivacy.Tests
{
    /// <summary>
    /// Creating a DB with its password and opening it again, and the ciphers of CEncryptFile and SecureStringEncryption
    /// </summary>
    public class StartAndCryptoTests
    {
        /// <summary>
        /// GetMethod returns null for an unknown name, which makes Invoke throw
        /// NullReferenceException; an exception thrown inside the method arrives wrapped in a
        /// TargetInvocationException.
        /// </summary>
        static object Call(FrmSecureFiles frm, string method, params object[] args)
        {
            return typeof(FrmSecureFiles).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, args);
        }

        [Fact]
        public void NewDbReopensWithItsPasswordOnly()
        {
            // A new temporary folder for each run means the create path never finds an existing
            // database.
            string dir = Path.Combine(Path.GetTempPath(), "sp-" + Guid.NewGuid());
            string src = Path.Combine(Path.GetTempPath(), "note-" + Guid.NewGuid() + ".txt");
            File.WriteAllText(src, "hello");
            IndexManagement.InitializeSecureFileArray();
            using (CreateDB dlg = new CreateDB(true))
            {
                // A mismatched confirmation returns the error message, while null signals success.
                Assert.Equal("The two passwords are not the same.", dlg.OpenOrCreate(dir, "secret", "other"));
                Assert.Null(dlg.OpenOrCreate(dir, "secret", "secret"));
            }
            using (FrmSecureFiles frm = new FrmSecureFiles())
            {
                Call(frm, "readDbFolderAndFiles");
                // The first child of the root is the folder that the reopened tree shows as "My
                // Files", and the added file goes into whichever node is selected.
                frm.treeViewFolders.SelectedNode = frm.treeViewFolders.Nodes[0].Nodes[0];
                Call(frm, "AddExistedFileIntoAFolder", src);
            }
            // program closed and started again
            GlobalFunctions.db_fs.Close();
            GlobalFunctions.db_idx_fs.Close();
            GlobalFunctions.CurrentPassword = "";
            IndexManagement.InitializeSecureFileArray();
            using (CreateDB dlg = new CreateDB(true))
            {
                // When reopening, the confirmation argument is empty and only the password is
                // checked.
                Assert.Equal("Password incorrect!", dlg.OpenOrCreate(dir, "wrong", ""));
                Assert.Null(dlg.OpenOrCreate(dir, "secret", ""));
            }
            using (FrmSecureFiles frm = new FrmSecureFiles())
            {
                Call(frm, "readDbFolderAndFiles");
                Assert.Equal("My Files", frm.treeViewFolders.Nodes[0].Nodes[0].Text);
                frm.treeViewFolders.SelectedNode = frm.treeViewFolders.Nodes[0].Nodes[0];
                // Single also asserts that exactly one file row came back.
                Assert.Equal(Path.GetFileName(src), frm.secureDt.Rows.Cast<System.Data.DataRow>().Single()["FileName"]);
                // openEncryptedFile is given the file's FileIdx, and it runs after the password
                // box has been filled with the database password.
                frm.txtPassword.Text = "secret";
                Call(frm, "openEncryptedFile", (int)frm.secureDt.Rows[0]["FileIdx"]);
                Assert.Equal("hello", frm.textBoxEdit.Text);
            }
            GlobalFunctions.db_fs.Close();
            GlobalFunctions.db_idx_fs.Close();
        }

        [Fact]
        public void BytesRoundTripDesTripleDesAes_WrongPasswordRefused()
        {
            IndexManagement.InitializeSecureFileArray();
            byte[] data = CEncryptFile.GenerateRandomBytes(3000);
            for (int t = 1; t <= 3; t++)
            {
                // The value of t, from 1 to 3, selects the cipher, and the key and IV lengths for
                // that cipher are read at index t-1.
                byte[] key = CEncryptFile.GenerateRandomBytes(GlobalFunctions.Key_len[t - 1]);
                byte[] iv = CEncryptFile.GenerateRandomBytes(GlobalFunctions.IV_len[t - 1]);
                byte[] enc = CEncryptFile.Encrypt(data, key, iv, "", t);
                Assert.Equal(data, CEncryptFile.Decrypt(enc, key, iv, "", t));
            }
            // the key that encrypts every stored password
            Assert.NotNull(CEncryptFile.Encrypt(data, GlobalFunctions.public_key, GlobalFunctions.public_IV, GlobalFunctions.public_ps, 1));

            MemoryStream ms = new MemoryStream();
            // EncryptBytes returns a length that DecryptBytes needs in order to read the data
            // back, and the stream is rewound before each read.
            int len = CEncryptFile.EncryptBytes(data, new BinaryWriter(ms), "pw");
            ms.Position = 0;
            Assert.Equal(data, CEncryptFile.DecryptBytes(len, new BinaryReader(ms), "pw"));
            ms.Position = 0;
            // A wrong password must raise CryptoHelpException rather than return wrong bytes.
            Assert.Throws<CryptoHelpException>(() => CEncryptFile.DecryptBytes(len, new BinaryReader(ms), "bad"));
        }

        [Fact]
        public void GspFileAndSecureStringRoundTrip()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gsp-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            byte[] data = CEncryptFile.GenerateRandomBytes(300000);
            File.WriteAllBytes(Path.Combine(dir, "a.bin"), data);
            int done = 0;
            // The last progress value must equal the input length; "bin" is stored in the file and
            // later restored as the extension.
            CEncryptFile.EncryptFile("bin", Path.Combine(dir, "a.bin"), Path.Combine(dir, "b.gsp"), "pw", (min, max, value) => done = value);
            Assert.Equal(data.Length, done);
            // The output path is given without an extension, and the returned path gains ".bin"
            // from the stored value.
            string outFile = CEncryptFile.DecryptFile(Path.Combine(dir, "b.gsp"), Path.Combine(dir, "b"), "pw", (min, max, value) => { });
            Assert.Equal(Path.Combine(dir, "b.bin"), outFile);
            Assert.Equal(data, File.ReadAllBytes(outFile));

            // Non-ASCII characters check that the text survives encoding; Encrypt returns bytes,
            // while Decrypt takes them as Base64.
            string text = "Secure Privacy – ünïcode";
            Assert.Equal(text, SecureStringEncryption.Decrypt(Convert.ToBase64String(SecureStringEncryption.Encrypt(text))));
        }
    }
}
