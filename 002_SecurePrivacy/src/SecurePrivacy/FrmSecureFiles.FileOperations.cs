/*
 * Handles everything done to one stored item in the encrypted database: reading and decrypting it,
 * saving or launching the plain copy, deleting it, encrypting and decrypting loose files on disk,
 * copy, cut and paste between folders, showing images, and the tray and exit behaviour of the
 * window. All items live in GlobalFunctions.m_StructSecureFiles, which mirrors the index file
 * record by record. Encrypted bytes live in the data file opened through db_fs_bw/db_fs_br. The
 * files in a folder form a doubly linked list through same_level_pre and same_level_next; only the
 * head record carries parent_folder, and the folder's first_file points at that head. Every change
 * to a record is made on the in-memory copy first and then written back at
 * getDbIndexFileSeekPosition of the same slot, so the list and the index file stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.ServiceModel.Security;
using System.Drawing.Imaging;

namespace SecurePrivacy
{
    public partial class FrmSecureFiles : Form
    {
        /// <summary>
        /// Decrypts the item at selected_file_index with the password in txtPassword and writes the
        /// plain bytes to saveAsFileName. The record's begin_pos, real_encrypted_size, attach_flag,
        /// ps_hash_type and encrypt_type together say where the encrypted block lies and how to
        /// read it.
        /// </summary>
        private void SaveDecryptedToSelectedFileName(int selected_file_index, string saveAsFileName)
        {
            // Refuses once any wrong-password counter reaches its limit: 6 for the folder, 3 for
            // this file, 15 for the whole system. For example, the third wrong try on one file
            // blocks further opens even if the other two counters are low.
            if (ps_entered_times_folder >= 6 ||
                ps_entered_times_one_file >= 3 ||
                ps_entered_times_system >= 15)
            {
                MessageBox.Show("Too many incorrect passwords entered. You can not open this file now.");
                return;
            }

            try
            {
                // Positions the data stream at the record's start through the writer;
                // ReadDecryptedContent then reads from db_fs_br, so it must start from this
                // position.
                GlobalFunctions.db_fs_bw.Seek((int)GlobalFunctions.m_StructSecureFiles[selected_file_index].begin_pos, System.IO.SeekOrigin.Begin);
                List<byte[]> bl = ReadDecryptedContent(
                                                GlobalFunctions.m_StructSecureFiles[selected_file_index].real_encrypted_size,
                                                GlobalFunctions.m_StructSecureFiles[selected_file_index].attach_flag,
                                                GlobalFunctions.db_fs_br,
                                                txtPassword.Text,
                                                GlobalFunctions.m_StructSecureFiles[selected_file_index].ps_hash_type,
                                                GlobalFunctions.m_StructSecureFiles[selected_file_index].encrypt_type
                                                );

                // With attach_flag 0 the result has one buffer, the whole file; otherwise the list
                // holds the main content and its attachments, which the attachment writer puts
                // together.
                if (GlobalFunctions.m_StructSecureFiles[selected_file_index].attach_flag == 0)
                {
                    //no attachment
                    SaveDecriptedContentToPathFile(saveAsFileName, bl[0]);
                }
                else
                {
                    SaveDecriptedContentToFileWithAttachment(selected_file_index, bl, saveAsFileName);
                }

            }
            catch (Exception e)
            {
                // Any read, decrypt or write failure ends here as a message box; nothing is
                // written back to the database in this method.
                MessageBox.Show(e.Message);
            }

        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Pending text edits are saved before another item replaces the preview.
            SaveChangesOfText();

            // The grid row's hidden fileIdx cell holds the slot in m_StructSecureFiles, not the
            // row number.
            int selected_index = int.Parse(dataGridViewFiles.SelectedCells[0].OwningRow.Cells["fileIdx"].Value.ToString());
            openEncryptedFile(selected_index);
        }

        /// <summary>
        /// Writes the decrypted bytes into the temp folder under fileName and passes that path to
        /// Process.Start.
        /// </summary>
        private void openAdExternalFile(string fileName, byte[] byteContent)
        {
            string filePath = SaveDecriptedContentToFile(fileName, byteContent);
            Process.Start(filePath);
        }

        /// <summary>
        /// Writes byteContent to fullName and returns fullName. An existing file is rewritten only
        /// when its length or bytes differ, so an identical copy is left untouched.
        /// </summary>
        private string SaveDecriptedContentToPathFile(string fullName, byte[] byteContent)
        {
            if (File.Exists(fullName))
            {
                FileInfo f = new FileInfo(fullName);
                // Comparing lengths first avoids reading the whole file when the sizes already
                // differ; CheckByteArrays is only reached for files of equal length.
                if (f.Length != byteContent.Length || !CEncryptFile.CheckByteArrays(File.ReadAllBytes(fullName), byteContent))
                {
                    // FileMode.Create truncates the old file, so a shorter new content leaves no
                    // old bytes at its end.
                    FileStream fs_desUnScure = File.Open(fullName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                    BinaryWriter db_bwdesUnScure = new System.IO.BinaryWriter(fs_desUnScure);
                    db_bwdesUnScure.Seek(0, System.IO.SeekOrigin.Begin);
                    db_bwdesUnScure.Write(byteContent, 0, byteContent.Length);
                    db_bwdesUnScure.Flush();
                    fs_desUnScure.Close();
                }               
            }
            else
            {
                // This branch is reached only when the file does not exist, so OpenOrCreate
                // creates it empty.
                FileStream fs_desUnScure = File.Open(fullName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write, System.IO.FileShare.None);
                BinaryWriter db_bwdesUnScure = new System.IO.BinaryWriter(fs_desUnScure);
                db_bwdesUnScure.Seek(0, System.IO.SeekOrigin.Begin);
                db_bwdesUnScure.Write(byteContent, 0, byteContent.Length);
                db_bwdesUnScure.Flush();
                fs_desUnScure.Close();
            }
            return fullName;
        }

        /// <summary>
        /// Same write-if-changed logic as SaveDecriptedContentToPathFile, but the target is
        /// GlobalFunctions.temp_folder joined with fileName by a backslash; returns that full temp
        /// path.
        /// </summary>
        private string SaveDecriptedContentToFile(string fileName, byte[] byteContent)
        {
            string tempFileName = GlobalFunctions.temp_folder + "\\" + fileName;

            if (File.Exists(tempFileName))
            {
                FileInfo f = new FileInfo(tempFileName);
                if (f.Length != byteContent.Length || !CEncryptFile.CheckByteArrays(File.ReadAllBytes(tempFileName), byteContent))
                {
                    FileStream fs_desUnScure = File.Open(tempFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                    BinaryWriter db_bwdesUnScure = new System.IO.BinaryWriter(fs_desUnScure);
                    db_bwdesUnScure.Seek(0, System.IO.SeekOrigin.Begin);
                    db_bwdesUnScure.Write(byteContent, 0, byteContent.Length);
                    db_bwdesUnScure.Flush();
                    fs_desUnScure.Close();
                }
            }
            else
            {
                FileStream fs_desUnScure = File.Open(tempFileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write, System.IO.FileShare.None);
                BinaryWriter db_bwdesUnScure = new System.IO.BinaryWriter(fs_desUnScure);
                db_bwdesUnScure.Seek(0, System.IO.SeekOrigin.Begin);
                db_bwdesUnScure.Write(byteContent, 0, byteContent.Length);
                db_bwdesUnScure.Flush();
                fs_desUnScure.Close();
            }

            return tempFileName;
        }

        private void FrmSecureFiles_Shown(object sender, EventArgs e)
        {
            // If a debugger is attached when the window first appears, the form is closed and the
            // process is killed before any database is opened.
            if (Debugger.IsAttached)
            {
                forceExit = true;
                this.Close();
                Process.GetCurrentProcess().Kill();
                System.Environment.Exit(0);
            }
            // The CreateDB dialog runs modally; only when it returns OK are the folders and files
            // read into the form, otherwise the window stays empty.
            CreateDB cr2dbFrm = new CreateDB(true);
            if (cr2dbFrm.ShowDialog() == DialogResult.OK)
            {
                readDbFolderAndFiles();
            }
            cr2dbFrm.Dispose();
        }

        /// <summary>
        /// Asks for the item's password before deleting it. The stored hash and its hash type go to
        /// ConfirmDelete, which decides whether OK is returned.
        /// </summary>
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ConfirmDelete conpass = new ConfirmDelete();

            // Column 0 of the current row holds the item's slot index.
            int idx = int.Parse(dataGridViewFiles.CurrentRow.Cells[0].Value.ToString());
            byte[] hashedPassword = readHashedPwdFromDB(idx);
            conpass.InitialOrg_Pwd(hashedPassword, GlobalFunctions.m_StructSecureFiles[idx].ps_hash_type, 0, GlobalFunctions.m_StructSecureFiles[idx].name);

            if (conpass.ShowDialog() == DialogResult.OK)
            {
                deleteAFile(idx);
            }

            conpass.Dispose();
        }

        /// <summary>
        /// Marks the slot as deleted, records it for later reuse, removes its grid row and unlinks
        /// it from its folder's list. Each changed record is written to the index file and flushed
        /// right away.
        /// </summary>
        private void deleteAFile(int selected_index)
        {
            //read index_StructSecureFile
            GlobalFunctions.StructSecureFile m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[selected_index];
            // StructSecureFile is a struct, so the element is copied, changed and stored back;
            // changing the copy alone would not touch the list.
            m_StructSecureFile_temp.deleted = true;
            GlobalFunctions.m_StructSecureFiles[selected_index] = m_StructSecureFile_temp;

            //保存更新的index
            byte[] by2file = GlobalFunctions.StructToByteArray(m_StructSecureFile_temp);
            int idx_pos = GlobalFunctions.getDbIndexFileSeekPosition(selected_index);
            GlobalFunctions.db_idx_fs_bw.Seek(idx_pos, SeekOrigin.Begin);
            GlobalFunctions.db_idx_fs_bw.Write(by2file, 0, by2file.Length);
            GlobalFunctions.db_idx_fs_bw.Flush();
            GlobalFunctions.db_idx_fs.Flush();
            // The freed slot is stored at position ActualDeletedFiles, which then grows by one, so
            // the deleted slots stay packed at the start of SecureFileStructDeletedIndexs.
            SecureFileStructDeletedIndexs[ActualDeletedFiles] = selected_index;
            ActualDeletedFiles++;

            //update data staging
            DataRow deleted_row = secureDt.Rows.Find(selected_index.ToString());
            // Rows.Find searches by primary key, here the slot index as a string; AcceptChanges
            // drops the deleted row from the table at once.
            deleted_row.Delete();
            secureDt.AcceptChanges();

            /////update 3 indexs
            //对象pre next和parent
            if (GlobalFunctions.m_StructSecureFiles[selected_index].same_level_pre != -1)
            {
                //update its pre's object's next index

                m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[selected_index].same_level_pre];
                // The previous sibling now skips the deleted item. If the deleted item was the
                // tail (next is -1), the previous one becomes the new tail.
                m_StructSecureFile_temp.same_level_next = GlobalFunctions.m_StructSecureFiles[selected_index].same_level_next;
                GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[selected_index].same_level_pre] = m_StructSecureFile_temp;

                //保存更新的index
                by2file = GlobalFunctions.StructToByteArray(m_StructSecureFile_temp);
                idx_pos = GlobalFunctions.getDbIndexFileSeekPosition(GlobalFunctions.m_StructSecureFiles[selected_index].same_level_pre);
                GlobalFunctions.db_idx_fs_bw.Seek(idx_pos, SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(by2file, 0, by2file.Length);
                GlobalFunctions.db_idx_fs_bw.Flush();
                GlobalFunctions.db_idx_fs.Flush();
            }

            if (GlobalFunctions.m_StructSecureFiles[selected_index].same_level_next != -1)
            {
                //update its next's object's pre index
                m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[selected_index].same_level_next];
                // The next sibling points back to the deleted item's predecessor. If the deleted
                // item was the head it also receives its parent_folder, because only the head
                // carries the folder link.
                m_StructSecureFile_temp.same_level_pre = GlobalFunctions.m_StructSecureFiles[selected_index].same_level_pre;
                if (GlobalFunctions.m_StructSecureFiles[selected_index].parent_folder != -1)
                {
                    m_StructSecureFile_temp.parent_folder = GlobalFunctions.m_StructSecureFiles[selected_index].parent_folder;
                }
                GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[selected_index].same_level_next] = m_StructSecureFile_temp;

                //保存更新的index
                by2file = GlobalFunctions.StructToByteArray(m_StructSecureFile_temp);
                idx_pos = GlobalFunctions.getDbIndexFileSeekPosition(GlobalFunctions.m_StructSecureFiles[selected_index].same_level_next);
                GlobalFunctions.db_idx_fs_bw.Seek(idx_pos, SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(by2file, 0, by2file.Length);
                GlobalFunctions.db_idx_fs_bw.Flush();
                GlobalFunctions.db_idx_fs.Flush();
            }

            // Only the head has parent_folder set, so the folder's first_file moves to the next
            // sibling. For a folder with one file that value is -1 and the folder becomes empty.
            if (GlobalFunctions.m_StructSecureFiles[selected_index].parent_folder != -1)
            {
                //update its parent's first_index
                m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[selected_index].parent_folder];
                m_StructSecureFile_temp.first_file = GlobalFunctions.m_StructSecureFiles[selected_index].same_level_next;
                GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[selected_index].parent_folder] = m_StructSecureFile_temp;

                //保存更新的index
                by2file = GlobalFunctions.StructToByteArray(m_StructSecureFile_temp);
                idx_pos = GlobalFunctions.getDbIndexFileSeekPosition(GlobalFunctions.m_StructSecureFiles[selected_index].parent_folder);
                GlobalFunctions.db_idx_fs_bw.Seek(idx_pos, SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(by2file, 0, by2file.Length);
                GlobalFunctions.db_idx_fs_bw.Flush();
                GlobalFunctions.db_idx_fs.Flush();
            }
        }

        private void dataGridViewFiles_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {

            SaveChangesOfText();
            // Double-clicking a column header gives RowIndex -1, which is ignored.
            if (e.RowIndex < 0)
            {
                return;
            }
            int selected_index = int.Parse(dataGridViewFiles.Rows[e.RowIndex].Cells["fileIdx"].Value.ToString());
            if (selected_index >= 0)
            {
                openEncryptedFile(selected_index);
            }
        }

        private void setDBPasswordToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The char from GlobalFunctions.getRandomValue(5) is passed to the SetDbPs dialog; its
            // result is not checked here.
            char fromUserInputPS = GlobalFunctions.getRandomValue(5);
            SetDbPs setpsFrm = new SetDbPs(fromUserInputPS);
            setpsFrm.ShowDialog();

        }

        /// <summary>
        /// Encrypts one chosen file on disk into a sibling file named the same plus ".gsp", keeping
        /// the original file name inside it. The password box must not be empty.
        /// </summary>
        private void encryptSingleFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (txtPassword.Text == "")
            {
                MessageBox.Show("Please enter the password for the .gsp file.");
                return;
            }
            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // The progress callback is empty, so no progress is shown while encrypting.
                CEncryptFile.EncryptFile_includeoriginalfilename(getFileNameFromPathFileName(openFileDialog1.FileName), openFileDialog1.FileName, openFileDialog1.FileName + ".gsp", txtPassword.Text, delegate (int min, int max, int value) { });
                MessageBox.Show("File encrypted to " + openFileDialog1.FileName + ".gsp");
            }
        }

        /// <summary>
        /// Encrypts every file directly inside the folder chosen in the dialog, skipping files that
        /// already end in .gsp, whatever their case. Subfolders are not visited because GetFiles
        /// only lists the top level.
        /// </summary>
        private void encryptFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog can set GlobalFunctions.CurrentPassword for the folder run; the saved
            // value is put back afterwards whether or not OK was pressed.
            string ps = GlobalFunctions.CurrentPassword;
            ChooseFolderforEncryption dlg = new ChooseFolderforEncryption(txtPassword.Text);
            if (DialogResult.OK == dlg.ShowDialog())
            {
                foreach (FileInfo fi in new DirectoryInfo(GlobalFunctions.latestFolder).GetFiles())
                    if (fi.Extension.ToLower() != ".gsp")
                        CEncryptFile.EncryptFile_includeoriginalfilename(fi.Name, fi.FullName, fi.FullName + ".gsp", GlobalFunctions.CurrentPassword, delegate (int min, int max, int value) { });
            }
            GlobalFunctions.CurrentPassword = ps;
            dlg.Dispose();
        }

        /// <summary>
        /// Opens a file picker that starts in the last used folder when one is known and decrypts
        /// the chosen .gsp file. Any failure is reported as a warning and nothing else changes.
        /// </summary>
        private void toolStripBtnDecryptSingle_Click(object sender, EventArgs e)
        {
            try
            {
                if (GlobalFunctions.latestFolder != "")
                {
                    openFileDialog1.InitialDirectory = GlobalFunctions.latestFolder;
                }
                openFileDialog1.FileName = "*.gsp";
                openFileDialog1.DefaultExt = "*.gsp";
                if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.DecryptSingleFile(openFileDialog1.FileName, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Decrypted failed: " + ex.Message, "Warning");
            }
        }

        /// <summary>
        /// Remembers the source folder (from the tree node Name) and the source item (fileIdx) for
        /// a later paste; copy_or_cut true means copy. A fully selected row is used first,
        /// otherwise the current cell's row.
        /// </summary>
        private void copyFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (dataGridViewFiles.SelectedRows.Count > 0)
            {

                copy_cut_folder_sou_index = int.Parse(treeViewFolders.SelectedNode.Name);
                copy_cut_file_sou_index = int.Parse(dataGridViewFiles.SelectedRows[0].Cells["fileIdx"].Value.ToString());
                copy_or_cut = true;
                pasteToolStripMenuItem.Enabled = true;
            }
            else
            {
                copy_cut_folder_sou_index = int.Parse(treeViewFolders.SelectedNode.Name);
                copy_cut_file_sou_index = int.Parse(dataGridViewFiles.CurrentRow.Cells["fileIdx"].Value.ToString());
                copy_or_cut = true;
                pasteToolStripMenuItem.Enabled = true;
            }
            
        }

        /// <summary>
        /// Same as copy, but copy_or_cut false marks a cut, so the paste moves the item instead of
        /// duplicating it.
        /// </summary>
        private void cutFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(dataGridViewFiles.SelectedRows.Count > 0)
            {
                copy_cut_folder_sou_index = int.Parse(treeViewFolders.SelectedNode.Name);
                copy_cut_file_sou_index = int.Parse(dataGridViewFiles.SelectedRows[0].Cells["fileIdx"].Value.ToString());
                copy_or_cut = false;// cut
                pasteToolStripMenuItem.Enabled = true;
            }
            else
            {
                copy_cut_folder_sou_index = int.Parse(treeViewFolders.SelectedNode.Name);
                copy_cut_file_sou_index = int.Parse(dataGridViewFiles.CurrentRow.Cells["fileIdx"].Value.ToString());
                copy_or_cut = false;// cut
                pasteToolStripMenuItem.Enabled = true;
            }
            
        }

        /// <summary>
        /// Pastes the remembered item into the folder selected in the tree. A value of -1 in either
        /// source index means nothing was copied or cut yet.
        /// </summary>
        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (copy_cut_folder_sou_index == -1 || copy_cut_file_sou_index == -1)
            {
                return;
            }

            // 1. copy to the new position
            // 2 . delete the old and construct new index file correctly
            try
            {
                int des_folder_index = int.Parse(treeViewFolders.SelectedNode.Name);
                // A copy keeps the paste item enabled, so it can be pasted again. A cut disables
                // it, because the source has already moved.
                if (copy_or_cut)//copy -- ready to paste
                {
                    if (copy_cut_folder_sou_index == des_folder_index)
                    {
                        Copy_File(des_folder_index);
                    }
                    else
                    {
                        Copy_File(des_folder_index);
                        enableFileEdit(true);
                    }
                }
                else//cut --paste
                {
                    Cut_File(des_folder_index);
                    enableFileEdit(true);
                    pasteToolStripMenuItem.Enabled = false;
                }
            }
            catch (Exception exe)
            {
                MessageBox.Show("Oops, Error happened: " + exe.Message);
            }
        }

        /// <summary>
        /// Duplicates the source item: its encrypted block is read raw, without decryption, written
        /// into free space, and a new index record is linked at the tail of the destination
        /// folder's list.
        /// </summary>
        private void Copy_File(int des_folder_index)
        {
            GlobalFunctions.StructSecureFile m_StructSecureFile_temp = new GlobalFunctions.StructSecureFile();
            if (copy_cut_folder_sou_index == des_folder_index)
            {
                m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[copy_cut_file_sou_index];
            }
            else
            {
                m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[copy_cut_file_sou_index];
            }
            //read from File
            GlobalFunctions.SEncryptedContent aEC = ReadEncryptedFileContentFromDB(
                copy_cut_file_sou_index,
                 m_StructSecureFile_temp.real_encrypted_size,
                m_StructSecureFile_temp.attach_flag,
                GlobalFunctions.db_fs_br,
                txtPassword.Text,
                m_StructSecureFile_temp.ps_hash_type,
                m_StructSecureFile_temp.encrypt_type);

            //write into suitable position

            int size = m_StructSecureFile_temp.real_encrypted_size;
            // Containers are at least 1024 bytes: a 300-byte item gets 1024 and a 5000-byte item
            // gets 5000. FindASuitableDeletedFileSpace then looks for a deleted slot that can hold
            // this size.
            int new_container_size = size < 1024 ? 1024 : size;
            int removed_des_index = FindASuitableDeletedFileSpace(new_container_size);

            long writepos = 0;
            // With no reusable slot, the block goes at the append position begin_pos. The database
            // grows first when the space left is under 1.2 times the container; for example 10000
            // - 9000 - 1.2 * 1024 = -228.8, so it grows.
            if (removed_des_index == -1)
            {
                //can not find suitable spaces.use the next continuously location. And chech the DB size is enough or not.
                if (GlobalFunctions.current_db_size - GlobalFunctions.begin_pos - 1.2 * new_container_size < 0)
                {
                    increaseDBSpace(size);
                }
                writepos = GlobalFunctions.begin_pos;

                m_StructSecureFile_temp.begin_pos = writepos;
                GlobalFunctions.begin_pos += m_StructSecureFile_temp.container_size;
            }
            else
            {
                // A reused slot gives both its data position and its container_size, and the slot
                // index itself is reused for the new record.
                writepos = GlobalFunctions.m_StructSecureFiles[removed_des_index].begin_pos;
                m_StructSecureFile_temp.begin_pos = writepos;
                m_StructSecureFile_temp.container_size = GlobalFunctions.m_StructSecureFiles[removed_des_index].container_size;
            }

            GlobalFunctions.db_fs_bw.Seek((int)writepos, System.IO.SeekOrigin.Begin);
            WriteEncryptedContent(aEC, GlobalFunctions.db_fs_bw);

            // Offset 4 of the data file holds the append position, so the updated begin_pos is
            // stored there after every write.
            GlobalFunctions.db_fs_bw.Seek(4, System.IO.SeekOrigin.Begin);
            GlobalFunctions.db_fs_bw.Write(GlobalFunctions.begin_pos);
            GlobalFunctions.db_fs_bw.Flush();


            ////writen index structure in cache memory, also need write the structure to the file index

            //same_level_pre do not known yet, just for default
            m_StructSecureFile_temp.same_level_next = -1;//don't care

            // The new item will be the tail. It carries parent_folder only when it becomes the
            // head of an empty folder.
            if (GlobalFunctions.m_StructSecureFiles[des_folder_index].first_file == -1)
            {
                m_StructSecureFile_temp.parent_folder = des_folder_index;
            }
            else
            {
                m_StructSecureFile_temp.parent_folder = -1;//don't care
            }

            //cauculate pre_next
            m_StructSecureFile_temp.same_level_pre = -1;
            // Walks from the folder's first file to the item whose next is -1. For example, the
            // list 3 -> 7 -> 12 ends at 12, which becomes the new item's predecessor; an empty
            // folder leaves -1.
            int sou_next_index = GlobalFunctions.m_StructSecureFiles[des_folder_index].first_file;
            if (sou_next_index != -1)//the des_folder is not empty,has  nex
            {
                while (GlobalFunctions.m_StructSecureFiles[sou_next_index].same_level_next != -1)//is not the end
                {
                    sou_next_index = GlobalFunctions.m_StructSecureFiles[sou_next_index].same_level_next;
                }
            }
            m_StructSecureFile_temp.same_level_pre = sou_next_index;//attch to the last file

            int index = removed_des_index;
            if (removed_des_index == -1)
            {
                // A new record goes at the end of the list; offset 4 of the index file holds the
                // record count and is updated to match.
                GlobalFunctions.m_StructSecureFiles.Add(m_StructSecureFile_temp);
                index = GlobalFunctions.m_StructSecureFiles.Count - 1;
                int newFIleCount = GlobalFunctions.m_StructSecureFiles.Count;
                GlobalFunctions.db_idx_fs_bw.Seek(4, System.IO.SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(newFIleCount);
                GlobalFunctions.db_idx_fs_bw.Flush();
            }
            else
            {
                GlobalFunctions.m_StructSecureFiles[removed_des_index] = m_StructSecureFile_temp;
            }

            //write into index file
            byte[] by1 = GlobalFunctions.StructToByteArray(m_StructSecureFile_temp);
            int index_pos = GlobalFunctions.getDbIndexFileSeekPosition(index);
            GlobalFunctions.db_idx_fs_bw.Seek(index_pos, System.IO.SeekOrigin.Begin);
            GlobalFunctions.db_idx_fs_bw.Write(by1, 0, by1.Length);
            // Runs after the new record is written so the index file keeps room for the records
            // that come next.
            CheckAndAddNewIndexSpaceInFile();


            // first_file is still the value read before the new record was added, so this tells
            // apart an empty folder, whose first_file becomes the new index, from a non-empty one,
            // whose old tail gets the new index as its next.
            if (GlobalFunctions.m_StructSecureFiles[des_folder_index].first_file == -1)
            {
                m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[des_folder_index];
                m_StructSecureFile_temp.first_file = index;
                GlobalFunctions.m_StructSecureFiles[des_folder_index] = m_StructSecureFile_temp;

                //保存更新的index
                by1 = GlobalFunctions.StructToByteArray(m_StructSecureFile_temp);
                index_pos = GlobalFunctions.getDbIndexFileSeekPosition(des_folder_index);
                GlobalFunctions.db_idx_fs_bw.Seek(index_pos, SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(by1, 0, by1.Length);
            }
            else
            {
                m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[sou_next_index];
                m_StructSecureFile_temp.same_level_next = index;
                GlobalFunctions.m_StructSecureFiles[sou_next_index] = m_StructSecureFile_temp;

                //保存更新的index
                by1 = GlobalFunctions.StructToByteArray(m_StructSecureFile_temp);
                index_pos = GlobalFunctions.getDbIndexFileSeekPosition(sou_next_index);
                GlobalFunctions.db_idx_fs_bw.Seek(index_pos, SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(by1, 0, by1.Length);
            }
            // The pasted item shows in the grid with the current time as its date.
            AddFileToTable(index, GlobalFunctions.m_StructSecureFiles[index].name,
                string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now),
                GlobalFunctions.m_StructSecureFiles[index].extension,
                GetSizeString(GlobalFunctions.m_StructSecureFiles[index].size));

            GlobalFunctions.db_idx_fs.Flush();
            GlobalFunctions.db_fs.Flush();
        }
        /// <summary>
        /// Reads one item's stored block without decrypting its content, so it can be written
        /// elsewhere unchanged. The layout is: password hash, one length byte, the stored password
        /// bytes, IV, key, then the content.
        /// </summary>
        private GlobalFunctions.SEncryptedContent ReadEncryptedFileContentFromDB(
            int file_index,
            int len, 
            int attach_flag,
            System.IO.BinaryReader souBR,
            string password,
            char ps_hash_type,
            char encrypt_type)
        {
            GlobalFunctions.SEncryptedContent aSEncryptedContent = new GlobalFunctions.SEncryptedContent();

            // Positioning is done on db_fs_bw while bytes come from souBR; the caller passes
            // db_fs_br, so the reads start at begin_pos only because both work on the same data
            // stream.
            GlobalFunctions.db_fs_bw.Seek((int)GlobalFunctions.m_StructSecureFiles[file_index].begin_pos, System.IO.SeekOrigin.Begin);

            //Hased PS
            byte[] arr = GlobalFunctions.GetHashValue(password, ps_hash_type);
            aSEncryptedContent.hashed_ps = new byte[arr.Length];
            souBR.Read(aSEncryptedContent.hashed_ps, 0, aSEncryptedContent.hashed_ps.Length);

            //PS length
            byte b = souBR.ReadByte();
            int psLen = b;
            //Encrueypted PS
            byte[] array_buffer;
            array_buffer = new byte[psLen];
            souBR.Read(array_buffer, 0, psLen);
            //PS enctyption, decryption key is same as ps of files's
            CEncryptFile.Decrypt(array_buffer, GlobalFunctions.public_key, GlobalFunctions.public_IV, GlobalFunctions.public_ps, 1);
            aSEncryptedContent.ps_len = b;
            aSEncryptedContent.encrypted_ps = array_buffer;

            // encrypt_type starts at 1, so it is shifted to a 0-based index into the IV_len and
            // Key_len tables.
            int index = encrypt_type - 1;
            //IV
            aSEncryptedContent.IV = new byte[GlobalFunctions.IV_len[index]];
            souBR.Read(aSEncryptedContent.IV, 0, GlobalFunctions.IV_len[index]);

            //key
            aSEncryptedContent.key = new byte[GlobalFunctions.Key_len[index]];
            souBR.Read(aSEncryptedContent.key, 0, GlobalFunctions.Key_len[index]);
            //ESC file content
            int content_len = len - aSEncryptedContent.IV.Length - aSEncryptedContent.key.Length - arr.Length - 1 - psLen;//1 = byte b
            if (attach_flag != 0)
                content_len += 4 * (2 + attach_flag);//positions of the encrypted blocks, one int each
            aSEncryptedContent.content = new byte[content_len];
            souBR.Read(aSEncryptedContent.content, 0, content_len);

            return aSEncryptedContent;
        }

        /// <summary>
        /// Writes a block in the same order that ReadEncryptedFileContentFromDB reads it. ps_len
        /// must come out as one byte, because the reader takes the length with ReadByte.
        /// </summary>
        private void WriteEncryptedContent(GlobalFunctions.SEncryptedContent aSEncryptedContent, BinaryWriter desBW)
        {
            desBW.Write(aSEncryptedContent.hashed_ps, 0, aSEncryptedContent.hashed_ps.Length);

            //Encrueypted PS
            desBW.Write(aSEncryptedContent.ps_len);
            desBW.Write(aSEncryptedContent.encrypted_ps, 0, aSEncryptedContent.encrypted_ps.Length);

            //IV
            desBW.Write(aSEncryptedContent.IV, 0, aSEncryptedContent.IV.Length);

            //key
            desBW.Write(aSEncryptedContent.key, 0, aSEncryptedContent.key.Length);

            //ESC file content
            desBW.Write(aSEncryptedContent.content, 0, aSEncryptedContent.content.Length);
            desBW.Flush();
        }

        /// <summary>
        /// Moves an item to another folder. The encrypted data and the slot index stay the same;
        /// only the list links change, and cutting into the same folder does nothing.
        /// </summary>
        private void Cut_File(int des_folder_index)
        {
            if (copy_cut_folder_sou_index == des_folder_index)
            {
                return;
            }

            // The record is copied before unlinking; its pre, next and parent fields are all
            // overwritten below, so the old links in this copy do not matter.
            GlobalFunctions.StructSecureFile m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[copy_cut_file_sou_index];

            //delete original file
            DeleteACutFile(copy_cut_file_sou_index);

            //copy index
            m_StructSecureFile_temp.same_level_next = -1;
            if (GlobalFunctions.m_StructSecureFiles[des_folder_index].first_file == -1)
            {
                m_StructSecureFile_temp.parent_folder = des_folder_index;
            }
            else
            {
                m_StructSecureFile_temp.parent_folder = -1;//don't care
            }

            //cauculate pre_next
            m_StructSecureFile_temp.same_level_pre = -1;
            int sou_next_index = GlobalFunctions.m_StructSecureFiles[des_folder_index].first_file;
            if (sou_next_index != -1)//the des_folder is not empty,has  nex
            {
                while (GlobalFunctions.m_StructSecureFiles[sou_next_index].same_level_next != -1)//is not the end
                {
                    sou_next_index = GlobalFunctions.m_StructSecureFiles[sou_next_index].same_level_next;
                }
            }

            m_StructSecureFile_temp.same_level_pre = sou_next_index;//attch to the last file

            //copy index
            int index = copy_cut_file_sou_index;
            // The record goes back into its own slot, so the grid row added below keeps the same
            // fileIdx.
            GlobalFunctions.m_StructSecureFiles[copy_cut_file_sou_index] = m_StructSecureFile_temp;

            //write into index file
            byte[] by1 = GlobalFunctions.StructToByteArray(m_StructSecureFile_temp);
            int index_pos = GlobalFunctions.getDbIndexFileSeekPosition(index);
            GlobalFunctions.db_idx_fs_bw.Seek(index_pos, System.IO.SeekOrigin.Begin);
            GlobalFunctions.db_idx_fs_bw.Write(by1, 0, by1.Length);

            if (GlobalFunctions.m_StructSecureFiles[des_folder_index].first_file == -1)
            {
                m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[des_folder_index];
                m_StructSecureFile_temp.first_file = index;
                GlobalFunctions.m_StructSecureFiles[des_folder_index] = m_StructSecureFile_temp;

                //保存更新的index
                by1 = GlobalFunctions.StructToByteArray(m_StructSecureFile_temp);
                index_pos = GlobalFunctions.getDbIndexFileSeekPosition(des_folder_index);
                GlobalFunctions.db_idx_fs_bw.Seek(index_pos, SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(by1, 0, by1.Length);
            }
            else
            {
                m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[sou_next_index];
                m_StructSecureFile_temp.same_level_next = index;
                GlobalFunctions.m_StructSecureFiles[sou_next_index] = m_StructSecureFile_temp;

                //保存更新的index
                by1 = GlobalFunctions.StructToByteArray(m_StructSecureFile_temp);
                index_pos = GlobalFunctions.getDbIndexFileSeekPosition(sou_next_index);
                GlobalFunctions.db_idx_fs_bw.Seek(index_pos, SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(by1, 0, by1.Length);
            }

            AddFileToTable(index, GlobalFunctions.m_StructSecureFiles[index].name,
                        string.Format("{0:yyyy-MM-dd HH:mm:ss}", System.DateTime.Now),
                        GlobalFunctions.m_StructSecureFiles[index].extension,
                        GetSizeString(GlobalFunctions.m_StructSecureFiles[index].size));

            GlobalFunctions.db_idx_fs.Flush();
            GlobalFunctions.db_fs.Flush();

        }

        /// <summary>
        /// Unlinks an item from its folder's list like deleteAFile, but does not mark it deleted,
        /// record it for reuse or touch the grid, because the same slot is linked into another
        /// folder right after.
        /// </summary>
        private void DeleteACutFile(int selected_index)
        {
            //read index_StructSecureFile
            GlobalFunctions.StructSecureFile m_StructSecureFile_temp;
            //对象pre next和parent
            if (GlobalFunctions.m_StructSecureFiles[selected_index].same_level_pre != -1)
            {
                //update its pre's object's next index

                m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[selected_index].same_level_pre];
                m_StructSecureFile_temp.same_level_next = GlobalFunctions.m_StructSecureFiles[selected_index].same_level_next;
                GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[selected_index].same_level_pre] = m_StructSecureFile_temp;

                //保存更新的index
                byte[] by2file = GlobalFunctions.StructToByteArray(m_StructSecureFile_temp);
                int idx_pos = GlobalFunctions.getDbIndexFileSeekPosition(GlobalFunctions.m_StructSecureFiles[selected_index].same_level_pre);
                GlobalFunctions.db_idx_fs_bw.Seek(idx_pos, SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(by2file, 0, by2file.Length);
                GlobalFunctions.db_idx_fs_bw.Flush();
                GlobalFunctions.db_idx_fs.Flush();
            }

            if (GlobalFunctions.m_StructSecureFiles[selected_index].same_level_next != -1)
            {
                //update its next's object's pre index
                m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[selected_index].same_level_next];
                m_StructSecureFile_temp.same_level_pre = GlobalFunctions.m_StructSecureFiles[selected_index].same_level_pre;
                if (GlobalFunctions.m_StructSecureFiles[selected_index].parent_folder != -1)
                {
                    m_StructSecureFile_temp.parent_folder = GlobalFunctions.m_StructSecureFiles[selected_index].parent_folder;
                }
                GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[selected_index].same_level_next] = m_StructSecureFile_temp;

                //保存更新的index
                byte[] by2file = GlobalFunctions.StructToByteArray(m_StructSecureFile_temp);
                int idx_pos = GlobalFunctions.getDbIndexFileSeekPosition(GlobalFunctions.m_StructSecureFiles[selected_index].same_level_next);
                GlobalFunctions.db_idx_fs_bw.Seek(idx_pos, SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(by2file, 0, by2file.Length);
                GlobalFunctions.db_idx_fs_bw.Flush();
                GlobalFunctions.db_idx_fs.Flush();
            }

            if (GlobalFunctions.m_StructSecureFiles[selected_index].parent_folder != -1)
            {
                //update its parent's first_index
                m_StructSecureFile_temp = GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[selected_index].parent_folder];
                m_StructSecureFile_temp.first_file = GlobalFunctions.m_StructSecureFiles[selected_index].same_level_next;
                GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[selected_index].parent_folder] = m_StructSecureFile_temp;

                //保存更新的index
                byte[] by2file = GlobalFunctions.StructToByteArray(m_StructSecureFile_temp);
                int idx_pos = GlobalFunctions.getDbIndexFileSeekPosition(GlobalFunctions.m_StructSecureFiles[selected_index].parent_folder);
                GlobalFunctions.db_idx_fs_bw.Seek(idx_pos, SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(by2file, 0, by2file.Length);
                GlobalFunctions.db_idx_fs_bw.Flush();
                GlobalFunctions.db_idx_fs.Flush();
            }
        }

        /// <summary>
        /// Shows an image from decrypted bytes. msImg is kept as a field and disposed only when the
        /// next image replaces it, because Image.FromStream needs its stream open for as long as
        /// the image is used.
        /// </summary>
        private void displayImage(byte[] imageContent, string fileExtension)
        {

            if (msImg != null)
            {
                msImg.Dispose();
            }
            msImg = new System.IO.MemoryStream(imageContent);

            if (FullImg != null)
            {
                FullImg.Dispose();
                FullImg = null;
            }

            FullImg = Image.FromStream(msImg);
            // rateXY is the larger of the width and height ratios, with 1.0 as the lowest value,
            // so images are shrunk to fit but never enlarged. For example, 1600x900 in an 800x600
            // box gives 2.0 and 1.5, so 2.0, and the image is drawn at 800x450.
            double hrate = (FullImg.Width * 1.0) / pictureBoxPreview.Width;
            double vrate = (FullImg.Height * 1.0) / pictureBoxPreview.Height;
            rateXY = hrate > vrate ? hrate : vrate;
            if (rateXY < 1.0)
            {
                rateXY = 1.0;
            }
            // Leaves text edit mode and hides the editor and PDF view, so only the picture box
            // shows.
            isTextEditMode = false;

            textBoxEdit.Visible = false;
            toolStripButtonSaveText.Enabled = false;
            toolStripButtonCancel.Enabled = false;
            hideImageScreen(false);
            ClosePDF();
            pictureBoxPreview.Invalidate();
        }

        /// <summary>
        /// Same as the byte-array version, but loads from a path and remembers it in
        /// latestFileName; Image.FromFile keeps the file locked until FullImg is disposed.
        /// </summary>
        private void displayImage(string FullFileName, string fileExtension)
        {
            latestFileName = FullFileName;
            if (FullImg != null)
            {
                FullImg.Dispose();
                FullImg = null;
            }

            FullImg = Image.FromFile(FullFileName);
            double hrate = (FullImg.Width * 1.0) / pictureBoxPreview.Width;
            double vrate = (FullImg.Height * 1.0) / pictureBoxPreview.Height;
            rateXY = hrate > vrate ? hrate : vrate;
            if (rateXY < 1.0)
            {
                rateXY = 1.0;
            }
            isTextEditMode = false;

            textBoxEdit.Visible = false;
            toolStripButtonSaveText.Enabled = false;
            toolStripButtonCancel.Enabled = false;
            hideImageScreen(false);
            ClosePDF();
            pictureBoxPreview.Invalidate();
        }

        /// <summary>
        /// Matches only the exact lowercase extensions without a dot, so "JPG" or "jpeg" return
        /// false.
        /// </summary>
        private bool isImageFile(string fileExt)
        {
            bool isOk = false;
            if (fileExt == "jpg" || fileExt == "png" || fileExt == "gif" || fileExt == "tif")
            {
                isOk = true;
            }
            return isOk;
        }

        /// <summary>
        /// Paints the background with imageBack, then draws the scaled image centred. For example,
        /// an 800x450 drawing in an 800x600 box starts at (0, 75).
        /// </summary>
        private void previewImage(Graphics g)
        {
            int view_width = (int)(FullImg.Width / rateXY);
            int view_height = (int)(FullImg.Height / rateXY);

            int start_h_pos = (pictureBoxPreview.Width - view_width) / 2;
            int start_v_pos = (pictureBoxPreview.Height - view_height) / 2;
            g.FillRectangle(imageBack, pictureBoxPreview.ClientRectangle);

            g.DrawImage(FullImg, new Rectangle(start_h_pos, start_v_pos, view_width, view_height),
                        new Rectangle(0, 0, FullImg.Width, FullImg.Height), GraphicsUnit.Pixel);

        }

        /// <summary>
        /// Painting is skipped while the box is hidden or no image is loaded, since previewImage
        /// reads FullImg.
        /// </summary>
        private void pictureBoxPreview_Paint(object sender, PaintEventArgs e)
        {
            if (pictureBoxPreview.Visible && FullImg != null)
            {
                previewImage(e.Graphics);
            }
        }

        /// <summary>
        /// Passing true hides the picture box and both zoom buttons; false shows them.
        /// </summary>
        private void hideImageScreen(bool yes)
        {
            pictureBoxPreview.Visible = !yes;
            btnZoomIn.Visible = !yes;
            btnZoomOut.Visible = !yes;
        }

        /// <summary>
        /// Recomputes the fit ratio for the new box size and resets zoomRate to it, so a resize
        /// drops any zoom level.
        /// </summary>
        private void pictureBoxPreview_Resize(object sender, EventArgs e)
        {
            if (FullImg != null)
            {
                double hrate = (FullImg.Width * 1.0) / pictureBoxPreview.Width;
                double vrate = (FullImg.Height * 1.0) / pictureBoxPreview.Height;
                rateXY = vrate > hrate ? vrate : hrate;
                if (rateXY < 1.0)
                {
                    rateXY = 1.0;
                }
                zoomRate = rateXY;
                pictureBoxPreview.Invalidate();
            }

        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {

            // The flag makes FormClosing ask for confirmation instead of just hiding the window.
            CloseFromExitButton = true;
            this.Close();
        }

        /// <summary>
        /// Restores the window from the tray icon, reversing the Hide done when it was minimized.
        /// </summary>
        private void notifyIcon2_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.Show();
            WindowState = System.Windows.Forms.FormWindowState.Normal;
        }

        private void FrmSecureFiles_Resize(object sender, EventArgs e)
        {
            // Minimizing hides the window, so it stays reachable only from the tray.
            if (System.Windows.Forms.FormWindowState.Minimized == WindowState)
            {
                Hide();
            }
        }


        /// <summary>
        /// Only a close started from the Exit menu, and then confirmed, or a Windows shutdown
        /// really closes the form. Any other close, such as the title bar button, is cancelled and
        /// the window is hidden.
        /// </summary>
        private void FrmSecureFiles_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (CloseFromExitButton == true)//Force Exit Button
            {
                if (MessageBox.Show(this, "Are you really want to exit this program<Yes/No>", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                    // Resetting the flag after No makes a later title-bar close hide the window
                    // again instead of asking.
                    CloseFromExitButton = false;
                }
            }
            else if (e.CloseReason != CloseReason.WindowsShutDown)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>
        /// Same as the tray icon double-click: shows the hidden window in normal size.
        /// </summary>
        private void openFromTrayToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Show();
            WindowState = System.Windows.Forms.FormWindowState.Normal;
        }
    }
}
