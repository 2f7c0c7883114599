using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Text;
namespace SecurePrivacy
{
    /// <summary>
    /// For secure EDITBOX in SFE
    /// Remarks:Don't modify anything after first release of SFE, If so
    /// SFE won't be able to encryt and decrypt Idetitylock DB data,
    /// if problem occurs, SFE cannot get the password and cannot Open Identity DB
    /// </summary>
    public class SecureStringEncryption
    {
        /// <summary>
        /// Static one byte array, 8 Bytes
        /// </summary>
        private static byte[] key = new byte[] { };
        /// <summary>
        /// Static one byte array, 8 Bytes
        /// </summary>
        private static byte[] IV = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
        /// <summary>
        /// User define encryption key (8 characters length)
        /// </summary>
        private static string EncryptionKey = "KEY_PLACEHOLDER";

        /// <summary>
        /// Decryption, including the following steps
        /// 1, Convert encryption code to byte array
        /// 2, Read the encrypted data to MemoryStream
        /// 3, Defining the encryptation method and mode
        /// 4, Convert byte array to string
        /// </summary>
        /// <param name="Input"></param>
        /// <returns></returns>
        public static string Decrypt(String Input)
        {
            byte[] inputByteArray = new byte[Input.Length];
            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(EncryptionKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(Input);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                Encoding encoding = System.Text.Encoding.UTF8;
                return encoding.GetString(ms.ToArray());
            }
            catch (System.Exception e)
            {
                throw new CryptoHelpException("Decrypted string failed!:" + e.Message);
            }
        }

        /// <summary>
        /// Encryption,  including the following steps:
        /// 1, Converting the text to be encrypted to byte array
        /// 2, Writing the byte array to MemoryStream
        /// 3, Returning the encrypted data as a byte array
        /// </summary>
        /// <param name="Input"></param>
        /// <returns></returns>
        public static byte[] Encrypt(String Input)
        {
            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(EncryptionKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(Input);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                cs.Close();
                return ms.ToArray();
            }
            catch (System.Exception e)
            {
                throw new CryptoHelpException("Ecrypted string failed!:" + e.Message);
            }
        }
    }
}
