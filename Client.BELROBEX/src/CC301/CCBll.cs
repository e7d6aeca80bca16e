/*
 * Records incoming phone calls and pushes them to the server. AddCall looks up the caller's
 * customer and linkman by phone through the remote service, builds a Sound record and hands it to
 * CCHelper for local storage. GetCalls and GetCallCount page through and count the local SoundList
 * table. SoundsPost later scans rows not yet uploaded, uploads each recording file, posts the call
 * details to the server, and marks a row as uploaded only when that post succeeds. A static
 * Uploading flag stops a second SoundsPost run from starting while one is in progress.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using XFrame.Data;
using XFrame.Util;
using Newtonsoft.Json.Linq;
using XFrame.Json;
using Zenberex.BelreMex.Contract.Data;
using Client.BELROBEX.Helpers;

namespace Client.BELROBEX.CC301
{
    public class CCBll
    {
        /// <summary>
        /// 查询客户详情根据客户的手机号
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="rentId"></param>
        /// <param name="chainId"></param>
        /// <param name="userId"></param>
        /// <param name="userName"></param>
        public static DataTable GetCustomerInfo(string phone, int rentId, int chainId, int userId, ref string userName)
        {
            // Cleared first so callers see an empty name whenever the lookup fails or returns no
            // users.
            userName = string.Empty;
            BelreMexERPServerCaller caller = new BelreMexERPServerCaller(rentId,AppUtil.BarCodeSoaUrl);
            RequestPacket rp = new RequestPacket("CustomerAction.GetCustomerAndLinkman");
            rp.SetParameter("rentId", rentId);
            rp.SetParameter("chainId", chainId);
            rp.SetParameter("phone", phone);
            rp.SetParameter("userId",userId);
            ResponsePacket res = caller.Entrance(rp);
            // Only a positive state counts as success; for any other state the method returns null
            // and userName stays empty.
            if (res.State> 0)
            {
                DataTable users = res.GetResultItemValue("users") as DataTable;
                if (users != null && users.Rows.Count > 0)
                {
                    // When several users come back, only the first row's name is used.
                    userName = users.Rows[0]["username"].IfNull();
                }
                DataTable dt = res.GetResultItemValue("table") as DataTable;
                if (dt != null && dt.Rows.Count > 0)
                {
                    // An empty or absent table is reported as null, so a non-null result always
                    // has at least one row, and AddCall reads its first row.
                    return dt;
                }
            }
            return null;
        }

        public static void AddCall(string phone, string soundid, int rentId, int chainId, int xId,int userId ,bool state=true)
        {
            // The phone is trimmed only for this emptiness test; the untrimmed value is what gets
            // looked up and stored.
            if (!string.IsNullOrEmpty(phone.Trim()))
            {
                string userName = string.Empty;
                // The lookup runs before the try block, so an exception thrown during it reaches
                // the caller instead of being logged here.
                DataTable dt = GetCustomerInfo(phone, rentId, chainId, userId, ref userName);
                try
                {
                        Sound record = new Sound();
                        record.Phone = phone;
                        record.RentId = rentId;
                        record.ChainId = chainId;
                        record.XpartsId = xId;
                        record.File = soundid;
                        // The duration is unknown when the call is recorded; SoundsPost measures
                        // it from the file later.
                        record.Lentime = "0";
                        record.UserId = userId;
                        record.UserName = userName;
                        record.State = state;
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            record.Cname = dt.Rows[0]["name"].IfNull().Trim();
                            record.Cid = dt.Rows[0]["id"].ToInt();
                            record.Lid = dt.Rows[0]["linkid"].ToInt();
                            record.Lname = dt.Rows[0]["linkname"].IfNull().Trim();
                        }
                        else
                        {
                            // With no matching customer the record gets placeholder names and zero
                            // ids, and it is still stored.
                            record.Cname = "unknown";
                            record.Lid = 0;
                            record.Lname = "unknown";
                            record.Cid = 0;
                        }
                       
                        Loger.WriteLog("添加一个来电记录sound:" + JsonUtil.ObjectToJson(record));
                     
                        CCHelper.AddRecord(record);
                }
                catch (Exception ex)
                {
                    Loger.WriteServerLog(ex.Message, "CCBll.AddCall", ex);
                }
            }
        }

        /// <summary>
        /// 分页获取通话记录
        /// </summary>
        public static DataTable GetCalls(int pagesize, int index, ref int rcount)
        {
            DataTable dt = new DataTable();
            try
            {
                // index is a 1-based page number, and 0 is treated as the first page; rcount
                // receives the total row count through ref.
                if (index == 0)
                {
                    index = 1;
                }
                dt = DBer.ExecuteDatable("SoundList", " CDATE desc ", index, pagesize, ref rcount);
            }
            catch (Exception ex)
            {
                // On failure an empty table is returned, so callers cannot tell an error from an
                // empty list.
                Loger.WriteServerLog(ex.Message, "CCBll.GetCalls", ex);
            }
            return dt;
        }

        public static int GetCallCount()
        {
            try
            {
                string sql = @"select count(1) c from SoundList";
                return DBer.ExecuteScalar(sql).ToInt();
            }
            catch (Exception ex)
            {
                Loger.WriteServerLog(ex.Message, "CCBll.GetCallCount", ex);
            }
            // Reached only after an error, so 0 also stands for a failed count.
            return 0;
        }
        /// <summary>
        /// 1 while a SoundsPost run is in progress, 0 otherwise; SoundsPost sets it on entry and
        /// clears it when it finishes.
        /// </summary>
        private static int g_Uploading = 0;

        public static int Uploading
        {
            get { return g_Uploading; }
            set { g_Uploading = value; }
        }

        public static bool SoundRecordSave(Dictionary<string, string> dic)
        {
            EPCServerCaller caller = new EPCServerCaller();
            RequestPacket rp = new RequestPacket("DataCoreAction.AddSoundRecord");
            // Every key read here must be present, or the dictionary indexer throws
            // KeyNotFoundException. The casing is mixed ("rentid" but "chainId") and must match
            // what SoundsPost writes.
            rp.SetParameter("rentId", dic["rentid"].ToInt());
            rp.SetParameter("chainId", dic["chainId"].ToInt());
            rp.SetParameter("xpartsid", dic["xpartsid"].ToInt());
            rp.SetParameter("customerid",  dic["customerid"].ToInt());
            rp.SetParameter("customername", dic["customername"].IfNull());
            rp.SetParameter("linkname", dic["linkname"].IfNull());
            rp.SetParameter("phone",dic["phone"].IfNull());
            // The stored call time is parsed and re-sent in the fixed 24-hour "yyyy-MM-dd
            // HH:mm:ss" form.
            rp.SetParameter("calltime", dic["calltime"].ToDateTime().ToString("yyyy-MM-dd HH:mm:ss"));
            rp.SetParameter("url", dic["url"].IfNull());
            rp.SetParameter("lentime", dic["lentime"].IfNull());
            rp.SetParameter("linkid", dic["linkid"].ToInt());
            rp.SetParameter("userid", dic["userid"].ToInt());
            rp.SetParameter("username", dic["username"].IfNull());
            rp.SetParameter("state", dic["state"].IfNull());
            ResponsePacket res = caller.Entrance(rp);
            Loger.WriteLog("保存语音记录到线上response:" + JsonUtil.ObjectToJson(res));
            // Only ResultState.Success counts; any other state leaves the local row unmarked, so
            // it is sent again on the next run.
            return res.State == ResultState.Success;
        }
      

      


        /// <summary>
        /// 上传文件到阿里云
        /// </summary>
        /// <param name="path"></param>
        /// <param name="rentId"></param>
        /// <param name="chainId"></param>
        /// <param name="fileName"></param>
        public static string UploadFile(string path, string rentId, string chainId, string fileName)
        {
            if (File.Exists(path))
            {
                //上传文件
                AliUploader uploader = new AliUploader();
 
                // Objects are grouped by tenant, chain, year and month. The month is not
                // zero-padded, so for rent 12 and chain 3 a March file lands under
                // "12/3/<year>/3/<fileName>".
                string osspath = rentId + "/" + chainId + "/" + DateTime.Now.Year + "/" + DateTime.Now.Month + "/" + fileName;
                string uploadurl = uploader.SoundUpLoad(osspath, path);
                Loger.WriteLog("文件上传阿里云结果url:" + uploadurl);
                return uploadurl;
            }
            // A missing local file gives an empty string, which SoundsPost treats as a failed
            // upload.
            return string.Empty;
        }


        public static void SoundsPost()
        {
            Loger.WriteLog("上传语音Uploading:" + Uploading);
            // A call made while a run is active returns at once instead of uploading the same
            // pending rows twice.
            if (Uploading == 1)
            {
                //防止重复上传
                return;
            }
            else
            {
                Uploading = 1;
                try {
                    // UPSTATE 0 marks rows the server has not yet accepted; CCHelper.UpdaeRowState
                    // sets it to 1 after a successful post.
                    string sql = @"select * from SoundList where UPSTATE=0";
                    DataTable dt = DBer.ExecuteDatable(sql);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        string local = string.Empty;
                        string uploadurl;
                        string time;
                        foreach (DataRow row in dt.Rows)
                        {
                            local = row["SOUNDID"].IfNull();
                            uploadurl = string.Empty;
                            // Stays "0" when there is no recording file, and that value is sent as
                            // the length.
                            time = "0";//录音秒数
                            if (!string.IsNullOrEmpty(local))
                            {
                                //先上传，再添加一条通话记录
                                if (File.Exists(local))
                                {
                                    //上传到阿里云
                                    uploadurl = UploadFile(local, row["RENT"].IfNull(), row["CHAIN"].IfNull(), row["NGUID"].IfNull() + ".wav");
                                    //上传失败时不提交，UPSTATE 仍为0，下次重传
                                    if (string.IsNullOrEmpty(uploadurl))
                                    {
                                        continue;
                                    }
                                    time = CCHelper.GetMusicTime(local);
                                }
                            }
                            // The record is posted even when the recording is missing, in which
                            // case url is empty and lentime stays "0".
                            Dictionary<string, string> dic = new Dictionary<string, string>();
                            dic["rentid"] = row["RENT"].IfNull();
                            dic["chainId"] = row["CHAIN"].IfNull();
                            dic["xpartsid"] = row["XPARTS"].IfNull();
                            dic["customerid"] = row["CID"].IfNull();
                            dic["customername"] = row["CNAME"].IfNull();
                            dic["linkname"] = row["LNAME"].IfNull();
                            dic["phone"] = row["PHONE"].IfNull();
                            dic["calltime"] = row["CDATE"].IfNull();
                            dic["url"] = uploadurl;
                            dic["lentime"] = time;
                            dic["linkid"] = row["LID"].IfNull();
                            dic["userid"] = row["USERID"].IfNull();
                            dic["username"] = row["USERNAME"].IfNull();
                            dic["state"] = row["STATE"].IfNull();
                            // If the post fails, the row is left untouched and is picked up again
                            // by the next run.
                            if (SoundRecordSave(dic))
                            {
                                //回写结果状态
                                Loger.WriteLog("回写:"+row["NGUID"].IfNull()+","+time);
                                // The row is identified by its NGUID and receives state 1, the
                                // measured length and the local file path.
                                CCHelper.UpdaeRowState(row["NGUID"].IfNull(), 1,time, local);
                            }

                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    // Any exception ends the loop, so rows after the failing one wait for the next
                    // run, while rows already marked stay marked.
                    _c.Logger.Error("【录音盒子上传语音】" + ex.Message, ex);
                }
                finally
                {
                    // Cleared in finally so a failed run does not block later runs.
                    Uploading = 0;
                }              
            }
        }

          
    }
}
