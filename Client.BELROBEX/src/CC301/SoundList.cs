/*
 * Shows one page of call records in a grid and plays or stops the recording file whose path is
 * stored in each row. Loading and every page change call DatasBind, which fetches the page through
 * CCBll, adds a status text column, updates the pager and rebinds the grid. Play stores the
 * clicked row's path in CurrentSoundid, and both stop and form closing pass that stored path to
 * CCHelper.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Client.BELROBEX;
using Client.BELROBEX.BLL;
using Client.BELROBEX.Helpers;
using Client.BELROBEX.Forms;
using Client.BELROBEX.Controls;
using XFrame.Util;
using System.IO;

namespace Client.BELROBEX.CC301
{
    public partial class SoundList : Form
    {
        public SoundList()
        {
            InitializeComponent();
            // The handler is attached after InitializeComponent because Dgvlist only exists once
            // that has run. Turning off AutoGenerateColumns keeps extra table columns such as
            // state out of the grid.
            Dgvlist.CellContentClick += new DataGridViewCellEventHandler(Dgvlist_CellContentClick);
            Dgvlist.AutoGenerateColumns = false; 
        }
        /// <summary>
        /// Path of the last recording started with play; it stays null until the first play.
        /// </summary>
        protected string CurrentSoundid { get; set; }
        private void SoundList_Load(object sender, EventArgs e)
        { 
            DatasBind();
        }

        #region 一行操作
        /// <summary>
        /// 一行操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Dgvlist_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Indexes 0 to 4 are the text columns; only the play and stop button columns lie
            // beyond them. A header click arrives with row index -1 and is ignored.
            if (e.ColumnIndex > 4 && e.RowIndex >= 0)
            {
                // The path comes from the hidden soundid column of the clicked row, so both
                // buttons first check that this row's own file exists.
                string soundid = XFrame.Util._c.IfNull(this.Dgvlist["soundid", e.RowIndex].Value);
                if (!string.IsNullOrEmpty(soundid))
                {

                    if (File.Exists(soundid.Trim()))
                    {
                        if (Dgvlist.Columns[e.ColumnIndex].Name == "play")
                        {
                            CurrentSoundid = soundid.Trim();
                            CCHelper.sound_play(CurrentSoundid);
                        }
                        else if (Dgvlist.Columns[e.ColumnIndex].Name == "stop")
                        {
                            // Stop passes the path stored by the last play, not the clicked row's
                            // path, which only served the existence check above.
                            CCHelper.sound_stop(CurrentSoundid);
                        }
                        else if (Dgvlist.Columns[e.ColumnIndex].Name == "pause")
                        {
                        }
                    }
                    else
                    {
                        MessageBox.Show("文件不存在，或已被删除或移动！");
                    }
                }
                else
                {
                    MessageBox.Show("找不到录音文件！");
                }
            }
        }
        #endregion

        #region 加载当前页数据
        /// <summary>
        /// 加载Grid数据
        /// </summary>
        private void DatasBind()
        {
            int Count = 0;
            // GetCalls returns one page of rows and writes the total record count into Count,
            // which the pager needs for its page total.
            DataTable dt = CCBll.GetCalls(Pager1.PageSize, Pager1.CurrentPage, ref Count);
            if (dt != null && dt.Rows.Count > 0)
            {
                // The status column is added only when rows came back: state 1 becomes 是 and every
                // other value becomes 否.
                dt.Columns.Add(new DataColumn("statename", typeof(String)));
                foreach (DataRow dr in dt.Rows)
                {
                    if (XFrame.Util._c.ToInt(dr["state"]) == 1)
                    {
                        dr["statename"] = "是";
                    }
                    else
                    {
                        dr["statename"] = "否";
                    }
                }
            }
            // RecordCount is set before InitPageInfo so the pager works from the new total. A null
            // table still reaches DataSource and empties the grid.
            Pager1.RecordCount = Count;
            Pager1.InitPageInfo();
            Dgvlist.DataSource = dt;

        }
        #endregion

        #region Dispose
        private void SoundList_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Passes the last played path, which is still null if nothing was played.
            CCHelper.sound_stop(CurrentSoundid);
        }
        #endregion

        /// <summary>
        /// 第X页计数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Pager1_PageChanged(object sender, EventArgs e)
        {
            DatasBind();
        }

        private void btnUpload_Click(object sender, EventArgs e)
        {
            CCBll.SoundsPost();
        }


    }
}
