using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SecurePrivacy;
using Xunit;

namespace SecurePrivacy.Tests
{
    public class FileJobsTests
    {
        static string log = "";
        // answer the next modal dialog (or message box) the way a user would
        static void Answer(Action<Form> act)
        {
            Timer t = new Timer { Interval = 50 };
            t.Tick += delegate
            {
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal);
                log += "tick " + Application.OpenForms.Count + " " + (f == null ? "-" : f.GetType().Name + ":" + string.Join(",", f.Controls.Cast<Control>().Select(c => c.GetType().Name + "=" + c.Text))) + "\n";
                if (f == null) return;
                t.Stop();
                act(f);
            };
            t.Start();
        }

        [Fact]
        public void Experiment()
        {
            string src = Path.Combine(Path.GetTempPath(), "exp-" + Guid.NewGuid() + ".txt");
            File.WriteAllText(src, "hello");
            Form main = new Form();
            Answer(f => f.DialogResult = DialogResult.OK);
            DialogResult r = MessageBox.Show("hi?", "Confirm", MessageBoxButtons.YesNo);
            log += "mb " + r + "\n";
            OpenFileDialog ofd = new OpenFileDialog();
            Answer(f => { var cb = Find<ComboBox>(f).First(); cb.Text = src; ((Button)f.AcceptButton).PerformClick(); });
            r = ofd.ShowDialog();
            log += "ofd " + r + " " + ofd.FileName + "\n";
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.SelectedPath = Path.GetTempPath();
            Answer(f => { log += string.Join(",", Find<Control>(f).Select(c => c.GetType().Name + "=" + c.Text)) + "\n"; ((Button)f.AcceptButton).PerformClick(); });
            r = fbd.ShowDialog();
            log += "fbd " + r + " " + fbd.SelectedPath + "\n";
            File.WriteAllText("/tmp/exp.log", log);
        }

        static System.Collections.Generic.IEnumerable<T> Find<T>(Control c) where T : Control
        {
            foreach (Control x in c.Controls)
            {
                if (x is T) yield return (T)x;
                foreach (T y in Find<T>(x)) yield return y;
            }
        }
    }
}
