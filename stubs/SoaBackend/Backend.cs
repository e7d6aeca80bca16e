// Plain stand-in for the SOA back end, which cannot be had: answers each action that the
// client sends (data centre, ERP and EPC alike) from the seed data, and keeps the client's changes
// (layouts, print counts) in memory while it runs; client logs and call records are only counted.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Zenberex.BelreMex.Contract.Data;

namespace SoaBackend
{
    public class Seed
    {
        public JObject Tenant { get; set; }
        public JArray Users { get; set; }
        public JArray Customers { get; set; }
        public JArray Products { get; set; }
        public List<Bill> Bills { get; set; }
        public List<Layout> Layouts { get; set; }
        public List<string> Macs { get; set; }
        public JArray Routes { get; set; }
        public JArray Stores { get; set; }
        public JArray Returns { get; set; }
        public JArray Barcodes { get; set; }
    }

    public class Bill
    {
        public string BillType { get; set; }
        public string FlagId { get; set; }
        public int Id { get; set; }
        public string DocNo { get; set; }
        public JObject Header { get; set; }
        public JArray Lines { get; set; }
        public JArray Third { get; set; }
    }

    public class Layout
    {
        public int ReportId { get; set; }
        public string FlagId { get; set; }
        public string ReportName { get; set; }
        public int RentId { get; set; }
        public bool IsDefault { get; set; }
        public string Remarks { get; set; }
        public string PrinterName { get; set; }
        public string Mac { get; set; }
        public bool PicShare { get; set; }
        public string Template { get; set; }
    }

    public class Backend
    {
        const string MainName = "Datatable_Main";
        const string BodyName = "Datatable_Detail";
        const string ThirdName = "Datatable_Third";

        readonly Seed seed;
        readonly string baseUrl;
        readonly Dictionary<string, int> printCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        int logCount;
        int soundCount;

        public Backend(Seed seed, string baseUrl)
        {
            this.seed = seed;
            this.baseUrl = baseUrl;
        }

        public ResponsePacket Handle(RequestPacket r)
        {
            switch (r.Action)
            {
                // data centre
                case "GetLoginPrintIsUrl": return Ok();
                case "GetLoginInfoByTokenForPrint": return LoginInfo(r);
                case "UserCenterAction.GetLoginTokenByUser": return LoginToken(r);
                case "PlatformConfigAction.GetRentPrintStyleByStyleId": return RentPrintStyle(r);
                case "AccountAction.GetPlatformDate":
                    return Ok("date", (P(r, "utc") == "1" ? DateTime.UtcNow : DateTime.Now).ToString("yyyyMMddHHmmss"));
                case "CompanyAction.GetMacConfigInfoAll": return MacConfig();
                // ERP
                case "GetLoginPrintIsUrlSoa": return Ok();
                case "GetBarCodeMaster": return BarCodes(r, true);
                case "GetBarCodeDetail": return BarCodes(r, false);
                case "BindsChainInFo": return UserRows(r, "usercode", null);
                case "GetLoginCheck": return UserRows(r, "username", "userpasscode");
                case "PrintAction.GetPrintStyle": return Ok("report_style", StyleTable(Visible(r).Where(l => Same(l.FlagId, P(r, "bill_type")))));
                case "ProductsAction.SearchProductsForPrint": return SearchProducts(r);
                case "GetRoute": return Ok("RouteTable", Table("RouteTable", seed.Routes, null));
                case "GetAllStore": return Ok("StoreTable", Table("StoreTable", seed.Stores, null));
                case "GetReturnInfo": return ReturnInfo(r);
                case "PrintAction.GetPrintStyleList": return StyleList(r);
                case "PrintAction.PrintStyleOperation": return StyleOperation(r);
                case "PrintAction.EditStylePictureDefault": return PictureDefault(r);
                case "PrintAction.GetPrintInfo": return PrintData(FindBill(P(r, "flag_id"), P(r, "doc_id")), P(r, "rdlc_id"), false);
                case "PrintAction.GetPrintInfoByNew": return PrintData(FindBill(P(r, "moduleid"), P(r, "cid")), P(r, "reportid"), false);
                case "PrintAction.GetPrintInfoByNewMethods":
                    return PrintData(FindBill(P(r, "billtype"), P(r, "id")) ?? FindBill(P(r, "flagid"), P(r, "id")), P(r, "rdlcid"), true);
                case "PrintAction.GetPrintStyleDetail": return StyleDetail(r);
                case "PrintAction.UpdatePrintQty": return UpdatePrintQty(r);
                case "CustomerAction.GetCustomerAndLinkman": return CustomerAndLinkman(r);
                // EPC
                case "LogManageAction.AddClientLog": return Ok("logId", ++logCount);
                case "LogManageAction.AddClientLogPlus": return Ok("logId", ++logCount);
                case "DataCoreAction.AddSoundRecord": return AddSoundRecord(r);
                default: return new ResponsePacket(-1, "未知的action:" + r.Action);
            }
        }

