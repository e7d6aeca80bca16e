using System;

namespace Client.BELROBEX.Controls
{
    using System.Windows.Forms;

    /// <summary>
    /// 分页导航栏分页事件
    /// </summary>
    public delegate void PageChangedEventHandler(object sender, EventArgs e);
}
