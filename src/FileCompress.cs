/*
 * Lets a user pick files or folders and pack them into one zip archive. Paths come from a file
 * dialog, drag-and-drop onto the text box, or pasting from the clipboard (Ctrl+V or the context
 * menu). Each of these goes through AddFile, which stores the full paths in _files and lists their
 * last path parts in txtFiles. Saving passes _files to FileCompression.ZipFile on a background
 * thread. The progress bar and the final message are moved back to the UI thread through
 * SuperfluityClass.InvokeRun.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Belvotra.IxveLin.Update;

namespace Belvotra.IxveLin.Update
{
    public class FileCompress : Form
    {
        private Button btnSave;
        private Button btnFiles;
        private TextBox txtFiles;
        private Label lblCompress;
        private ProgressBar pgbComp;
        private ContextMenuStrip ctMenu;
        private ToolStripMenuItem mPaste;
        private IContainer components = null;

        public FileCompress()
        {
            InitializeComponent();
            // InitializeComponent has to run first, because it sets the base title that the
            // version is appended to.
            this.Text = this.Text + " v" + Application.ProductVersion;
            txtFiles.AllowDrop = true;
            // KeyUp fires only when the key is released, and it acts only when the released key is
            // V with Control held.
            txtFiles.KeyUp += (obj, ne) =>
                {
                    if (ne.KeyCode != Keys.V || !ne.Control) return;
                    PasteFile();
                };
        }

        /// <summary>
        /// Full paths of the current selection. It stays null until something is added, and each
        /// AddFile replaces it entirely rather than appending to it.
        /// </summary>
        private string[] _files=null;
        private void AddFile(string[] files)
        {
            List<string> paths = new List<string>();
            StringBuilder s = new StringBuilder();
            foreach (string item in files)
            {
                // Keeps only the text after the last separator, so C:\a\pkg shows as "pkg". A path
                // with no separator gives LastIndexOf -1, so the whole string is kept.
                string dirpath = item.Substring(item.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                s.Append(dirpath);
                s.Append("\r\n");
                paths.Add(item);
            }
            txtFiles.Text = s.ToString();
            // A new selection replaces the old one, so dragging twice keeps only the second batch.
            _files = paths.ToArray();
        }
        private void PasteFile()
        {
            IDataObject iData = Clipboard.GetDataObject();
            // Only file-drop data is taken. Text or images on the clipboard are ignored.
            if (iData.GetDataPresent(DataFormats.FileDrop))
            {
                string[] file = (string[])iData.GetData(DataFormats.FileDrop);
                AddFile(file);
            }
        }

        private void btnFiles_Click(object sender, EventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();
            fd.Multiselect = true;
            if (fd.ShowDialog() == DialogResult.OK)
            {
                AddFile(fd.FileNames);
            }
        }



        private void btnUnZip_Click(object sender, EventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();
            fd.Multiselect = true;
            if (fd.ShowDialog() == DialogResult.OK)
            {
                // Uses only the first selected file and extracts it into a "test" folder beside
                // it, for example C:\out\pkg.zip to C:\out\test\.
                FileCompression.UnZipFile(fd.FileName, fd.FileName.Substring(0, fd.FileName.LastIndexOf("\\") + 1) + "test\\");
                MessageBox.Show("ok!");
            }
        }


        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveFileDialog sv = new SaveFileDialog();
            sv.Filter = ".zip|*.zip";
            sv.FileName = "CyreRiaFile_zip.bmp";
            if (sv.ShowDialog() == DialogResult.OK)
            {
                int total = 0;
                pgbComp.Value = 0;
                // Zipping runs off the UI thread so the window stays responsive. UI updates are
                // marshalled back through InvokeRun.
                SuperfluityClass.RunThread(() =>
                {
                    FileCompression.ZipFile(_files, sv.FileName, () =>
                    {
                        // Called once per top-level item in _files. With 3 items the bar goes to
                        // 33, 66 and 100. Invoke blocks the worker, so the lambda reads total
                        // before it can change again.
                        total++;
                        if (total <= _files.Length)
                            SuperfluityClass.InvokeRun(() => pgbComp.Value = (total * 100) / _files.Length, this);
                    });

                    SuperfluityClass.InvokeRun(() => MessageBox.Show("OK!"), this);
                });
            }

                        
        }



        private void mPaste_Click(object sender, EventArgs e)
        {
            PasteFile();
        }

        private void txtFiles_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Without setting an effect, the drop is refused and DragDrop never fires.
                e.Effect = DragDropEffects.All;
            }
        }

        private void txtFiles_DragDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            AddFile(files);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileCompress));
            this.btnSave = new System.Windows.Forms.Button();
            this.btnFiles = new System.Windows.Forms.Button();
            this.txtFiles = new System.Windows.Forms.TextBox();
            this.ctMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.lblCompress = new System.Windows.Forms.Label();
            this.pgbComp = new System.Windows.Forms.ProgressBar();
            this.ctMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(436, 268);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(77, 23);
            this.btnSave.TabIndex = 17;
            this.btnSave.Text = "压缩";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnFiles
            // 
            this.btnFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFiles.Location = new System.Drawing.Point(436, 4);
            this.btnFiles.Name = "btnFiles";
            this.btnFiles.Size = new System.Drawing.Size(77, 23);
            this.btnFiles.TabIndex = 16;
            this.btnFiles.Text = "添加文件";
            this.btnFiles.UseVisualStyleBackColor = true;
            this.btnFiles.Click += new System.EventHandler(this.btnFiles_Click);
            // 
            // txtFiles
            // 
            this.txtFiles.AllowDrop = true;
            this.txtFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFiles.ContextMenuStrip = this.ctMenu;
            this.txtFiles.Location = new System.Drawing.Point(14, 32);
            this.txtFiles.Multiline = true;
            this.txtFiles.Name = "txtFiles";
            this.txtFiles.ReadOnly = true;
            this.txtFiles.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtFiles.Size = new System.Drawing.Size(499, 211);
            this.txtFiles.TabIndex = 15;
            this.txtFiles.Text = "可通过直接“拖文件”或“粘贴文件”进行添加";
            this.txtFiles.DragDrop += new System.Windows.Forms.DragEventHandler(this.txtFiles_DragDrop);
            this.txtFiles.DragEnter += new System.Windows.Forms.DragEventHandler(this.txtFiles_DragEnter);
            // 
            // ctMenu
            // 
            this.ctMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mPaste});
            this.ctMenu.Name = "ctMenu";
            this.ctMenu.Size = new System.Drawing.Size(95, 26);
            // 
            // mPaste
            // 
            this.mPaste.Name = "mPaste";
            this.mPaste.Size = new System.Drawing.Size(94, 22);
            this.mPaste.Text = "粘贴";
            this.mPaste.Click += new System.EventHandler(this.mPaste_Click);
            // 
            // lblCompress
            // 
            this.lblCompress.AutoSize = true;
            this.lblCompress.Location = new System.Drawing.Point(12, 15);
            this.lblCompress.Name = "lblCompress";
            this.lblCompress.Size = new System.Drawing.Size(65, 12);
            this.lblCompress.TabIndex = 14;
            this.lblCompress.Text = "压缩文件：";
            // 
            // pgbComp
            // 
            this.pgbComp.Location = new System.Drawing.Point(14, 249);
            this.pgbComp.Name = "pgbComp";
            this.pgbComp.Size = new System.Drawing.Size(499, 13);
            this.pgbComp.TabIndex = 18;
            // 
            // FileCompress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(525, 296);
            this.Controls.Add(this.pgbComp);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnFiles);
            this.Controls.Add(this.txtFiles);
            this.Controls.Add(this.lblCompress);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FileCompress";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "升级包专用压缩";
            this.ctMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }





    }
}