        #region 数据中心

        ResponsePacket LoginInfo(RequestPacket r)
        {
            if (FindUser("token", P(r, "token")) == null) return Fail("token无效或已过期");
            return Ok("soa_url", baseUrl + "soa", "erpurl", baseUrl + "erp",
                "print_url", baseUrl + "print", "printreport_url", baseUrl + "printreport");
        }

        ResponsePacket LoginToken(RequestPacket r)
        {
            JToken user = FindUser("userid", P(r, "userid"));
            return user == null ? Fail("用户不存在") : Ok("tt", (string)user["token"]);
        }

        ResponsePacket RentPrintStyle(RequestPacket r)
        {
            Layout layout = FindLayout(P(r, "id"));
            if (layout == null) return Fail("打印样式不存在");
            DataTable table = NewTable("table", "id", "reportname", "style_contrent");
            table.Rows.Add(layout.ReportId, layout.ReportName, layout.Template);
            return Ok("table", table);
        }

        ResponsePacket MacConfig()
        {
            DataTable table = NewTable("table", "mac");
            foreach (string mac in seed.Macs) table.Rows.Add(mac);
            return Ok("table", table);
        }

        #endregion

        #region ERP

        ResponsePacket BarCodes(RequestPacket r, bool master)
        {
            string typeid = P(r, "typeid"), strwhere = P(r, "strwhere");
            if (strwhere == "") return Fail("缺少参数strwhere");
            DataTable table = Table("table", seed.Barcodes, b => Same(b["typeid"], typeid) && Same(b["docno"], strwhere));
            return Ok("table", master ? table.DefaultView.ToTable("table", true, "typeid", "docno") : table);
        }

        ResponsePacket UserRows(RequestPacket r, string nameKey, string passKey)
        {
            string name = P(r, nameKey);
            if (name == "") return Fail("缺少参数" + nameKey);
            DataTable table = NewTable("table", "userid", "usercode", "username", "rentid", "chainid");
            foreach (JToken u in seed.Users)
            {
                if ((Same(u["usercode"], name) || Same(u["username"], name)) && (passKey == null || Same(u["password"], P(r, passKey))))
                    table.Rows.Add((string)u["userid"], (string)u["usercode"], (string)u["username"], (string)seed.Tenant["rentid"], (string)seed.Tenant["chainid"]);
            }
            return Ok("table", table);
        }

        ResponsePacket SearchProducts(RequestPacket r)
        {
            string field = P(r, "filed"), keyword = P(r, "keyword");
            if (field == "" || seed.Products.Count == 0 || seed.Products[0][field] == null) return Fail("不支持的查询字段:" + field);
            int size = r.Pager != null && r.Pager.PageSize > 0 ? r.Pager.PageSize : int.MaxValue;
            int found = 0;
            return Ok("table", Table("table", seed.Products,
                p => ((string)p[field] ?? "").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0 && found++ < size));
        }

