/*
 * Turns a JSON print request into a print action. ClientInfo reads the request fields, rejects
 * requests without rentid, chainid or token, and hands BARCODE_ bill types to BillPrinter. Other
 * types go into a dictionary of form arguments, and the login values are stored in AppUtil.
 * Depending on isview, flagid and rdlcid, it then prints a bill through PrintOrderInfo or opens a
 * layout list through PrintStyleList; each of these picks a browser-based or a plain form by
 * isweb. The result is a colon-joined string of print count, bill type and id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using XFrame.Util;
using Client.BELROBEX;

namespace JalnoVan
{
    /// <summary>
    /// 打印
    /// </summary>
    public class Printer
    {
        /// <summary>
        /// 服务端数据处理
        /// </summary>
        /// <param name="str">打印参数值</param>
        /// <param name="source">附带数据</param>
        /// <param name="isweb">是否使用表格控件方式</param>
        /// <returns></returns>
        public string ClientInfo(string str, string source = "", int isweb = 0)
        {
            // Parse throws on text that is not JSON, and that exception reaches the caller.
            JToken jToken = JToken.Parse(str);
            if (jToken == null)
            {
                throw new Exception("不是有效数据格式，打印失败！");
            }
            string rentid = _c.IfNull(jToken.Value<string>("rentid"));//加密过的org
            string chainid = _c.IfNull(jToken.Value<string>("chainid"));//加密过的公司

            string localrentid = _c.IfNull(jToken.Value<string>("localrentid"));//账套中找打印机
            string localchainid = _c.IfNull(jToken.Value<string>("localchainid"));//账套中找打印机


            string userid = _c.IfNull(jToken.Value<string>("userid"));
            string token = _c.IfNull(jToken.Value<string>("token"));
            int ispopup = _c.ToInt(jToken.Value<string>("ispopup"));

            int num = _c.ToInt(jToken.Value<string>("num"));
            string action = _c.IfNull(jToken.Value<string>("action"));
            string parameter = _c.IfNull(jToken.Value<string>("parameter"));
            string moduleid = _c.IfNull(jToken.Value<string>("moduleid"));
            string isview = _c.IfNull(jToken.Value<string>("isview"));
            string flagid = _c.IfNull(jToken.Value<string>("flagid"));

            string id = _c.IfNull(jToken.Value<string>("id"));
            string rdlcid = _c.IfNull(jToken.Value<string>("rdlcid"));
            // billtype is uppercased so the prefix test and the switch below ignore case; for
            // example "member" becomes "MEMBER" and then "Member".
            string billtype = _c.IfNull(jToken.Value<string>("billtype")).ToUpper();
            string _ccd = _c.IfNull(jToken.Value<string>("_ccd"));

            int confirm = _c.ToInt(jToken.Value<string>("confirm"));

            // An incomplete request is logged and answered with a message string, not an
            // exception.
            if (string.IsNullOrEmpty(rentid) || string.IsNullOrEmpty(chainid) || string.IsNullOrEmpty(token))
            {
                XFrame.Data.JLogger.Current.Error("参数不完整：" + str);
                return "参数不完整：" + str;
            }
            else if (billtype.StartsWith("BARCODE_"))
            {
                // Barcode requests skip the form path. The raw billtype loses its BARCODE_ prefix
                // in any case, rentid and chainid are decrypted into numbers, and BillPrinter.Print
                // is called, so "BARCODE_PRODUCT" returns "1:1:PRODUCT".
                BillPrinterData data = new BillPrinterData()
                {
                    XmlDatas = _c.IfNull(jToken.Value<string>("datas")),
                    BillId = _c.ToInt(jToken.Value<string>("id")),
                    BillType = _c.IfNull(jToken.Value<string>("billtype")).Substring("BARCODE_".Length),
                    LoginToken = _c.IfNull(jToken.Value<string>("token")),
                    PrintNumber = _c.ToInt(jToken.Value<string>("num")),
                    RdlcId = _c.ToInt(jToken.Value<string>("rdlcid")),
                    RentId = _c.ToInt(Coder.Decrypt(jToken.Value<string>("rentid"))),
                    ChainId = _c.ToInt(Coder.Decrypt(jToken.Value<string>("chainid"))),
                    UserId = _c.ToInt(jToken.Value<string>("userid")),
                    ZenberexId = _c.ToInt(jToken.Value<string>("xid")),
                };

                BillPrinter.Print(data);
                return "1:1:" + data.BillType;
            }
            else
            {
                // Known types are mapped back to their mixed-case names; any other value is passed
                // on uppercased.
                switch (billtype)
                {
                    case "CARD": billtype = "Card"; break;
                    case "MEMBER": billtype = "Member"; break;
                    case "CUSTOMERRELATION": billtype = "CustomerRelation"; break;
                    case "PRODUCT": billtype = "Product"; break;
                    case "STRUCTURE": billtype = "Structure"; break;
                    case "RECHARGE": billtype = "Recharge"; break;
                    case "MQUICKORDER": billtype = "MQuickOrder"; break;
                    case "TPACKAGE": billtype = "TPackage"; break;
                    case "PUSHPRODUCTTOCUSTOMER": billtype = "PushProductToCustomer"; break;
                }

                // orderid and id hold the same value, a num of 0 becomes "1", and isencrypt is "0"
                // because the ids stored below are already decrypted.
                Dictionary<string, string> frmArgs = new Dictionary<string, string>();
                frmArgs["flagid"] = flagid;
                frmArgs["moduleid"] = moduleid;
                frmArgs["orderid"] = id;
                frmArgs["action"] = action;
                frmArgs["id"] = id;
                frmArgs["rdlcid"] = rdlcid;
                frmArgs["num"] = num == 0 ? "1" : num.ToString();
                frmArgs["_ccd"] = _ccd;
                frmArgs["isencrypt"] = "0";
                frmArgs["parameterid"] = parameter;
                frmArgs["billtype"] = billtype;
                frmArgs["ispopup"] = ispopup.ToString();
                frmArgs["isview"] = isview;
                frmArgs["isweb"] = isweb.ToString();
                frmArgs["tabledata"] = source;
                frmArgs["confirm"] = confirm.ToString();

                // A positive localrentid means plain ids were sent and are used as they are;
                // otherwise the encrypted rentid and chainid are decrypted. Both branches
                // overwrite the static AppUtil token, ids and user, so each request replaces the
                // values left by the previous one.
                if (_c.ToInt(localrentid) > 0)
                {
                    frmArgs["rentid"] = localrentid;
                    frmArgs["chainid"] = localchainid;
                    AppUtil.Token = token;
                    AppUtil.RentId = _c.ToInt(localrentid);
                    AppUtil.ChainId = _c.ToInt(localchainid);
                    AppUtil.ErpUserId = _c.ToInt(userid);
                }
                else
                {
                    frmArgs["rentid"] = Coder.Decrypt(rentid);
                    frmArgs["chainid"] = Coder.Decrypt(chainid);
                    AppUtil.Token = token;
                    AppUtil.RentId = _c.ToInt(frmArgs["rentid"]);
                    AppUtil.ChainId = _c.ToInt(frmArgs["chainid"]);
                    AppUtil.ErpUserId = _c.ToInt(userid);
                }

                frmArgs["token"] = token;
                frmArgs["userid"] = userid;

                // Starts as "0". The dictionary object itself is handed to the forms as KeyValues,
                // so a form that changes this entry changes the count returned at the end.
                frmArgs["isPintNumber"] = "0";

                //1和2一样没有版式不弹出界面，有版式弹出界面
                if (string.IsNullOrEmpty(isview) || _c.ToInt(flagid) == 9)
                {
                    // Reached when isview is empty, or when flagid is 9 whatever isview holds. As
                    // in the other printing branches, a positive rdlcid prints directly with that
                    // layout, and otherwise the layout list opens.
                    if (_c.ToInt(rdlcid) > 0)
                    {
                        PrintOrderInfo(frmArgs);//直接打印
                    }
                    else
                    {
                        PrintStyleList(frmArgs);
                    }
                }
                else if (isview == "3")//3 预览
                {
                    if (_c.ToInt(rdlcid) > 0)
                    {
                        PrintOrderInfo(frmArgs);//直接打印
                    }
                    else
                    {
                        PrintStyleList(frmArgs);
                    }
                }
                else if (isview == "0" || isview == "-1") //1 没有版式直接打印 0设计
                {
                    // isview 0 or -1 always opens the layout list with printflag 5, even when
                    // rdlcid is set.
                    frmArgs["printflag"] = "5";
                    PrintStyleList(frmArgs);
                }
                else if (_c.ToInt(isview) == 4 && !string.IsNullOrEmpty(billtype))
                {
                    // isview 4 also needs a non-empty billtype, and it adds IsRDLCPrint "2" before
                    // choosing between the print form and the layout list as above.
                    frmArgs["IsRDLCPrint"] = "2";
                    if (_c.ToInt(rdlcid) > 0)
                    {
                        PrintOrderInfo(frmArgs);//直接打印
                    }
                    else
                    {
                        PrintStyleList(frmArgs);
                    }
                }
                // Format is count:type:orderid, with flagid used when billtype is empty; for
                // example count "0", billtype "Member" and id "12" give "0:Member:12". isview
                // values not handled above, such as "1", reach here without opening any form.
                return _c.ToInt(XFrame.Util.DictionaryUtil.Get<string>(frmArgs, "isPintNumber")) + ":" + (string.IsNullOrEmpty(billtype) ? flagid : billtype) + ":" + frmArgs["orderid"];
            }
        }
        private void PrintOrderInfo(Dictionary<string, string> frmArgs)
        {
            try
            {
                // The form receives the ids and user as numbers, the token as text, and the whole
                // argument dictionary.
                FrmArgs args = new FrmArgs();
                args.CurrentRentId = _c.ToInt(frmArgs["rentid"]);
                args.CurrentChainId = _c.ToInt(frmArgs["chainid"]);
                args.CurrentErpUserId = _c.ToInt(frmArgs["userid"]);
                args.CurrentToken = frmArgs["token"];
                args.KeyValues = frmArgs;

                // Only isweb 1 picks the browser form here, while PrintStyleList picks its browser
                // form for any positive isweb.
                if (_c.ToInt(frmArgs["isweb"]) == 1)
                {
                    Client.BELROBEX.Forms.BrowserPrintBill frmPrintBill = new Client.BELROBEX.Forms.BrowserPrintBill(args);
                    // With ispopup 0 the print dialog is shown modally; any other value prints at
                    // once with the form minimized and out of the taskbar. The form is disposed
                    // afterwards in both cases.
                    frmPrintBill.ShowPrintDialog = _c.ToInt(frmArgs["ispopup"]) == 0;
                    if (frmPrintBill.ShowPrintDialog)
                    {
                        frmPrintBill.ShowInTaskbar = true;
                        FrmHelper.ActiveWin(frmPrintBill.Handle);
                        frmPrintBill.ShowDialog();
                    }
                    else
                    {
                        frmPrintBill.BillPrint();
                        frmPrintBill.ShowInTaskbar = false;
                        frmPrintBill.WindowState = FormWindowState.Minimized;
                    }
                    frmPrintBill.Dispose();
                }
                else
                {
                    Client.BELROBEX.Forms.PrintBill frmPrintBill = new Client.BELROBEX.Forms.PrintBill(args);
                    frmPrintBill.ShowPrintDialog = _c.ToInt(frmArgs["ispopup"]) == 0;
                    // The plain form does nothing unless IsLogin is true, and is disposed in every case.
                    if (frmPrintBill.IsLogin)
                    {
                        if (frmPrintBill.ShowPrintDialog)
                        {
                            frmPrintBill.ShowInTaskbar = true;
                            FrmHelper.ActiveWin(frmPrintBill.Handle);
                            frmPrintBill.ShowDialog();
                        }
                        else
                        {
                            frmPrintBill.BillPrint();
                            frmPrintBill.ShowInTaskbar = false;
                            frmPrintBill.WindowState = FormWindowState.Minimized;
                        }
                    }
                    frmPrintBill.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are passed on to the caller of ClientInfo.
                throw ex;
            }
        }
        private void PrintStyleList(Dictionary<string, string> frmArgs)
        {
            // Builds the same form arguments as PrintOrderInfo from the dictionary.
            FrmArgs args = new FrmArgs();
            args.CurrentRentId = _c.ToInt(frmArgs["rentid"]);
            args.CurrentChainId = _c.ToInt(frmArgs["chainid"]);
            args.CurrentErpUserId = _c.ToInt(frmArgs["userid"]);
            args.CurrentToken = frmArgs["token"];
            args.KeyValues = frmArgs;

            try
            {
                // Any positive isweb picks the browser layout list. Either list is shown modally
                // only when IsLogin is true and it did not close itself while being built (print
                // flag without a parameter id), and it is disposed in all cases.
                if (_c.ToInt(frmArgs["isweb"]) > 0)
                {
                    Client.BELROBEX.Forms.BrowserStyleList frmStyleList = new Client.BELROBEX.Forms.BrowserStyleList(args);
                    if (frmStyleList.IsLogin && !frmStyleList.IsDisposed)
                    {
                        frmStyleList.ShowInTaskbar = true;
                        FrmHelper.ActiveWin(frmStyleList.Handle);
                        frmStyleList.ShowDialog();
                    }
                    frmStyleList.Dispose();
                }
                else
                {
                    Client.BELROBEX.Forms.StyleList frmStyleList = new Client.BELROBEX.Forms.StyleList(args);
                    if (frmStyleList.IsLogin && !frmStyleList.IsDisposed)
                    {
                        frmStyleList.ShowInTaskbar = true;
                        FrmHelper.ActiveWin(frmStyleList.Handle);
                        frmStyleList.ShowDialog();
                    }
                    frmStyleList.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
