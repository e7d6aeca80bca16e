/*
 * Carries a MessageItem together with an action type, a DCS user id and the current Xid as event
 * data; every property is a plain get and set with no checks.
 */
using System;
//提供消息体参数给调用方法

namespace JalnoVan
{
    /// <summary>
    /// 发送消息体类
    /// </summary>
    public class MessageItemsSendEventArgs : EventArgs
    {
        /// <summary>
        /// Item starts null and both ids start at 0 until the sender sets them.
        /// </summary>
        MessageItem item;//item
        int dcsUserId;
        int currentXid;

        /// <summary>
        /// 当前Xid
        /// </summary>
        public int CurrentXid
        {
            get { return currentXid; }
            set { currentXid = value; }
        }

        string actionType;
        public string ActionType
        {
            get { return actionType; }
            set { actionType = value; }
        }


        /// <summary>
        /// 消息体
        /// </summary>
        public MessageItem Item
        {
            get { return item; }
            set { item = value; }
        }
        /// <summary>
        /// DSCUserId
        /// </summary>
        public int DCSUserId
        {
            get { return dcsUserId; }
            set { dcsUserId = value; }
        }
    }
}
