/*
 * Encrypts and decrypts byte arrays, strings and whole files with DES, TripleDES or Rijndael from
 * System.Security.Cryptography. The file routines derive a 256-bit Rijndael key from a password
 * and a random 16-byte salt, and write the IV and salt in clear. They then encrypt a header (a
 * size, a stored name string and a fixed tag), the file bytes and a SHA-256 hash of those bytes;
 * the decrypt routines read this layout back in the same order and check tag, hash and size.
 * EncryptBytes and DecryptBytes form a second pair whose record layout must likewise match field
 * for field.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Text;

namespace SecurePrivacy
{
    public class CEncryptFile
    {
        /// <summary>
        /// Checks if two given byte arrays are equal
        /// </summary>
        /// <param name="b1">byte array 1</param>
        /// <param name="b2"> byte array 2</param>
        /// <returns></returns>
        public static bool CheckByteArrays(byte[] b1, byte[] b2)
        {
            // Arrays of different length are unequal at once; otherwise bytes are compared in
            // order and the first difference returns false, so two empty arrays count as equal. A
            // null argument throws NullReferenceException on .Length.
            if (b1.Length == b2.Length)
            {
                for (int i = 0; i < b1.Length; ++i)
                {
                    if (b1[i] != b2[i])
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// One cryptographic random generator shared by the static methods here;
        /// GenerateRandomBytes is its only user in this class.
        /// </summary>
        static RandomNumberGenerator rand = new RNGCryptoServiceProvider();

        /// <summary>
        /// The key is the first 32 bytes of PasswordDeriveBytes over the password and salt with
        /// SHA256 and 1000 iterations, so the same password and salt always give the same key. The
        /// block size stays at the 128-bit default, which is why callers use 16-byte IVs; callers
        /// set the IV and may replace the padding afterwards.
        /// </summary>
        private static SymmetricAlgorithm CreateRijndael(string password, byte[] salt)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, salt, "SHA256", 1000);
            SymmetricAlgorithm sma = Rijndael.Create();
            // KeySize is set before Key so the 32-byte derived key is accepted as a 256-bit key.
            sma.KeySize = 256;
            sma.Key = pdb.GetBytes(32);
            sma.Padding = PaddingMode.PKCS7;
            return sma;
        }

        /// <summary>
        /// Marker written after the header of every encrypted file; on decryption a different value
        /// means the header did not decrypt to what was written, and "File Corrupted!" is thrown.
        /// </summary>
        private const ulong FC_TAG = 16905538544532215952;

        /// <summary>
        /// Chunk size for file streaming, 131072 bytes; decryption splits the stored size into
        /// whole chunks of this size plus a remainder.
        /// </summary>
        private const int BUFFER_SIZE = 128 * 1024;

        /// <summary>
        /// Returns count fresh random bytes; count 0 gives an empty array and a negative count
        /// throws when the array is allocated.
        /// </summary>
        public static byte[] GenerateRandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            rand.GetBytes(bytes);
            return bytes;
        } 

        // decrypt with a string type parameter
        public static String Decrypt(String Input, byte[] key, byte[] IV)
        { 
            // Decodes Base64 text, DES-decrypts it with the given 8-byte key and IV, and reads the
            // result as UTF-8; the array allocated here is replaced by the decoded bytes. Any
            // failure, such as bad Base64, a wrong key or IV length, or bad padding from a wrong
            // key, is caught and gives an empty string instead of an exception.
            byte[] inputByteArray = new byte[Input.Length];
            try
            { 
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
                return "";
            }
        }

        //encrypt and return a byte array
        public static byte[] Encrypt(String Input, byte[] key, byte[] IV)
        {
            // UTF-8 encodes the text and DES-encrypts it, returning raw ciphertext rather than
            // Base64, so a caller must Base64-encode the result before the string Decrypt above
            // can read it. Any failure returns null.
            try
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(Input);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                // FlushFinalBlock has already added PKCS7 padding, the default, so a 5-byte input
                // yields 8 bytes and an 8-byte input yields 16.
                return ms.ToArray();
            }
            catch (System.Exception e)
            {
                return null;
            }
        }

        //auto-generate a default key       
        public static byte[] GenerateKey(int encrypt_type)
        {
            // Type 2 returns a fresh random TripleDES key, 24 bytes at the default 192-bit size;
            // any other value, including 1 and 3, returns an 8-byte DES key.
            try
            {                
                switch (encrypt_type)
                {                    
                    case 2:
                        TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
                        return tripleDes.Key;
                    default:
                        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                        return des.Key;                        
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public static byte[] GenerateIV(int encrypt_type)
        {
            // Same choice as GenerateKey, returning the provider's random IV; DES and TripleDES
            // IVs are both 8 bytes, so this value does not fit type 3 in Encrypt and Decrypt,
            // whose Rijndael IV must be 16 bytes.
            try
            {                
                switch (encrypt_type)
                {                    
                    case 2:
                        TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
                        return tripleDes.IV;
                    default:
                        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                        return des.IV;                        
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public static byte[] Decrypt(byte[] Input, byte[] key, byte[] IV, String password, int encrypt_type)
        {
            byte[] inputByteArray = Input;
            try
            {
                // All decrypted bytes land in this memory stream. An encrypt_type other than 1, 2
                // or 3 matches no case, so nothing is written and an empty array is returned; any
                // exception, such as a key or IV of the wrong length or bad padding, returns null.
                MemoryStream ms = new MemoryStream();
                CryptoStream cs;
                switch (encrypt_type)
                {
                    case 1:
                        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                        // DES needs an 8-byte key and an 8-byte IV.
                        cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        cs.FlushFinalBlock();
                        break;                       
                    case 2:
                        TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
                        // TripleDES needs a 16- or 24-byte key and an 8-byte IV.
                        cs = new CryptoStream(ms, tripleDes.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        cs.FlushFinalBlock();
                        break;
                    case 3:
                        //RijndaelManaged provides min. 128 bits encryption  
                        RijndaelManaged provider = new RijndaelManaged();
                        // Assigning Key and IV checks their lengths here: the key must be 16, 24
                        // or 32 bytes and the IV 16 bytes for the default 128-bit block.
                        provider.Key = key;
                        provider.IV = IV;
                        ICryptoTransform transform = provider.CreateDecryptor(provider.Key, provider.IV);
                        using (CryptoStream cs1 = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                        {
                            cs1.Write(inputByteArray, 0, inputByteArray.Length);
                            cs1.FlushFinalBlock();
                        } 
                        break;
                
                }
                // FlushFinalBlock in each case has already stripped the PKCS7 padding, so this is
                // exactly the plaintext.
                return ms.ToArray();
            }
            catch (System.Exception e)
            {
                return null;
            }
        }

        public static byte[] Encrypt(byte[] inputByteArray, byte[] key, byte[] IV, String password, int encrypt_type)
        {
            try
            {
                // Mirror of the byte-array Decrypt, with the same type codes, key and IV rules and
                // fallbacks: unknown types give an empty array and any exception gives null.
                // Ciphertext made with a given type here decrypts only with the same type, key and
                // IV there.
                MemoryStream ms = new MemoryStream();
                CryptoStream cs;
                switch (encrypt_type)
                {
                    case 1:
                        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                        cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        cs.FlushFinalBlock();
                        break;                             
                    case 2:
                        TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
                        cs = new CryptoStream(ms, tripleDes.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        cs.FlushFinalBlock();
                        break;
                    case 3:
                        //RijndaelManaged provides min. 128 bits encryption
                         RijndaelManaged provider = new RijndaelManaged();
                        provider.Key = key;
                        provider.IV = IV;
                        ICryptoTransform transform = provider.CreateEncryptor(provider.Key, provider.IV);
                        // Disposing cs1 also closes ms, but MemoryStream.ToArray still works on a
                        // closed stream, so the result is read normally afterwards.
                        using (CryptoStream cs1 = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                        {
                            cs1.Write(inputByteArray, 0, inputByteArray.Length);
                            cs1.FlushFinalBlock();
                        } 
                        break;
                }
                return ms.ToArray();
            }
            catch (System.Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes one record: the value GetHashValue returns for the password, then a random 8-byte
        /// IV, a random 8-byte key, and the DES ciphertext of sou. The returned length is what
        /// DecryptBytes must be given to know where the record ends.
        /// </summary>
        public static int EncryptBytes(byte[] sou, BinaryWriter desBW, String password)
        {
            int writeLen = 0;
            byte[] IV = GenerateRandomBytes(8);
            byte[] key = GenerateRandomBytes(8);
            byte[] pwdByteArray = GlobalFunctions.GetHashValue(password, '\u0002');
            desBW.Write(pwdByteArray, 0, pwdByteArray.Length);
            desBW.Write(IV, 0, IV.Length);
            desBW.Write(key, 0, key.Length);
            // Type 1 selects DES, matching the 8-byte key and IV above; if Encrypt fails it
            // returns null and res.Length then throws.
            byte[] res = Encrypt(sou, key, IV, password, 1);
            desBW.Write(res, 0, res.Length);
            desBW.Flush();
            // Example: with a password value of h bytes and a 20-byte sou, padding makes 24 bytes
            // of ciphertext, so h + 8 + 8 + 24 is returned.
            writeLen = IV.Length + key.Length + pwdByteArray.Length + res.Length;
            return writeLen;
        }

        public static byte[] DecryptBytes(int len, BinaryReader souBR, String password)
        {
            // Reads a record written by EncryptBytes in the same field order; len must be the
            // value EncryptBytes returned. The stored password value is compared first, so a wrong
            // password throws before any decryption.
            byte[] pwcmpByte = GlobalFunctions.GetHashValue(password, '\u0002');
            byte[] pwByte = new byte[pwcmpByte.Length];
            souBR.Read(pwByte, 0, pwByte.Length);
            if (!CheckByteArrays(pwcmpByte, pwByte))
            {
                throw new CryptoHelpException("File Password incorrect!");
            }

            byte[] IV = new byte[8];
            souBR.Read(IV, 0, 8);
            byte[] key = new byte[8];
            souBR.Read(key, 0, 8);
            // The ciphertext is what remains of the record; continuing the EncryptBytes example,
            // len h + 40 leaves 24 bytes.
            int readLen = len - IV.Length - key.Length - pwcmpByte.Length;
            byte[] EncryptedData = new byte[readLen];
            souBR.Read(EncryptedData, 0, readLen);
            // Returns null if DES decryption fails, for example on a truncated record.
            byte[] res = Decrypt(EncryptedData, key, IV, password, 1);
            return res;
        }

        public static void EncryptFile(string fileExtension, string inFile, string outFile, string password, CryptoProgressCallBack callback)
        {
            using (FileStream inFileStream = File.OpenRead(inFile))
            {
                using (FileStream outFileStream = File.Create(outFile))
                {
                    // Output layout: 16-byte IV and 16-byte salt in clear, then under encryption
                    // the Int64 input size, an Int32 length, the fileExtension string, FC_TAG, the
                    // file bytes and a 32-byte SHA-256 of the plaintext. DecryptFile reads these
                    // fields in this exact order.
                    long infileSize = inFileStream.Length;
                    int infileSizeTotal = (int)infileSize;

                    byte[] buffer = new byte[BUFFER_SIZE];
                    int bytesRead = -1;
                    int bytesWrite = 0;
                    // A fresh IV and salt per call, so encrypting the same file twice with the
                    // same password gives different output.
                    byte[] iv = CEncryptFile.GenerateRandomBytes(16);
                    byte[] salt = CEncryptFile.GenerateRandomBytes(16);
                    SymmetricAlgorithm rijndael = CEncryptFile.CreateRijndael(password, salt);
                    rijndael.IV = iv;


                    // IV and salt go out in clear because decryption needs them to rebuild the key
                    // before anything else can be decrypted.
                    outFileStream.Write(iv, 0, iv.Length);
                    outFileStream.Write(salt, 0, salt.Length);

                    HashAlgorithm hash = SHA256.Create();
                    using (CryptoStream encStream = new CryptoStream(outFileStream, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // A CryptoStream over Stream.Null with the hash as its transform computes
                        // SHA-256 of every plaintext byte while discarding the output.
                        using (CryptoStream hashStream = new CryptoStream(Stream.Null, hash, CryptoStreamMode.Write))
                        {
                            BinaryWriter bw = new BinaryWriter(encStream);
                            bw.Write(infileSize);
                            // BinaryWriter.Write(string) adds its own length prefix, so this Int32
                            // is an extra field; the decrypt routines read it and discard it.
                            bw.Write(fileExtension.Length);
                            bw.Write(fileExtension);
                            bw.Write(FC_TAG);

                            while ((bytesRead = inFileStream.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                encStream.Write(buffer, 0, bytesRead);
                                hashStream.Write(buffer, 0, bytesRead);
                                bytesWrite += bytesRead;
                                // The callback gets 0, the input size and the running count of
                                // bytes encrypted, once per chunk.
                                callback(0, infileSizeTotal, bytesWrite);
                            }
                            hashStream.Flush();
                            // Closing hashStream finalizes the hash; hash.Hash is only available
                            // after that, so this must precede reading it.
                            hashStream.Close();
                            byte[] hashval = hash.Hash;
                            // The hash is appended inside the encrypted stream after the data,
                            // where decryption reads it once the stored size has been consumed.
                            encStream.Write(hashval, 0, hashval.Length);
                            // FlushFinalBlock pads and writes the last block; closing encStream
                            // and bw afterwards also closes outFileStream.
                            encStream.FlushFinalBlock();
                            encStream.Close();
                            bw.Close();
                        }
                    }
                }
            }
        }

        public static void EncryptFile_includeoriginalfilename(string fileNameOnly, string inFile, string outFile, string password, CryptoProgressCallBack callback)
        {
            using (FileStream inFileStream = File.OpenRead(inFile))
            {
                using (FileStream outFileStream = File.Create(outFile))
                {
                    long infileSize = inFileStream.Length;
                    int infileSizeTotal = (int)infileSize;

                    byte[] buffer = new byte[BUFFER_SIZE];
                    int bytesRead = -1;
                    int bytesWrite = 0;
                    byte[] iv = CEncryptFile.GenerateRandomBytes(16);
                    byte[] salt = CEncryptFile.GenerateRandomBytes(16);
                    SymmetricAlgorithm rijndael = CEncryptFile.CreateRijndael(password, salt);
                    // ISO10126 padding here matches the padding both decrypt routines set.
                    rijndael.Padding = PaddingMode.ISO10126;
                    rijndael.IV = iv;

                    outFileStream.Write(iv, 0, iv.Length);
                    outFileStream.Write(salt, 0, salt.Length);

                    HashAlgorithm hash = SHA256.Create();
                    using (CryptoStream encStream = new CryptoStream(outFileStream, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        using (CryptoStream hashStream = new CryptoStream(Stream.Null, hash, CryptoStreamMode.Write))
                        {
                            BinaryWriter bw = new BinaryWriter(encStream);
                            // Same layout as EncryptFile, except the stored string is
                            // fileNameOnly; the decrypt routine keeps only the part after its last
                            // slash or backslash.
                            bw.Write(infileSize);
                            bw.Write(fileNameOnly.Length);
                            bw.Write(fileNameOnly);
                            bw.Write(FC_TAG);

                            while ((bytesRead = inFileStream.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                encStream.Write(buffer, 0, bytesRead);
                                hashStream.Write(buffer, 0, bytesRead);
                                bytesWrite += bytesRead;
                                callback(0, infileSizeTotal, bytesWrite);
                            }
                            hashStream.Flush();
                            hashStream.Close();
                            byte[] hashval = hash.Hash;
                            encStream.Write(hashval, 0, hashval.Length);
                            // Flush does not finish the last block; the Close that follows
                            // performs the final block and padding.
                            encStream.Flush();
                            encStream.Close();
                            bw.Close();

                        }
                    }
                }
            }
        }

        public static string DecryptFile(string inFile, string outFile, string password, CryptoProgressCallBack callback)
        {
            // Returns the path of the file it created, built from outFile and the stored string.
            string oFileName = "";
            using (FileStream inFileStream = File.OpenRead(inFile))
            {
                int infileSizeTotal=(int) inFileStream.Length;
                byte[] buffer = new byte[BUFFER_SIZE];
                int bytesRead = -1;
                int bytesWrite = 0;
                int totalBytesWrite = 0;

                byte[] iv = new byte[16];
                // IV and salt are read in the order EncryptFile wrote them; with the same password
                // they rebuild the same key.
                inFileStream.Read(iv, 0, 16);
                byte[] salt = new byte[16];
                inFileStream.Read(salt, 0, 16);
                SymmetricAlgorithm rijndael = CEncryptFile.CreateRijndael(password, salt);
                rijndael.Padding = PaddingMode.ISO10126;
                rijndael.IV = iv;
                // Counts the 32 clear bytes already read, since progress is measured against the
                // whole encrypted file length.
                bytesWrite = 32;
                long orginalSize = -1;
                HashAlgorithm hash = SHA256.Create();
                using (CryptoStream decStream = new CryptoStream(inFileStream, rijndael.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    using (CryptoStream hashStream = new CryptoStream(Stream.Null, hash, CryptoStreamMode.Write))
                    {    
                        BinaryReader br = new BinaryReader(decStream);
                        orginalSize = br.ReadInt64();
                        // Discards the extra Int32 length; ReadString then reads the string by its
                        // own prefix.
                        br.ReadInt32();
                        String temp = br.ReadString();
                        // Keeps the stored string after its last slash or backslash; with none,
                        // LastIndexOfAny gives -1 and the whole string is used. Example: outFile
                        // C:\out\doc and stored "pdf" give C:\out\doc.pdf.
                        oFileName = outFile + "." + temp.Substring(temp.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                        using (FileStream outFileStream = File.Create(oFileName))
                        {
                            ulong tag = br.ReadUInt64();
                            // A wrong password or damaged data makes the decrypted tag differ, so
                            // this check throws before any file data is copied.
                            if (CEncryptFile.FC_TAG != tag)
                            {
                                throw new CryptoHelpException("File Corrupted!");
                            }

                            // Reads exactly the stored size, so the trailing hash stays unread for
                            // the check below. Example: orginalSize 300000 gives n = 2 chunks of
                            // 131072 and m = 37856.
                            long n = orginalSize / CEncryptFile.BUFFER_SIZE;
                            long m = orginalSize % CEncryptFile.BUFFER_SIZE;
                        
                            for (int i = 0; i < n; i++)
                            { 
                                bytesRead = decStream.Read(buffer, 0, buffer.Length);
                                outFileStream.Write(buffer, 0, bytesRead);
                                hashStream.Write(buffer, 0, bytesRead);
                                bytesWrite += bytesRead;
                                totalBytesWrite += bytesRead;
                                callback(0, infileSizeTotal, bytesWrite);
                            }
                            if (m > 0)
                            {                                                        
                                bytesRead = decStream.Read(buffer, 0, (int)(m));
                                outFileStream.Write(buffer, 0, bytesRead);
                                hashStream.Write(buffer, 0, bytesRead);
                                bytesWrite += bytesRead;
                                totalBytesWrite += bytesRead;
                                callback(0, infileSizeTotal, bytesWrite);
                            }
                            // Finalizing hashStream makes hash.Hash available.
                            hashStream.FlushFinalBlock();
                            hashStream.Close();
                            outFileStream.Flush();
                            outFileStream.Close();
                            byte[] hashval = hash.Hash;
                            // HashSize is 256 bits, so 32 stored hash bytes follow the data; a
                            // short read or a mismatch throws. Because the hash covers the
                            // plaintext, a wrong password that got past the tag check fails here.
                            byte[] hashfile = new byte[hash.HashSize / 8];
                            bytesRead = decStream.Read(hashfile, 0, hashfile.Length);
                            if (hashfile.Length != bytesRead || !CheckByteArrays(hashfile, hashval))
                            {
                                throw new CryptoHelpException("Password incorrect!");
                            }
                        }
                    }
                }
                // totalBytesWrite counts bytes actually decrypted; fewer than the stored size
                // means the data ended early.
                if (totalBytesWrite != orginalSize)
                {                    
                    throw new CryptoHelpException("File size doesn't match!");
                }
            }
            return oFileName;
        }

        public static string DecryptFile_includeoriginalfilename(string inFile, string outFile, string password, CryptoProgressCallBack callback)
        {
            // Same reading sequence as DecryptFile, but the output path is the folder of inFile
            // plus the stored file name instead of being built from outFile.
            string oFileName = "";
            using (FileStream inFileStream = File.OpenRead(inFile))
            {
                int infileSizeTotal = (int)inFileStream.Length;
                byte[] buffer = new byte[BUFFER_SIZE];
                int bytesRead = -1;
                int bytesWrite = 0;
                int totalBytesWrite = 0;

                byte[] iv = new byte[16];
                inFileStream.Read(iv, 0, 16);
                byte[] salt = new byte[16];
                inFileStream.Read(salt, 0, 16);
                SymmetricAlgorithm rijndael = CEncryptFile.CreateRijndael(password, salt);
                rijndael.Padding = PaddingMode.ISO10126;
                rijndael.IV = iv;
                bytesWrite = 32;
                long orginalSize = -1;
                HashAlgorithm hash = SHA256.Create();
                using (CryptoStream decStream = new CryptoStream(inFileStream, rijndael.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    using (CryptoStream hashStream = new CryptoStream(Stream.Null, hash, CryptoStreamMode.Write))
                    {
                        BinaryReader br = new BinaryReader(decStream);
                        orginalSize = br.ReadInt64();
                        br.ReadInt32();
                        int pos = inFile.LastIndexOfAny(new char[] { '\\', '/' });
                        string filepath = "";
                        // No separator in inFile means a bare name, and the output then goes to
                        // the application's startup folder.
                        if (pos >= 0)
                        {
                            filepath = inFile.Substring(0, pos + 1);
                        }
                        else
                        {
                            filepath = Application.StartupPath + "\\";
                        }
                        String temp = br.ReadString();
                        // Example: inFile C:\data\x.enc and stored name report.txt give
                        // C:\data\report.txt; File.Create overwrites any existing file there.
                        oFileName = filepath + temp.Substring(temp.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                        using (FileStream outFileStream = File.Create(oFileName))
                        {
                            ulong tag = br.ReadUInt64();
                            if (CEncryptFile.FC_TAG != tag)
                            {
                                throw new CryptoHelpException("File Corrupted!");
                            }

                            // Same chunking as DecryptFile: 300000 stored bytes are read as 2 full
                            // chunks plus 37856.
                            long n = orginalSize / CEncryptFile.BUFFER_SIZE;
                            long m = orginalSize % CEncryptFile.BUFFER_SIZE;

                            for (int i = 0; i < n; i++)
                            {
                                bytesRead = decStream.Read(buffer, 0, buffer.Length);
                                outFileStream.Write(buffer, 0, bytesRead);
                                hashStream.Write(buffer, 0, bytesRead);
                                bytesWrite += bytesRead;
                                totalBytesWrite += bytesRead;
                                callback(0, infileSizeTotal, bytesWrite);
                            }
                            if (m > 0)
                            {
                                bytesRead = decStream.Read(buffer, 0, (int)(m));
                                outFileStream.Write(buffer, 0, bytesRead);
                                hashStream.Write(buffer, 0, bytesRead);
                                bytesWrite += bytesRead;
                                totalBytesWrite += bytesRead;
                                callback(0, infileSizeTotal, bytesWrite);
                            }
                            hashStream.Flush();
                            hashStream.Close();
                            outFileStream.Flush();
                            outFileStream.Close();
                            byte[] hashval = hash.Hash;
                            byte[] hashfile = new byte[hash.HashSize / 8];
                            bytesRead = decStream.Read(hashfile, 0, hashfile.Length);
                            // Same 32-byte hash check as DecryptFile, thrown as a password error.
                            if (hashfile.Length != bytesRead || !CheckByteArrays(hashfile, hashval))
                            {
                                throw new CryptoHelpException("Password incorrect!");
                            }
                        }
                    }
                }
                // Same size check as DecryptFile: fewer decrypted bytes than the stored size
                // throws.
                if (totalBytesWrite != orginalSize)
                {
                    throw new CryptoHelpException("File size doesn't match!");
                }
            }
            return oFileName;
        }
    } 
}
