/*
 * Modal dialog that asks for the name and password of a new text file, with the caller's password
 * prefilled. OK runs AcceptInput. It trims the name, then requires a non-empty name and password,
 * and adds ".txt" when the name lacks it. Only then does it write the name and password into
 * GlobalFunctions, where callers read them after DialogResult.OK. Otherwise the red label shows
 * the reason and the dialog stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SecurePrivacy
{
    /// <summary>
    /// Asks for the name and the password of a new text file.
    /// On OK GlobalFunctions.new_text_file_name and CurrentPassword hold them.
    /// </summary>
    public class CreateNewTextFile : Form
    {
        internal TextBox txtFileName = new TextBox();
        internal TextBox txtPwd = new TextBox();
        internal Label lblMessage = new Label();
        internal Button btnOK = new Button();
        internal Button btnCancel = new Button();

        public CreateNewTextFile(string currentPassword)
        {
            Text = "New text file";
            ClientSize = new Size(340, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            Label lblName = new Label() { Text = "File name:" };
            lblName.SetBounds(10, 12, 100, 20);
            txtFileName.SetBounds(110, 10, 220, 20);
            Label lblPwd = new Label() { Text = "Password:" };
            lblPwd.SetBounds(10, 40, 100, 20);
            txtPwd.SetBounds(110, 38, 220, 20);
            txtPwd.UseSystemPasswordChar = true;
            // The caller's current password is offered as the default.
            txtPwd.Text = currentPassword;
            lblMessage.SetBounds(10, 66, 320, 20);
            lblMessage.ForeColor = Color.Red;
            btnOK.Text = "OK";
            btnOK.SetBounds(170, 94, 75, 25);
            btnOK.Click += btnOK_Click;
            btnCancel.Text = "Cancel";
            btnCancel.SetBounds(255, 94, 75, 25);
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { lblName, txtFileName, lblPwd, txtPwd, lblMessage, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Check the typed values and hand them over; returns an error message, or null when accepted
        /// </summary>
        internal string AcceptInput()
        {
            // Only the name is trimmed, so a name of only spaces counts as empty, while spaces in
            // the password are kept.
            string name = txtFileName.Text.Trim();
            if (name.Length == 0)
            {
                return "File name is empty.";
            }
            if (txtPwd.Text.Length == 0)
            {
                return "Password is empty.";
            }
            // The check ignores case. "notes" becomes "notes.txt", while "Plan.TXT" is kept as it
            // is.
            if (!name.ToLower().EndsWith(".txt"))
            {
                name += ".txt";
            }
            // The globals change only when every check has passed.
            GlobalFunctions.new_text_file_name = name;
            GlobalFunctions.CurrentPassword = txtPwd.Text;
            return null;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string err = AcceptInput();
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
