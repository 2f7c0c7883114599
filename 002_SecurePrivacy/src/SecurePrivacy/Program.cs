/*
 * IndexManagement.InitializeSecureFileArray runs before FrmSecureFiles starts the message loop.
 */
using System;
using System.Windows.Forms;

namespace SecurePrivacy
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            IndexManagement.InitializeSecureFileArray();
            Application.Run(new FrmSecureFiles());
        }
    }
}
