using System;
using System.Drawing;
using System.Windows.Forms;

namespace SecurePrivacy
{
    /// <summary>
    /// Changes the password of a file: the old password must match the stored hash,
    /// the new one is typed twice. On OK the caller writes NewPassword into the DB.
    /// </summary>
    public class ChgFilePs : Form
    {
        internal TextBox txtOldPwd = new TextBox();
        internal TextBox txtNewPwd = new TextBox();
        internal TextBox txtConfirmPwd = new TextBox();
        internal Label lblMessage = new Label();
        internal Button btnOK = new Button();
        internal Button btnCancel = new Button();
        private byte[] stored_hashed_ps;
        private char ps_hash_type;

        /// <summary>Index of the file whose password is changed</summary>
        public int FileIndex { get; private set; }

        /// <summary>The new password, valid after OK</summary>
        public string NewPassword { get { return txtNewPwd.Text; } }

        public ChgFilePs()
        {
            Text = "Change file password";
            ClientSize = new Size(340, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            string[] captions = { "Old password:", "New password:", "Confirm:" };
            TextBox[] boxes = { txtOldPwd, txtNewPwd, txtConfirmPwd };
            for (int i = 0; i < boxes.Length; i++)
            {
                Label lbl = new Label() { Text = captions[i] };
                lbl.SetBounds(10, 12 + i * 28, 100, 20);
                boxes[i].SetBounds(110, 10 + i * 28, 220, 20);
                boxes[i].UseSystemPasswordChar = true;
                Controls.Add(lbl);
                Controls.Add(boxes[i]);
            }
            lblMessage.SetBounds(10, 96, 320, 20);
            lblMessage.ForeColor = Color.Red;
            btnOK.Text = "OK";
            btnOK.SetBounds(170, 124, 75, 25);
            btnOK.Click += btnOK_Click;
            btnCancel.Text = "Cancel";
            btnCancel.SetBounds(255, 124, 75, 25);
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { lblMessage, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Set the stored password hash of the file
        /// </summary>
        public void InitialOrg_Pwd(byte[] hashed_ps, char hash_type, int reserved, int fileIndex)
        {
            stored_hashed_ps = hashed_ps;
            ps_hash_type = hash_type;
            FileIndex = fileIndex;
        }

        /// <summary>
        /// Check the typed values; returns an error message, or null when they are fine
        /// </summary>
        internal string CheckInput()
        {
            if (!CEncryptFile.CheckByteArrays(GlobalFunctions.GetHashValue(txtOldPwd.Text, ps_hash_type), stored_hashed_ps))
            {
                return "Old password incorrect.";
            }
            if (txtNewPwd.Text.Length == 0)
            {
                return "New password is empty.";
            }
            if (txtNewPwd.Text != txtConfirmPwd.Text)
            {
                return "New passwords differ.";
            }
            return null;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string err = CheckInput();
            if (err == null)
            {
                DialogResult = DialogResult.OK;
            }
            else
            {
                lblMessage.Text = err;
            }
        }
    }
}
