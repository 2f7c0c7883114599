/*
 * Keeps the folder index as a tree of records that are held in a list and mirrored to an index
 * file. Folders are linked by index: a parent points to its first subfolder, and siblings form a
 * doubly linked chain through same_level_pre and same_level_next, with -1 meaning no neighbor.
 * InitializeSecureFileArray must run first, because it creates the list that every other method
 * reads. Each change copies a record out of the list, edits it, stores it back and rewrites only
 * that record on disk through WriteIndexRecord.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Drawing;


namespace SecurePrivacy	
{	
	public class IndexManagement
	{
		public static void InitializeSecureFileArray() {
			GlobalFunctions.m_StructSecureFiles = new List<GlobalFunctions.StructSecureFile> ();
            // Fixed size of one record in its marshaled layout.
            GlobalFunctions.len_StructSecureFile = Marshal.SizeOf(typeof(GlobalFunctions.StructSecureFile));
            // Each slot pairs an IV length with a key length in bytes: 8/8, 8/24 and 16/32. These
            // sizes fit DES, Triple DES and 256-bit AES.
            GlobalFunctions.IV_len = new int[3];
            GlobalFunctions.Key_len = new int[3];
            GlobalFunctions.IV_len[0] = 8; GlobalFunctions.Key_len[0] = 8;
            GlobalFunctions.IV_len[1] = 8; GlobalFunctions.Key_len[1] = 24;
            GlobalFunctions.IV_len[2] = 16; GlobalFunctions.Key_len[2] = 32;
            GlobalFunctions.secure_rd = new Random();

            GlobalFunctions.public_IV = new byte[8];
            GlobalFunctions.public_key = new byte[8];
            GlobalFunctions.public_IV[0] = 0x00;
            GlobalFunctions.public_IV[1] = 0x00;
            GlobalFunctions.public_IV[2] = 0x00;
            GlobalFunctions.public_IV[3] = 0x00;

            GlobalFunctions.public_IV[4] = 0x00;
            GlobalFunctions.public_IV[5] = 0x00;
            GlobalFunctions.public_IV[6] = 0x00;
            GlobalFunctions.public_IV[7] = 0x00;
            GlobalFunctions.public_key[0] = 0x00;
            GlobalFunctions.public_key[1] = 0x00;
            GlobalFunctions.public_key[2] = 0x00;
            GlobalFunctions.public_key[3] = 0x00;

            GlobalFunctions.public_key[4] = 0x00;
            GlobalFunctions.public_key[5] = 0x00;
            GlobalFunctions.public_key[6] = 0x00;
            GlobalFunctions.public_key[7] = 0x00;
            GlobalFunctions.public_key = new byte[] { 0x5A, 0x3C, 0x91, 0x6E, 0x27, 0xB4, 0xD8, 0x43 };//DES refuses an all-zero key as weak
            byte[] tmp_key = new byte[10];
            tmp_key[0] = 0x00; tmp_key[1] = 0x00; tmp_key[2] = 0x00; tmp_key[3] = 0x00; tmp_key[4] = 0x00;
            tmp_key[5] = 0x00; tmp_key[6] = 0x00; tmp_key[7] = 0x00; tmp_key[8] = 0x00; tmp_key[9] = 0x00;
            GlobalFunctions.public_ps = Encoding.UTF8.GetString(tmp_key);

            // prepared for the background chosen
            GlobalFunctions.shadeBack = new SolidBrush(Color.White);
		}

        public static
        void InsertNewFolder (int parent, int same_level_next, int same_level_pre, int first_sub, int first_file, int current_folder_index) {
            // The record at current_folder_index must already be in the list, or the indexer
            // throws. Only its links are set here.
            GlobalFunctions.StructSecureFile f = GlobalFunctions.m_StructSecureFiles[current_folder_index];
            f.parent_folder = parent; f.same_level_next = same_level_next; f.same_level_pre = same_level_pre; f.sub_folder = first_sub; f.first_file = first_file;
            // The edited copy is stored back into the list before it is written, so memory and the
            // file hold the same record.
            GlobalFunctions.m_StructSecureFiles[current_folder_index] = f;
            WriteIndexRecord (current_folder_index);
             // New Folder's previous same level folder's same_level_next should backup the new folder's index first
            if (same_level_pre != -1)
                SetSameLevelNextForSameLevelPrevious (same_level_pre, current_folder_index);
            else
                SetFirstSubFolder (parent, current_folder_index);
            // Example: with siblings 3 and 5 and the new folder at 7, record 3's next and record
            // 5's pre both become 7. With no previous sibling, the parent's sub_folder becomes 7
            // instead.
            if (same_level_next != -1)
                SetSameLevelPreForSameLevelNext (same_level_next, current_folder_index);
        }

        public static void SetSameLevelNextForSameLevelPrevious (int same_level_pre, int new_index) { GlobalFunctions.StructSecureFile f = GlobalFunctions.m_StructSecureFiles[same_level_pre]; f.Set_Same_level_next (new_index); GlobalFunctions.m_StructSecureFiles[same_level_pre] = f; WriteIndexRecord (same_level_pre); }
        /// <summary>
        /// Marks the record deleted but keeps it in the list and the file, so other indexes stay
        /// valid. The folder is only unlinked from its siblings, and its own subfolders and files
        /// are not touched.
        /// </summary>
        public static void DeleteFolder (int deleted_folder) {
            GlobalFunctions.StructSecureFile f = GlobalFunctions.m_StructSecureFiles[deleted_folder];
            f.deleted = true;
            GlobalFunctions.m_StructSecureFiles[deleted_folder] = f;
            WriteIndexRecord (deleted_folder);
            // Bridges over the removed folder. With the chain 3<->7<->5, deleting 7 sets record
            // 3's next to 5 and record 5's pre to 3. If 7 was the first child, the parent's
            // sub_folder becomes 5, or -1 when 7 was the only child.
            if (f.same_level_pre != -1)
                SetSameLevelNextForSameLevelPrevious (f.same_level_pre, f.same_level_next);
            else
                SetFirstSubFolder (f.parent_folder, f.same_level_next);
            if (f.same_level_next != -1)
                SetSameLevelPreForSameLevelNext (f.same_level_next, f.same_level_pre);
        }
        public static void SetSameLevelPreForSameLevelNext (int sou_index, int new_index) { GlobalFunctions.StructSecureFile f = GlobalFunctions.m_StructSecureFiles[sou_index]; f.Set_Same_level_pre (new_index); GlobalFunctions.m_StructSecureFiles[sou_index] = f; WriteIndexRecord (sou_index); }
        // a parent folder's sub_folder points to its first sub folder
        static void SetFirstSubFolder (int parent, int first_sub) { GlobalFunctions.StructSecureFile f = GlobalFunctions.m_StructSecureFiles[parent]; f.sub_folder = first_sub; GlobalFunctions.m_StructSecureFiles[parent] = f; WriteIndexRecord (parent); }
        /// <summary>
        /// Overwrites record i in place at the offset that getDbIndexFileSeekPosition gives, then
        /// flushes, so the file matches the list after every single change. db_idx_fs_bw must
        /// already be open.
        /// </summary>
        internal static void WriteIndexRecord (int i) {
            byte[] rec = GlobalFunctions.StructToByteArray (GlobalFunctions.m_StructSecureFiles[i]);
            GlobalFunctions.db_idx_fs_bw.Seek (GlobalFunctions.getDbIndexFileSeekPosition (i), System.IO.SeekOrigin.Begin);
            GlobalFunctions.db_idx_fs_bw.Write (rec, 0, rec.Length);
            GlobalFunctions.db_idx_fs_bw.Flush ();
        }
        public static void DeleteFile () {}
        public static void InsertNewFile (){ }
        public static void UpdateFile () { }
        public static void UpdateFolder () { }
        public static void DoMaintenance () { }
	}
}
