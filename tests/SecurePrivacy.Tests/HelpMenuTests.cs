/*
 * These tests drive the Help menu dialogs directly: they set the dialogs' public text boxes, call
 * the send or check method, and assert on the answer label that the method fills in. The support
 * test also reads the tickets file named in the LICENSE_TICKETS environment variable to confirm
 * that the service stored what was sent.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using SecurePrivacy;
using Xunit;

namespace SecurePrivacy.Tests
{
    /// <summary>
    /// The Help menu commands, against the licence and support service stand-in
    /// (started on LICENSE_PORT by run-tests.sh, which also sets LICENSE_TICKETS to its tickets file)
    /// </summary>
    public class HelpMenuTests
    {
        [Fact]
        public void ManualBesideProgram_AboutShowsVersion()
        {
            // The manual is looked up in the test output folder, so the build must place it beside
            // the assemblies; only its title text is checked.
            string manual = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Secure Privacy User Manual.mht");
            Assert.Contains("Secure Privacy User Manual", File.ReadAllText(manual));
            // The expected label has the product name and the version on separate lines; the
            // version is read from the assembly that holds About.
            using (About dlg = new About())
                Assert.Contains("Secure Privacy\nVersion " + typeof(About).Assembly.GetName().Version, dlg.lblProduct.Text);
        }

        [Fact]
        public void SupportTicketReachesService()
        {
            // The Guid makes the subject unique, so the search of the tickets file finds this
            // run's ticket and not one left by an earlier run.
            string subject = "Cannot open a file " + Guid.NewGuid();
            using (SupportFdbk dlg = new SupportFdbk())
            {
                dlg.txtSubject.Text = subject;
                dlg.txtDescription.Text = "The password is refused.";
                dlg.txtEmail.Text = "user@example.com";
                // sent again on the kept-alive connection, each answer comes back before the call's timeout
                for (int i = 0; i < 3; i++)
                {
                    dlg.SendTicket();
                    Assert.StartsWith("Suc:Ticket ", dlg.lblAnswer.Text);
                }
            }
            // First throws if no line contains the subject, and that failure fails the test.
            string ticket = File.ReadAllLines(Environment.GetEnvironmentVariable("LICENSE_TICKETS")).First(l => l.Contains(subject));
            Assert.Contains("user@example.com", ticket);
        }

        [Fact]
        public void CheckUpdateShowsNewerVersions()
        {
            // The using statement covers the whole loop, so both checks run on one dialog; the
            // second pass would fail the Equal check if the rows had piled up.
            using (CheckUpdate dlg = new CheckUpdate())
            for (int i = 0; i < 2; i++)
            {
                dlg.CheckNewerVersions();
                DataTable dt = (DataTable)dlg.gridVersions.DataSource;
                Assert.Equal(new[] { "1.1.0.0", "1.2.0.0" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["version"]));
                Assert.StartsWith("2 newer version(s) than 1.0.0.0", dlg.lblAnswer.Text);
            }
        }

        [Fact]
        public void RegisterActivateIsRefused()
        {
            using (RegisterActivate dlg = new RegisterActivate())
            {
                dlg.txtLicenseKey.Text = "ABCD-EFGH-1234";
                dlg.ActivateLicense();
                // The key must be refused, and the label must carry the service's reply beginning
                // with "Fail:1:".
                Assert.StartsWith("Activation refused: Fail:1:", dlg.lblAnswer.Text);
            }
        }
    }
}