        ResponsePacket ReturnInfo(RequestPacket r)
        {
            DateTime begin, end;
            bool hasBegin = DateTime.TryParse(P(r, "begindate"), out begin);
            bool hasEnd = DateTime.TryParse(P(r, "enddate"), out end);
            return Ok("ReturnInfo", Table("ReturnInfo", seed.Returns, x =>
                Match(x["customerid"], P(r, "customerid")) && Match(x["routeid"], P(r, "routeid"))
                && Match(x["docno"], P(r, "docno")) && Match(x["store"], P(r, "store"))
                && (!hasBegin || (DateTime)x["billdate"] >= begin.Date)
                && (!hasEnd || (DateTime)x["billdate"] < end.Date.AddDays(1))));
        }

        ResponsePacket StyleList(RequestPacket r)
        {
            string typeId = P(r, "TypeID");
            if (typeId == "") return Fail("缺少参数TypeID");
            DataTable table = NewTable("table", "reportid", "reportname", "isdefalutname", "rentid", "remarks", "printername", "REMOTEMAC", "ispicsharename");
            foreach (Layout l in Visible(r).Where(l => Same(l.FlagId, typeId)).OrderBy(l => l.ReportId))
            {
                table.Rows.Add(l.ReportId, l.ReportName, l.IsDefault ? "是" : "否", l.RentId, l.Remarks, l.PrinterName, l.Mac, l.PicShare ? "是" : "否");
            }
            return Ok("table", table);
        }

        ResponsePacket StyleOperation(RequestPacket r)
        {
            string operation = P(r, "operation").ToLower();
            if (operation == "add")
            {
                if (P(r, "flagid") == "") return Fail("缺少参数flagid");
                Layout added = new Layout
                {
                    ReportId = NextLayoutId(), FlagId = P(r, "flagid"), ReportName = P(r, "reportname"), RentId = ToInt(P(r, "rentid")),
                    Remarks = "", PrinterName = "", Mac = "", Template = P(r, "filedata")
                };
                seed.Layouts.Add(added);
                return Ok("result", "1:" + added.ReportId);
            }

            Layout layout = FindLayout(P(r, "rdlcid"));
            if (layout == null) return Fail("打印样式不存在:" + P(r, "rdlcid"));
            switch (operation)
            {
                case "delete":
                    if (layout.RentId == -1) return Fail("系统样式不允许删除");
                    seed.Layouts.Remove(layout);
                    break;
                case "edit":
                    if (layout.RentId == -1) return Fail("系统样式不允许编辑");
                    layout.Template = P(r, "filedata");
                    if (P(r, "reportname") != "") layout.ReportName = P(r, "reportname");
                    break;
                case "rename":
                    layout.ReportName = P(r, "reportname");
                    layout.PrinterName = P(r, "printername");
                    SetDefault(layout, P(r, "setdefault") == "1");
                    break;
                case "setdefault":
                    SetDefault(layout, true);
                    break;
                case "copyadd":
                    Layout copy = new Layout
                    {
                        ReportId = NextLayoutId(), FlagId = layout.FlagId, ReportName = P(r, "reportname") + "-副本", RentId = ToInt(P(r, "rentid")),
                        Remarks = layout.Remarks, PrinterName = layout.PrinterName, Mac = "", Template = layout.Template
                    };
                    seed.Layouts.Add(copy);
                    return Ok("result", "1:" + copy.ReportId);
                case "setmac":
                    layout.PrinterName = P(r, "printername");
                    layout.Mac = P(r, "mac");
                    break;
                default:
                    return Fail("未知的operation:" + operation);
            }
            return Ok("result", "1");
        }

