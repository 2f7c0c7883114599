/*
 * Form that shows the running assembly's version and, when the button is clicked, asks
 * IxneLorWcfServiceProxy for newer versions of "SecurePrivacy". It shows the returned table in the
 * grid. A null table means the service was not reached, and an empty one means this version is the
 * latest.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using WcfClient;

namespace SecurePrivacy
{
    /// <summary>
    /// Check for updates: lists the versions newer than this program's, as the service knows them
    /// </summary>
    public class CheckUpdate : Form
    {
        internal Label lblAnswer = new Label();
        internal DataGridView gridVersions = new DataGridView();
        private Button btnCheck = new Button();

        public CheckUpdate()
        {
            lblAnswer.Dock = DockStyle.Top;
            lblAnswer.Text = "Your version: " + typeof(CheckUpdate).Assembly.GetName().Version;
            gridVersions.Dock = DockStyle.Fill;
            gridVersions.ReadOnly = true;
            gridVersions.AllowUserToAddRows = false;
            btnCheck.Dock = DockStyle.Bottom;
            btnCheck.Text = "Check for updates";
            btnCheck.Click += btnCheck_Click;
            // WinForms docks controls in reverse order of adding, so the grid added first fills
            // only the space left by the top label and the bottom button.
            this.Controls.Add(gridVersions);
            this.Controls.Add(lblAnswer);
            this.Controls.Add(btnCheck);
            this.ClientSize = new Size(480, 260);
            this.Text = "Check for Updates";
        }

        private void btnCheck_Click(object sender, EventArgs e)
        {
            CheckNewerVersions();
        }

        /// <summary>
        /// Ask the service for the versions newer than this one and show them
        /// </summary>
        internal void CheckNewerVersions()
        {
            string version = typeof(CheckUpdate).Assembly.GetName().Version.ToString();
            DataTable dt = new IxneLorWcfServiceProxy().CheckNewerVersions("SecurePrivacy", version);
            if (dt == null)
                lblAnswer.Text = "The update service could not be reached.";
            else if (dt.Rows.Count == 0)
                lblAnswer.Text = "Version " + version + " is the latest.";
            else
                lblAnswer.Text = dt.Rows.Count + " newer version(s) than " + version + ":";
            // This runs in all three cases, so a null table clears the grid.
            gridVersions.DataSource = dt;
        }
    }
}
