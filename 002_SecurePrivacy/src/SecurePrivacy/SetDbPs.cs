/*
 * Shows a modal dialog with three masked boxes for the old, new and confirmed password of the open
 * database. Clicking OK runs SetPassword, which checks the old password against
 * GlobalFunctions.db_fs through CreateDB, writes the new one with the hash type given to the
 * constructor, and then updates GlobalFunctions.CurrentPassword. On failure the reason is shown in
 * a message box and the dialog stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SecurePrivacy
{
    /// <summary>
    /// Set the password of the opened DB: the old one is checked, the new one is stored hashed with the given hash type
    /// and becomes the default password of new files
    /// </summary>
    public class SetDbPs : Form
    {
        internal TextBox txtOldPs = new TextBox();
        internal TextBox txtNewPs = new TextBox();
        internal TextBox txtConfirm = new TextBox();
        /// <summary>
        /// Fixed at construction and used only when SetPassword writes the new password.
        /// </summary>
        private char hashType;

        public SetDbPs(char hashType)
        {
            this.hashType = hashType;
            this.Text = "Set database password";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(340, 160);
            string[] labels = { "Old password:", "New password:", "Confirm:" };
            TextBox[] boxes = { txtOldPs, txtNewPs, txtConfirm };
            for (int i = 0; i < 3; i++)
            {
                // Rows are 30 px apart, and each label sits 4 px below its box: the second row has
                // its box at y=40 and its label at y=44.
                this.Controls.Add(new Label { Text = labels[i], Location = new Point(10, 14 + i * 30), Size = new Size(110, 20) });
                boxes[i].Location = new Point(120, 10 + i * 30);
                boxes[i].Width = 210;
                boxes[i].PasswordChar = '*';
                this.Controls.Add(boxes[i]);
            }
            Button btnOK = new Button { Text = "OK", Location = new Point(170, 120) };
            Button btnCancel = new Button { Text = "Cancel", Location = new Point(255, 120), DialogResult = DialogResult.Cancel };
            // The OK button has no DialogResult of its own, so the dialog does not close on click.
            // Setting the form's DialogResult after a successful SetPassword is what closes it.
            btnOK.Click += delegate
            {
                string err = SetPassword(txtOldPs.Text, txtNewPs.Text, txtConfirm.Text);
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

        /// <returns>null when done, else the reason</returns>
        internal string SetPassword(string oldPs, string newPs, string confirm)
        {
            if (!CreateDB.CheckDbPassword(GlobalFunctions.db_fs, oldPs))
            {
                return "Old password incorrect!";
            }
            // This runs only after the old password passed. An empty new password is refused even
            // when the confirmation is also empty.
            if (newPs == "" || newPs != confirm)
            {
                return "Please enter the new password twice.";
            }
            CreateDB.WriteDbPassword(GlobalFunctions.db_fs, newPs, hashType);
            // Updated only after the write call returns, so a throwing write leaves the stored
            // current password unchanged.
            GlobalFunctions.CurrentPassword = newPs;
            return null;
        }
    }
}
