/*
 * Returns the physical addresses of all network interfaces the system reports, joined into one
 * string in enumeration order.
 */
using System.Net.NetworkInformation;

namespace EditorTools
{
    /// <summary>
    /// Mac地址
    /// </summary>
    public class NetworkInfo
    {
        /// <summary>
        /// 获取mac地址
        /// </summary>
        /// <returns></returns>
        public static string check()
        {
            string str = "";
            NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface item in networks)
            {
                // No separator is added, and an interface with no address adds nothing.
                str += item.GetPhysicalAddress().ToString();
            }

            return str;
        }
    }
}
