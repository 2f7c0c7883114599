/*
 * Stores user files encrypted inside one database file, with an index file describing each entry,
 * and reads them back for viewing or export. Adding a file draws a random algorithm type, key and
 * IV and encrypts it. A file under 3,072,000 bytes is encrypted whole. A larger file is copied to
 * a separate attachment file, and only a few 1024-byte blocks of that copy are replaced by
 * ciphertext, while the full ciphertext of those blocks goes into the database record. Each entry
 * joins its folder's chain through first_file and same_level_next, both in m_StructSecureFiles and
 * in the index file. Opening checks the stored password hash, decrypts the record and shows text
 * or images, or rebuilds the plain file in the temp folder. Wrong-password counters shared across
 * these methods lock out further opening.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Timers;

namespace SecurePrivacy
{
    public partial class FrmSecureFiles : Form
    {
        /// <summary>
        /// Action:Add a specified file into current folder<br/>
        /// A file with content(>128 bytes) or without content(=0 bytes) can be added in this function<br/>
        /// A file with picture/text content can't be added(not supported now)
        /// </summary>
        /// <param name="selectedFileNameWithPath">ScrName length<64 bytes</param>
        private void AddExistedFileIntoAFolder(string selectedFileNameWithPath)//ADD   128bytes<=size
        {
            // Reads the chosen file, encrypts it and writes the record either into a reused
            // deleted slot or at the current end position begin_pos. It then links the new entry
            // as the last file of the folder selected in the tree and adds a grid row. Both
            // m_StructSecureFiles and the index file are updated. When any encryption call returns
            // null, it shows a message, closes its streams and returns before anything is written
            // to the database file.
            int attach_flag = 0;
            // encrypt_type is used below as encrypt_type - 1 to index IV_len and Key_len, so it
            // must start at 1. The same value is stored in the entry so that ReadDecryptedContent
            // sizes the IV and key the same way.
            char encrypt_type = GlobalFunctions.getRandomValue(3);//encryption type 1-3
            char ps_hash_type = GlobalFunctions.getRandomValue(5);//hash type 1-3
            txtPassword.Text = GlobalFunctions.CurrentPassword;
            // Only this hash is stored for checking the password later. ps_hash_type is saved with
            // the entry so the reader can compute the hash by the same method.
            byte[] tmpHashedPassword = GlobalFunctions.GetHashValue(txtPassword.Text, ps_hash_type);
            string tmpfileName = getFileNameFromPathFileName(selectedFileNameWithPath);
            string tmpExt = getFileExtension(tmpfileName);
            int filelen;
            FileStream desFS;
            BinaryWriter desBW;

            FileStream souFS = System.IO.File.Open(selectedFileNameWithPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader souBR = new BinaryReader(souFS);
            // The cast to int limits the source length this method can handle to the int range.
            filelen = (int)souFS.Length;//source file length
            //encrypted file content
            byte[] IV = CEncryptFile.GenerateRandomBytes(GlobalFunctions.IV_len[encrypt_type - 1]);//encryption key type based//match encrypt_type
            byte[] Key = CEncryptFile.GenerateRandomBytes(GlobalFunctions.Key_len[encrypt_type - 1]);//match encrypt_type
            byte[] encryptedContents = null;
            int[] encrypted_content_block_begin_pos;
            List<byte[]> mylist = new List<byte[]>();
            int accum_len = 0;
            string attachment = "";

            // Files of at least 3,072,000 bytes (1024 * 3000) take the attachment path. The plain
            // source is copied to a .gsa file and only sampled 1024-byte blocks of it are
            // encrypted. Smaller files are encrypted whole.
            if (filelen >= 1024 * 3000)//use attachment
            {
                byte[] src_bytes = new byte[1024];
                // The attachment name comes from the current time to the millisecond. It is stored
                // in the entry so the attachment can be found again on open.
                attachment = string.Format("{0:yyyyMMddHHmmssfff}.gsa", DateTime.Now);
                desFS = File.Open(GlobalFunctions.db_attachment_folder + "\\" + attachment, FileMode.Create, FileAccess.Write, FileShare.Read);
                desBW = new BinaryWriter(desFS);//new a attachment file and copy orign file to it
                desBW.Seek(0, SeekOrigin.Begin);
                int cur;
                // Copies the source in 1024-byte chunks. The loop stops after the first read that
                // returns fewer bytes than the buffer, which normally happens at end of file.
                do
                {
                    cur = souBR.Read(src_bytes, 0, src_bytes.Length);
                    desBW.Write(src_bytes, 0, cur);
                }
                while (cur == src_bytes.Length);
                // One middle block per full 3,072,000 bytes. For example, 7,000,000 bytes gives
                // attach_flag = 2, so 4 blocks in all: the first, two middle blocks and the last.
                attach_flag = filelen / 3072000;
                // For each of the attach_flag + 2 blocks, this array holds that block's start
                // offset inside the concatenated ciphertext. In the 7,000,000-byte example it ends
                // as 0, len0, len0+len1, len0+len1+len2. ReadDecryptedContent splits the stream
                // again using the differences between consecutive entries.
                encrypted_content_block_begin_pos = new int[attach_flag + 2];
                int pos_idx = 0;
                encrypted_content_block_begin_pos[pos_idx++] = 0;

                // Both streams are rewound so the first 1024 bytes of the source are encrypted and
                // the attachment's copy of them is overwritten.
                desBW.Seek(0, SeekOrigin.Begin);
                souFS.Seek(0, SeekOrigin.Begin);
                souBR.Read(src_bytes, 0, src_bytes.Length);
                encryptedContents = CEncryptFile.Encrypt(src_bytes, Key, IV, GlobalFunctions.CurrentPassword, encrypt_type);
                if (encryptedContents == null)
                {
                    MessageBox.Show("Encrypted b failed. Please contact developer");
                    desBW.Flush();
                    desFS.Close();
                    desFS.Dispose();
                    souBR.Close();
                    souFS.Close();
                    souFS.Dispose();
                    return;
                }
                // Only the first 1024 bytes of the ciphertext are written over the plaintext in
                // the attachment. The full ciphertext, whose length is what accum_len counts, is
                // kept in mylist for the database record.
                desBW.Write(encryptedContents, 0, 1024);
                accum_len = encryptedContents.Length;
                mylist.Add(encryptedContents);

                for (int i = 0; i < attach_flag; i++)
                {
                    encrypted_content_block_begin_pos[pos_idx++] = accum_len;
                    // 1 / 2.0 is 0.5, so n = (i + 0.5) * 3,072,000, giving 1,536,000 for i = 0 and
                    // 4,608,000 for i = 1. SaveDecriptedContentToFileWithAttachment recomputes the
                    // same offsets to put the decrypted blocks back.
                    long n = (long)((i + 1 / 2.0) * 3072 * 10 * 100);

                    souFS.Seek(n, SeekOrigin.Begin);
                    souBR.Read(src_bytes, 0, src_bytes.Length);
                    encryptedContents = CEncryptFile.Encrypt(src_bytes, Key, IV, GlobalFunctions.CurrentPassword, encrypt_type);
                    if (encryptedContents == null)
                    {
                        MessageBox.Show("Encrypted m failed. Please contact developer");
                        desBW.Flush();
                        desFS.Close();
                        desFS.Dispose();
                        souBR.Close();
                        souFS.Close();
                        souFS.Dispose();
                        return;
                    }
                    // The attachment is written at the same offset the block was read from. The
                    // cast to int bounds the offsets that can be reached.
                    desBW.Seek((int)n, SeekOrigin.Begin);
                    desBW.Write(encryptedContents, 0, 1024);
                    accum_len += encryptedContents.Length;
                    mylist.Add(encryptedContents);
                }
                // Records the start of the last block within the concatenated ciphertext, before
                // that block is appended below.
                encrypted_content_block_begin_pos[pos_idx++] = accum_len;

                // Seeking relative to the end makes the last block always cover the final 1024
                // bytes of the source, whatever the file length.
                souFS.Seek(-1024, SeekOrigin.End);
                souBR.Read(src_bytes, 0, src_bytes.Length);
                encryptedContents = CEncryptFile.Encrypt(src_bytes, Key, IV, GlobalFunctions.CurrentPassword, encrypt_type);

                if (encryptedContents == null)
                {
                    MessageBox.Show("Encrypted b failed. Please contact developer");
                    desBW.Flush();
                    desFS.Close();
                    desFS.Dispose();
                    souBR.Close();
                    souFS.Close();
                    souFS.Dispose();
                    return;
                }
                //move to the last postion
                desBW.Seek(-1024, SeekOrigin.End);
                desBW.Write(encryptedContents, 0, 1024);
                accum_len += encryptedContents.Length;
                mylist.Add(encryptedContents);


                // Only the attachment is closed here. The source stream stays open until after the
                // branch.
                desBW.Flush();
                desFS.Close();
                desFS.Dispose();
            }
            else
            {
                // Small-file path: a single block holds the whole file, so the offsets array has
                // one entry and WriteEncryptedContent stores no offsets.
                attach_flag = 0;
                encrypted_content_block_begin_pos = new int[1];
                encrypted_content_block_begin_pos[0] = 0;
                byte[] src_bytes;
                // An empty file is stored as 128 spaces. filelen becomes 128, and that value is
                // later recorded as the entry size.
                if (filelen == 0)
                {
                    filelen = 128;
                    src_bytes = new byte[filelen];
                    for (int i = 0; i < filelen; i++)
                    {
                        src_bytes[i] = (byte)' ';
                    }
                }
                else
                {
                    src_bytes = new byte[filelen];
                    // Reads the whole file in one call into a buffer of the file's length.
                    souBR.Read(src_bytes, 0, filelen);
                }
                encryptedContents = CEncryptFile.Encrypt(src_bytes, Key, IV, GlobalFunctions.CurrentPassword, encrypt_type);

                if (encryptedContents == null)
                {
                    MessageBox.Show("Encrypted w failed. Please contact developer");
                    souBR.Close();
                    souFS.Close();
                    souFS.Dispose();
                    return;
                }
                accum_len = encryptedContents.Length;
                mylist.Add(encryptedContents);
            }

            // The source closes here on the success path. Each failure return above closes it
            // separately.
            souBR.Close();
            souFS.Close();
            souFS.Dispose();

            // The plain password is also stored, encrypted with the program-wide public key, IV
            // and password, always with type 1 whatever encrypt_type was drawn.
            byte[] tmpPassword = System.Text.Encoding.UTF8.GetBytes(GlobalFunctions.CurrentPassword);
            byte[] encrypted_ps;
            encrypted_ps = CEncryptFile.Encrypt(tmpPassword, GlobalFunctions.public_key, GlobalFunctions.public_IV, GlobalFunctions.public_ps, 1);
     
            // Counts the record size: IV, key, hash, the one-byte length, the encrypted password
            // and all ciphertext. The block-offset ints written for attachments are not in this
            // sum. ReadDecryptedContent subtracts the same header fields from it to recover the
            // ciphertext total.
            int real_file_len = IV.Length + Key.Length + tmpHashedPassword.Length + 1 + encrypted_ps.Length + accum_len;
            // The space requested is at least 1024 bytes; for example, a 500-byte record asks for
            // 1024.
            int tmp_len = real_file_len < 1024 ? 1024 : real_file_len;
            // A result of -1 means no deleted entry's space fits, which is what the branch below
            // tests.
            int idx = FindASuitableDeletedFileSpace(tmp_len);
            long new_file_start_pos = 0;

            GlobalFunctions.StructSecureFile tmp_file;

            if (idx == -1) //not found suitable space in a deleted file
            {
                // Grows the database file when the free space after begin_pos is less than 1.2
                // times the request.
                if (GlobalFunctions.current_db_size - GlobalFunctions.begin_pos - 1.2 * tmp_len < 0)
                    increaseDBSpace(tmp_len);//Need to increase
                new_file_start_pos = GlobalFunctions.begin_pos;
                // New entries get a container 1.2 times the request; for example, 1024 gives 1228
                // after truncation. Most constructor arguments are overwritten by the assignments
                // that follow.
                tmp_file = new GlobalFunctions.StructSecureFile(
                                                             tmpfileName,
                                                             0,// filelen,
                                                             new_file_start_pos,
                                                             0, 0, -1, -1, -1, "",
                                                             0,
                                                             (char)1,
                                                             (char)1, "");
                //1.2 containter[ RealFileConten(real_file_len) + Password + Count... + PasswordHash + EncryptedBufferPack(accum_len) ] 
                tmp_file.container_size = (int)(1.2 * tmp_len);
                tmp_file.begin_pos = new_file_start_pos;
                // begin_pos moves past the whole container, slack included, so the next new file
                // starts after it. The new value is saved at offset 4 of the database file further
                // down.
                GlobalFunctions.begin_pos += tmp_file.container_size;
                //GlobalFunctions.begin_pos a container_live_size File
                //container_size a [real_file_len+Password+...]
            }
            else { //found a deleted file
                // Reusing a deleted entry keeps its index slot, begin_pos and container_size. Only
                // the name, flags, sizes and links are replaced.
                new_file_start_pos = GlobalFunctions.m_StructSecureFiles[idx].begin_pos;
                tmp_file = GlobalFunctions.m_StructSecureFiles[idx];
                tmp_file.begin_pos = new_file_start_pos;
                tmp_file.name = tmpfileName;
                tmp_file.deleted = false;
            }
            tmp_file.extension = tmpExt;
            tmp_file.attach_flag = attach_flag;
            tmp_file.encrypt_type = encrypt_type;
            tmp_file.ps_hash_type = ps_hash_type;
            tmp_file.attachment = attachment;

            //Write file struct struct content to file_nnn.fs
            GlobalFunctions.db_fs_bw.Seek((int)(new_file_start_pos), SeekOrigin.Begin);
            WriteEncryptedContent(mylist, encrypted_content_block_begin_pos, attach_flag, IV, Key, tmpHashedPassword, encrypted_ps, GlobalFunctions.db_fs_bw);

            // Assigned after the branch so the empty-file case records 128.
            tmp_file.size = filelen;

            //update prefix db_file_begin_pos in file_nnn.fs
            GlobalFunctions.db_fs_bw.Seek(4, SeekOrigin.Begin);
            GlobalFunctions.db_fs_bw.Write(GlobalFunctions.begin_pos);
            //Reserve container size
            GlobalFunctions.db_fs_bw.Flush();

            tmp_file.real_encrypted_size = real_file_len;
            tmp_file.same_level_next = -1;
            tmp_file.sub_folder = -1;
            // The selected tree node's Name is the folder's index in m_StructSecureFiles.
            int cur_folder = Int32.Parse(treeViewFolders.SelectedNode.Name);

            // parent_folder is set only when the new file is the folder's first. Later files get
            // -1 and are tied to the folder only through the sibling chain.
            if (GlobalFunctions.m_StructSecureFiles[cur_folder].first_file == -1)
                tmp_file.parent_folder = cur_folder;
            else
                tmp_file.parent_folder = -1;
            tmp_file.same_level_pre = -1;
            // Follows same_level_next from the folder's first_file to the last file. It stays -1
            // when the folder is empty, which also gives a first file a same_level_pre of -1.
            int last_file = GlobalFunctions.m_StructSecureFiles[cur_folder].first_file;
            if (last_file != -1)
                for (; GlobalFunctions.m_StructSecureFiles[last_file].same_level_next != -1; last_file = GlobalFunctions.m_StructSecureFiles[last_file].same_level_next) ;//search last file
            tmp_file.same_level_pre = last_file;


            tmp_file.first_file = -1;
            int ret = -1;
            // A new entry is appended, and the entry count at offset 4 of the index file is
            // rewritten. A reused slot leaves the count unchanged.
            if (idx == -1)
            {
                GlobalFunctions.m_StructSecureFiles.Add(tmp_file);
                ret = GlobalFunctions.m_StructSecureFiles.Count - 1;

                int cnt = GlobalFunctions.m_StructSecureFiles.Count;
                GlobalFunctions.db_idx_fs_bw.Seek(4, SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(cnt);
                GlobalFunctions.db_idx_fs_bw.Flush();
            }
            else
            {
                GlobalFunctions.m_StructSecureFiles[idx] = tmp_file;//Update the member's of list.Can't use indexList[int].member=newValue;
                ret = idx;
            }

            //write to idx list,but not write first_file to parent folder struct
            byte[] tmpFileStruct = GlobalFunctions.StructToByteArray(tmp_file);
            // Each entry's serialized struct goes to a fixed position in the index file, computed
            // from its index.
            int seekpos = GlobalFunctions.getDbIndexFileSeekPosition(ret);
            GlobalFunctions.db_idx_fs_bw.Seek(seekpos, SeekOrigin.Begin);
            GlobalFunctions.db_idx_fs_bw.Write(tmpFileStruct, 0, tmpFileStruct.Length);

            // Called after the new entry is in the list and written to the index file.
            CheckAndAddNewIndexSpaceInFile();//check and add


            //write this new file idx into parent folder's struct
            if (GlobalFunctions.m_StructSecureFiles[cur_folder].first_file == -1) //in current folder there is no file,fill first_file idx value
            {
                // Links the new entry. Either the folder's first_file or the old last file's
                // same_level_next now holds ret, and the changed struct is stored back in the list
                // and rewritten in the index file.
                tmp_file = GlobalFunctions.m_StructSecureFiles[cur_folder];
                tmp_file.first_file = ret;
                GlobalFunctions.m_StructSecureFiles[cur_folder] = tmp_file;
                tmpFileStruct = GlobalFunctions.StructToByteArray(tmp_file);
                seekpos = GlobalFunctions.getDbIndexFileSeekPosition(cur_folder);
                GlobalFunctions.db_idx_fs_bw.Seek(seekpos, SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(tmpFileStruct, 0, tmpFileStruct.Length);
            }
            else
            {
                tmp_file = GlobalFunctions.m_StructSecureFiles[last_file];
                tmp_file.same_level_next = ret;
                GlobalFunctions.m_StructSecureFiles[last_file] = tmp_file;
                tmpFileStruct = GlobalFunctions.StructToByteArray(tmp_file);
                seekpos = GlobalFunctions.getDbIndexFileSeekPosition(last_file);
                GlobalFunctions.db_idx_fs_bw.Seek(seekpos, SeekOrigin.Begin);
                GlobalFunctions.db_idx_fs_bw.Write(tmpFileStruct, 0, tmpFileStruct.Length);
            }

            // The grid row shows the time of adding as the modified date, not the source file's
            // own time.
            AddFileToTable(ret, GlobalFunctions.m_StructSecureFiles[ret].name, string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now), GlobalFunctions.m_StructSecureFiles[ret].extension, GetSizeString(GlobalFunctions.m_StructSecureFiles[ret].size));
            // Both files are flushed at the end so the index and data stay in step on disk.
            GlobalFunctions.db_idx_fs.Flush();
            GlobalFunctions.db_fs.Flush();
        }
        /// <summary>
        /// A funstion to add one row in aecureDT
        /// </summary>
        /// <param name="fileIdx"></param>
        /// <param name="fileName"></param>
        /// <param name="dateModified"></param>
        /// <param name="type"></param>
        /// <param name="size"></param>
        private void AddFileToTable(int fileIdx, string fileName, string dateModified, string type, string size)
        {
            // Fills one row of secureDt for the file grid. SaveChangesOfText later looks rows up
            // with secureDt.Rows.Find, using "-1" for a new text file that is not yet in the
            // database.
            DataRow newRow = secureDt.NewRow();
            newRow["FileIdx"] = fileIdx;
            newRow["FileName"] = fileName;
            newRow["DateModified"] = dateModified;
            newRow["Type"] = type;
            newRow["Size"] = size;
            secureDt.Rows.Add(newRow);
        }
        /// <summary>
        /// Increase one encrypted file's available space
        /// </summary>
        /// <param name="need_file_size">Needed space for a new encrypted file</param>
        private void increaseDBSpace(int need_file_size)//Temporarily controlled by 1.2*len
        {
            // Appends zeroed 8192-byte blocks to the end of the database file, by default 64 of
            // them (524,288 bytes).
            int block_cnt = 64;
            int i_size = 8192 * block_cnt;
            // If the default still leaves less than 1.2 * need_file_size free after begin_pos, the
            // block count is worked out from the free space plus 1.2 * need instead. With 0 bytes
            // free and need 1,000,000, i_size is 1,200,000 and block_cnt is 146 + 1 = 147, which
            // adds 1,204,224 bytes.
            if (GlobalFunctions.current_db_size - GlobalFunctions.begin_pos + i_size - 1.2 * need_file_size < 0)
            {
                i_size = (int)(GlobalFunctions.current_db_size - GlobalFunctions.begin_pos) + (int)(1.2 * need_file_size);
                block_cnt = i_size / 8192+1;
            }
            byte[] addBlock = new byte[8192];
            GlobalFunctions.db_fs_bw.Seek(0, SeekOrigin.End);
            for (int i = 0; i < block_cnt; i++)
            {
                GlobalFunctions.db_fs_bw.Write(addBlock, 0, addBlock.Length);
            }
            GlobalFunctions.db_fs_bw.Flush();
            // current_db_size tracks the file length in memory. AddExistedFileIntoAFolder compares
            // it with begin_pos to decide whether to grow.
            GlobalFunctions.current_db_size += 8192 * block_cnt;
        }
        /// <summary>
        /// A function to write ecrypted file content to an encrypted datafile
        /// Data written include encrypted_ps,IV,Key,password_hash, 
        /// </summary>
        /// <param name="encryptedContents">BytesList of encrypted file content</param>
        /// <param name="encrypted_content_block_begin_pos">Array of </param>
        /// <param name="_attach_flag">if an attachment is used</param>
        /// <param name="IV">Encryption param</param>
        /// <param name="key">Encryption param</param>
        /// <param name="password_hash">Encryption param</param>
        /// <param name="encrypted_ps">Encryption param</param>
        /// <param name="desBW">destination BinaryWriter</param>
        public void WriteEncryptedContent(List<byte[]> encryptedContents,
                                         int[] encrypted_content_block_begin_pos,
                                         int _attach_flag,
                                          byte[] IV,
                                          byte[] key,
                                          byte[] password_hash,
                                          byte[] encrypted_ps,
                                          BinaryWriter desBW)
        {
            // Writes from the writer's current position in this order: password hash, one length
            // byte, encrypted password, IV, key, then for attachments the block offsets as 4-byte
            // ints, then the ciphertext. ReadDecryptedContent reads in exactly this order, so a
            // change to one must be matched in the other.
            desBW.Write(password_hash, 0, password_hash.Length);//hashed_password
            // The length is stored in one byte, so the reader can recover lengths only up to 255.
            byte ps_len = (byte)encrypted_ps.Length;
            desBW.Write(ps_len);
            desBW.Write(encrypted_ps, 0, encrypted_ps.Length);

            desBW.Write(IV, 0, IV.Length);//IV output directly
            desBW.Write(key, 0, key.Length);//KEY output directly
            // Without an attachment, only the first list element is written and the offsets array
            // is not stored.
            if (_attach_flag == 0)//0 file without attachment
                desBW.Write(encryptedContents[0], 0, encryptedContents[0].Length);
            else//a attachment file
            {
                int i = 0;
                // attach_flag + 2 ints are written, the same count the reader computes from
                // attach_flag.
                for (i = 0; i < encrypted_content_block_begin_pos.Length; i++)
                {
                    desBW.Write(encrypted_content_block_begin_pos[i]);
                }
                for (i = 0; i < encryptedContents.Count; i++)
                {
                    desBW.Write(encryptedContents[i], 0, encryptedContents[i].Length);
                }
            }
            desBW.Flush();
        }
        /// <summary>
        /// A function to read decripted content
        /// </summary>
        /// <param name="len">file content's length</param>
        /// <param name="attach_flag">if an attachment is used</param>
        /// <param name="souBR">source BinaryReader</param>
        /// <param name="password">user-entered password</param>
        /// <param name="ps_hash_type">type of password hash method</param>
        /// <param name="encrypt_type">type of encryption method</param>
        /// <returns>BytesList of decrypted content</returns>
        public List<byte[]> ReadDecryptedContent(int len,int attach_flag,BinaryReader souBR,string password,char ps_hash_type,char encrypt_type)
        {
            //First check the user input password is correct or not
            byte[] hashedPassword = GlobalFunctions.GetHashValue(password, ps_hash_type);
            // Reads as many bytes as this hash type produces and compares them with the hash of
            // the entered password before anything else is read. The caller must already have
            // placed souBR at the start of the record.
            byte[] storedHashedPassword = new byte[hashedPassword.Length];
            souBR.Read(storedHashedPassword, 0, storedHashedPassword.Length);
            if (!CEncryptFile.CheckByteArrays(hashedPassword, storedHashedPassword))//PASSWORD NOT correct
            {
                // A mismatch raises the folder, file and system counters that openEncryptedFile
                // checks before each attempt. It then throws, so nothing is decrypted.
                ps_entered_times_folder++;
                ps_entered_times_one_file++;
                ps_entered_times_system++;
                throw new Exception("File Password incorrect!");
            }
            // A correct password clears all three counters, the folder and system counts included.
            ps_entered_times_folder = 0;
            ps_entered_times_one_file = 0;
            ps_entered_times_system = 0;
            byte ps_len = souBR.ReadByte();
            byte[] encrypted_ps = new byte[ps_len];
            souBR.Read(encrypted_ps, 0, ps_len);
            CEncryptFile.Decrypt(encrypted_ps, GlobalFunctions.public_key, GlobalFunctions.public_IV, GlobalFunctions.public_ps, 1);
            // encrypt_type is 1-based, the same indexing used when the file was added.
            int enc_type = encrypt_type - 1;
            byte[] IV = new byte[GlobalFunctions.IV_len[enc_type]];
            souBR.Read(IV, 0, GlobalFunctions.IV_len[enc_type]);
            byte[] Key = new byte[GlobalFunctions.Key_len[enc_type]];
            souBR.Read(Key, 0, GlobalFunctions.Key_len[enc_type]);
            //read attachment encrypted block
            int real_file_cont_len = len - IV.Length - Key.Length - hashedPassword.Length - 1 - ps_len;
            List<byte[]> decryptedContents = new List<byte[]>();
            byte[] encryptedContents, decryptedContent;
            if (attach_flag == 0)
            {
                encryptedContents = new byte[real_file_cont_len];
                souBR.Read(encryptedContents, 0, real_file_cont_len);
                decryptedContent = CEncryptFile.Decrypt(encryptedContents, Key, IV, password, encrypt_type);
                if (decryptedContent == null)
                {
                    throw new Exception("Decrypted w failed.");
                }
                decryptedContents.Add(decryptedContent);
            }
            else//with attachment
            {
                // An attachment record has attach_flag + 2 blocks. Every block but the last is
                // sized by the difference of consecutive offsets; for example, offsets 0, 1040,
                // 2080, 3120 give three 1040-byte blocks. The last block is the remainder up to
                // real_file_cont_len.
                int encrypted_content_block_count = 2 + attach_flag;
                int[] encrypted_content_block_begin_pos = new int[encrypted_content_block_count];
                int i = 0;
                for (i = 0; i < encrypted_content_block_count; i++)
                {
                    encrypted_content_block_begin_pos[i] = souBR.ReadInt32();
                }
                int content_len = 0;
                for (i = 0; i < encrypted_content_block_count - 1; i++)
                {
                    content_len = encrypted_content_block_begin_pos[i + 1] - encrypted_content_block_begin_pos[i];
                    byte[] tmp_encrypted_data = new byte[content_len];
                    souBR.Read(tmp_encrypted_data, 0, content_len);
                    decryptedContent = CEncryptFile.Decrypt(tmp_encrypted_data, Key, IV, password, encrypt_type);
                    if (decryptedContent == null)
                    {
                        throw new Exception("Decrypted m failed.");
                    }
                    decryptedContents.Add(decryptedContent);
                }
                content_len = real_file_cont_len - encrypted_content_block_begin_pos[encrypted_content_block_count - 1];
                encryptedContents = new byte[content_len];
                souBR.Read(encryptedContents, 0, content_len);
                decryptedContent = CEncryptFile.Decrypt(encryptedContents, Key, IV, password, encrypt_type);

                if (decryptedContent == null)
                {
                    throw new Exception("Decrypted e failed.");
                }
                decryptedContents.Add(decryptedContent);
            }
            // Stores the header values of this record, with the entered password, in the form's
            // m_SDecryptedContent field. Only a record whose password matched reaches this point.
            this.m_SDecryptedContent.encrypted_ps = encrypted_ps;
            this.m_SDecryptedContent.hashed_ps = storedHashedPassword;
            this.m_SDecryptedContent.IV = IV;
            this.m_SDecryptedContent.key = Key;
            this.m_SDecryptedContent.ps_len = ps_len;
            this.m_SDecryptedContent.password = password;
            return decryptedContents;
        }
        private void exportFilesFromSelectedFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Keeps the current password so it can be put back afterwards. The files' password is
            // then taken from CurrentPassword after the dialog.
            string ps = GlobalFunctions.CurrentPassword;
            ChooseFolderforEncryption dlg = new ChooseFolderforEncryption(txtPassword.Text);
            if (DialogResult.OK == dlg.ShowDialog())
            {
                txtPassword.Text = GlobalFunctions.CurrentPassword;//the files' password
                // Follows the selected folder's chain from first_file along same_level_next and
                // saves each file under latestFolder with its stored name.
                for (int i = GlobalFunctions.m_StructSecureFiles[Int32.Parse(treeViewFolders.SelectedNode.Name)].first_file; i != -1; i = GlobalFunctions.m_StructSecureFiles[i].same_level_next)
                    SaveDecryptedToSelectedFileName(i, GlobalFunctions.latestFolder + "\\" + GlobalFunctions.m_StructSecureFiles[i].name);
            }
            // Restored whether or not the dialog was confirmed.
            GlobalFunctions.CurrentPassword = ps;
            dlg.Dispose();
        }
        /// <summary>
        /// Action:When a new node is selected<br/>
        /// enable or disable the menu items and display the files under the selected folder.
        /// </summary>
        private void treeViewFolders_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Level 0 is the tree root: file and folder operations are disabled and the file table
            // is emptied. Any deeper node is a folder whose files are listed by its index, taken
            // from the node Name.
            if (treeViewFolders.SelectedNode.Level == 0)
            {
                addNewFileToolStripMenuItem.Enabled = false;
                toolStripMenuItemDelFolder.Enabled = false;
                toolStripMenuItemAddNewTxt.Enabled = false;
                encryptToDBToolStripMenuItem.Enabled = false;
                exportFileAsToolStripMenuItem.Enabled = false;
                deleteFileToolStripMenuItem.Enabled = false;

                operationsToolStripMenuItem.Enabled = false; //操作
                toolStripMenuItemAddNewTxt.Enabled = false; //新增
                dbToolStripMenuItem.Enabled = false; //DB操作
                importFolderToolStripMenuItem.Enabled = false; //导出
                otherFunctionsToolStripMenuItem.Enabled = false; //其他功能
                openToolStripMenuItem.Enabled = false;
                exportAsToolStripMenuItem.Enabled = false;
                deleteToolStripMenuItem.Enabled = false;
                cutFileToolStripMenuItem.Enabled = false;
                copyFileToolStripMenuItem.Enabled = false;
                pasteToolStripMenuItem.Enabled = false;
                editFileNameToolStripMenuItem.Enabled = false;
                changeFilePasswordToolStripMenuItem.Enabled = false;
                toolStripBtnCut.Enabled = false;
                toolStripBtnPaste.Enabled = false;
                toolStripBtnCopy.Enabled = false;
                toolStripBtnCloseDoc.Enabled = false;

                toolStripBtnAddFileToDB.Enabled = false;
                toolStripBtnAddFolderToDB.Enabled = false;

                toolStripButtonSaveText.Enabled = false;
                toolStripButtonCancel.Enabled = false;
                decryptFromDBToolStripMenuItem.Enabled = false;
                decryptGspFileToolStripMenuItem.Enabled = false;
                secureDt.Clear();
            }
            else
            {
                addNewFileToolStripMenuItem.Enabled = true;
                toolStripMenuItemDelFolder.Enabled = true;
                toolStripMenuItemAddNewTxt.Enabled = true;
                encryptToDBToolStripMenuItem.Enabled = true;
                exportFileAsToolStripMenuItem.Enabled = true;
                deleteFileToolStripMenuItem.Enabled = true;

                operationsToolStripMenuItem.Enabled = true; //操作
                toolStripMenuItemAddNewTxt.Enabled = true; //新增
                dbToolStripMenuItem.Enabled = true; //DB操作
                importFolderToolStripMenuItem.Enabled = true; //导出
                openToolStripMenuItem.Enabled = true;
                exportAsToolStripMenuItem.Enabled = true;
                deleteToolStripMenuItem.Enabled = true;
                cutFileToolStripMenuItem.Enabled = true;
                copyFileToolStripMenuItem.Enabled = true;
                editFileNameToolStripMenuItem.Enabled = true;
                changeFilePasswordToolStripMenuItem.Enabled = true;

                toolStripBtnAddFileToDB.Enabled = true;
                toolStripBtnAddFolderToDB.Enabled = true;
                decryptFromDBToolStripMenuItem.Enabled = true;
                otherFunctionsToolStripMenuItem.Enabled = true; //其他功能
                decryptGspFileToolStripMenuItem.Enabled = true;
                int cur_folder_idx = Int32.Parse(e.Node.Name);
                displayFileInSelectedFolder(cur_folder_idx);
            }
            toolStripLblCurFolder.Text = e.Node.Text;
            // Changing folder clears the folder wrong-password count but not the per-file or
            // system counts.
            ps_entered_times_folder = 0;
        }
        private void dataGridViewFiles_RowHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            //write back edit content of text file
            SaveChangesOfText();
            // The row's fileIdx cell holds the index into m_StructSecureFiles. The pending-edit
            // prompt above runs first because opening a text file replaces textBoxEdit's content.
            int selected_file_index = Int32.Parse(dataGridViewFiles.Rows[e.RowIndex].Cells["fileIdx"].Value.ToString());
            openEncryptedFile(selected_file_index);
        }

        private void SaveChangesOfText()
        {

            // Acts only in text edit mode, and asks only while the save button is enabled. An
            // editing_text_file_index of -1 means a text file not yet in the database: Yes creates
            // it, No removes its temporary grid row. Either way, edit mode ends and save and
            // cancel are disabled.
            if (isTextEditMode)
            {
                if (toolStripButtonSaveText.Enabled)
                {
                    if (MessageBox.Show("Do you want to save edited text content<Yes/No>?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        if (editing_text_file_index == -1)
                        {
                            CreateNewTextFileInDB();
                        }
                        else
                        {
                            SaveEditedTextBackToDB(editing_text_file_index);
                        }
                    }
                    else
                    {
                        if (editing_text_file_index == -1)
                        {
                            DataRow findRow = secureDt.Rows.Find("-1");

                            if (findRow != null)
                            {  // was closed, so contents wasn't saved deleted the new created datarow in data table
                                findRow.Delete();
                                secureDt.AcceptChanges();
                            }
                        }
                    }
                }
                toolStripButtonSaveText.Enabled = false;
                toolStripButtonCancel.Enabled = false;
                isTextEditMode = false;
            }
        }

        private void ClosePDF()
        {
            // Disposes the PDF viewer control and sets the field to null, so later calls do
            // nothing.
            if (null != axAcroPDF1)
            {
                axAcroPDF1.Dispose();
                axAcroPDF1 = null;
            }
        }
        //read scrambled  hashed_ps from db
        private byte[] readHashedPwdFromDB(int file_index)
        {
            // Returns the stored password hash at the start of a file's record. Positioning is
            // done through db_fs_bw while the read goes through db_fs_br, so the read starts at
            // this offset only if both wrap the same stream.
            GlobalFunctions.db_fs_bw.Seek((Int32)(GlobalFunctions.m_StructSecureFiles[file_index].begin_pos), SeekOrigin.Begin);

            // The hash of a fixed string is computed only to learn the digest length of this
            // entry's ps_hash_type.
            byte[] tempHashTest = GlobalFunctions.GetHashValue("8hdsld", GlobalFunctions.m_StructSecureFiles[file_index].ps_hash_type);
            byte[] hashed_ps = new byte[tempHashTest.Length];
            GlobalFunctions.db_fs_br.Read(hashed_ps, 0, hashed_ps.Length);
            return hashed_ps;
        }

        private void openEncryptedFile(int selected_file_index)
        {
            try
            {
                // Refuses to open once ReadDecryptedContent has counted 6 wrong tries in this
                // folder, 3 on one file or 15 in total.
                if (ps_entered_times_folder >= 6 || ps_entered_times_one_file >= 3 || ps_entered_times_system >= 15)
                {
                    MessageBox.Show("Too many incorrect passwords entered. You don't have right to open file now.");
                    return;
                }
                // Puts the record start in place before ReadDecryptedContent reads through
                // db_fs_br, on the same assumption about a shared stream as readHashedPwdFromDB.
                GlobalFunctions.db_fs_bw.Seek((Int32)(GlobalFunctions.m_StructSecureFiles[selected_file_index].begin_pos), SeekOrigin.Begin);
                List<byte[]> ret = ReadDecryptedContent(GlobalFunctions.m_StructSecureFiles[selected_file_index].real_encrypted_size,
                                                         GlobalFunctions.m_StructSecureFiles[selected_file_index].attach_flag,
                                                         GlobalFunctions.db_fs_br,
                                                         txtPassword.Text,
                                                         GlobalFunctions.m_StructSecureFiles[selected_file_index].ps_hash_type,
                                                         GlobalFunctions.m_StructSecureFiles[selected_file_index].encrypt_type);
                if (GlobalFunctions.m_StructSecureFiles[selected_file_index].attach_flag == 0)//NO attachment
                {
                    // A txt file without attachment opens in the built-in editor. Zero bytes are
                    // turned into spaces before UTF-8 decoding, the decoded text is kept in
                    // editing_text_file_content_original, and save and cancel start disabled.
                    if (GlobalFunctions.m_StructSecureFiles[selected_file_index].extension.ToLower() == "txt")
                    {
                        byte[] normal_txt_buf = new byte[ret[0].Length];
                        byte[] tmp_bytes = ret[0];
                        for (int i = 0; i < tmp_bytes.Length; i++)
                        {
                            if (tmp_bytes[i] == 0)
                            {
                                normal_txt_buf[i] = (byte)' ';
                            }
                            else
                                normal_txt_buf[i] = tmp_bytes[i];

                        }
                        latestFileName = GlobalFunctions.temp_folder + "\\" + GlobalFunctions.m_StructSecureFiles[selected_file_index].name;
                        isTextEditMode = true;
                        editing_text_file_index = selected_file_index;
                        textBoxEdit.Visible = true;
                        hideImageScreen(true);
                        ClosePDF();
                        textBoxEdit.Text = System.Text.Encoding.UTF8.GetString(normal_txt_buf);
                        editing_text_file_content_original = textBoxEdit.Text;
                        toolStripButtonSaveText.Enabled = false;
                        toolStripButtonCancel.Enabled = false;
                        toolStripBtnCloseDoc.Enabled = true;

                    }
                    else if (isImageFile(GlobalFunctions.m_StructSecureFiles[selected_file_index].extension.ToLower()))
                    {
                        // Images are shown straight from the decrypted bytes. Any other type goes
                        // to openAdExternalFile with its name and bytes.
                        open_image_file_name = GlobalFunctions.m_StructSecureFiles[selected_file_index].name;
                        displayImage(ret[0], GlobalFunctions.m_StructSecureFiles[selected_file_index].extension.ToLower());
                        latestFileName = GlobalFunctions.temp_folder + "\\" + GlobalFunctions.m_StructSecureFiles[selected_file_index].name;
                        toolStripBtnCloseDoc.Enabled = true;
                    }
                    else
                    {
                        openAdExternalFile(GlobalFunctions.m_StructSecureFiles[selected_file_index].name, ret[0]);
                    }
                }
                else
                {
                    // Attachment files are first rebuilt in the temp folder. Images are shown from
                    // that path; other types are opened with Process.Start on the path, which uses
                    // the system's default program for the file.
                    string tmp_string = SaveDecriptedContentToFileWithAttachment(selected_file_index, ret);

                    if (isImageFile(GlobalFunctions.m_StructSecureFiles[selected_file_index].extension.ToLower()))
                    {
                        open_image_file_name = GlobalFunctions.m_StructSecureFiles[selected_file_index].name;
                        displayImage(tmp_string, GlobalFunctions.m_StructSecureFiles[selected_file_index].extension.ToLower());
                    }
                    else
                    {
                        System.Diagnostics.Process.Start(tmp_string);
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including the wrong-password exception from ReadDecryptedContent,
                // ends here as a message box.
                MessageBox.Show(e.Message);
            }
        }
        string SaveDecriptedContentToFileWithAttachment(int selected_file_index, List<byte[]> decryptedContents)
        {
            // Rebuilds the plain file in temp_folder under its stored name and returns that path.
            // It copies the attachment, which holds the plaintext except for the encrypted
            // 1024-byte regions, then writes the decrypted blocks back over those regions.
            string attFileName = GlobalFunctions.db_attachment_folder + "\\" + GlobalFunctions.m_StructSecureFiles[selected_file_index].attachment;
            FileStream attachmentFS = System.IO.File.Open(attFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader attBR = new BinaryReader(attachmentFS);
            byte[] src_bytes;
            string fullFileName = Path.Combine(GlobalFunctions.temp_folder, GlobalFunctions.m_StructSecureFiles[selected_file_index].name);//GDI+ opens it outside MONO_IOMAP
            // When a file of that name already exists, it is rewritten only if the length
            // comparison below differs. Otherwise the existing copy is returned unchanged.
            if (System.IO.File.Exists(fullFileName))
            {
                System.IO.FileInfo tmpFileInfo = new FileInfo(fullFileName);
                if (tmpFileInfo.Length !=attFileName.Length)
                {
                    FileStream desFS = System.IO.File.Open(fullFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                    BinaryWriter desBW = new BinaryWriter(desFS);
                    //Write Attachment file to current temp dir
                    desBW.Seek(0, SeekOrigin.Begin);
                    int cur;
                    src_bytes = new byte[1024];
                    do
                    {
                        cur = attBR.Read(src_bytes, 0, src_bytes.Length);
                        desBW.Write(src_bytes, 0, cur);
                    }
                    while (cur == src_bytes.Length);

                    //write decrypted blocks back to their positions in the file
                    int pos_idx = 0;
                    desBW.Seek(0, SeekOrigin.Begin);
                    // decryptedContents[0] goes to offset 0 and the last element to the final 1024
                    // bytes. Each middle element pos_idx goes to (pos_idx - 0.5) * 3,072,000; for
                    // example, pos_idx 1 gives 1,536,000, the offset AddExistedFileIntoAFolder
                    // used for i = 0. Each write takes 1024 bytes, so every decrypted block must
                    // be at least that long.
                    desBW.Write(decryptedContents[0], 0, 1024);
                    int n = 0;
                    for (pos_idx = 1; pos_idx < decryptedContents.Count - 1; pos_idx++)
                    {
                        n = (int)((pos_idx - 1 / 2.0) * 3072 * 10 * 100);
                        desBW.Seek(n, SeekOrigin.Begin);
                        desBW.Write(decryptedContents[pos_idx], 0, 1024);
                    }
                    desBW.Seek(-1024, SeekOrigin.End);
                    desBW.Write(decryptedContents[decryptedContents.Count - 1], 0, 1024);
                    desBW.Flush();
                    desFS.Close();
                    desFS.Dispose();
                }
            }
            else
            {
                // No temp copy yet: the same copy-then-overwrite steps as above create it.
                FileStream desFS = System.IO.File.Open(fullFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                BinaryWriter desBW = new BinaryWriter(desFS);
                //Write Attachment file to current temp dir
                desBW.Seek(0, SeekOrigin.Begin);
                int cur;
                src_bytes = new byte[1024];
                do
                {
                    cur = attBR.Read(src_bytes, 0, src_bytes.Length);
                    desBW.Write(src_bytes, 0, cur);
                }
                while (cur == src_bytes.Length);

                //write decrypted blocks back to their positions in the file
                int pos_idx = 0;
                desBW.Seek(0, SeekOrigin.Begin);
                desBW.Write(decryptedContents[0], 0, 1024);
                int n = 0;
                for (pos_idx = 1; pos_idx < decryptedContents.Count - 1; pos_idx++)
                {
                    n = (int)((pos_idx - 1 / 2.0) * 3072 * 10 * 100);
                    desBW.Seek(n, SeekOrigin.Begin);
                    desBW.Write(decryptedContents[pos_idx], 0, 1024);
                }
                desBW.Seek(-1024, SeekOrigin.End);
                desBW.Write(decryptedContents[decryptedContents.Count - 1], 0, 1024);
                desBW.Flush();
                desFS.Close();
                desFS.Dispose();

            }
            // The attachment stream is closed after either branch, including when the existing
            // temp copy was kept.
            attachmentFS.Close();
            attachmentFS.Dispose();
            return fullFileName;
        }
        /// <summary>
        /// not used
        /// </summary>
        private void SaveDecriptedContentToFileWithAttachment(int selected_file_index, List<byte[]> decryptedContents, string fullFileName)
        {
            // Performs the same rebuild as the overload above, but into a path given by the
            // caller, and returns nothing.
            string attFileName = GlobalFunctions.db_attachment_folder + "\\" + GlobalFunctions.m_StructSecureFiles[selected_file_index].attachment;
            FileStream attachmentFS = System.IO.File.Open(attFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader attBR = new BinaryReader(attachmentFS);

            byte[] src_bytes;
            if (System.IO.File.Exists(fullFileName))
            {
                System.IO.FileInfo tmpFileInfo = new FileInfo(fullFileName);
                // An existing file at fullFileName is rewritten only when this length comparison
                // differs; otherwise it is left as it is.
                if (tmpFileInfo.Length != attFileName.Length)
                {
                    FileStream desFS = System.IO.File.Open(fullFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                    BinaryWriter desBW = new BinaryWriter(desFS);
                    //Write Attachment file to current temp dir
                    desBW.Seek(0, SeekOrigin.Begin);
                    int cur;
                    src_bytes = new byte[1024];
                    do
                    {
                        cur = attBR.Read(src_bytes, 0, src_bytes.Length);
                        desBW.Write(src_bytes, 0, cur);
                    }
                    while (cur == src_bytes.Length);


                    //write decrypted blocks back to their positions in the file
                    int pos_idx = 0;
                    desBW.Seek(0, SeekOrigin.Begin);
                    // Blocks return to the same offsets as in the other overload: 0, (pos_idx -
                    // 0.5) * 3,072,000 for each middle block, and the final 1024 bytes.
                    desBW.Write(decryptedContents[0], 0, 1024);
                    int n = 0;
                    for (pos_idx = 1; pos_idx < decryptedContents.Count - 1; pos_idx++)
                    {
                        n = (int)((pos_idx - 1 / 2.0) * 3072 * 10 * 100);
                        desBW.Seek(n, SeekOrigin.Begin);
                        desBW.Write(decryptedContents[pos_idx], 0, 1024);
                    }
                    desBW.Seek(-1024, SeekOrigin.End);
                    desBW.Write(decryptedContents[decryptedContents.Count - 1], 0, 1024);
                    desBW.Flush();
                    desFS.Close();
                    desFS.Dispose();
                }
            }
            else
            {
                FileStream desFS = System.IO.File.Open(fullFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                BinaryWriter desBW = new BinaryWriter(desFS);
                //Write Attachment file to current temp dir
                desBW.Seek(0, SeekOrigin.Begin);
                int cur;
                src_bytes = new byte[1024];
                do
                {
                    cur = attBR.Read(src_bytes, 0, src_bytes.Length);
                    desBW.Write(src_bytes, 0, cur);
                }
                while (cur == src_bytes.Length);

                //write decrypted blocks back to their positions in the file
                int pos_idx = 0;
                desBW.Seek(0, SeekOrigin.Begin);
                desBW.Write(decryptedContents[0], 0, 1024);
                int n = 0;
                for (pos_idx = 1; pos_idx < decryptedContents.Count - 1; pos_idx++)
                {
                    n = (int)((pos_idx - 1 / 2.0) * 3072 * 10 * 100);
                    desBW.Seek(n, SeekOrigin.Begin);
                    desBW.Write(decryptedContents[pos_idx], 0, 1024);
                }
                desBW.Seek(-1024, SeekOrigin.End);
                desBW.Write(decryptedContents[decryptedContents.Count - 1], 0, 1024);
                desBW.Flush();
                desFS.Close();
                desFS.Dispose();
            }

            attachmentFS.Close();
            attachmentFS.Dispose();
        }
    }
}
