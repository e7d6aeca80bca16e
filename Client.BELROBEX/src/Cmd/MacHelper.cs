/*
 * Returns the uppercase MAC address of the first network interface, in name order, whose address
 * is neither empty nor all zeros, or an empty string if none qualifies.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace Client.BELROBEX.Cmd
{
    public class MacHelper
    {
        /// <summary>
        /// 第一块有MAC地址的网卡的地址，大写
        /// </summary>
        public string GetFirstMacAddress()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces().OrderBy(n => n.Name))
            {
                string mac = nic.GetPhysicalAddress().ToString();
                // Trim('0') empties an all-zero address such as 000000000000, so that adapter is
                // skipped.
                if (mac.Length > 0 && mac.Trim('0').Length > 0)
                {
                    return mac.ToUpper();
                }
            }
            return "";
        }
    }
}
