namespace Client.BELROBEX.CC301
{
    partial class SoundList
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SoundList));
            this.Dgvlist = new System.Windows.Forms.DataGridView();
            this.btnUpload = new System.Windows.Forms.Button();
            this.Pager1 = new Client.BELROBEX.Controls.WinFormPager();
            this.cname = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.createtime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.statename = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.phone = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.soundid = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.play = new System.Windows.Forms.DataGridViewButtonColumn();
            this.stop = new System.Windows.Forms.DataGridViewButtonColumn();
            ((System.ComponentModel.ISupportInitialize)(this.Dgvlist)).BeginInit();
            this.SuspendLayout();
            // 
            // Dgvlist
            // 
            this.Dgvlist.AllowUserToAddRows = false;
            this.Dgvlist.AllowUserToDeleteRows = false;
            this.Dgvlist.AllowUserToResizeRows = false;
            this.Dgvlist.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Dgvlist.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.Dgvlist.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cname,
            this.createtime,
            this.statename,
            this.phone,
            this.soundid,
            this.play,
            this.stop});
            this.Dgvlist.Location = new System.Drawing.Point(13, 25);
            this.Dgvlist.Name = "Dgvlist";
            this.Dgvlist.ReadOnly = true;
            this.Dgvlist.RowTemplate.Height = 23;
            this.Dgvlist.Size = new System.Drawing.Size(565, 596);
            this.Dgvlist.TabIndex = 0;
            // 
            // btnUpload
            // 
            this.btnUpload.Location = new System.Drawing.Point(450, 1);
            this.btnUpload.Name = "btnUpload";
            this.btnUpload.Size = new System.Drawing.Size(75, 20);
            this.btnUpload.TabIndex = 2;
            this.btnUpload.Text = "上传记录";
            this.btnUpload.UseVisualStyleBackColor = true;
            this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
            // 
            // Pager1
            // 
            this.Pager1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Pager1.CurrentPage = 1;
            this.Pager1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Pager1.Location = new System.Drawing.Point(13, 1);
            this.Pager1.Name = "Pager1";
            this.Pager1.PageSize = 30;
            this.Pager1.RecordCount = 0;
            this.Pager1.Size = new System.Drawing.Size(565, 24);
            this.Pager1.TabIndex = 1;
            this.Pager1.PageChanged += new Client.BELROBEX.Controls.PageChangedEventHandler(this.Pager1_PageChanged);
            // 
            // cname
            // 
            this.cname.DataPropertyName = "CNAME";
            this.cname.HeaderText = "名称";
            this.cname.Name = "cname";
            this.cname.ReadOnly = true;
            // 
            // createtime
            // 
            this.createtime.DataPropertyName = "CDATE";
            this.createtime.HeaderText = "时间";
            this.createtime.Name = "createtime";
            this.createtime.ReadOnly = true;
            // 
            // statename
            // 
            this.statename.DataPropertyName = "STATENAME";
            this.statename.HeaderText = "状态";
            this.statename.Name = "statename";
            this.statename.ReadOnly = true;
            // 
            // phone
            // 
            this.phone.DataPropertyName = "PHONE";
            this.phone.HeaderText = "来电号码";
            this.phone.Name = "phone";
            this.phone.ReadOnly = true;
            // 
            // soundid
            // 
            this.soundid.DataPropertyName = "SOUNDID";
            this.soundid.HeaderText = "路径";
            this.soundid.Name = "soundid";
            this.soundid.ReadOnly = true;
            this.soundid.Visible = false;
            // 
            // play
            // 
            this.play.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.play.DataPropertyName = "soundid";
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.NullValue = "播放";
            this.play.DefaultCellStyle = dataGridViewCellStyle1;
            this.play.FillWeight = 80F;
            this.play.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.play.HeaderText = "";
            this.play.Name = "play";
            this.play.ReadOnly = true;
            this.play.Text = "播放";
            this.play.UseColumnTextForButtonValue = true;
            this.play.Width = 60;
            // 
            // stop
            // 
            this.stop.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.stop.DataPropertyName = "soundid";
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.NullValue = "停止";
            this.stop.DefaultCellStyle = dataGridViewCellStyle2;
            this.stop.FillWeight = 80F;
            this.stop.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.stop.HeaderText = "";
            this.stop.Name = "stop";
            this.stop.ReadOnly = true;
            this.stop.Text = "停止";
            this.stop.UseColumnTextForButtonValue = true;
            this.stop.Width = 60;
            // 
            // SoundList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(590, 633);
            this.Controls.Add(this.btnUpload);
            this.Controls.Add(this.Pager1);
            this.Controls.Add(this.Dgvlist);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "SoundList";
            this.ShowInTaskbar = false;
            this.Text = "电话录音清单";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SoundList_FormClosed);
            this.Load += new System.EventHandler(this.SoundList_Load);
            ((System.ComponentModel.ISupportInitialize)(this.Dgvlist)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView Dgvlist;
        private Client.BELROBEX.Controls.WinFormPager Pager1;
        private System.Windows.Forms.Button btnUpload;
        private System.Windows.Forms.DataGridViewTextBoxColumn cname;
        private System.Windows.Forms.DataGridViewTextBoxColumn createtime;
        private System.Windows.Forms.DataGridViewTextBoxColumn statename;
        private System.Windows.Forms.DataGridViewTextBoxColumn phone;
        private System.Windows.Forms.DataGridViewTextBoxColumn soundid;
        private System.Windows.Forms.DataGridViewButtonColumn play;
        private System.Windows.Forms.DataGridViewButtonColumn stop;
    }
}
