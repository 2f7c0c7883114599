// Stand-in for Adobe Reader's ActiveX PDF control (AxAcroPDFLib.AxAcroPDF): a plain control that takes the
// file to show and paints its name, with only the members SecurePrivacy calls.
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace AxAcroPDFLib
{
    public class AxAcroPDF : Control, ISupportInitialize
    {
        public bool LoadFile(string fileName)
        {
            Text = Path.GetFileName(fileName);
            Invalidate();
            return File.Exists(fileName);
        }

        public void BeginInit() { }

        public void EndInit() { }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString(Text, Font, Brushes.Black, 4, 4);
        }
    }
}
