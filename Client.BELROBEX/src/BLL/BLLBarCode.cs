/*
 * Wraps each server call the print client makes in a method that builds a RequestPacket with an
 * action name and parameters, sends it through a caller's Entrance and reads a named item back
 * from the ResponsePacket. Most methods use a caller bound to AppUtil.RentId and
 * AppUtil.BarCodeSoaUrl. CheckUserByToken assigns that URL, and AppUtil.PrintReportSoaUrl, from a
 * token lookup, so calls made after it reach the address it picks. GetLoginTokenByUser, SOACheck
 * and the first step of CheckUserByToken go through DataCenterServerCaller with ShardId 1 instead.
 * DesEncrypt is a standalone helper with no server call.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Zenberex.BelreMex.Contract.Data;
using XFrame.Data;
using XFrame.Util;
using System.Configuration;
namespace Client.BELROBEX.BLL
{
    /// <summary>
    /// Holds no state of its own; every method builds a fresh caller and request, and the shared
    /// context (tenant, chain, user and URLs) comes from AppUtil's static fields.
    /// </summary>
    public class BLLBarCode
    {
        /// <summary>
        /// 获取条码 商品 信息
        /// </summary>
        /// <param name="TypeID">单据类型</param>
        /// <param name="StrWhere">单号 or id</param>
        public DataTable GetBarCodeMasterInFo(string TypeID,string StrWhere)
        {
            // A new caller is made per call, bound to the tenant id and URL current at this
            // moment, so a later change to AppUtil.BarCodeSoaUrl affects only calls made after it.
            BelreMexERPServerCaller call = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);//新加入AppUtil.BarCodeSoaUrl连接Soa
            RequestPacket mRequest = new RequestPacket("GetBarCodeMaster");
            mRequest.SetParameter("typeid", TypeID);
            mRequest.SetParameter("strwhere", StrWhere);
            ResponsePacket mResult = call.Entrance(mRequest);
            // No State check is made; the as cast yields null rather than throwing when the item
            // is not a DataTable, so a failed call reaches the caller as a null table.
            return mResult.GetResultItemValue("table") as DataTable;
        }

        /// <summary>
        /// 获取条码 单品 详细信息 
        /// </summary>
        /// <param name="TypeID">单据类型</param>
        /// <param name="StrWhere">单号 or id</param>
        public DataTable GetBarCodeDetailInFo(string TypeID, string StrWhere)
        {
            BelreMexERPServerCaller call = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);//新加入AppUtil.BarCodeSoaUrl连接Soa
            RequestPacket mRequest = new RequestPacket("GetBarCodeDetail");
            mRequest.SetParameter("typeid", TypeID);
            mRequest.SetParameter("strwhere", StrWhere);
            ResponsePacket mResult = call.Entrance(mRequest);
            // Same request shape as GetBarCodeMasterInFo with the GetBarCodeDetail action; the
            // result is again unchecked and may be null.
            return mResult.GetResultItemValue("table") as DataTable;
        }

        /// <summary>
        /// 获取运营商ID
        /// </summary>
        /// <param name="userCode">用户CODE</param>
        public DataTable GetBindsChainInFo(string userCode)
        {
            BelreMexERPServerCaller call = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);//新加入AppUtil.BarCodeSoaUrl连接Soa
            RequestPacket mRequest = new RequestPacket("BindsChainInFo");
            mRequest.SetParameter("usercode", userCode);
            ResponsePacket mResult = call.Entrance(mRequest);
            return mResult.GetResultItemValue("table") as DataTable;
        }

        /// <summary>
        /// 登录验证用户名 密码
        /// </summary>
        public DataTable CheckUser(string userName, string userPassWord)
        {
            BelreMexERPServerCaller call = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);//新加入AppUtil.BarCodeSoaUrl连接Soa
            RequestPacket mRequest = new RequestPacket("GetLoginCheck");
            mRequest.SetParameter("username", userName);
            // The password is sent exactly as passed, under the parameter name userpasscode;
            // nothing here hashes or encodes it.
            mRequest.SetParameter("userpasscode", userPassWord);
            ResponsePacket mResult = call.Entrance(mRequest);
            return mResult.GetResultItemValue("table") as DataTable;
        }

        /// <summary>
        /// 获取单据打印样式
        /// </summary>
        /// <param name="billType">单据大类1零售 2批发</param>
        public DataTable GetReportStyle(string billType)
        {
            BelreMexERPServerCaller call = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);//新加入AppUtil.BarCodeSoaUrl连接Soa
            RequestPacket mRequest = new RequestPacket("PrintAction.GetPrintStyle");
            mRequest.SetParameter("bill_type", billType);
            // Besides the bill type, tenant and chain ids are sent explicitly, read from AppUtil
            // at call time.
            mRequest.SetParameter("rentid", AppUtil.RentId);
            mRequest.SetParameter("chainid", AppUtil.ChainId);
            ResponsePacket mResult = call.Entrance(mRequest);
            // A State below 1 is logged with the request and response text, but the method still
            // returns whatever report_style holds, so the caller sees failure only as a possibly
            // null table.
            if (mResult.State < 1)
            {
                Loger.WriteServerLog("[获取打印样式失败]参数:" + mRequest + ",返回结果:" + mResult, "BLLBarCode.GetReportStyle");
            }
            return mResult.GetResultItemValue("report_style") as DataTable;
        }

        /// <summary>
        /// 通过用户ID获取登录token
        /// </summary>
        /// <param name="userId">用户ID</param>
        public static string GetLoginTokenByUser(int userId)
        {
            DataCenterServerCaller call = new DataCenterServerCaller();
            // Static and independent of BarCodeSoaUrl: the request goes through the data-center
            // caller with ShardId fixed at 1.
            RequestPacket Request = new RequestPacket("UserCenterAction.GetLoginTokenByUser") { ShardId = 1 };
            Request.SetParameter("userid", userId);
            ResponsePacket Result = call.Entrance(Request);
            // Only a State of exactly 1 counts as success here, unlike the below-1 and not-above-0
            // checks elsewhere in the class; any other state logs the message and yields
            // string.Empty, so an empty string means no token.
            if (Result.State != 1)
            {
                JLogger.Current.Error("用户[" + userId + "]token查询失败->" + Result.Message);
                return string.Empty;
            }
            else
                return Result.GetStringItemValue("tt");
        }

        /// <summary>
        /// 检查数据库soa服务器
        /// </summary>
        public void SOACheck()
        {
            DataCenterServerCaller call = new DataCenterServerCaller();
            // Probes the data-center side with isUrl set to 1; the response body is ignored and
            // only State matters.
            RequestPacket Request = new RequestPacket("GetLoginPrintIsUrl") { ShardId = 1 };
            Request.SetParameter("isUrl", 1);
            ResponsePacket Result = call.Entrance(Request);
            // A State of 0 or below sets AppUtil.IsBak to 1; a successful probe leaves IsBak as it
            // was, so this method never clears it.
            if (Result.State <= 0)
            {
                AppUtil.IsBak = 1;
            }
        }

        /// <summary>
        /// Validates args.CurrentToken against the data center and, on success, chooses the SOA
        /// addresses the other methods use. Returns 0 for a null args, an empty token, a State of 0
        /// or below, or any exception, and 1 otherwise.
        /// </summary>
        public int CheckUserByToken(FrmArgs args)
        {
            try
            {
                // Fails fast without a network call when there is nothing to validate.
                if (args == null || string.IsNullOrEmpty(args.CurrentToken))
                {
                    return 0;
                }
                DataCenterServerCaller call = new DataCenterServerCaller();
                RequestPacket Request = new RequestPacket("GetLoginInfoByTokenForPrint") { ShardId = 1 };
                Request.SetParameter("token", args.CurrentToken);
                // AppUtil.RentId takes priority; CurrentRentId from the args is used only when the
                // app value is not positive, and if neither is positive no rentId is sent.
                // Example: AppUtil.RentId 0 and CurrentRentId 42 send rentId 42.
                if (AppUtil.RentId > 0)
                {
                    Request.SetParameter("rentId", AppUtil.RentId);
                }
                else if (args.CurrentRentId > 0)
                {
                    Request.SetParameter("rentId", args.CurrentRentId);
                }
                ResponsePacket Result = call.Entrance(Request);
                if (Result.State <= 0)
                {
                    // These three debug lines record a configured URL, the action name and the
                    // response before the method returns 0.
                    JLogger.Current.Debug("[验证登陆失败soa]:" + AppUtil.XunPeiSoaUrl);
                    JLogger.Current.Debug("[验证登陆失败request]:" + Request.Action);
                    JLogger.Current.Debug("[验证登陆失败response]:" + Result);
                    return 0;
                }
                // soa_url is the main address; print_url and printreport_url, when present,
                // override it for the barcode and report calls below.
                string soaUrl = _c.IfNull(Result.GetResultItemValue("soa_url"));
                string erpurl = _c.IfNull(Result.GetResultItemValue("erpurl"));
                string printUrl = _c.ToString(Result.GetResultItemValue("print_url"));
                string printreportSoaUrl = _c.ToString(Result.GetResultItemValue("printreport_url"));
                // When soa_url is empty nothing is reassigned and the method still returns 1,
                // keeping whatever BarCodeSoaUrl held before.
                if (_v.IsNotEmpty(soaUrl))
                {
                    // print_url wins over soa_url when present, and the report URL then falls back
                    // to the barcode URL chosen on this line, so the order of these two
                    // assignments matters. Example: soa_url A, print_url empty and printreport_url
                    // empty give A for both; print_url B gives B for both.
                    AppUtil.BarCodeSoaUrl = string.IsNullOrEmpty(printUrl) ? soaUrl : printUrl;
                    AppUtil.PrintReportSoaUrl = string.IsNullOrEmpty(printreportSoaUrl) ? AppUtil.BarCodeSoaUrl : printreportSoaUrl;
                    //测试用
                    if (_c.ToInt(ConfigurationManager.AppSettings["use.local"]) == 1)
                    {
                        // When the use.local setting, passed through _c.ToInt, equals 1, the
                        // barcode URL comes from the PRINT.SOA.URL setting; PrintReportSoaUrl was
                        // assigned above and keeps its earlier value.
                        AppUtil.BarCodeSoaUrl = ConfigurationManager.AppSettings["PRINT.SOA.URL"];
                    }
                    // A second probe, sent to the barcode URL just chosen rather than the data
                    // center, checks that this address answers.
                    BelreMexERPServerCaller call2 = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
                    RequestPacket Request2 = new RequestPacket("GetLoginPrintIsUrlSoa") { };
                    Request2.SetParameter("isUrl", 1);
                    ResponsePacket Result2 = call2.Entrance(Request2);
                    if (Result2.State <= 0)//soa不能用
                    {
                        // If that probe fails, the barcode URL falls back to plain soa_url,
                        // dropping print_url or the config value; PrintReportSoaUrl is not changed
                        // back.
                        AppUtil.BarCodeSoaUrl = soaUrl;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, the probes included, is logged by message and mapped to 0, but
                // URL assignments made before the throw stay in place.
                JLogger.Current.Error("[验证登陆异常]" + ex.Message);
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Builds a suggestion list for one search field: tag picks the field sent and the column
        /// read back, the trimmed keyword is sent with it, and page 1 of 20 rows is requested. An
        /// unmatched tag sends nothing and returns an empty list; a null tag or keyword throws on
        /// Equals or Trim.
        /// </summary>
        public static ArrayList BindTextList(string tag, string keyword)
        {
            ArrayList result = new ArrayList();
            BelreMexERPServerCaller call = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);//新加入AppUtil.BarCodeSoaUrl连接Soa
            // The action is left empty here and set by whichever tag branch matches.
            RequestPacket mRequest = new RequestPacket("");
            mRequest.Pager = new Pager() { PageIndex = 1, PageSize = 20 };
            mRequest.Version = 3;
            mRequest.SetParameter("rentid", AppUtil.RentId);
            mRequest.SetParameter("chainid", AppUtil.ChainId);
            // The tag checks are separate ifs, but each compares the same tag with a different
            // word, so at most one branch runs and at most one request is sent.
            if (tag.Equals("PRODNAME", StringComparison.CurrentCultureIgnoreCase))
            {
                mRequest.Action = "ProductsAction.SearchProductsForPrint";
                // The parameter name is spelled filed in every branch and carries the field to
                // search.
                mRequest.SetParameter("filed", "name");
                mRequest.SetParameter("keyword", keyword.Trim());
                ResponsePacket mResult = call.Entrance(mRequest);

                if (mResult.State > 0)
                {
                    DataTable table = mResult.GetResultItemValue("table") as DataTable;
                    // Rows are read only when State is positive; empty names are skipped and kept
                    // ones trimmed, and duplicates are not removed.
                    foreach (DataRow row in table.Rows)
                    {
                        if (!string.IsNullOrEmpty(_c.IfNull(row["name"])))
                            result.Add(_c.IfNull(row["name"]).Trim());
                    }
                }
            }
            // Same request with the code field, reading the code column.
            if (tag.Equals("CODE", StringComparison.CurrentCultureIgnoreCase))
            {
                mRequest.Action = "ProductsAction.SearchProductsForPrint";
                mRequest.SetParameter("filed", "code");
                mRequest.SetParameter("keyword", keyword.Trim());
                ResponsePacket mResult = call.Entrance(mRequest);

                if (mResult.State > 0)
                {
                    DataTable table = mResult.GetResultItemValue("table") as DataTable;
                    foreach (DataRow row in table.Rows)
                    {
                        if (!string.IsNullOrEmpty(_c.IfNull(row["code"])))
                            result.Add(_c.IfNull(row["code"]).Trim());
                    }
                }
            }
            if (tag.Equals("SUPPLYNAME", StringComparison.CurrentCultureIgnoreCase))
            {
                mRequest.Action = "ProductsAction.SearchProductsForPrint";
                mRequest.SetParameter("filed", "supplyname");
                mRequest.SetParameter("keyword", keyword.Trim());
                ResponsePacket mResult = call.Entrance(mRequest);

                if (mResult.State > 0)
                {
                    DataTable table = mResult.GetResultItemValue("table") as DataTable;
                    foreach (DataRow row in table.Rows)
                    {
                        // The column is read as SUPPLYNAME while supplyname is sent; DataTable
                        // column lookup by name falls back to a case-insensitive match, so both
                        // refer to the same column.
                        if (!string.IsNullOrEmpty(_c.IfNull(row["SUPPLYNAME"])))
                            result.Add(_c.IfNull(row["SUPPLYNAME"]).Trim());
                    }
                }
            }
            // The tag word is ADRESS as spelled here; the field sent and read is addressname.
            if (tag.Equals("ADRESS", StringComparison.CurrentCultureIgnoreCase))
            {
                mRequest.Action = "ProductsAction.SearchProductsForPrint";
                mRequest.SetParameter("filed", "addressname");
                mRequest.SetParameter("keyword", keyword.Trim());
                ResponsePacket mResult = call.Entrance(mRequest);

                if (mResult.State > 0)
                {
                    DataTable table = mResult.GetResultItemValue("table") as DataTable;
                    foreach (DataRow row in table.Rows)
                    {
                        if (!string.IsNullOrEmpty(_c.IfNull(row["addressname"])))
                            result.Add(_c.IfNull(row["addressname"]).Trim());
                    }
                }
            }
            // Same pattern for the drawingno field.
            if (tag.Equals("DRAWINGNO", StringComparison.CurrentCultureIgnoreCase))
            {
                mRequest.Action = "ProductsAction.SearchProductsForPrint";
                mRequest.SetParameter("filed", "drawingno");
                mRequest.SetParameter("keyword", keyword.Trim());
                ResponsePacket mResult = call.Entrance(mRequest);

                if (mResult.State > 0)
                {
                    DataTable table = mResult.GetResultItemValue("table") as DataTable;
                    foreach (DataRow row in table.Rows)
                    {
                        if (!string.IsNullOrEmpty(_c.IfNull(row["drawingno"])))
                            result.Add(_c.IfNull(row["drawingno"]).Trim());
                    }
                }
            }
            // Same pattern for the fitcarname field.
            if (tag.Equals("FITCARNAME", StringComparison.CurrentCultureIgnoreCase))
            {
                mRequest.Action = "ProductsAction.SearchProductsForPrint";
                mRequest.SetParameter("filed", "fitcarname");
                mRequest.SetParameter("keyword", keyword.Trim());
                ResponsePacket mResult = call.Entrance(mRequest);

                if (mResult.State > 0)
                {
                    DataTable table = mResult.GetResultItemValue("table") as DataTable;
                    foreach (DataRow row in table.Rows)
                    {
                        if (!string.IsNullOrEmpty(_c.IfNull(row["fitcarname"])))
                            result.Add(_c.IfNull(row["fitcarname"]).Trim());
                    }
                }
            }
            // Empty when no tag matched, the call failed or no non-empty values came back.
            return result;
        }

        /// <summary>  
        /// DES 密钥加密  
        /// </summary>  
        /// <param name="srcText">待加密的文本</param>  
        public static string DesEncrypt(string srcText)
        {
            //使用默认密钥
            return DesEncrypt(srcText, "YOUR_DES_KEY_HERE");
        }

        /// <summary>  
        /// DES加密  
        /// </summary>  
        /// <param name="srcText">待加密的文本</param>  
        /// <param name="encryptKey">加密密钥,要求为8位,和服务端的一致</param>  
        /// <returns>使用Convert.ToBase64String(),将字符串编码为Base64字符串</returns>  
        public static string DesEncrypt(string srcText, string encryptKey)
        {
            // Keys shorter than 8 characters return an empty string, and a null key throws here,
            // outside the try. Longer keys are cut to their first 8 characters, so keys sharing
            // those give the same output; non-ASCII characters make more than 8 UTF-8 bytes, which
            // DES rejects, and the catch then returns an empty string.
            if (encryptKey.Length < 8) return "";
            byte[] desKey = null;
            // The IV is fixed, so the same text and key always give the same ciphertext.
            byte[] desIV = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
            try
            {
                desKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
                // Default DES settings apply (CBC with PKCS7 padding), so output is the UTF-8 byte
                // count rounded up to the next multiple of 8, with a full extra block when it
                // already is one. Example: 5 bytes become 8, which is 12 Base64 characters.
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(srcText);
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, des.CreateEncryptor(desKey, desIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the padded last block; reading mStream before it would
                // miss that block.
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch
            {
                // Any failure, such as a null srcText, returns the same empty string as the
                // short-key case, so callers cannot tell the two apart.
                return "";
            }
        }
        /// <summary>
        /// Route list for the current chain and tenant, read from the RouteTable item without a
        /// State check.
        /// </summary>
        public DataTable GetRoute()
        {
            BelreMexERPServerCaller call = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
            RequestPacket mRequest = new RequestPacket("GetRoute");
            mRequest.SetParameter("chainid", AppUtil.ChainId);
            mRequest.SetParameter("rentid", AppUtil.RentId);
            ResponsePacket mResult = call.Entrance(mRequest);
            return mResult.GetResultItemValue("RouteTable") as DataTable;
        }
        /// <summary>
        /// Store list for the current chain and tenant, read from StoreTable without a State check,
        /// so failure shows as null.
        /// </summary>
        public DataTable GetStore()
        {
            BelreMexERPServerCaller call = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
            RequestPacket mRequest = new RequestPacket("GetAllStore");
            mRequest.SetParameter("chainid", AppUtil.ChainId);
            mRequest.SetParameter("rentid", AppUtil.RentId);
            ResponsePacket mResult = call.Entrance(mRequest);
            return mResult.GetResultItemValue("StoreTable") as DataTable;

        }
        /// <summary>
        /// Filter values are passed through as strings unchanged, with chain and tenant taken from
        /// AppUtil.
        /// </summary>
        public DataTable GetReturnInfo(string begin, string end, string customer, string docno, string routeid, string store)
        {
            BelreMexERPServerCaller call = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
            RequestPacket mRequest = new RequestPacket("GetReturnInfo");
            mRequest.SetParameter("customerid", customer);
            mRequest.SetParameter("begindate", begin);
            mRequest.SetParameter("enddate", end);
            mRequest.SetParameter("chainid", AppUtil.ChainId);
            mRequest.SetParameter("rentid", AppUtil.RentId);
            mRequest.SetParameter("routeid", routeid);
            mRequest.SetParameter("docno", docno);
            mRequest.SetParameter("store", store);
            ResponsePacket mResult = call.Entrance(mRequest);
            return mResult.GetResultItemValue("ReturnInfo") as DataTable;
        }
        /// <summary>
        /// Returns the whole ResponsePacket and leaves the State check to the caller after logging
        /// failures; flag is "3" when omitted.
        /// </summary>
        public ResponsePacket GetPrintStyles(string isView, string TypeID, string flag = "3")
        {
            BelreMexERPServerCaller call = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
            RequestPacket mRequest = new RequestPacket("");
            mRequest.Action = "PrintAction.GetPrintStyleList";
            mRequest.Version = 3;
            mRequest.SetParameter("rentid", AppUtil.RentId);
            mRequest.SetParameter("chainid", AppUtil.ChainId);
            mRequest.SetParameter("isView", isView);
            mRequest.SetParameter("TypeID", TypeID);
            mRequest.SetParameter("flag", flag);
            ResponsePacket mResult = call.Entrance(mRequest);
            if (mResult.State < 1)
            {
                Loger.WriteServerLog("[获取样式列表失败]参数:" + mRequest + ",返回结果:" + mResult, "BLLBarCode.GetPrintStyles");
            }
            return mResult;
        }
        /// <summary>
        /// 样式操作
        /// </summary>
        public ResponsePacket PrintStyleOperation(string action, string typeid, string printerNamer, string rdlcid, string reportname, string rguid, byte[] filedata, int isdefault,string isview="")
        {
            BelreMexERPServerCaller call = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
            RequestPacket mRequest = new RequestPacket("");
            mRequest.Action = "PrintAction.PrintStyleOperation";
            mRequest.Version = 3;
            mRequest.SetParameter("operation", action);
            mRequest.SetParameter("rentid", AppUtil.RentId);
            mRequest.SetParameter("chainid", AppUtil.ChainId);
            mRequest.SetParameter("userid", AppUtil.ErpUserId);
            // For typeid values that _c.ToInt turns into 2 or 37, isview is replaced with an empty
            // string before it is sent.
            if (_c.ToInt(typeid) == 2 || _c.ToInt(typeid) == 37)
            {
                isview = "";
            }
            mRequest.SetParameter("isview", isview);

            // Action words are trimmed and compared ignoring case, so " Add " selects this branch.
            // filedata is turned into text with UTF-8 here and in edit, so a null array throws in
            // those two branches.
            if ("add".Equals(action.Trim(), StringComparison.CurrentCultureIgnoreCase))
            {
                mRequest.SetParameter("flagid", typeid);

                // The name is trimmed and single quotes are removed, e.g. " A'4 label " becomes
                // "A4 label".
                mRequest.SetParameter("reportname", reportname.Trim().Replace("'", ""));
                mRequest.SetParameter("filedata", Encoding.UTF8.GetString(filedata));
                mRequest.SetParameter("rguid", rguid.Trim());
            }
            // delete adds only rdlcid to the common parameters.
            if ("delete".Equals(action.Trim(), StringComparison.CurrentCultureIgnoreCase))
            {
                mRequest.SetParameter("rdlcid", rdlcid);
            }
            else if ("edit".Equals(action.Trim(), StringComparison.CurrentCultureIgnoreCase))
            {
                mRequest.SetParameter("rdlcid", rdlcid);
                mRequest.SetParameter("flagid", typeid);
                mRequest.SetParameter("filedata", Encoding.UTF8.GetString(filedata));
                mRequest.SetParameter("reportname", reportname.Trim().Replace("'", ""));
            }
            else if ("rename".Equals(action.Trim(), StringComparison.CurrentCultureIgnoreCase) || "setdefault".Equals(action.Trim(), StringComparison.CurrentCultureIgnoreCase) || "copyadd".Equals(action.Trim(), StringComparison.CurrentCultureIgnoreCase))
            {
                mRequest.SetParameter("rdlcid", rdlcid);
                mRequest.SetParameter("flagid", typeid);

                mRequest.SetParameter("reportname", reportname.Trim().Replace("'", ""));

                mRequest.SetParameter("printername", printerNamer);
                if ("setdefault".Equals(action.Trim(), StringComparison.CurrentCultureIgnoreCase))
                {
                    mRequest.SetParameter("setdefault", "1");
                }
                else
                {
                    mRequest.SetParameter("setdefault", isdefault.ToString());
                }
            }
            // An action matching none of the words still sends the request with only the common
            // parameters.
            ResponsePacket mResult = call.Entrance(mRequest);
            if (mResult.State < 1)
            {
                Loger.WriteServerLog("[保存样式失败]参数:" + mRequest + ",返回结果:" + mResult, "BLLBarCode.PrintStyleOperation");
            }
            return mResult;
        }
        
        /// <summary>
        /// 远程打印机mac设置
        /// </summary>
        public ResponsePacket RemoteMacSet(int styleId, string pname, string mac)
        {
            BelreMexERPServerCaller call = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
            RequestPacket mRequest = new RequestPacket("");
            mRequest.Action = "PrintAction.PrintStyleOperation";
            mRequest.Version = 3;
            // Reuses the PrintStyleOperation action with operation setmac, binding the style id to
            // a printer name and MAC address.
            mRequest.SetParameter("operation", "setmac");
            mRequest.SetParameter("rentid", AppUtil.RentId);
            mRequest.SetParameter("chainid", AppUtil.ChainId);
            mRequest.SetParameter("userid", AppUtil.ErpUserId);
            mRequest.SetParameter("rdlcid", styleId);
            mRequest.SetParameter("printername", pname);
            mRequest.SetParameter("mac", mac);
            ResponsePacket mResult = call.Entrance(mRequest);
            if (mResult.State < 1)
            {
                Loger.WriteServerLog("[打印主机设置失败]参数:" + mRequest + ",返回结果:" + mResult, "BLLBarCode.RemoteMacSet");
            }
            return mResult;
        }

        /// <summary>
        /// 设置样式为默认图片分享样式
        /// </summary>
        /// <param name="styleId">样式ID</param>
        public ResponsePacket EditStylePictureDefault(int styleId)
        {
            BelreMexERPServerCaller call = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
            RequestPacket mRequest = new RequestPacket("");
            mRequest.Action = "PrintAction.EditStylePictureDefault";
            mRequest.Version = 3;
            // Parameter names here are rentId, chainId and userId in camel case, unlike the
            // lower-case names in the other print requests.
            mRequest.SetParameter("rentId", AppUtil.RentId);
            mRequest.SetParameter("chainId", AppUtil.ChainId);
            mRequest.SetParameter("userId", AppUtil.ErpUserId);
            mRequest.SetParameter("rdlcid", styleId);
            ResponsePacket mResult = call.Entrance(mRequest);
            if (mResult.State < 1)
            {
                Loger.WriteServerLog("[设置图片分享样式失败]参数:" + mRequest + ",返回结果:" + mResult, "BLLBarCode.EditStylePictureDefault");
            }
            return mResult;
        }
    }
}