        ResponsePacket PictureDefault(RequestPacket r)
        {
            Layout layout = FindLayout(P(r, "rdlcid"));
            if (layout == null) return Fail("打印样式不存在:" + P(r, "rdlcid"));
            foreach (Layout l in seed.Layouts.Where(l => Same(l.FlagId, layout.FlagId))) l.PicShare = false;
            layout.PicShare = true;
            return Ok("result", "1");
        }

        /// <summary>
        /// 打印数据：report_style(模板)、main/body/third 三张表，以及同样三张表组成的 ds 和 dsReport
        /// (Table 明细, Table1 表头, Table2 子表；withStyle 时 dsReport 另含 Style 表说明三张表的名称)
        /// </summary>
        ResponsePacket PrintData(Bill bill, string rdlcId, bool withStyle)
        {
            if (bill == null) return Fail("单据不存在");
            ResponsePacket response = Ok();
            if (ToInt(rdlcId) > 0)
            {
                Layout layout = FindLayout(rdlcId);
                if (layout == null) return Fail("打印样式不存在:" + rdlcId);
                response.ResultItems["report_style"] = StyleTable(new[] { layout });
            }
            JArray third = bill.Third ?? new JArray();
            response.ResultItems["main_name"] = MainName;
            response.ResultItems["main_data"] = Table(MainName, new JArray(bill.Header), null);
            response.ResultItems["body_name"] = BodyName;
            response.ResultItems["body_data"] = Table(BodyName, bill.Lines, null);
            if (third.Count > 0)
            {
                response.ResultItems["third_name"] = ThirdName;
                response.ResultItems["third_data"] = Table(ThirdName, third, null);
            }
            response.ResultItems["ds"] = BillDataSet(bill, false);
            response.ResultItems["dsReport"] = BillDataSet(bill, withStyle);
            return response;
        }

        DataSet BillDataSet(Bill bill, bool withStyle)
        {
            DataSet ds = new DataSet("dsReport");
            ds.Tables.Add(Table("Table", bill.Lines, null));
            ds.Tables.Add(Table("Table1", new JArray(bill.Header), null));
            bool hasThird = bill.Third != null && bill.Third.Count > 0;
            if (hasThird) ds.Tables.Add(Table("Table2", bill.Third, null));
            if (withStyle)
            {
                DataTable style = NewTable("Style", "headerdata", "bodydata", "childname");
                style.Rows.Add(MainName, BodyName, hasThird ? ThirdName : "");
                ds.Tables.Add(style);
            }
            return ds;
        }

        ResponsePacket StyleDetail(RequestPacket r)
        {
            Layout layout = FindLayout(P(r, "rdlc_id"));
            return layout == null ? Fail("打印样式不存在:" + P(r, "rdlc_id")) : Ok("report_style", StyleTable(new[] { layout }));
        }

        /// <summary>
        /// 打印次数加 1，按 billType + billId 计数；qty 返回加后的次数
        /// </summary>
        ResponsePacket UpdatePrintQty(RequestPacket r)
        {
            if (ToInt(P(r, "billId")) <= 0) return Fail("缺少参数billId");
            string key = P(r, "billType") + ":" + ToInt(P(r, "billId"));
            int qty;
            printCounts.TryGetValue(key, out qty);
            printCounts[key] = ++qty;
            return Ok("qty", qty);
        }

        ResponsePacket CustomerAndLinkman(RequestPacket r)
        {
            string phone = P(r, "phone").Trim();
            if (phone == "") return Fail("缺少参数phone");
            DataTable users = NewTable("users", "userid", "username");
            JToken user = FindUser("userid", P(r, "userId"));
            if (user != null) users.Rows.Add((string)user["userid"], (string)user["username"]);
            return Ok("users", users, "table", Table("table", seed.Customers, c => Same(c["phone"], phone)));
        }

        #endregion

        #region EPC

        /// <summary>
        /// 保存通话记录；count 返回已保存的条数
        /// </summary>
        ResponsePacket AddSoundRecord(RequestPacket r)
        {
            if (P(r, "phone") == "") return Fail("缺少参数phone");
            return Ok("count", ++soundCount);
        }

