/*
 * Modal dialog that picks a disk folder and a password, prefilled with
 * GlobalFunctions.latestFolder and the caller's password. Browse copies the chosen path into the
 * text box. OK runs AcceptInput, which checks that the folder exists and that the password is not
 * empty. Only then does it write both values into GlobalFunctions, so callers read them after
 * DialogResult.OK. On an error the red label shows the reason and the dialog stays open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SecurePrivacy
{
    /// <summary>
    /// Chooses a disk folder and the password for its files.
    /// On OK GlobalFunctions.latestFolder and CurrentPassword hold them.
    /// </summary>
    public class ChooseFolderforEncryption : Form
    {
        internal TextBox txtFolder = new TextBox();
        internal TextBox txtPwd = new TextBox();
        internal Label lblMessage = new Label();
        internal Button btnBrowse = new Button();
        internal Button btnOK = new Button();
        internal Button btnCancel = new Button();

        public ChooseFolderforEncryption(string currentPassword)
        {
            Text = "Choose a folder";
            ClientSize = new Size(400, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            Label lblFolder = new Label() { Text = "Folder:" };
            lblFolder.SetBounds(10, 12, 80, 20);
            txtFolder.SetBounds(90, 10, 220, 20);
            // The last accepted folder is offered again, so repeated runs start where the previous
            // one ended.
            txtFolder.Text = GlobalFunctions.latestFolder;
            btnBrowse.Text = "Browse...";
            btnBrowse.SetBounds(315, 8, 75, 25);
            btnBrowse.Click += btnBrowse_Click;
            Label lblPwd = new Label() { Text = "Password:" };
            lblPwd.SetBounds(10, 40, 80, 20);
            txtPwd.SetBounds(90, 38, 220, 20);
            txtPwd.UseSystemPasswordChar = true;
            // The caller's current password is offered as the default.
            txtPwd.Text = currentPassword;
            lblMessage.SetBounds(10, 66, 380, 20);
            lblMessage.ForeColor = Color.Red;
            btnOK.Text = "OK";
            btnOK.SetBounds(230, 94, 75, 25);
            btnOK.Click += btnOK_Click;
            btnCancel.Text = "Cancel";
            btnCancel.SetBounds(315, 94, 75, 25);
            // Cancel closes without calling AcceptInput, so the globals keep their old values.
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { lblFolder, txtFolder, btnBrowse, lblPwd, txtPwd, lblMessage, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                // The browser opens at the typed path, or at its default when that path is empty
                // or invalid.
                dlg.SelectedPath = txtFolder.Text;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    txtFolder.Text = dlg.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Check the typed values and hand them over; returns an error message, or null when accepted
        /// </summary>
        internal string AcceptInput()
        {
            // The folder is checked before the password, so with both wrong only the folder
            // message shows.
            if (!Directory.Exists(txtFolder.Text))
            {
                return "Folder does not exist.";
            }
            if (txtPwd.Text.Length == 0)
            {
                return "Password is empty.";
            }
            // The globals change only after both checks pass, so a rejected input leaves the
            // previous folder and password in place.
            GlobalFunctions.latestFolder = txtFolder.Text;
            GlobalFunctions.CurrentPassword = txtPwd.Text;
            return null;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string err = AcceptInput();
            if (err == null)
            {
                // Setting DialogResult on a modal form closes it.
                DialogResult = DialogResult.OK;
            }
            else
            {
                // The dialog stays open so the user can correct the input.
                lblMessage.Text = err;
            }
        }
    }
}
