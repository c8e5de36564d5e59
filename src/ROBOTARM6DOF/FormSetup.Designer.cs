namespace ROBOTARM6DOF
{
    partial class FormSetup
    {
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.txtFluidComPort = new System.Windows.Forms.TextBox();
            this.txtMach3Feed = new System.Windows.Forms.TextBox();
            this.cbActiveBoard = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtFluidComPort
            // 
            this.txtFluidComPort.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtFluidComPort.Location = new System.Drawing.Point(196, 85);
            this.txtFluidComPort.Margin = new System.Windows.Forms.Padding(4);
            this.txtFluidComPort.Name = "txtFluidComPort";
            this.txtFluidComPort.Size = new System.Drawing.Size(166, 22);
            this.txtFluidComPort.TabIndex = 1;
            this.txtFluidComPort.Visible = false;
            // 
            // txtMach3Feed
            // 
            this.txtMach3Feed.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtMach3Feed.Location = new System.Drawing.Point(196, 132);
            this.txtMach3Feed.Margin = new System.Windows.Forms.Padding(4);
            this.txtMach3Feed.Name = "txtMach3Feed";
            this.txtMach3Feed.Size = new System.Drawing.Size(166, 22);
            this.txtMach3Feed.TabIndex = 2;
            this.txtMach3Feed.Visible = false;
            // 
            // cbActiveBoard
            // 
            this.cbActiveBoard.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbActiveBoard.FormattingEnabled = true;
            this.cbActiveBoard.Items.AddRange(new object[] {
            "Mach3",
            "FluidNC"});
            this.cbActiveBoard.Location = new System.Drawing.Point(196, 34);
            this.cbActiveBoard.Margin = new System.Windows.Forms.Padding(4);
            this.cbActiveBoard.Name = "cbActiveBoard";
            this.cbActiveBoard.Size = new System.Drawing.Size(304, 24);
            this.cbActiveBoard.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(65, 37);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(124, 27);
            this.label1.TabIndex = 8;
            this.label1.Text = "cbActiveBoard";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(65, 86);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(124, 27);
            this.label2.TabIndex = 9;
            this.label2.Text = "txtFluidComPort";
            this.label2.Visible = false;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(65, 133);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(124, 27);
            this.label3.TabIndex = 10;
            this.label3.Text = " txtMach3Feed";
            this.label3.Visible = false;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(402, 97);
            this.btnSave.Margin = new System.Windows.Forms.Padding(4);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(139, 48);
            this.btnSave.TabIndex = 11;
            this.btnSave.Text = "S A V E";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbActiveBoard);
            this.groupBox1.Controls.Add(this.txtFluidComPort);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.txtMach3Feed);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(22, 5);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(519, 85);
            this.groupBox1.TabIndex = 12;
            this.groupBox1.TabStop = false;
            // 
            // FormSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(933, 554);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnSave);
            this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(222)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FormSetup";
            this.Text = "FormSetup";
            this.Load += new System.EventHandler(this.FormSetup_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TextBox txtFluidComPort;
        private System.Windows.Forms.TextBox txtMach3Feed;
        private System.Windows.Forms.ComboBox cbActiveBoard;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.GroupBox groupBox1;
    }
}
