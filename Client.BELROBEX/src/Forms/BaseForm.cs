/*
 * Base for print forms: the constructor stores the form arguments and checks the login token
 * through BLLBarCode, and IsLogin is true only when that check returns 1.
 */
using System.Windows.Forms;
using Client.BELROBEX.BLL;

namespace Client.BELROBEX.Forms
{
    /// <summary>
    /// 打印窗体基类：保存窗体参数并验证登录token
    /// </summary>
    public class BaseForm : Form
    {
        public BaseForm(FrmArgs args)
        {
            CurrentFrmArgs = args;
            //验证token，同时设置打印服务地址
            IsLogin = new BLLBarCode().CheckUserByToken(args) == 1;
        }

        /// <summary>
        /// 当前窗体参数
        /// </summary>
        public FrmArgs CurrentFrmArgs { get; private set; }

        /// <summary>
        /// 是否登录验证通过
        /// </summary>
        public bool IsLogin { get; private set; }
    }
}
