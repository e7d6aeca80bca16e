/*
 * Reads and writes values under HKEY_LOCAL_MACHINE through one shared instance, created on first
 * access of Self. Both methods open the path with CreateSubKey, so a missing key path is created
 * even for a read.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32;

//注册表操作
namespace Client.BELROBEX
{
    public class RegistryHelper
    {
        private static RegistryHelper _self;
        public static RegistryHelper Self 
        {
            get 
            {
                if (_self == null)
                {
                    _self = new RegistryHelper();
                }
                return _self;
            }
       }

        /**
        *	从"HKEY_LOCAL_MACHINE"里读取指定键值字符串
        *	@param pathStr 路径
        *	@param name 名
        *	@return 返回键值字符串,如无则返回空字符串
        */
        public string GetRegistry(string pathStr, string name)
        {
            // An empty name returns an empty string without touching the registry. A missing value
            // also gives an empty string. Any exception is logged and returns "0", which callers
            // cannot tell apart from a stored "0".
            if (name.Length == 0)
                return "";
            string strVal = "";
            try
            {
                RegistryKey localMachine = Registry.LocalMachine;
                var key = localMachine.CreateSubKey(pathStr);
                if (key != null)
                {
                    strVal = XFrame.Util._c.IfNull(key.GetValue(name, ""));
                    key.Close();
                    localMachine.Close();
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLog("[Xilium.CefGlue.Common.RegistryHelper.GetRegistry]" + ex.Message);
                return "0";
            }
            return strVal;
        }        
            
        /**
        *	在"HKEY_LOCAL_MACHINE"里写入键值
        *	@param pathStr 路径
        *	@param keys 键值字符串
        *	@return 成功返回True,失败返回False
        */
        public bool SetRegistry(string pathStr, Dictionary<string, string> keys)
        {
            try
            {
                // An empty dictionary returns false without opening a key.
                if(keys.Count == 0)
                {
                    return false;
                }
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey key = localMachine.CreateSubKey(pathStr);
                foreach (var k in keys.Keys)
                {
                    // Every value is stored as a DWORD, so each string must convert to a 32-bit
                    // integer. If one does not, an exception is thrown and the method returns
                    // false, and the values written before it stay in place.
                    key.SetValue(k, keys[k],RegistryValueKind.DWord);
                }
                key.Close();
                localMachine.Close();
            }
            catch (Exception ex)
            {
                Loger.WriteServerLog("[注册表操作类]异常:" + ex.Message, "Common.RegistryHelper.SetRegistry", ex);
                return false;
            }
            return true;
        }
    }
}
