/*
 * Holds one entry of a message list: display name, last message, unread count and flag, server
 * time, avatar, group value, uid and an info text. Each property only reads or writes its own
 * private field with no checks, so any value is kept exactly as given, including null strings or
 * negative numbers.
 */
using System;

//消息结构
namespace JalnoVan
{
    public class MessageItem
    {
        string name;//新消息显示名称
        string lastMessage;//最后一条消息
        int unreadCount;//未读消息条数
        Int64 time;//服务器时间
        bool hasUnread;//是否未读信息，临时测试用
        string avatarUrl;//头像
        int isGroup;//加群ID
        string uid;
        string info;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                this.name = value;
            }
        }
        public string LastMessage
        {
            get
            {
                return lastMessage;
            }
            set
            {
                this.lastMessage = value;
            }
        }
        public int UnreadCount
        {
            get
            {
                return unreadCount;
            }
            set
            {
                this.unreadCount = value;
            }
        }
        public Int64 Time
        {
            get
            {
                return time;
            }
            set
            {
                this.time = value;
            }
        }
        public bool HasUnread
        {
            get
            {
                return hasUnread;
            }
            set
            {
                this.hasUnread = value;
            }
        }
        public string AvatarUrl
        {
            get
            {
                return avatarUrl;
            }
            set
            {
                this.avatarUrl = value;
            }
        }
        public int IsGroup
        {
            get
            {
                return isGroup;
            }
            set
            {
                this.isGroup = value;
            }
        }
        public string UID
        { 
            get
            {
                return uid;
            }
            set
            {
                this.uid = value;
            }
        }
        public string Info
        {
            get
            {
                return info;
            }
            set
            {
                this.info = value;
            }
        }
        /// <summary>
        /// Leaves every field at its default: strings null, numbers 0 and HasUnread false.
        /// </summary>
        public MessageItem() {}
        /// <summary>
        /// Sets seven of the nine values through the properties; IsGroup stays 0 and Info stays
        /// null until they are set separately.
        /// </summary>
        public MessageItem(string uid,string name,string lastMessage,int unreadCount,Int64 time,bool hasUnread,string avatarUrl)
        {
            UID = uid;
            Name = name;
            LastMessage = lastMessage;
            UnreadCount = unreadCount;
            Time = time;
            HasUnread = hasUnread;
            AvatarUrl = avatarUrl;
        }
    }
}
