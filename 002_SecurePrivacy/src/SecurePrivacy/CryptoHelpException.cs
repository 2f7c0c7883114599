using System;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Security.Cryptography;

namespace SecurePrivacy
{
    public class CryptoHelpException : System.ApplicationException {
        public CryptoHelpException(String msg) : base(msg) {}
    }//::end: class CryptoHelpException : ApplicationException
}//::end: namespace SecurePrivacy
