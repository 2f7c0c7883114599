using System;
using System.Drawing;
using System.Windows.Forms;

namespace SecurePrivacy
{
    /// <summary>
    /// Asks what to do with a file whose name is already in the folder:
    /// Yes replaces it, No adds a copy, Cancel skips the file.
    /// </summary>
    public class ReplaceOrCopy : Form
    {
        internal Button btnReplace = new Button();
        internal Button btnCopy = new Button();
        internal Button btnSkip = new Button();

        public ReplaceOrCopy()
        {
            Text = "File exists";
            ClientSize = new Size(300, 90);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            Label lbl = new Label() { Text = "A file with this name is already in the folder." };
            lbl.SetBounds(10, 12, 280, 20);
            btnReplace.Text = "Replace";
            btnReplace.DialogResult = DialogResult.Yes;
            btnReplace.SetBounds(45, 52, 75, 25);
            btnCopy.Text = "Copy";
            btnCopy.DialogResult = DialogResult.No;
            btnCopy.SetBounds(130, 52, 75, 25);
            btnSkip.Text = "Skip";
            btnSkip.DialogResult = DialogResult.Cancel;
            btnSkip.SetBounds(215, 52, 75, 25);
            Controls.AddRange(new Control[] { lbl, btnReplace, btnCopy, btnSkip });
            CancelButton = btnSkip;
        }
    }
}
