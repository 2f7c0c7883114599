/*
 * Lets the form show PDFs, edit and store encrypted text records, save and open JPEG images,
 * rename, export and re-password stored files, zoom the preview, open help dialogs and import a
 * folder's files. Text from textBoxEdit is UTF-8 encoded, encrypted with CEncryptFile.Encrypt and
 * written through GlobalFunctions.db_fs_bw into a container in the data file. Each file's
 * StructSecureFile entry is serialized with StructToByteArray and written through db_idx_fs_bw at
 * getDbIndexFileSeekPosition. GlobalFunctions.m_StructSecureFiles is the in-memory copy of that
 * index and is updated together with the index file; entries link into folders through
 * parent_folder, first_file, same_level_pre and same_level_next. The fields isTextEditMode and
 * editing_text_file_index choose between saving an existing record and creating a new one, and a
 * grid row keyed "-1" stands for a new text file until CreateNewTextFileInDB gives it a real
 * index.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using AxAcroPDFLib;
using System.Drawing;
using System.Text;
using System.Data;
using System.Drawing.Imaging;

namespace SecurePrivacy
{
    public partial class FrmSecureFiles : Form
    {
        /// <summary>
        /// Initial PDF viewer
        /// </summary>
        private void InitialPDFViewer()
        {
            // The viewer is built only when ReadPDF finds it null. BeginInit/EndInit bracket its
            // property setup, and SuspendLayout/ResumeLayout keep the form from laying itself out
            // again while the control is added.
            this.axAcroPDF1 = new AxAcroPDFLib.AxAcroPDF();
            ((System.ComponentModel.ISupportInitialize)(this.axAcroPDF1)).BeginInit();
            this.SuspendLayout();

            // 
            // axAcroPDF1
            // 
            this.axAcroPDF1.Enabled = true;
            this.axAcroPDF1.Location = new System.Drawing.Point(0, 0);
            this.axAcroPDF1.Name = "axAcroPDF1";
            // The viewer fills splitContainer2.Panel2; later panel size changes are handled by
            // splitContainer2_Panel2_Resize.
            this.axAcroPDF1.Size = new System.Drawing.Size(splitContainer2.Panel2.ClientSize.Width, splitContainer2.Panel2.ClientSize.Height);
            this.axAcroPDF1.TabIndex = 2;
            // The viewer uses the same contextMenuStripEdit as the editor.
            this.axAcroPDF1.ContextMenuStrip = contextMenuStripEdit;
            this.splitContainer2.Panel2.Controls.Add(this.axAcroPDF1);
            ((System.ComponentModel.ISupportInitialize)(this.axAcroPDF1)).EndInit();
            this.ResumeLayout(false);
            // The viewer starts hidden, and ReadPDF makes it visible after loading a file.
            this.axAcroPDF1.Visible = false;            
        }

        /// <summary>
        /// Read PDF file from decrypted byte[] by saving it into a file to read
        /// </summary>
        /// <param name="decryptedContent">decrypted content</param>
        private void ReadPDF(string pdfFileName,byte[] decryptedContent)
        {
            // The decrypted bytes go to a file because the viewer's LoadFile takes a path, and
            // that path is kept in latestFileName.
            string tmp_fn = SaveDecriptedContentToFile(pdfFileName, decryptedContent);
            latestFileName = tmp_fn;
            // The viewer is created lazily, so this check must come before any call on axAcroPDF1.
            if (null == axAcroPDF1)
            {
                InitialPDFViewer();
            }
            axAcroPDF1.LoadFile(tmp_fn);
            axAcroPDF1.Show();
            axAcroPDF1.Visible = true;
            // Showing a PDF hides the text editor and disables Save and Cancel. Clearing
            // isTextEditMode below keeps later text changes from enabling them again.
            textBoxEdit.Visible = false;
            toolStripButtonSaveText.Enabled = false;
            toolStripButtonCancel.Enabled = false;

            hideImageScreen(true);
            isTextEditMode = false;
        }

        /// <summary>
        /// Read PDF file which is not one encrypted.
        /// </summary>
        /// <param name="fullName">full name of the PDF file</param>
        private void ReadPDF(string fullName)
        {
            // This follows the same steps as the decrypted overload, but the viewer loads the file
            // from its own path with no temporary copy.
            latestFileName = fullName;
            if (null == axAcroPDF1)
            {
                InitialPDFViewer();
            }
            axAcroPDF1.LoadFile(fullName);
            axAcroPDF1.Show();
            axAcroPDF1.Visible = true;
            textBoxEdit.Visible = false;
            toolStripButtonSaveText.Enabled = false;
            toolStripButtonCancel.Enabled = false;

            isTextEditMode = false;
            hideImageScreen(true);
        }

        //PDF viewer resizes as splitContainer2 changes.
        private void splitContainer2_Panel2_Resize(object sender, EventArgs e)
        {
            // Only a created and visible viewer is resized. The null check is needed because the
            // viewer exists only after the first PDF is read.
            if (null != axAcroPDF1 && axAcroPDF1.Visible)
            {
                axAcroPDF1.Size = new System.Drawing.Size(splitContainer2.Panel2.ClientSize.Width, splitContainer2.Panel2.ClientSize.Height);
            }
        }
        /// <summary>
        /// save changes of edited txt file and save it into DB. 
        /// If it is a new created text, create a new text file and save it into DB.
        /// At present, it doesn't support create attachment to this text file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripButtonSaveText_Click(object sender, EventArgs e)
        {
            // Save acts only in text edit mode. editing_text_file_index is -1 for an unsaved new
            // file, as set by toolStripMenuItemAddNewTxt_Click, and otherwise the entry index of
            // the open file.
            if (isTextEditMode)
            {
                if (editing_text_file_index >= 0)
                {
                    // An entry flagged deleted is refused, for example the old slot left behind
                    // when an earlier save moved the record.
                    if (GlobalFunctions.m_StructSecureFiles[editing_text_file_index].deleted)
                    {
                        MessageBox.Show("Sorry, this file already deleted and can not be saved now.");
                        return;
                    }

                    // The existing-file path leaves isTextEditMode set, so editing can go on.
                    // SaveEditedTextBackToDB updates editing_text_file_index if the record moved.
                    SaveEditedTextBackToDB(editing_text_file_index);

                    this.toolStripButtonSaveText.Enabled = false;
                    this.toolStripButtonCancel.Enabled = false;
                }
                else
                {
                    // After creation the editor leaves text mode, so further typing no longer
                    // enables Save.
                    CreateNewTextFileInDB();
                    this.toolStripButtonSaveText.Enabled = false;
                    this.toolStripButtonCancel.Enabled = false;
                    isTextEditMode = false;
                }
            }
        }

        /// <summary>
        /// save changes of edited text back to DB
        /// </summary>
        /// <param name="edited_file_index">Index of this edited(modified) file in current folder</param>
        private void SaveEditedTextBackToDB(int edited_file_index)
        {
            // The entry is read into a local copy, changed, and then assigned back into
            // m_StructSecureFiles and written to the index file; changes to the copy alone have no
            // effect.
            GlobalFunctions.StructSecureFile tmp_StructSecureFile = GlobalFunctions.m_StructSecureFiles[edited_file_index];

            // No attachments are written, so the attach flag stays 0 and hashedLenthsArray holds
            // one zero length.
            int tmp_attach_flag = 0;

            char tmp_encrypt_type = tmp_StructSecureFile.encrypt_type;
            // m_SDecryptedContent must already hold this file's password, key, IV, password hash
            // and encrypted password when Save is pressed, because the record is re-encrypted with
            // them. The password is also copied into txtPassword.
            GlobalFunctions.CurrentPassword = m_SDecryptedContent.password;
            txtPassword.Text = GlobalFunctions.CurrentPassword;

            byte[] encryptedContent = null;
            int[] hashedLenthsArray = new int[] { 0 };

            byte[] tmp_content = System.Text.Encoding.UTF8.GetBytes(textBoxEdit.Text);

            List<Byte[]> tmp_all_encrypted = new List<byte[]>();
            int tmp_w_f_len = 0;
            // The encrypt_type already stored in the entry is reused, so the record keeps the same
            // cipher type.
            encryptedContent = CEncryptFile.Encrypt(tmp_content, m_SDecryptedContent.key, m_SDecryptedContent.IV, GlobalFunctions.CurrentPassword, tmp_encrypt_type);
            if (null == encryptedContent)
            {
                MessageBox.Show("Encrypted w failed. Please contact developer");
                return;
            }
            tmp_w_f_len = encryptedContent.Length;
            tmp_all_encrypted.Add(encryptedContent);

            // The total record length is the IV, key and password hash lengths, one extra byte,
            // the encrypted password length and the encrypted text. For example, 16 + 32 + 32 + 1
            // + 48 + 600 gives 729.
            int real_encrypted_size = m_SDecryptedContent.IV.Length + m_SDecryptedContent.key.Length + m_SDecryptedContent.hashed_ps.Length + 1 + m_SDecryptedContent.encrypted_ps.Length + tmp_w_f_len;
            tmp_StructSecureFile.real_encrypted_size = real_encrypted_size;
            // size holds the character count of the text, while real_encrypted_size holds the
            // stored byte count.
            tmp_StructSecureFile.size = textBoxEdit.Text.Length;
            tmp_StructSecureFile.modified_date = DateTime.Now;

            int file_index = 0;
            // If the new record still fits in its current container, only the encrypted text is
            // overwritten in place and the entry index stays the same.
            if (tmp_StructSecureFile.container_size >= real_encrypted_size)
            {
                // The seek skips the unchanged prefix (IV, key, password hash, the one byte and
                // the encrypted password), so only the text part is rewritten. The prefix lengths
                // come from m_SDecryptedContent, so they must match what is stored for this
                // record.
                GlobalFunctions.db_fs_bw.Seek((int)(tmp_StructSecureFile.begin_pos + m_SDecryptedContent.IV.Length + m_SDecryptedContent.key.Length + m_SDecryptedContent.hashed_ps.Length + 1 + m_SDecryptedContent.encrypted_ps.Length), System.IO.SeekOrigin.Begin);
                GlobalFunctions.db_fs_bw.Write(encryptedContent, 0, encryptedContent.Length);

                GlobalFunctions.db_fs_bw.Flush();
                // The updated entry goes both into the list and into its slot in the index file,
                // so the two stay in step.
                byte[] tmp_idx_content = GlobalFunctions.StructToByteArray(tmp_StructSecureFile);

                GlobalFunctions.m_StructSecureFiles[edited_file_index] = tmp_StructSecureFile;

                int dbIndexSeekPosition = GlobalFunctions.getDbIndexFileSeekPosition(edited_file_index);
                GlobalFunctions.db_idx_fs_bw.Seek(dbIndexSeekPosition, System.IO.SeekOrigin.Begin);

                GlobalFunctions.db_idx_fs_bw.Write(tmp_idx_content, 0, tmp_idx_content.Length);
                GlobalFunctions.db_idx_fs_bw.Flush();

                file_index = edited_file_index;
            }
            else
            {
                //delete it and then to open a new DB file contiansing this orce and write it
                int tmp_real_container_size = real_encrypted_size < 1024 ? 1024 : real_encrypted_size;
                // Otherwise the record moves. The container needed is at least 1024 bytes: 729
                // rounds up to 1024, while 1500 stays 1500. A deleted entry with room is looked up
                // first, and -1 means none was found.
                int deleted_file_index = FindASuitableDeletedFileSpace(tmp_real_container_size);
                Int64 tmp_fs_seek = 0;
                if (deleted_file_index == -1)//have no suitable deleted file space
                {
                    // Appending needs 1.2 times the container beyond begin_pos, the next free
                    // offset. With 1024 that is 1228.8 bytes, and if current_db_size minus
                    // begin_pos is smaller, the data file is grown first.
                    if ((GlobalFunctions.current_db_size - GlobalFunctions.begin_pos - 1.2 * tmp_real_container_size) < 0)//if need add more spcae
                    {
                        increaseDBSpace(real_encrypted_size);
                    }
                    tmp_fs_seek = GlobalFunctions.begin_pos;
                    // The new container gets 20% headroom, (int)(1.2 * 1024) = 1228, so a slightly
                    // larger text can later be saved in place. begin_pos then advances past the
                    // container.
                    tmp_StructSecureFile.container_size = (int)(1.2 * tmp_real_container_size); //add suitable space in next time key update
                    tmp_StructSecureFile.begin_pos = tmp_fs_seek;
                    GlobalFunctions.begin_pos += tmp_StructSecureFile.container_size;
                    // Offset 4 of the data file holds begin_pos, and it is rewritten here so the
                    // stored header matches the in-memory value.
                    GlobalFunctions.db_fs_bw.Seek(4, System.IO.SeekOrigin.Begin);
                    GlobalFunctions.db_fs_bw.Write(GlobalFunctions.begin_pos);
                    GlobalFunctions.db_fs_bw.Flush();
                }
                else//have enough space in a deleted file
                {
                    // A reused deleted slot supplies its own begin_pos and container_size.
                    tmp_fs_seek = GlobalFunctions.m_StructSecureFiles[deleted_file_index].begin_pos;
                    tmp_StructSecureFile.container_size = GlobalFunctions.m_StructSecureFiles[deleted_file_index].container_size;
                    tmp_StructSecureFile.begin_pos = tmp_fs_seek;
                }

                // The full record is written at the new position, because the prefix has to move
                // too. It reuses the IV, key, password hash and encrypted password from
                // m_SDecryptedContent.
                GlobalFunctions.db_fs_bw.Seek((int)tmp_fs_seek, System.IO.SeekOrigin.Begin);

                WriteEncryptedContent(tmp_all_encrypted, hashedLenthsArray, tmp_attach_flag,
                m_SDecryptedContent.IV, m_SDecryptedContent.key, m_SDecryptedContent.hashed_ps, m_SDecryptedContent.encrypted_ps,
                GlobalFunctions.db_fs_bw);
                file_index = deleted_file_index;
                byte[] tmp_idx_content = null;
                int dbIndexSeekPosition = 0;
                // A brand-new entry is appended to the list, and the entry count at offset 4 of
                // the index file is updated. A reused slot keeps its index and overwrites the
                // deleted entry in memory.
                if (deleted_file_index == -1)
                {
                    GlobalFunctions.m_StructSecureFiles.Add(tmp_StructSecureFile);
                    file_index = GlobalFunctions.m_StructSecureFiles.Count - 1;
                    int db_idx_t = GlobalFunctions.m_StructSecureFiles.Count;
                    GlobalFunctions.db_idx_fs_bw.Seek(4, System.IO.SeekOrigin.Begin);
                    GlobalFunctions.db_idx_fs_bw.Write(db_idx_t);
                    GlobalFunctions.db_idx_fs_bw.Flush();
                }
                else
                {
                    GlobalFunctions.m_StructSecureFiles[deleted_file_index] = tmp_StructSecureFile;
                }

                    // The moved entry copied the old entry's links, so each neighbour must now
                    // point at file_index: the previous sibling's same_level_next, the next
                    // sibling's same_level_pre and, when parent_folder is set, the folder's
                    // first_file. CreateNewTextFileInDB sets parent_folder only for a folder's
                    // first file, which is why that case rewrites first_file.
                    if (GlobalFunctions.m_StructSecureFiles[edited_file_index].same_level_pre != -1)
                    {
                        GlobalFunctions.StructSecureFile tmp_a_file = GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[edited_file_index].same_level_pre];
                        tmp_a_file.same_level_next = file_index;
                        GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[edited_file_index].same_level_pre] = tmp_a_file;

                        tmp_idx_content = GlobalFunctions.StructToByteArray(tmp_a_file);
                        dbIndexSeekPosition = GlobalFunctions.getDbIndexFileSeekPosition(GlobalFunctions.m_StructSecureFiles[edited_file_index].same_level_pre);
                        GlobalFunctions.db_idx_fs_bw.Seek(dbIndexSeekPosition, System.IO.SeekOrigin.Begin);

                        GlobalFunctions.db_idx_fs_bw.Write(tmp_idx_content, 0, tmp_idx_content.Length);
                    }

                    if (GlobalFunctions.m_StructSecureFiles[edited_file_index].same_level_next != -1)
                    {
                        GlobalFunctions.StructSecureFile tmp_a_file = GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[edited_file_index].same_level_next];
                        tmp_a_file.same_level_pre = file_index;


                        GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[edited_file_index].same_level_next] = tmp_a_file;

                        tmp_idx_content = GlobalFunctions.StructToByteArray(tmp_a_file);
                        dbIndexSeekPosition = GlobalFunctions.getDbIndexFileSeekPosition(GlobalFunctions.m_StructSecureFiles[edited_file_index].same_level_next);
                        GlobalFunctions.db_idx_fs_bw.Seek(dbIndexSeekPosition, System.IO.SeekOrigin.Begin);
                        GlobalFunctions.db_idx_fs_bw.Write(tmp_idx_content, 0, tmp_idx_content.Length);
                    }

                    if (GlobalFunctions.m_StructSecureFiles[edited_file_index].parent_folder != -1)
                    {
                        GlobalFunctions.StructSecureFile tmp_a_file = GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[edited_file_index].parent_folder];
                        tmp_a_file.first_file = file_index;

                        GlobalFunctions.m_StructSecureFiles[GlobalFunctions.m_StructSecureFiles[edited_file_index].parent_folder] = tmp_a_file;

                        tmp_idx_content = GlobalFunctions.StructToByteArray(tmp_a_file);
                        dbIndexSeekPosition = GlobalFunctions.getDbIndexFileSeekPosition(GlobalFunctions.m_StructSecureFiles[edited_file_index].parent_folder);
                        GlobalFunctions.db_idx_fs_bw.Seek(dbIndexSeekPosition, System.IO.SeekOrigin.Begin);
                        GlobalFunctions.db_idx_fs_bw.Write(tmp_idx_content, 0, tmp_idx_content.Length);
                    }

                    // The neighbour writes are flushed before CheckAndAddNewIndexSpaceInFile runs
                    // and before the new entry's own record is written at its index slot.
                    GlobalFunctions.db_idx_fs_bw.Flush();
                    CheckAndAddNewIndexSpaceInFile();
                tmp_idx_content = GlobalFunctions.StructToByteArray(tmp_StructSecureFile);
                dbIndexSeekPosition = GlobalFunctions.getDbIndexFileSeekPosition(file_index);
                GlobalFunctions.db_idx_fs_bw.Seek(dbIndexSeekPosition, System.IO.SeekOrigin.Begin);

                GlobalFunctions.db_idx_fs_bw.Write(tmp_idx_content, 0, tmp_idx_content.Length);

                // set the old as deleted in DB
                tmp_StructSecureFile = GlobalFunctions.m_StructSecureFiles[edited_file_index];
                // The old entry is flagged deleted only after the new copy is written. The flag
                // goes into both the list and the index file, and the old index is stored in
                // SecureFileStructDeletedIndexs at position ActualDeletedFiles, which then
                // advances.
                tmp_StructSecureFile.deleted = true;
                GlobalFunctions.m_StructSecureFiles[edited_file_index] = tmp_StructSecureFile;

                tmp_idx_content = GlobalFunctions.StructToByteArray(tmp_StructSecureFile);
                dbIndexSeekPosition = GlobalFunctions.getDbIndexFileSeekPosition(edited_file_index);
                GlobalFunctions.db_idx_fs_bw.Seek(dbIndexSeekPosition, System.IO.SeekOrigin.Begin);

                GlobalFunctions.db_idx_fs_bw.Write(tmp_idx_content, 0, tmp_idx_content.Length);
                GlobalFunctions.db_idx_fs_bw.Flush();
                SecureFileStructDeletedIndexs[ActualDeletedFiles++] = edited_file_index;
            }

            // Grid rows are keyed by the entry index as a string. If the index did not change, the
            // row's date and size are refreshed; if the record moved, the old row is replaced by
            // one for the new index and the selection is cleared.
            DataRow dr = secureDt.Rows.Find(edited_file_index.ToString());
            if (null != dr)
            {
                if (file_index == edited_file_index)
                {
                    dr["DateModified"] = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                    dr["Size"] = GetSizeString(GlobalFunctions.m_StructSecureFiles[file_index].size);
                    dr.AcceptChanges();
                }
                else
                {
                    dr.Delete();
                    secureDt.AcceptChanges();
                    AddFileToTable(file_index, GlobalFunctions.m_StructSecureFiles[file_index].name, String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now), GlobalFunctions.m_StructSecureFiles[file_index].extension, GetSizeString(GlobalFunctions.m_StructSecureFiles[file_index].size));
                    dr = secureDt.Rows.Find(file_index.ToString());
                    dataGridViewFiles.ClearSelection();
                }
            }
            // Both underlying streams are flushed after the writers. editing_text_file_index then
            // points at the possibly new index, so the next save targets the moved record.
            GlobalFunctions.db_idx_fs.Flush();
            GlobalFunctions.db_fs.Flush();
            editing_text_file_index = file_index;
        }

        /// <summary>
        /// To create a new text file and save it into DB
        /// </summary>
        private void CreateNewTextFileInDB()
        {
            // New text files never carry attachments, so the flag is 0.
            int tmp_attach_flag = 0;

            //encrypt type
            char tmp_encrypt_type = GlobalFunctions.getRandomValue(3);
            // Each new file gets a random cipher type and password hash type, and both are stored
            // in its entry. The cipher type is used minus one as an index into IV_len and Key_len,
            // so it is treated as 1-based.
            char tmp_ps_hash_type = GlobalFunctions.getRandomValue(5);
            txtPassword.Text = GlobalFunctions.CurrentPassword;
            // The password hash is computed from txtPassword after it is set to CurrentPassword,
            // so both refer to the same password.
            byte[] hashed_ps = GlobalFunctions.GetHashValue(txtPassword.Text, tmp_ps_hash_type);

            // The grid row keyed "-1" is the placeholder added by
            // toolStripMenuItemAddNewTxt_Click. It supplies the file name, which may have been
            // renamed in the grid, and without it nothing is saved.
            DataRow dr = secureDt.Rows.Find("-1");
            if (null == dr)
            {
                return;
            }
            string tmp_file_name = dr["FileName"].ToString();
            string tmp_file_extension = "txt";

            int size = textBoxEdit.Text.Length;
            // Empty text is replaced by 128 spaces in both the editor and size, so the record is
            // never created empty.
            if (size == 0)
            {
                textBoxEdit.Text = new string(' ', 128);
                size = 128;
            }
            // A fresh random IV and key are made for this file, sized by IV_len and Key_len for
            // its cipher type.
            byte[] reset_IV = CEncryptFile.GenerateRandomBytes(GlobalFunctions.IV_len[tmp_encrypt_type - 1]);
            byte[] reset_key = CEncryptFile.GenerateRandomBytes(GlobalFunctions.Key_len[tmp_encrypt_type - 1]);

            byte[] tmp_data = new byte[size];
            byte[] encryptedContent = null;
            int[] hashedLenthsArray = new int[] { 0 };

            tmp_data = System.Text.Encoding.UTF8.GetBytes(textBoxEdit.Text);

            List<Byte[]> tmp_all_encrypted = new List<byte[]>();
            int tmp_w_f_len = 0;
            string tmp_attachment = "";
            hashedLenthsArray = new int[] { 0 };
            encryptedContent = CEncryptFile.Encrypt(tmp_data, reset_key, reset_IV, GlobalFunctions.CurrentPassword, tmp_encrypt_type);
            if (null == encryptedContent)
            {
                MessageBox.Show("Encrypted w t failed. Please contact developer");
                return;
            }
            tmp_w_f_len = encryptedContent.Length;
            tmp_all_encrypted.Add(encryptedContent);

            // The password itself is stored encrypted with GlobalFunctions.public_key, public_IV
            // and public_ps under cipher type 1, apart from the file's own key.
            byte[] tmp_ps = System.Text.Encoding.UTF8.GetBytes(GlobalFunctions.CurrentPassword);
            byte[] encryptedPs = CEncryptFile.Encrypt(tmp_ps, GlobalFunctions.public_key, GlobalFunctions.public_IV, GlobalFunctions.public_ps, 1);
            // This is the same record length sum as in SaveEditedTextBackToDB: IV, key, password
            // hash, one byte, encrypted password and encrypted text.
            int real_encrypted_size =
                reset_IV.Length
                + reset_key.Length
                + hashed_ps.Length
                + 1
                + encryptedPs.Length
                + tmp_w_f_len;

            // Container sizing matches the edit path: at least 1024 bytes, with a deleted slot
            // preferred over appending.
            int tmp_real_container_size = real_encrypted_size < 1024 ? 1024 : real_encrypted_size;
            int deleted_file_index = FindASuitableDeletedFileSpace(tmp_real_container_size);
            Int64 tmp_fs_seek = 0;
            GlobalFunctions.StructSecureFile tmpStructSecureFile;
            if (deleted_file_index == -1)//have no suitable deleted file space                
            {
                // The data file is grown when less than 1.2 times the container is left after
                // begin_pos.
                if ((GlobalFunctions.current_db_size - GlobalFunctions.begin_pos - 1.2 * tmp_real_container_size) < 0)//if need add more spcae
                {
                    increaseDBSpace(tmp_real_container_size);
                }
                tmp_fs_seek = GlobalFunctions.begin_pos;
                // This is a fresh entry with no links. The encrypted type and hash type arguments
                // are overwritten below with the random choices.
                tmpStructSecureFile = new GlobalFunctions.StructSecureFile(
                    tmp_file_name, //name
                    0,   //size
                    tmp_fs_seek,   //begin position in DB
                    0,   //Container size
                    0,   //real size
                    -1,  //parent folder position in the index
                    -1,  //sub folder position in the index
                    -1,  //first file in current folder
                    "",  //Access permission
                    0,
                    '\u0001', //encrypted type
                    '\u0001', //password hashed type
                    "");

                // The container reserves 20% more than needed, so 1024 becomes 1228, and begin_pos
                // moves past it.
                tmpStructSecureFile.container_size = (int)(1.2 * tmp_real_container_size); //add suitable space in next time key update
                tmpStructSecureFile.begin_pos = tmp_fs_seek;
                GlobalFunctions.begin_pos += tmpStructSecureFile.container_size;
            }
            else//have enough space in a deleted file
            {

                // A reused slot keeps its index, begin_pos and container_size. Here only the name
                // and deleted flag change, and the remaining fields are set below.
                tmp_fs_seek = GlobalFunctions.m_StructSecureFiles[deleted_file_index].begin_pos;
                tmpStructSecureFile = GlobalFunctions.m_StructSecureFiles[deleted_file_index];
                tmpStructSecureFile.begin_pos = tmp_fs_seek;
                tmpStructSecureFile.name = tmp_file_name;
                tmpStructSecureFile.deleted = false;
            }

            tmpStructSecureFile.extension = tmp_file_extension; ;
            tmpStructSecureFile.attach_flag = tmp_attach_flag;
            tmpStructSecureFile.encrypt_type = tmp_encrypt_type;
            tmpStructSecureFile.ps_hash_type = tmp_ps_hash_type;
            tmpStructSecureFile.attachment = tmp_attachment;


            // The whole record is written starting at the container start.
            GlobalFunctions.db_fs_bw.Seek((int)tmp_fs_seek, System.IO.SeekOrigin.Begin);

            WriteEncryptedContent(tmp_all_encrypted, hashedLenthsArray, tmp_attach_flag,
            reset_IV, reset_key, hashed_ps, encryptedPs,
            GlobalFunctions.db_fs_bw);

            // size is the character count of the text, which is 128 for an empty file.
            tmpStructSecureFile.size = size;

            // The begin_pos header at offset 4 is written on both paths; on the reuse path its
            // value is unchanged.
            GlobalFunctions.db_fs_bw.Seek(4, System.IO.SeekOrigin.Begin);
            GlobalFunctions.db_fs_bw.Write(GlobalFunctions.begin_pos);
            GlobalFunctions.db_fs_bw.Flush();

            tmpStructSecureFile.real_encrypted_size = real_encrypted_size;

            // The new file is appended at the end of the folder's sibling chain. parent_folder is
            // set only when the folder has no files yet, which marks this entry as the folder's
            // first file.
            tmpStructSecureFile.same_level_next = -1;
            tmpStructSecureFile.sub_folder = -1;

            // The target folder's entry index is stored as the selected tree node's Name, so a
            // node must be selected.
            int tmp_folder = int.Parse(treeViewFolders.SelectedNode.Name);
            if (GlobalFunctions.m_StructSecureFiles[tmp_folder].first_file == -1)
            {
                tmpStructSecureFile.parent_folder = tmp_folder;
            }
            else
            {
                tmpStructSecureFile.parent_folder = -1;
            }
            tmpStructSecureFile.same_level_pre = -1;

            // The loop walks same_level_next from the folder's first file to the last sibling. For
            // an empty folder the index stays -1, which becomes the new entry's same_level_pre.
            int tmp_fileIndex = GlobalFunctions.m_StructSecureFiles[tmp_folder].first_file;
            if (tmp_fileIndex != -1)
            {
                while (GlobalFunctions.m_StructSecureFiles[tmp_fileIndex].same_level_next != -1)
                {
                    tmp_fileIndex = GlobalFunctions.m_StructSecureFiles[tmp_fileIndex].same_level_next;
                }
            }


            tmpStructSecureFile.same_level_pre = tmp_fileIndex;
            tmpStructSecureFile.first_file = -1;

            int tmp_file_index = deleted_file_index;
            // A new entry is appended and the index file's entry count at offset 4 is updated; a
            // reused slot is overwritten in place.
            if (deleted_file_index == -1)
            {
                GlobalFunctions.m_StructSecureFiles.Add(tmpStructSecureFile);
                tmp_file_index = GlobalFunctions.m_StructSecureFiles.Count - 1;
                int db_idx_t = GlobalFunctions.m_StructSecureFiles.Count;
                GlobalFunctions.db_idx_fs_bw.Seek(4, System.IO.SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(db_idx_t);
                GlobalFunctions.db_idx_fs_bw.Flush();
            }
            else
            {
                GlobalFunctions.m_StructSecureFiles[deleted_file_index] = tmpStructSecureFile;
            }
            // The new entry's record is written before the folder or sibling is updated to point
            // at it.
            byte[] tmp_idx_content = GlobalFunctions.StructToByteArray(tmpStructSecureFile);
            int dbIndexSeekPosition = GlobalFunctions.getDbIndexFileSeekPosition(tmp_file_index);
            GlobalFunctions.db_idx_fs_bw.Seek(dbIndexSeekPosition, System.IO.SeekOrigin.Begin);

            GlobalFunctions.db_idx_fs_bw.Write(tmp_idx_content, 0, tmp_idx_content.Length);

            CheckAndAddNewIndexSpaceInFile();
            // An empty folder gets first_file set to the new index. Otherwise the previous last
            // sibling's same_level_next points to it.
            if (GlobalFunctions.m_StructSecureFiles[tmp_folder].first_file == -1)
            {
                tmpStructSecureFile = GlobalFunctions.m_StructSecureFiles[tmp_folder];
                tmpStructSecureFile.first_file = tmp_file_index;
                GlobalFunctions.m_StructSecureFiles[tmp_folder] = tmpStructSecureFile;

                tmp_idx_content = GlobalFunctions.StructToByteArray(tmpStructSecureFile);
                dbIndexSeekPosition = GlobalFunctions.getDbIndexFileSeekPosition(tmp_folder);
                GlobalFunctions.db_idx_fs_bw.Seek(dbIndexSeekPosition, System.IO.SeekOrigin.Begin);

                GlobalFunctions.db_idx_fs_bw.Write(tmp_idx_content, 0, tmp_idx_content.Length);
            }
            else
            {
                tmpStructSecureFile = GlobalFunctions.m_StructSecureFiles[tmp_fileIndex];
                tmpStructSecureFile.same_level_next = tmp_file_index;
                GlobalFunctions.m_StructSecureFiles[tmp_fileIndex] = tmpStructSecureFile;

                tmp_idx_content = GlobalFunctions.StructToByteArray(tmpStructSecureFile);
                dbIndexSeekPosition = GlobalFunctions.getDbIndexFileSeekPosition(tmp_fileIndex);
                GlobalFunctions.db_idx_fs_bw.Seek(dbIndexSeekPosition, System.IO.SeekOrigin.Begin);

                GlobalFunctions.db_idx_fs_bw.Write(tmp_idx_content, 0, tmp_idx_content.Length);
            }

            // The placeholder row receives the real name, entry index, date and size, and the
            // changes are accepted.
            DataRow dr1 = secureDt.Rows.Find("-1");
            if (null != dr1)
            {
                dr1["FileName"] = GlobalFunctions.m_StructSecureFiles[tmp_file_index].name;
                dr1["FileIdx"] = tmp_file_index;
                dr1["DateModified"] = String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
                dr1["Size"] = GetSizeString(GlobalFunctions.m_StructSecureFiles[tmp_file_index].size);
                dr1.AcceptChanges();
                secureDt.AcceptChanges();
            }
        }

        /// <summary>
        /// when text changed, to indicate correponding menu is enabled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxEdit_TextChanged(object sender, EventArgs e)
        {
            // Only edits made in text edit mode enable Save and Cancel; text loaded while
            // isTextEditMode is false does not.
            if (isTextEditMode)
            {
                this.toolStripButtonSaveText.Enabled = true;
                this.toolStripButtonCancel.Enabled = true;
            }
        }

        /// <summary>
        /// Open the image file in windows Img
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void openInViewerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Nothing happens unless an image is open.
            if (open_image_file_name != "")
            {
                string tmp_file = Path.Combine(GlobalFunctions.temp_folder, open_image_file_name);//GDI+ saves outside MONO_IOMAP

                // The image is first saved to the temp folder, then overwritten there as a JPEG at
                // quality 90 before it is opened.
                FullImg.Save(tmp_file);

                if (!saveJpeg(tmp_file, FullImg, 90L))
                {
                    MessageBox.Show("Save image file failed");
                    return;
                }

                // Process.Start with a file path opens the file in the program registered for its
                // type.
                Process.Start(tmp_file);
            }
        }

        /// <summary>
        /// Save a jpg file with different name
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog starts in GlobalFunctions.latestFolder with the open image's name. The
            // file is written as JPEG at quality 90 whatever extension is chosen.
            saveFileDialog1.InitialDirectory = GlobalFunctions.latestFolder;
            saveFileDialog1.FileName = open_image_file_name;
            if (DialogResult.OK == this.saveFileDialog1.ShowDialog())
            {
                if (!saveJpeg(this.saveFileDialog1.FileName, FullImg, 90L))
                {
                    MessageBox.Show("Save image file failed");
                }
            }
        }

        /// <summary>
        /// Save a Jpg file
        /// </summary>
        /// <param name="path"></param>
        /// <param name="souImg"></param>
        /// <param name="quality">higher than 90, not change; Less than 90, quality will decline.</param>
        /// <returns></returns>
        private bool saveJpeg(string path, Image souImg, long quality)
        {
            try
            {
                // The quality value is passed to the JPEG encoder as its only parameter; GDI+ JPEG
                // quality runs from 0 to 100.
                EncoderParameter myEncoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                // The method returns false if no JPEG encoder is found, and any exception, such as
                // one from Save on a bad path, also gives false.
                ImageCodecInfo myImageCodecInfo = getEncoderInfo("image/jpeg");
                if (null == myImageCodecInfo)
                {
                    return false;
                }
                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                myEncoderParameters.Param[0] = myEncoderParameter;
                souImg.Save(path, myImageCodecInfo, myEncoderParameters);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same steps as saveJpeg, but for a Bitmap.
        /// </summary>
        private bool saveJpeg2(string path, Bitmap img, long quality)
        {
            try
            {
                EncoderParameter myEncoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                ImageCodecInfo myImageCodecInfo = getEncoderInfo("image/jpeg");
                if (null == myImageCodecInfo)
                {
                    return false;
                }
                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                myEncoderParameters.Param[0] = myEncoderParameter;
                img.Save(path, myImageCodecInfo, myEncoderParameters);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// get encoder information for current image
        /// </summary>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        private ImageCodecInfo getEncoderInfo(string mimeType)
        {
            // The installed GDI+ encoders are searched one by one for an exact MIME type match,
            // and null is returned when none matches.
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            for (int j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                {
                    return encoders[j];
                }
            }

            return null;
        }

        /// <summary>
        /// Cancel the changes of current text
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripButtonCancel_Click(object sender, EventArgs e)
        {
            // Both buttons are disabled and the editor text is restored from
            // editing_text_file_content_original.
            toolStripButtonCancel.Enabled = false;
            toolStripButtonSaveText.Enabled = false;
            textBoxEdit.Text = editing_text_file_content_original;
        }

        /// <summary>
        /// Create a new txt file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolStripMenuItemAddNewTxt_Click(object sender, EventArgs e)
        {
            // The dialog receives the current password. After OK, the new name is read from
            // GlobalFunctions.new_text_file_name.
            CreateNewTextFile dlg = new CreateNewTextFile(GlobalFunctions.CurrentPassword);
            if (DialogResult.OK == dlg.ShowDialog())
            {
                txtPassword.Text = GlobalFunctions.CurrentPassword;
                string new_file_name = GlobalFunctions.new_text_file_name;
                latestFileName = GlobalFunctions.temp_folder + "\\" + new_file_name;
                // Text edit mode starts with index -1, so the next Save creates a new record
                // through CreateNewTextFileInDB.
                isTextEditMode = true;
                editing_text_file_index = -1;
                textBoxEdit.Visible = true;
                // This adds the placeholder row keyed -1 that CreateNewTextFileInDB later looks up
                // and fills in.
                AddFileToTable(-1, new_file_name, String.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now), "txt", "32B");
                // Setting the text after isTextEditMode is true fires textBoxEdit_TextChanged,
                // which enables Save and Cancel. The 32 spaces match the "32B" size shown in the
                // row.
                textBoxEdit.Text = new string(' ', 32);
                dataGridViewFiles.Sort(dataGridViewFiles.Columns[0], System.ComponentModel.ListSortDirection.Ascending);
            }
            // The dialog is disposed whether or not OK was chosen.
            dlg.Dispose();
        }

        /// <summary>
        /// Edit the file name in a inline mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void editFileNameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Moves to column 1, the name column, and starts editing;
            // dataGridViewFiles_CellEndEdit stores the result.
            dataGridViewFiles.CurrentCell = dataGridViewFiles.CurrentRow.Cells[1];
            dataGridViewFiles.BeginEdit(false);
        }

        /// <summary>
        /// Change the name to new one in the file list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewFiles_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Column 1 holds the name and column 0 the entry index.
            string tmp_sfn = dataGridViewFiles.Rows[e.RowIndex].Cells[1].Value.ToString();
            int tmp_fileIndex = int.Parse(dataGridViewFiles.Rows[e.RowIndex].Cells[0].Value.ToString());
            // The placeholder row -1 has no entry yet, so its new name stays only in the grid,
            // where CreateNewTextFileInDB reads it.
            if (tmp_fileIndex >= 0)
            {
                // The renamed entry is written both to the list and to its record in the index
                // file.
                GlobalFunctions.StructSecureFile tmpStructSecureFile = GlobalFunctions.m_StructSecureFiles[tmp_fileIndex];
                tmpStructSecureFile.name = tmp_sfn;
                GlobalFunctions.m_StructSecureFiles[tmp_fileIndex] = tmpStructSecureFile;
                byte[] tmp_idx_content = GlobalFunctions.StructToByteArray(tmpStructSecureFile);
                int dbIndexSeekPosition = GlobalFunctions.getDbIndexFileSeekPosition(tmp_fileIndex);
                GlobalFunctions.db_idx_fs_bw.Seek(dbIndexSeekPosition, System.IO.SeekOrigin.Begin);

                GlobalFunctions.db_idx_fs_bw.Write(tmp_idx_content, 0, tmp_idx_content.Length);
                GlobalFunctions.db_idx_fs_bw.Flush();
            }
        }

        /// <summary>
        /// Export the decrypted file into selected file name
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exportFileAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The entry index comes from column 0 of the current row. The dialog suggests the
            // stored name, and SaveDecryptedToSelectedFileName writes the file.
            int fileIndex = int.Parse(dataGridViewFiles.CurrentRow.Cells[0].Value.ToString());

            saveFileDialog1.FileName = GlobalFunctions.m_StructSecureFiles[fileIndex].name;
            if (DialogResult.OK == saveFileDialog1.ShowDialog())
            {
                SaveDecryptedToSelectedFileName(fileIndex, saveFileDialog1.FileName);
            }
        }

        /// <summary>
        /// Change selected file password
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void changeFilePasswordToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //change file pwd
            ChgFilePs dlg = new ChgFilePs();
            int fileIndex = int.Parse(dataGridViewFiles.CurrentRow.Cells[0].Value.ToString());
            // The stored password hash and its hash type are given to the dialog, and the new
            // password is applied only after OK.
            byte[] tmp_hashed_ps = readHashedPwdFromDB(fileIndex);
            dlg.InitialOrg_Pwd(tmp_hashed_ps, GlobalFunctions.m_StructSecureFiles[fileIndex].ps_hash_type, 0, fileIndex);
            if (dlg.ShowDialog() == DialogResult.OK)
                ChangeFilePwdInDB(fileIndex, dlg.NewPassword);
            dlg.Dispose();
        }

        /// <summary>
        /// Change one file password by writing the hash of the new password
        /// </summary>
        /// <param name="file_index"></param>
        /// <param name="new_password"></param>
        private void ChangeFilePwdInDB(int file_index, string new_password)
        {
            // The new password is hashed with the file's existing ps_hash_type and written at the
            // record's begin_pos. Only those hash bytes change, and the index entry is not
            // rewritten.
            GlobalFunctions.db_fs_bw.Seek((int)GlobalFunctions.m_StructSecureFiles[file_index].begin_pos, System.IO.SeekOrigin.Begin);
            byte[] tmp_hashed_ps = GlobalFunctions.GetHashValue(new_password, GlobalFunctions.m_StructSecureFiles[file_index].ps_hash_type);

            GlobalFunctions.db_fs_bw.Write(tmp_hashed_ps, 0, tmp_hashed_ps.Length);
            GlobalFunctions.db_fs_bw.Flush();
        }

        /// <summary>
        /// zoom in the image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnZoomIn_Click(object sender, EventArgs e)
        {
            // Zoom in lowers rateXY by 0.1 while it is above 0.1, and zoom out raises it while it
            // is below 10. Both then repaint pictureBoxPreview through Invalidate.
            if (rateXY > 0.1)
            {
                rateXY -= 0.1;
            }
            pictureBoxPreview.Invalidate();
        }

        /// <summary>
        /// Zoom out the image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnZoomOut_Click(object sender, EventArgs e)
        {
            // The upper bound of 10 is checked before each 0.1 step.
            if (rateXY < 10)
            {
                rateXY += 0.1;
            }
            pictureBoxPreview.Invalidate();
        }

        /// <summary>
        /// Reset the number of password attempts when a row is entered
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewFiles_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            // The password attempt counter ps_entered_times_one_file starts again at 0 for each
            // row entered.
            ps_entered_times_one_file = 0;
        }

        private void howToDoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The user manual file next to the executable is opened with its registered program.
            string userManualFileName = @Application.StartupPath + "\\Secure Privacy User Manual.mht";
            Process.Start(userManualFileName);
        }

        private void technicalSupportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The help dialogs are modal and each is disposed after it closes.
            SupportFdbk dlg = new SupportFdbk();
            dlg.ShowDialog();
            dlg.Dispose();
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CheckUpdate dlg = new CheckUpdate();
            dlg.ShowDialog();
            dlg.Dispose();
        }

        private void registerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RegisterActivate dlg = new RegisterActivate();
            dlg.ShowDialog();
            dlg.Dispose();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            About dlg = new About();
            dlg.ShowDialog();
            dlg.Dispose();
        }

        private void forumToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GoForum dlg = new GoForum();
            dlg.ShowDialog();
            dlg.Dispose();
        }

        /// <summary>
        /// Import all files of the selected folder
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void importFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog gets the current password. After OK, the folder is read from
            // GlobalFunctions.latestFolder.
            ChooseFolderforEncryption dlg = new ChooseFolderforEncryption(GlobalFunctions.CurrentPassword);
            if (DialogResult.OK == dlg.ShowDialog())
            {
                textBoxEdit.Text = "Importing files from selected folder. Please wait...";
                // Progress and the final count are appended to textBoxEdit, and an exception
                // during import is reported there rather than in a message box.
                try
                {
                    int totalRcount = readFilesInCurrentlyFolder(GlobalFunctions.latestFolder);//add files in the folder
                    textBoxEdit.Text += "\r\n " + totalRcount.ToString() + " file were added to current folder in DB";
                }
                catch (Exception ex)
                {
                    textBoxEdit.Text += "\r\n Import files from selected folder failed: "+ex.Message;
                }
            }
        }

        /// <summary>
        /// Read all files of a folder into current folder in DB
        /// </summary>
        /// <param name="subDir">Folder to read</param>
        /// <returns>Number of files read</returns>
        private int readFilesInCurrentlyFolder(string subDir)
        {
            DirectoryInfo dir = new DirectoryInfo(subDir);

            // Only files directly in the folder are read; subfolders are not searched.
            FileInfo[] folderFiles = dir.GetFiles("*.*");
            int totalCount = 0;
            // Add each file of the folder
            foreach (FileInfo fi in folderFiles)
            {
                totalCount++;
                // DoEvents lets the form repaint the growing list between files.
                Application.DoEvents();
                textBoxEdit.Text += "\r\n" + fi.Name;

                string tmp_filename = fi.Name;
                string tmp_fullname = fi.DirectoryName + "\\" + tmp_filename;
                string tmp_sfn = fi.Name;//set secure file name as source file name
                // A file whose name matches an existing entry opens ReplaceOrCopy. Yes replaces
                // the entry, No adds another copy, and any other result skips the file and removes
                // it from the count.
                int existingFileIndex = checkFileExisting(tmp_sfn);
                if (existingFileIndex >= 0)
                {
                    ReplaceOrCopy dlgRoc = new ReplaceOrCopy();
                    DialogResult userRoc = dlgRoc.ShowDialog();
                    dlgRoc.Dispose();
                    if (userRoc == DialogResult.Yes)
                    {
                        ReplaceExistingFile(existingFileIndex, tmp_fullname);
                    }
                    else if (userRoc == DialogResult.No)
                    {
                        AddExistedFileIntoAFolder(tmp_fullname);
                    }
                    else
                    {
                        totalCount--;
                    }
                }
                else
                {
                    // Files with new names are added directly, and file editing is enabled.
                    AddExistedFileIntoAFolder(tmp_fullname);
                    enableFileEdit(true);
                }
            }

            return totalCount;            
        }
       
    }
}
