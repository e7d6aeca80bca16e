/*
 * Manages one SQLite file under the application's sound folder. CheckFile creates the file and its
 * SoundList table when the file is missing or empty. Each static Execute method opens its own
 * short-lived connection from the shared connection string, runs one SQL text and disposes the
 * connection before returning, so no connection or transaction spans two calls. The connection
 * string is built once from fileName when the type initializes, so assigning fileName later
 * changes the target of File.Exists and CreateFile but not of any connection.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Data.SQLite;

namespace Client.BELROBEX
{
    /// <summary>
    /// 存储 数据库 操作定义
    /// </summary>
    public class DBer
    {
        /// <summary>
        /// 构造函数
        /// 测试文件是否存在 
        /// </summary>
        public DBer()
        {
            // Only checks and logs; nothing is created here, so on a fresh install CheckFile has
            // to run before any Execute call finds the SoundList table.
            if (!File.Exists(fileName))
            {
                XFrame.Data.JLogger.Current.Error("数据库保存文件不存在,无法完成录音记录保存！");
            }
        }

        /// <summary>
        /// 存储录音数据 文件
        /// </summary>
        public static string fileName = Application.StartupPath + "\\sound\\sounds.db";

        /// <summary>
        /// 接口库connection字符串
        /// </summary>
        private static string connectionStr = "data source = " + fileName;

        /// <summary>
        /// 检查数据库是否建立 不存在创建
        /// </summary>
        public static void CheckFile()
        {
            // 先读库时 SQLite 会留下一个没有表的空文件，也要建表
            if (!File.Exists(fileName) || new FileInfo(fileName).Length == 0)
            {
                // CreateFile writes a zero-length file, replacing one that already exists, and the
                // table is then created inside it.
                SQLiteConnection.CreateFile(fileName);
                using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
                {
                    conn.Open();
                    // Names and types are paired by index (NGUID is TEXT, CID is INTEGER, and so
                    // on), so both arrays must keep the same length of 16, and a new column means
                    // appending to both.
                    string[] coulums = {
                        "NGUID","PHONE","CNAME","CID","STATE","SOUNDID","UPSTATE",
                        "CDATE","LNAME","LID","LENTIME","RENT","CHAIN","XPARTS","USERID","USERNAME" };
                    string[] types = {
                        "TEXT","TEXT","TEXT","INTEGER","INTEGER","TEXT","INTEGER","TEXT","TEXT","INTEGER","TEXT","INTEGER","INTEGER","INTEGER","INTEGER","TEXT"
                    };
                    string tableName = "SoundList";
                    // Builds text such as "CREATE TABLE IF NOT EXISTS SoundList( NGUID TEXT, PHONE
                    // TEXT, ..." one pair at a time, with the first pair written without a leading
                    // comma.
                    string sql = "CREATE TABLE IF NOT EXISTS " + tableName + "( " + coulums[0] + " " + types[0];
                    for (int i = 1; i < coulums.Length; i++)
                    {
                        sql += ", " + coulums[i] + " " + types[i];
                    }
                    sql += " \u00A0) ";
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    // The DDL runs through ExecuteReader; the reader is closed before the command
                    // is disposed, and the using block then closes the connection.
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    reader.Close();
                    cmd.Dispose();
                }
            }
        }
        /// <summary>
        /// 执行增删改
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string sql)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                    // Returns the number of rows SQLite reports as changed; for statements that
                    // change no rows this is 0.
                    int cnt = cmd.ExecuteNonQuery();
                    return cnt;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 返回单个值
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string sql)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = conn;
                    cmd.CommandText = sql;
                    // Returns the first column of the first row, or null when the query yields no
                    // row.
                    object value = cmd.ExecuteScalar();
                    return value;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 返回dataset
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static DataSet ExecuteDataSet(string sql)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
                {
                    // The connection is not opened here because Fill opens a closed connection
                    // itself and closes it again; each result set becomes a table named Table,
                    // Table1, and so on.
                    DataSet ds = new DataSet();
                    SQLiteDataAdapter sda = new SQLiteDataAdapter(sql, conn);
                    sda.Fill(ds);
                    sda.Dispose();
                    return ds;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// DataTableHelper 分页的公共类
        /// </summary>
        /// <param name="table">要查询的表名</param>
        /// <param name="orderBy">排序字符串</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页面显示条数</param>
        /// <param name="rcount">返回总记录数</param>
        /// <returns>返回Datatable</returns>
        public static DataTable ExecuteDatable(string table, string orderBy, int pageIndex, int pageSize, ref int rcount)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
                {
                    // The count runs through ExecuteScalar on a separate connection. If its result
                    // cannot be parsed, TryParse leaves rcount at 0.
                    string sql = "select count(1) as cn from [" + table + "]";
                    //获取总记录数
                    int.TryParse(ExecuteScalar(sql).ToString(), out rcount);
                    // An empty table yields null, not an empty DataTable, so callers must check
                    // for null.
                    if (rcount == 0)
                        return null;
                    sql = "select * from [" + table + "] " + (string.IsNullOrEmpty(orderBy) ? "" : " order by " + orderBy);
                    // dataset
                    DataSet frds = new DataSet();
                    SQLiteDataAdapter sda = new SQLiteDataAdapter(sql, conn);
                    // For pageIndex 3 and pageSize 20, startRecord is 40 and Fill keeps rows 41 to
                    // 60, reading and discarding the skipped rows on the client. A pageIndex below
                    // 1 gives a negative start, which Fill rejects with an ArgumentException.
                    int startRecord = (pageIndex - 1) * pageSize;
                    //把查询出来的数据显示在dataset里
                    sda.Fill(frds, startRecord, pageSize, "table");
                    sda.Dispose();
                    if (frds == null || frds.Tables.Count == 0)
                        return null;
                    return frds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 执行查询返回数据表
        /// </summary>
        /// <param name="cmdText">sql语句</param>
        /// <returns></returns>
        public static DataTable ExecuteDatable(string cmdText)
        {
            // A query that matches nothing returns this empty table rather than null, unlike the
            // paged overload.
            DataTable dt = new DataTable();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand(conn);
                    cmd.CommandText = cmdText;
                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        dt.Load(dr);
                    }
                }
                return dt;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the original message.
                throw new Exception(ex.Message);
            }
        }
    }
}
