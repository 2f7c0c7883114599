/*
 * Shared state and helpers for the secure file store. It holds the fixed-size index record that is
 * marshalled into raw bytes for the index file, and a struct for one container's key material. It
 * also holds the open data and index streams that CreateDB sets, plus the current password and
 * folders that the dialogs write. GetHashValue turns a type code into a hash algorithm. The seek
 * helper maps a record number to its offset in the index file. len_StructSecureFile and secure_rd
 * must be set before the helpers that use them run.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace SecurePrivacy
{
    /// <summary>
    /// Progress callback taking a range and the current value within it.
    /// </summary>
    public delegate void CryptoProgressCallBack(int min, int max, int value);

    public static class GlobalFunctions
    {
        /// <summary>
        /// One record of the index file: a folder, a file or a deleted entry.
        /// Strings have fixed marshalled sizes; the date is kept as ticks since Mono can't marshal a DateTime field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct StructSecureFile
        {
            /// <summary>
            /// With CharSet.Unicode this string takes a fixed block of 128 UTF-16 chars, so every
            /// record has the same size whatever the name's length.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string name;
            public int size;
            public long begin_pos;
            public int container_size;
            public int real_encrypted_size;
            public int parent_folder;
            public int sub_folder;
            public int first_file;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string access;
            public int attach_flag;
            /// <summary>
            /// Under CharSet.Unicode, each char field is marshalled as two bytes.
            /// </summary>
            public char encrypt_type;
            public char ps_hash_type;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string attachment;
            public int same_level_next;
            public int same_level_pre;
            /// <summary>
            /// I1 stores the flag as one byte, not as the default four-byte BOOL.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool deleted;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string extension;
            /// <summary>
            /// The date is stored as a long, so it marshals like any other number.
            /// </summary>
            public long modified_ticks;

            /// <summary>
            /// Being a property and not a field, this adds nothing to the marshalled record. It
            /// only converts to and from modified_ticks.
            /// </summary>
            public DateTime modified_date
            {
                get { return new DateTime(modified_ticks); }
                set { modified_ticks = value.Ticks; }
            }

            /// <summary>
            /// The sibling links start at -1 (none), deleted false, extension empty, and the
            /// modified time is now.
            /// </summary>
            public StructSecureFile(string name, int size, long begin_pos, int container_size, int real_encrypted_size,
                                    int parent_folder, int sub_folder, int first_file, string access, int attach_flag,
                                    char encrypt_type, char ps_hash_type, string attachment)
            {
                this.name = name;
                this.size = size;
                this.begin_pos = begin_pos;
                this.container_size = container_size;
                this.real_encrypted_size = real_encrypted_size;
                this.parent_folder = parent_folder;
                this.sub_folder = sub_folder;
                this.first_file = first_file;
                this.access = access;
                this.attach_flag = attach_flag;
                this.encrypt_type = encrypt_type;
                this.ps_hash_type = ps_hash_type;
                this.attachment = attachment;
                this.same_level_next = -1;
                this.same_level_pre = -1;
                this.deleted = false;
                this.extension = "";
                this.modified_ticks = DateTime.Now.Ticks;
            }

            public void Set_Same_level_next(int next) { same_level_next = next; }
            public void Set_Same_level_pre(int pre) { same_level_pre = pre; }
        }

        /// <summary>
        /// Key material of one container in the data file
        /// </summary>
        public struct SEncryptedContent
        {
            public byte[] hashed_ps;
            public byte ps_len;
            public byte[] encrypted_ps;
            public byte[] IV;
            public byte[] key;
            public byte[] content;
            public string password;
        }

        public static List<StructSecureFile> m_StructSecureFiles;
        /// <summary>
        /// Must hold the marshalled size of StructSecureFile. StructToByteArray and
        /// getDbIndexFileSeekPosition both rely on it.
        /// </summary>
        public static int len_StructSecureFile;
        public static int[] IV_len;
        public static int[] Key_len;
        /// <summary>
        /// Must be set before getRandomValue is called.
        /// </summary>
        public static Random secure_rd;
        public static byte[] public_IV;
        public static byte[] public_key;
        public static string public_ps;
        public static SolidBrush shadeBack;

        // data file: [0-3] reserved, [4-7] begin_pos, [8] DB password hash type, [9-72] its hash, containers from there
        public static FileStream db_fs;
        public static BinaryWriter db_fs_bw;
        public static BinaryReader db_fs_br;
        // index file: [0-3] reserved, [4-7] record count, records from offset 8
        public static FileStream db_idx_fs;
        public static BinaryWriter db_idx_fs_bw;
        public static int begin_pos;
        public static long current_db_size;

        /// <summary>
        /// Set by CreateDB and by the folder and text-file dialogs when they accept input.
        /// </summary>
        public static string CurrentPassword = "";
        public static string temp_folder;
        public static string db_attachment_folder;
        public static string latestFolder = "";
        public static string new_text_file_name = "";

        /// <summary>
        /// A random type code (char)1 .. (char)n
        /// </summary>
        public static char getRandomValue(int n)
        {
            // Random.Next leaves out its upper bound, so n = 5 gives codes 1 to 5.
            return (char)secure_rd.Next(1, n + 1);
        }

        /// <summary>
        /// Hash of a text; type 1 MD5, 2 SHA1, 3 SHA256, 4 SHA384, 5 SHA512
        /// </summary>
        public static byte[] GetHashValue(string text, char hashType)
        {
            HashAlgorithm hash;
            // For example, type 3 gives SHA256 (32 bytes). Any code outside 1 to 4, including 0,
            // falls back to SHA512 (64 bytes).
            switch ((int)hashType)
            {
                case 1: hash = MD5.Create(); break;
                case 2: hash = SHA1.Create(); break;
                case 3: hash = SHA256.Create(); break;
                case 4: hash = SHA384.Create(); break;
                default: hash = SHA512.Create(); break;
            }
            // The text is UTF-8 encoded before hashing, so the same password always gives the same
            // bytes.
            return hash.ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        public static byte[] StructToByteArray(StructSecureFile s)
        {
            byte[] bytes = new byte[len_StructSecureFile];
            // The struct goes through unmanaged memory. false is passed because the fresh block
            // holds no old structure to release, and finally frees the block even if marshalling
            // throws.
            IntPtr p = Marshal.AllocHGlobal(len_StructSecureFile);
            try
            {
                Marshal.StructureToPtr(s, p, false);
                Marshal.Copy(p, bytes, 0, len_StructSecureFile);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
            return bytes;
        }

        public static int getDbIndexFileSeekPosition(int recordIndex)
        {
            // The 8-byte index header is skipped. For example, record 2 with a record length of L
            // starts at 8 + 2L.
            return 8 + recordIndex * len_StructSecureFile;
        }
    }
}
