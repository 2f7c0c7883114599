/*
 * Password check before a file is deleted. The caller must first call InitialOrg_Pwd with the
 * file's stored hash, its hash type code and its name. Delete hashes the typed text with that same
 * type and compares it with the stored bytes through CEncryptFile.CheckByteArrays. Only a match
 * closes the dialog with OK. A mismatch shows a message and keeps the dialog open for another try.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SecurePrivacy
{
    /// <summary>
    /// Asks for the password of a file before it is deleted.
    /// OK only when the typed password hashes to the stored hash.
    /// </summary>
    public class ConfirmDelete : Form
    {
        internal Label lblFile = new Label();
        internal TextBox txtPwd = new TextBox();
        internal Label lblMessage = new Label();
        internal Button btnOK = new Button();
        internal Button btnCancel = new Button();
        private byte[] stored_hashed_ps;
        private char ps_hash_type;

        public ConfirmDelete()
        {
            Text = "Confirm delete";
            ClientSize = new Size(340, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            lblFile.SetBounds(10, 10, 320, 20);
            Label lblPwd = new Label() { Text = "File password:" };
            lblPwd.SetBounds(10, 38, 100, 20);
            txtPwd.SetBounds(110, 36, 220, 20);
            txtPwd.UseSystemPasswordChar = true;
            lblMessage.SetBounds(10, 64, 320, 20);
            lblMessage.ForeColor = Color.Red;
            btnOK.Text = "Delete";
            btnOK.SetBounds(170, 94, 75, 25);
            btnOK.Click += btnOK_Click;
            btnCancel.Text = "Cancel";
            btnCancel.SetBounds(255, 94, 75, 25);
            // Cancel closes the dialog with no password check.
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { lblFile, lblPwd, txtPwd, lblMessage, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Set the stored password hash of the file to delete
        /// </summary>
        public void InitialOrg_Pwd(byte[] hashed_ps, char hash_type, int reserved, string fileName)
        {
            stored_hashed_ps = hashed_ps;
            ps_hash_type = hash_type;
            // The file name is quoted, so names with spaces read clearly.
            lblFile.Text = "Delete \"" + fileName + "\"?";
        }

        /// <summary>
        /// Whether the typed password matches the stored hash
        /// </summary>
        internal bool CheckPassword()
        {
            // The type code must be the one the stored hash was made with. With another code,
            // GetHashValue uses a different algorithm, and the bytes or their length differ, so
            // the check fails.
            return CEncryptFile.CheckByteArrays(GlobalFunctions.GetHashValue(txtPwd.Text, ps_hash_type), stored_hashed_ps);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (CheckPassword())
            {
                DialogResult = DialogResult.OK;
            }
            else
            {
                lblMessage.Text = "Password incorrect.";
                // Selecting the typed text lets the next attempt replace it rather than append to
                // it.
                txtPwd.SelectAll();
            }
        }
    }
}
