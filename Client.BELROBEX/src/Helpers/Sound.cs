/*
 * Holds one call-recording row as CCHelper.AddRecord inserts it: the phone, the rent, chain and
 * parts ids, the user, the C and L id/name pairs, whether the call connected, and the recording
 * file with its length in seconds as text.
 */
namespace Client.BELROBEX.Helpers
{
    /// <summary>
    /// 来电录音记录
    /// </summary>
    public class Sound
    {
        public string Phone { get; set; }
        public int RentId { get; set; }
        public int ChainId { get; set; }
        public int XpartsId { get; set; }
        /// <summary>
        /// 录音文件
        /// </summary>
        public string File { get; set; }
        /// <summary>
        /// 录音秒数
        /// </summary>
        public string Lentime { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// 是否接通
        /// </summary>
        public bool State { get; set; }
        public string Cname { get; set; }
        public int Cid { get; set; }
        public int Lid { get; set; }
        public string Lname { get; set; }
    }
}
