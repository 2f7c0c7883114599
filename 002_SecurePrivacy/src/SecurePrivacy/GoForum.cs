/*
 * Small read-only window that shows where the users' forum is.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SecurePrivacy
{
    /// <summary>
    /// Forum: shows where the users' forum is
    /// </summary>
    public class GoForum : Form
    {
        internal TextBox txtForum = new TextBox();

        public GoForum()
        {
            txtForum.Dock = DockStyle.Top;
            // Being read-only, the text box lets the user select and copy the address but not
            // change it.
            txtForum.ReadOnly = true;
            txtForum.Text = "http://www.license-service.example/forum";
            this.Controls.Add(txtForum);
            this.Controls.Add(new Label { Text = "The Secure Privacy forum is at:", Dock = DockStyle.Top });
            this.ClientSize = new Size(360, 60);
            this.Text = "Forum";
        }
    }
}
