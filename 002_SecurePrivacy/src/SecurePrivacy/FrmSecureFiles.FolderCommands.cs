using System;
using System.IO;
using System.Windows.Forms;

namespace SecurePrivacy
{
    public partial class FrmSecureFiles : Form
    {
        /// <summary>
        /// Add a new folder under the selected one; its name is then edited in the tree
        /// </summary>
        private void toolStripMenuItemNewFolder_Click(object sender, EventArgs e)
        {
            // The node's Name holds the index of its record in m_StructSecureFiles.
            int parent = int.Parse(treeViewFolders.SelectedNode.Name);
            // Walk the parent's sub folder chain to its last entry; last stays -1 when the parent
            // has no sub folders.
            int last = GlobalFunctions.m_StructSecureFiles[parent].sub_folder;
            if (last != -1)
                for (; GlobalFunctions.m_StructSecureFiles[last].same_level_next != -1; last = GlobalFunctions.m_StructSecureFiles[last].same_level_next) ;//search last sub folder
            // The new record is appended, so its index is Count - 1.
            GlobalFunctions.m_StructSecureFiles.Add(new GlobalFunctions.StructSecureFile("New folder", 0, 0, 0, 0, parent, -1, -1, "", 0, (char)1, (char)1, ""));
            int idx = GlobalFunctions.m_StructSecureFiles.Count - 1;
            // The record count is the int at offset 4 of the index file, where
            // readDbFolderAndFiles reads it back.
            GlobalFunctions.db_idx_fs_bw.Seek(4, SeekOrigin.Begin);
            GlobalFunctions.db_idx_fs_bw.Write(GlobalFunctions.m_StructSecureFiles.Count);
            IndexManagement.InsertNewFolder(parent, -1, last, -1, -1, idx);
            CheckAndAddNewIndexSpaceInFile();
            // The node key is the record index so later int.Parse(node.Name) finds this record.
            TreeNode node = treeViewFolders.SelectedNode.Nodes.Add(idx.ToString(), "New folder");
            treeViewFolders.SelectedNode = node;
            // Label editing is on only for this edit; AfterLabelEdit turns it off again.
            treeViewFolders.LabelEdit = true;
            node.BeginEdit();
        }

        /// <summary>
        /// Keep the name typed for a folder in the tree
        /// </summary>
        private void treeViewFolders_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            treeViewFolders.LabelEdit = false;
            // A blank name or a rename of the root (level 0) is refused, and CancelEdit keeps the
            // old text.
            if (e.Label == null || e.Label.Trim() == "" || e.Node.Level == 0)
            {
                e.CancelEdit = true;
                return;
            }
            int idx = int.Parse(e.Node.Name);
            GlobalFunctions.StructSecureFile folder = GlobalFunctions.m_StructSecureFiles[idx];
            folder.name = e.Label.Trim();
            // The list entry is updated before WriteIndexRecord writes record idx to the file.
            GlobalFunctions.m_StructSecureFiles[idx] = folder;
            IndexManagement.WriteIndexRecord(idx);
            toolStripLblCurFolder.Text = folder.name;
        }

        /// <summary>
        /// Delete the selected folder; it must hold no files and no folders
        /// </summary>
        private void toolStripMenuItemDelFolder_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewFolders.SelectedNode;
            // Child nodes are the sub folders shown and secureDt rows the files shown; deleted
            // entries appear in neither.
            if (node.Nodes.Count > 0 || secureDt.Rows.Count > 0)
            {
                MessageBox.Show("Only an empty folder can be deleted.");
                return;
            }
            if (MessageBox.Show("Delete folder \"" + node.Text + "\"<Yes/No>?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                IndexManagement.DeleteFolder(int.Parse(node.Name));
                // Select the parent before removing the node.
                treeViewFolders.SelectedNode = node.Parent;
                node.Remove();
            }
        }

        /// <summary>
        /// Add one disk file to the selected folder
        /// </summary>
        private void addNewFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Cleared so the dialog does not offer the previous choice.
            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                AddExistedFileIntoAFolder(openFileDialog1.FileName);
                enableFileEdit(true);
            }
        }

        /// <summary>
        /// Close the open document: the text in the editor (asking to save changes) or the image
        /// </summary>
        private void toolStripBtnCloseDoc_Click(object sender, EventArgs e)
        {
            // Changes are saved before the editor text is cleared.
            SaveChangesOfText();
            textBoxEdit.Text = "";
            textBoxEdit.Visible = true;
            hideImageScreen(true);
            ClosePDF();
            if (FullImg != null)
            {
                // Set to null after disposing so a later close does not dispose it again.
                FullImg.Dispose();
                FullImg = null;
            }
            open_image_file_name = "";
            toolStripBtnCloseDoc.Enabled = false;
        }
    }
}
