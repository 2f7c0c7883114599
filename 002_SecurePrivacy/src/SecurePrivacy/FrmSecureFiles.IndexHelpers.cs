using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SecurePrivacy
{
    public partial class FrmSecureFiles : Form
    {
        /// <summary>
        /// Find a deleted entry whose container can take neededBytes, and take it out of the deleted list
        /// </summary>
        /// <returns>index of the entry, -1 if none</returns>
        private int FindASuitableDeletedFileSpace(int neededBytes)
        {
            // First fit: the first deleted entry big enough is taken, not the smallest one.
            for (int i = 0; i < ActualDeletedFiles; i++)
            {
                int idx = SecureFileStructDeletedIndexs[i];
                // An entry listed here that is no longer deleted is passed over.
                if (GlobalFunctions.m_StructSecureFiles[idx].deleted && GlobalFunctions.m_StructSecureFiles[idx].container_size >= neededBytes)
                {
                    // Shift the rest down one place, keeping order: [3,7,9] taking 7 leaves [3,9]
                    // with ActualDeletedFiles 2.
                    Array.Copy(SecureFileStructDeletedIndexs, i + 1, SecureFileStructDeletedIndexs, i, ActualDeletedFiles - i - 1);
                    ActualDeletedFiles--;
                    return idx;
                }
            }
            return -1;
        }

        /// <summary>
        /// Keep room for more records at the end of the index file
        /// </summary>
        private void CheckAndAddNewIndexSpaceInFile()
        {
            // Flush first so Length counts every record already written.
            GlobalFunctions.db_idx_fs_bw.Flush();
            int cnt = GlobalFunctions.m_StructSecureFiles.Count;
            // Grow when room for records up to cnt+16 is missing, then leave room up to cnt+64:
            // with 100 records, grow below record 116's position, to record 164's.
            if (GlobalFunctions.db_idx_fs.Length < GlobalFunctions.getDbIndexFileSeekPosition(cnt + 16))
            {
                GlobalFunctions.db_idx_fs.SetLength(GlobalFunctions.getDbIndexFileSeekPosition(cnt + 64));
            }
            GlobalFunctions.db_idx_fs.Flush();
        }

        private void displayFileInSelectedFolder(int folderIndex)
        {
            secureDt.Clear();
            // Deleted files stay in the chain and are only skipped here.
            for (int i = GlobalFunctions.m_StructSecureFiles[folderIndex].first_file; i != -1; i = GlobalFunctions.m_StructSecureFiles[i].same_level_next)
            {
                GlobalFunctions.StructSecureFile f = GlobalFunctions.m_StructSecureFiles[i];
                if (!f.deleted)
                {
                    AddFileToTable(i, f.name, string.Format("{0:yyyy-MM-dd HH:mm:ss}", f.modified_date), f.extension, GetSizeString(f.size));
                }
            }
            enableFileEdit(secureDt.Rows.Count > 0);
        }

        private string GetSizeString(int size)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double s = size;
            int u = 0;
            // Divides by 1024 and stops at GB: 1536 gives "1.5KB", 500 gives "500B".
            while (s >= 1024 && u < units.Length - 1)
            {
                s /= 1024;
                u++;
            }
            return s.ToString(u == 0 ? "0" : "0.#") + units[u];
        }

        private string getFileNameFromPathFileName(string path)
        {
            // Without a separator LastIndexOfAny returns -1, so the whole string is returned.
            return path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// Extension without the dot, "" if none
        /// </summary>
        private string getFileExtension(string fileName)
        {
            int pos = fileName.LastIndexOf('.');
            // The last dot counts: "a.b.txt" gives "txt", "notes" gives "".
            return pos < 0 ? "" : fileName.Substring(pos + 1);
        }

        /// <summary>
        /// Decrypt a standalone .gsp file with the typed password; the result goes beside it as name.ext
        /// </summary>
        private string DecryptSingleFile(string gspPath, bool showResult)
        {
            // The ".gsp" suffix is matched case-insensitively.
            string outFile = gspPath.EndsWith(".gsp", StringComparison.OrdinalIgnoreCase) ? gspPath.Substring(0, gspPath.Length - 4) : gspPath;
            // No progress is shown, so the callback does nothing.
            string res = CEncryptFile.DecryptFile_includeoriginalfilename(gspPath, outFile, txtPassword.Text, delegate (int min, int max, int value) { });
            if (showResult)
            {
                MessageBox.Show("File decrypted to " + res);
            }
            return res;
        }

        /// <summary>
        /// Read the index of the opened DB into m_StructSecureFiles and show its folder tree.
        /// Record 0 is the root folder; a folder's sub folders start at sub_folder, its files at first_file,
        /// both chained by same_level_next.
        /// </summary>
        private void readDbFolderAndFiles()
        {
            int len = GlobalFunctions.len_StructSecureFile;
            byte[] buf = new byte[len];
            GlobalFunctions.db_idx_fs.Seek(4, SeekOrigin.Begin);
            GlobalFunctions.db_idx_fs.Read(buf, 0, 4);
            // The record count is the int at offset 4 of the index file.
            int cnt = BitConverter.ToInt32(buf, 0);
            GlobalFunctions.m_StructSecureFiles.Clear();
            // The list has room beyond cnt for entries deleted later.
            SecureFileStructDeletedIndexs = new int[cnt + 65536];
            ActualDeletedFiles = 0;
            for (int i = 0; i < cnt; i++)
            {
                GlobalFunctions.db_idx_fs.Seek(GlobalFunctions.getDbIndexFileSeekPosition(i), SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs.Read(buf, 0, len);
                // The buffer is pinned so its address stays fixed while PtrToStructure reads it;
                // freed after each record.
                GCHandle h = GCHandle.Alloc(buf, GCHandleType.Pinned);
                GlobalFunctions.StructSecureFile f = (GlobalFunctions.StructSecureFile)Marshal.PtrToStructure(h.AddrOfPinnedObject(), typeof(GlobalFunctions.StructSecureFile));
                h.Free();
                GlobalFunctions.m_StructSecureFiles.Add(f);
                if (f.deleted)
                {
                    SecureFileStructDeletedIndexs[ActualDeletedFiles++] = i;
                }
            }
            GlobalFunctions.db_fs_bw.Seek(4, SeekOrigin.Begin);
            // begin_pos is the int at offset 4 of the data file.
            GlobalFunctions.begin_pos = GlobalFunctions.db_fs_br.ReadInt32();
            GlobalFunctions.current_db_size = GlobalFunctions.db_fs.Length;

            treeViewFolders.Nodes.Clear();
            TreeNode root = treeViewFolders.Nodes.Add("0", GlobalFunctions.m_StructSecureFiles[0].name);
            addFolderNodes(root, 0);
            root.ExpandAll();
            treeViewFolders.SelectedNode = root;
        }

        private void addFolderNodes(TreeNode node, int folderIndex)
        {
            // Node keys are record indexes; deleted folders are left out together with everything
            // under them.
            for (int i = GlobalFunctions.m_StructSecureFiles[folderIndex].sub_folder; i != -1; i = GlobalFunctions.m_StructSecureFiles[i].same_level_next)
            {
                if (!GlobalFunctions.m_StructSecureFiles[i].deleted)
                {
                    addFolderNodes(node.Nodes.Add(i.ToString(), GlobalFunctions.m_StructSecureFiles[i].name), i);
                }
            }
        }

        /// <summary>
        /// Enable the cut/copy buttons when there are files to work on, paste also when a file was copied or cut
        /// </summary>
        private void enableFileEdit(bool on)
        {
            toolStripBtnCut.Enabled = on;
            toolStripBtnCopy.Enabled = on;
            // Paste stays enabled in an empty folder while a copied or cut file is waiting.
            toolStripBtnPaste.Enabled = on || copy_cut_file_sou_index != -1;
        }

        /// <summary>
        /// Index of the file with this name in the selected folder, -1 if none
        /// </summary>
        private int checkFileExisting(string secureFileName)
        {
            int folder = int.Parse(treeViewFolders.SelectedNode.Name);
            for (int i = GlobalFunctions.m_StructSecureFiles[folder].first_file; i != -1; i = GlobalFunctions.m_StructSecureFiles[i].same_level_next)
            {
                // Names match case-insensitively and deleted entries are ignored; the first match
                // wins.
                if (!GlobalFunctions.m_StructSecureFiles[i].deleted && string.Equals(GlobalFunctions.m_StructSecureFiles[i].name, secureFileName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Put the content of a disk file in place of a stored one: the new entry is added, then the old one deleted
        /// </summary>
        private void ReplaceExistingFile(int existingIndex, string fullPath)
        {
            // The new entry is added before the old one is deleted, so the old content stays until
            // the new one is stored.
            AddExistedFileIntoAFolder(fullPath);
            deleteAFile(existingIndex);
        }
    }
}