        #endregion

        #region 工具

        static ResponsePacket Ok(params object[] items)
        {
            ResponsePacket response = new ResponsePacket(ResultState.Success, "操作成功");
            for (int i = 0; i + 1 < items.Length; i += 2) response.ResultItems[(string)items[i]] = items[i + 1];
            return response;
        }

        static ResponsePacket Fail(string message)
        {
            return new ResponsePacket(0, message);
        }

        /// <summary>
        /// 参数值(键不分大小写)，没有时为空串
        /// </summary>
        static string P(RequestPacket r, string key)
        {
            foreach (KeyValuePair<string, object> p in r.Parameters)
            {
                if (string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)) return Convert.ToString(p.Value) ?? "";
            }
            return "";
        }

        static int ToInt(string value)
        {
            int i;
            return int.TryParse(value, out i) ? i : 0;
        }

        static bool Same(JToken token, string value)
        {
            return token != null && Same((string)token, value);
        }

        static bool Same(string a, string b)
        {
            return !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 条件为空时不过滤
        /// </summary>
        static bool Match(JToken token, string value)
        {
            return value == "" || Same(token, value);
        }

        static DataTable NewTable(string name, params string[] columns)
        {
            DataTable table = new DataTable(name);
            foreach (string column in columns) table.Columns.Add(column);
            return table;
        }

        /// <summary>
        /// JSON 行转 DataTable(列取自全部行)，只留满足条件的行
        /// </summary>
        static DataTable Table(string name, JArray rows, Func<JToken, bool> where)
        {
            DataTable all = (rows ?? new JArray()).ToObject<DataTable>();
            DataTable table = all.Clone();
            table.TableName = name;
            for (int i = 0; i < all.Rows.Count; i++)
            {
                if (where == null || where(rows[i])) table.ImportRow(all.Rows[i]);
            }
            return table;
        }

        static DataTable StyleTable(IEnumerable<Layout> layouts)
        {
            DataTable table = new DataTable("report_style");
            table.Columns.Add("reportid", typeof(int));
            table.Columns.Add("reportname");
            table.Columns.Add("reports", typeof(byte[]));
            table.Columns.Add("printername");
            foreach (Layout l in layouts) table.Rows.Add(l.ReportId, l.ReportName, Encoding.UTF8.GetBytes(l.Template ?? ""), l.PrinterName);
            return table;
        }

        JToken FindUser(string field, string value)
        {
            return seed.Users.FirstOrDefault(u => Same(u[field], value));
        }

        Layout FindLayout(string id)
        {
            return seed.Layouts.FirstOrDefault(l => l.ReportId == ToInt(id));
        }

        /// <summary>
        /// 单据：类型对 flagid 或 billtype，编号对 id 或 docno
        /// </summary>
        Bill FindBill(string type, string id)
        {
            return seed.Bills.FirstOrDefault(b => (Same(b.FlagId, type) || Same(b.BillType, type))
                && (Same(b.Id.ToString(), id) || Same(b.DocNo, id)));
        }

        /// <summary>
        /// 系统样式(rentid -1)和本租户的样式
        /// </summary>
        IEnumerable<Layout> Visible(RequestPacket r)
        {
            int rentId = ToInt(P(r, "rentid"));
            return seed.Layouts.Where(l => l.RentId == -1 || l.RentId == rentId);
        }

        int NextLayoutId()
        {
            return seed.Layouts.Select(l => l.ReportId).DefaultIfEmpty(0).Max() + 1;
        }

        void SetDefault(Layout layout, bool isDefault)
        {
            if (isDefault)
            {
                foreach (Layout l in seed.Layouts.Where(l => Same(l.FlagId, layout.FlagId))) l.IsDefault = false;
            }
            layout.IsDefault = isDefault;
        }

        #endregion
    }
}
