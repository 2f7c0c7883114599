/*
 * Small dialog that shows the product name and the running assembly's version, centred.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SecurePrivacy
{
    /// <summary>
    /// About: product name and version
    /// </summary>
    public class About : Form
    {
        internal Label lblProduct = new Label();

        public About()
        {
            lblProduct.Dock = DockStyle.Fill;
            lblProduct.TextAlign = ContentAlignment.MiddleCenter;
            // The version is read from the assembly metadata, and the "\n" puts it on a second
            // line.
            lblProduct.Text = "Secure Privacy\nVersion " + typeof(About).Assembly.GetName().Version;
            this.Controls.Add(lblProduct);
            this.ClientSize = new Size(300, 120);
            this.Text = "About Secure Privacy";
        }
    }
}
