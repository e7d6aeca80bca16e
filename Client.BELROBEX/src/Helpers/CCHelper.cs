/*
 * Keeps call-recording records in a local SQLite file and plays recordings. AddRecord inserts one
 * row per call with a new GUID key, upload state 0 and the current time. UpdaeRowState later
 * rewrites the upload state, length and file for that GUID, using a length GetMusicTime can read
 * from a WAV file. Playback keeps one SoundPlayer per file path in a shared dictionary so
 * sound_stop can find and release it. sound_play stops every entry first, so at most one player
 * from here is active.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Media;
using NAudio.Wave;

namespace Client.BELROBEX.Helpers
{
    /// <summary>
    /// 录音盒子：本地录音记录与播放
    /// </summary>
    public static class CCHelper
    {
        /// <summary>
        /// Rebuilt from DBer.fileName on every use.
        /// </summary>
        private static string connectionStr
        {
            get { return "data source = " + DBer.fileName; }
        }

        /// <summary>
        /// 正在播放的录音
        /// </summary>
        private static readonly Dictionary<string, SoundPlayer> players = new Dictionary<string, SoundPlayer>();

        /// <summary>
        /// 添加一条来电记录
        /// </summary>
        public static void AddRecord(Sound record)
        {
            // DBer.CheckFile runs before the connection opens. UpdaeRowState skips this step and
            // expects the file to be there already.
            DBer.CheckFile();
            using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(@"insert into SoundList(NGUID,PHONE,CNAME,CID,STATE,SOUNDID,UPSTATE,CDATE,LNAME,LID,LENTIME,RENT,CHAIN,XPARTS,USERID,USERNAME)
                    values(@NGUID,@PHONE,@CNAME,@CID,@STATE,@SOUNDID,0,@CDATE,@LNAME,@LID,@LENTIME,@RENT,@CHAIN,@XPARTS,@USERID,@USERNAME)", conn);
                // 32 hex digits with no dashes. This is the key UpdaeRowState matches on.
                cmd.Parameters.AddWithValue("@NGUID", Guid.NewGuid().ToString("N"));
                cmd.Parameters.AddWithValue("@PHONE", record.Phone);
                cmd.Parameters.AddWithValue("@CNAME", record.Cname);
                cmd.Parameters.AddWithValue("@CID", record.Cid);
                // The bool is stored as 1 or 0.
                cmd.Parameters.AddWithValue("@STATE", record.State ? 1 : 0);
                cmd.Parameters.AddWithValue("@SOUNDID", record.File);
                // Local time stored as year-first text, so rows sort by date as strings.
                cmd.Parameters.AddWithValue("@CDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                cmd.Parameters.AddWithValue("@LNAME", record.Lname);
                cmd.Parameters.AddWithValue("@LID", record.Lid);
                cmd.Parameters.AddWithValue("@LENTIME", record.Lentime);
                cmd.Parameters.AddWithValue("@RENT", record.RentId);
                cmd.Parameters.AddWithValue("@CHAIN", record.ChainId);
                cmd.Parameters.AddWithValue("@XPARTS", record.XpartsId);
                cmd.Parameters.AddWithValue("@USERID", record.UserId);
                cmd.Parameters.AddWithValue("@USERNAME", record.UserName);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 回写上传状态与录音秒数
        /// </summary>
        public static void UpdaeRowState(string nguid, int upstate, string seconds, string file)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionStr))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("update SoundList set UPSTATE=@UPSTATE, LENTIME=@LENTIME, SOUNDID=@SOUNDID where NGUID=@NGUID", conn);
                cmd.Parameters.AddWithValue("@UPSTATE", upstate);
                cmd.Parameters.AddWithValue("@LENTIME", seconds);
                cmd.Parameters.AddWithValue("@SOUNDID", file);
                cmd.Parameters.AddWithValue("@NGUID", nguid);
                // An unknown GUID matches no rows and updates nothing, without an error.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 录音秒数
        /// </summary>
        public static string GetMusicTime(string file)
        {
            using (WaveFileReader reader = new WaveFileReader(file))
            {
                // Math.Round defaults to banker's rounding, so 12.5 s gives "12" and 13.5 s gives
                // "14".
                return ((int)Math.Round(reader.TotalTime.TotalSeconds)).ToString();
            }
        }

        /// <summary>
        /// 播放录音
        /// </summary>
        public static void sound_play(string file)
        {
            // 同时只放一段：先停掉还在放的(清单的停止只认最后播放的那段)
            foreach (string playing in new List<string>(players.Keys))
            {
                // The keys are copied first because sound_stop removes entries while this loop
                // runs.
                sound_stop(playing);
            }
            SoundPlayer player = new SoundPlayer(file);
            // This replaces any entry for the same path; the loop above has already stopped and
            // disposed it.
            players[file] = player;
            // SoundPlayer.Play returns at once while the sound keeps playing.
            player.Play();
        }

        /// <summary>
        /// 停止播放
        /// </summary>
        public static void sound_stop(string file)
        {
            SoundPlayer player;
            // A null or unknown file does nothing.
            if (file != null && players.TryGetValue(file, out player))
            {
                players.Remove(file);
                player.Stop();
                player.Dispose();
            }
        }
    }
}
