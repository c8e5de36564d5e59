using System.Windows.Forms;

namespace CSVEditor
{
    partial class FormWPS
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormWPS));
            dgvRecord = new System.Windows.Forms.DataGridView();
            btnOpenFile = new System.Windows.Forms.Button();
            btnSave = new System.Windows.Forms.Button();
            statusStrip1 = new System.Windows.Forms.StatusStrip();
            TSSLFileStatus = new System.Windows.Forms.ToolStripStatusLabel();
            toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            btnSaveAs = new System.Windows.Forms.Button();
            chkAddQuotationMarks = new System.Windows.Forms.CheckBox();
            textBox1 = new System.Windows.Forms.TextBox();
            e_ROW = new System.Windows.Forms.TextBox();
            e_COL = new System.Windows.Forms.TextBox();
            OnEditLine = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            txtSearch = new System.Windows.Forms.TextBox();
            FILE_NAME = new System.Windows.Forms.TextBox();
            label4 = new System.Windows.Forms.Label();
            Select_File = new System.Windows.Forms.Button();
            OnDelLine = new System.Windows.Forms.Button();
            OnInsertLine = new System.Windows.Forms.Button();
            OnAddLine = new System.Windows.Forms.Button();
            groupBox1 = new System.Windows.Forms.GroupBox();
            groupRadioButton = new System.Windows.Forms.GroupBox();
            CMDinput = new System.Windows.Forms.TextBox();
            NC_FILE = new System.Windows.Forms.TextBox();
            GO_Ln = new System.Windows.Forms.TextBox();
            BtnNewFile = new System.Windows.Forms.Button();
            btnSTRAT = new System.Windows.Forms.Button();
            STOP_RUN = new System.Windows.Forms.Button();
            pictureRUN = new System.Windows.Forms.GroupBox();
            checkRUN = new System.Windows.Forms.CheckBox();
            picRUNNING = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)dgvRecord).BeginInit();
            statusStrip1.SuspendLayout();
            groupBox1.SuspendLayout();
            groupRadioButton.SuspendLayout();
            pictureRUN.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)picRUNNING).BeginInit();
            SuspendLayout();
            // 
            // dgvRecord
            // 
            dgvRecord.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            dgvRecord.Location = new System.Drawing.Point(2, 38);
            dgvRecord.Margin = new System.Windows.Forms.Padding(2);
            dgvRecord.Name = "dgvRecord";
            dgvRecord.RowHeadersWidth = 51;
            dgvRecord.RowTemplate.Height = 24;
            dgvRecord.Size = new System.Drawing.Size(581, 608);
            dgvRecord.TabIndex = 0;
            dgvRecord.CellDoubleClick += dgvRecord_CellDoubleClick;
            // 
            // btnOpenFile
            // 
            btnOpenFile.Location = new System.Drawing.Point(71, 11);
            btnOpenFile.Margin = new System.Windows.Forms.Padding(2);
            btnOpenFile.Name = "btnOpenFile";
            btnOpenFile.Size = new System.Drawing.Size(65, 24);
            btnOpenFile.TabIndex = 1;
            btnOpenFile.Text = "Open File";
            btnOpenFile.UseVisualStyleBackColor = true;
            btnOpenFile.Click += BtnOpen_Click;
            // 
            // btnSave
            // 
            btnSave.Enabled = false;
            btnSave.Location = new System.Drawing.Point(140, 11);
            btnSave.Margin = new System.Windows.Forms.Padding(2);
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(102, 24);
            btnSave.TabIndex = 2;
            btnSave.Text = "Save Current File";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += BtnSave_Click;
            // 
            // statusStrip1
            // 
            statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { TSSLFileStatus, toolStripStatusLabel1, toolStripStatusLabel2 });
            statusStrip1.Location = new System.Drawing.Point(0, 779);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 10, 0);
            statusStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            statusStrip1.Size = new System.Drawing.Size(583, 22);
            statusStrip1.TabIndex = 3;
            statusStrip1.Text = "statusStrip1";
            // 
            // TSSLFileStatus
            // 
            TSSLFileStatus.Name = "TSSLFileStatus";
            TSSLFileStatus.Size = new System.Drawing.Size(86, 17);
            TSSLFileStatus.Text = "No File Loaded";
            // 
            // toolStripStatusLabel1
            // 
            toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripStatusLabel2
            // 
            toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            toolStripStatusLabel2.Size = new System.Drawing.Size(118, 17);
            toolStripStatusLabel2.Text = "toolStripStatusLabel2";
            // 
            // btnSaveAs
            // 
            btnSaveAs.Enabled = false;
            btnSaveAs.Location = new System.Drawing.Point(246, 11);
            btnSaveAs.Margin = new System.Windows.Forms.Padding(2);
            btnSaveAs.Name = "btnSaveAs";
            btnSaveAs.Size = new System.Drawing.Size(64, 24);
            btnSaveAs.TabIndex = 4;
            btnSaveAs.Text = "Save As";
            btnSaveAs.UseVisualStyleBackColor = true;
            btnSaveAs.Click += BtnSaveAs_Click;
            // 
            // chkAddQuotationMarks
            // 
            chkAddQuotationMarks.AutoSize = true;
            chkAddQuotationMarks.Location = new System.Drawing.Point(22, 142);
            chkAddQuotationMarks.Margin = new System.Windows.Forms.Padding(2);
            chkAddQuotationMarks.Name = "chkAddQuotationMarks";
            chkAddQuotationMarks.Size = new System.Drawing.Size(126, 17);
            chkAddQuotationMarks.TabIndex = 5;
            chkAddQuotationMarks.Text = "Add Quotation Marks";
            chkAddQuotationMarks.UseVisualStyleBackColor = true;
            chkAddQuotationMarks.Visible = false;
            // 
            // textBox1
            // 
            textBox1.Location = new System.Drawing.Point(191, 93);
            textBox1.Margin = new System.Windows.Forms.Padding(2);
            textBox1.Name = "textBox1";
            textBox1.Size = new System.Drawing.Size(221, 20);
            textBox1.TabIndex = 6;
            // 
            // e_ROW
            // 
            e_ROW.Location = new System.Drawing.Point(98, 93);
            e_ROW.Margin = new System.Windows.Forms.Padding(2);
            e_ROW.Name = "e_ROW";
            e_ROW.Size = new System.Drawing.Size(34, 20);
            e_ROW.TabIndex = 7;
            // 
            // e_COL
            // 
            e_COL.Location = new System.Drawing.Point(145, 93);
            e_COL.Margin = new System.Windows.Forms.Padding(2);
            e_COL.Name = "e_COL";
            e_COL.Size = new System.Drawing.Size(35, 20);
            e_COL.TabIndex = 8;
            // 
            // OnEditLine
            // 
            OnEditLine.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            OnEditLine.Font = new System.Drawing.Font("Arial Narrow", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            OnEditLine.ForeColor = System.Drawing.Color.Yellow;
            OnEditLine.Location = new System.Drawing.Point(96, 9);
            OnEditLine.Margin = new System.Windows.Forms.Padding(2);
            OnEditLine.Name = "OnEditLine";
            OnEditLine.Size = new System.Drawing.Size(88, 35);
            OnEditLine.TabIndex = 9;
            OnEditLine.Text = "EDIT";
            OnEditLine.UseVisualStyleBackColor = false;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(97, 72);
            label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(34, 13);
            label1.TabIndex = 10;
            label1.Text = "ROW";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(149, 72);
            label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(28, 13);
            label2.TabIndex = 11;
            label2.Text = "COL";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(270, 72);
            label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(51, 13);
            label3.TabIndex = 12;
            label3.Text = "Data Edit";
            // 
            // txtSearch
            // 
            txtSearch.Location = new System.Drawing.Point(21, 164);
            txtSearch.Name = "txtSearch";
            txtSearch.Size = new System.Drawing.Size(588, 20);
            txtSearch.TabIndex = 13;
            // 
            // FILE_NAME
            // 
            FILE_NAME.Enabled = false;
            FILE_NAME.Location = new System.Drawing.Point(21, 118);
            FILE_NAME.Margin = new System.Windows.Forms.Padding(2);
            FILE_NAME.Name = "FILE_NAME";
            FILE_NAME.Size = new System.Drawing.Size(543, 20);
            FILE_NAME.TabIndex = 15;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(19, 96);
            label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(58, 13);
            label4.TabIndex = 16;
            label4.Text = "Fie Name :";
            // 
            // Select_File
            // 
            Select_File.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            Select_File.Font = new System.Drawing.Font("Arial Narrow", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Select_File.ForeColor = System.Drawing.Color.Yellow;
            Select_File.Location = new System.Drawing.Point(372, 9);
            Select_File.Margin = new System.Windows.Forms.Padding(2);
            Select_File.Name = "Select_File";
            Select_File.Size = new System.Drawing.Size(105, 35);
            Select_File.TabIndex = 17;
            Select_File.Text = "Select File";
            Select_File.UseVisualStyleBackColor = false;
            // 
            // OnDelLine
            // 
            OnDelLine.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            OnDelLine.Font = new System.Drawing.Font("Arial Narrow", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            OnDelLine.ForeColor = System.Drawing.Color.Yellow;
            OnDelLine.Location = new System.Drawing.Point(280, 9);
            OnDelLine.Margin = new System.Windows.Forms.Padding(2);
            OnDelLine.Name = "OnDelLine";
            OnDelLine.Size = new System.Drawing.Size(88, 35);
            OnDelLine.TabIndex = 18;
            OnDelLine.Text = "DELE";
            OnDelLine.UseVisualStyleBackColor = false;
            // 
            // OnInsertLine
            // 
            OnInsertLine.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            OnInsertLine.Font = new System.Drawing.Font("Arial Narrow", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            OnInsertLine.ForeColor = System.Drawing.Color.Yellow;
            OnInsertLine.Location = new System.Drawing.Point(188, 9);
            OnInsertLine.Margin = new System.Windows.Forms.Padding(2);
            OnInsertLine.Name = "OnInsertLine";
            OnInsertLine.Size = new System.Drawing.Size(88, 35);
            OnInsertLine.TabIndex = 19;
            OnInsertLine.Text = "Insert";
            OnInsertLine.UseVisualStyleBackColor = false;
            // 
            // OnAddLine
            // 
            OnAddLine.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            OnAddLine.Font = new System.Drawing.Font("Arial Narrow", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            OnAddLine.ForeColor = System.Drawing.Color.Yellow;
            OnAddLine.Location = new System.Drawing.Point(4, 9);
            OnAddLine.Margin = new System.Windows.Forms.Padding(2);
            OnAddLine.Name = "OnAddLine";
            OnAddLine.Size = new System.Drawing.Size(88, 35);
            OnAddLine.TabIndex = 20;
            OnAddLine.Text = "ADD";
            OnAddLine.UseVisualStyleBackColor = false;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(chkAddQuotationMarks);
            groupBox1.Controls.Add(txtSearch);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(FILE_NAME);
            groupBox1.Controls.Add(textBox1);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(e_ROW);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(e_COL);
            groupBox1.Controls.Add(label1);
            groupBox1.Location = new System.Drawing.Point(902, 619);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(390, 196);
            groupBox1.TabIndex = 21;
            groupBox1.TabStop = false;
            groupBox1.Text = "groupBox1";
            groupBox1.Visible = false;
            // 
            // groupRadioButton
            // 
            groupRadioButton.BackColor = System.Drawing.Color.DimGray;
            groupRadioButton.Controls.Add(CMDinput);
            groupRadioButton.Controls.Add(NC_FILE);
            groupRadioButton.Controls.Add(GO_Ln);
            groupRadioButton.Controls.Add(Select_File);
            groupRadioButton.Controls.Add(OnDelLine);
            groupRadioButton.Controls.Add(OnInsertLine);
            groupRadioButton.Controls.Add(OnAddLine);
            groupRadioButton.Controls.Add(OnEditLine);
            groupRadioButton.Location = new System.Drawing.Point(2, 433);
            groupRadioButton.Name = "groupRadioButton";
            groupRadioButton.Size = new System.Drawing.Size(484, 114);
            groupRadioButton.TabIndex = 22;
            groupRadioButton.TabStop = false;
            // 
            // CMDinput
            // 
            CMDinput.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            CMDinput.Location = new System.Drawing.Point(6, 49);
            CMDinput.Name = "CMDinput";
            CMDinput.Size = new System.Drawing.Size(84, 23);
            CMDinput.TabIndex = 51;
            CMDinput.Text = "S0";
            // 
            // NC_FILE
            // 
            NC_FILE.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            NC_FILE.Location = new System.Drawing.Point(190, 49);
            NC_FILE.Name = "NC_FILE";
            NC_FILE.Size = new System.Drawing.Size(287, 23);
            NC_FILE.TabIndex = 50;
            // 
            // GO_Ln
            // 
            GO_Ln.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            GO_Ln.Location = new System.Drawing.Point(96, 49);
            GO_Ln.Name = "GO_Ln";
            GO_Ln.Size = new System.Drawing.Size(88, 23);
            GO_Ln.TabIndex = 47;
            GO_Ln.Text = "S0";
            // 
            // BtnNewFile
            // 
            BtnNewFile.Location = new System.Drawing.Point(2, 11);
            BtnNewFile.Margin = new System.Windows.Forms.Padding(2);
            BtnNewFile.Name = "BtnNewFile";
            BtnNewFile.Size = new System.Drawing.Size(65, 24);
            BtnNewFile.TabIndex = 23;
            BtnNewFile.Text = "New File";
            BtnNewFile.UseVisualStyleBackColor = true;
            BtnNewFile.Click += BtnNewFile_Click;
            // 
            // btnSTRAT
            // 
            btnSTRAT.BackgroundImage = (System.Drawing.Image)resources.GetObject("btnSTRAT.BackgroundImage");
            btnSTRAT.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            btnSTRAT.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnSTRAT.Location = new System.Drawing.Point(357, 11);
            btnSTRAT.Name = "btnSTRAT";
            btnSTRAT.Size = new System.Drawing.Size(129, 24);
            btnSTRAT.TabIndex = 24;
            btnSTRAT.UseVisualStyleBackColor = true;
            btnSTRAT.Click += btnSTRAT_Click;
            // 
            // STOP_RUN
            // 
            STOP_RUN.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            STOP_RUN.BackgroundImage = (System.Drawing.Image)resources.GetObject("STOP_RUN.BackgroundImage");
            STOP_RUN.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            STOP_RUN.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            STOP_RUN.Location = new System.Drawing.Point(356, 16);
            STOP_RUN.Name = "STOP_RUN";
            STOP_RUN.Size = new System.Drawing.Size(118, 44);
            STOP_RUN.TabIndex = 26;
            STOP_RUN.UseVisualStyleBackColor = false;
            STOP_RUN.Click += STOP_RUN_Click;
            // 
            // pictureRUN
            // 
            pictureRUN.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            pictureRUN.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            pictureRUN.Controls.Add(checkRUN);
            pictureRUN.Controls.Add(STOP_RUN);
            pictureRUN.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            pictureRUN.Location = new System.Drawing.Point(0, 429);
            pictureRUN.Name = "pictureRUN";
            pictureRUN.Size = new System.Drawing.Size(486, 72);
            pictureRUN.TabIndex = 27;
            pictureRUN.TabStop = false;
            pictureRUN.Visible = false;
            // 
            // checkRUN
            // 
            checkRUN.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            checkRUN.Enabled = false;
            checkRUN.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            checkRUN.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            checkRUN.ForeColor = System.Drawing.Color.Yellow;
            checkRUN.Location = new System.Drawing.Point(6, 37);
            checkRUN.Name = "checkRUN";
            checkRUN.Size = new System.Drawing.Size(266, 23);
            checkRUN.TabIndex = 48;
            checkRUN.Text = "RUN - Wait State Program";
            checkRUN.UseVisualStyleBackColor = false;
            // 
            // picRUNNING
            // 
            picRUNNING.BackgroundImage = (System.Drawing.Image)resources.GetObject("picRUNNING.BackgroundImage");
            picRUNNING.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            picRUNNING.Location = new System.Drawing.Point(0, 0);
            picRUNNING.Name = "picRUNNING";
            picRUNNING.Size = new System.Drawing.Size(493, 38);
            picRUNNING.TabIndex = 28;
            picRUNNING.TabStop = false;
            picRUNNING.Visible = false;
            // 
            // FormWPS
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(583, 801);
            Controls.Add(picRUNNING);
            Controls.Add(pictureRUN);
            Controls.Add(btnSTRAT);
            Controls.Add(groupRadioButton);
            Controls.Add(BtnNewFile);
            Controls.Add(groupBox1);
            Controls.Add(btnSaveAs);
            Controls.Add(statusStrip1);
            Controls.Add(btnSave);
            Controls.Add(btnOpenFile);
            Controls.Add(dgvRecord);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Margin = new System.Windows.Forms.Padding(2);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormWPS";
            Text = "Wait State Program";
            ((System.ComponentModel.ISupportInitialize)dgvRecord).EndInit();
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupRadioButton.ResumeLayout(false);
            groupRadioButton.PerformLayout();
            pictureRUN.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)picRUNNING).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }



        #endregion

        private System.Windows.Forms.DataGridView dgvRecord;
        private System.Windows.Forms.Button btnOpenFile;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel TSSLFileStatus;
        private System.Windows.Forms.Button btnSaveAs;
        private System.Windows.Forms.CheckBox chkAddQuotationMarks;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox e_ROW;
        private System.Windows.Forms.TextBox e_COL;
        private System.Windows.Forms.Button OnEditLine;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtSearch;
        private System.Windows.Forms.TextBox FILE_NAME;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button Select_File;
        private System.Windows.Forms.Button OnDelLine;
        private System.Windows.Forms.Button OnInsertLine;
        private System.Windows.Forms.Button OnAddLine;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupRadioButton;
        private System.Windows.Forms.TextBox GO_Ln;
        private System.Windows.Forms.TextBox NC_FILE;
        private System.Windows.Forms.Button BtnNewFile;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private TextBox CMDinput;
        private Button btnSTRAT;
        private Button STOP_RUN;
        private GroupBox pictureRUN;
        private CheckBox checkRUN;
        private PictureBox picRUNNING;
    }
}
