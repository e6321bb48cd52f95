/*
 * Adds one configured IPv4 address and mask to a physical wired or wireless adapter on Windows.
 * Main first runs ShowAdapterInfo, which collects connected adapters into the shared static
 * networkinfoList. It then runs SetNetworkAdapter, which skips any adapter whose existing subnets
 * already contain the new address and sends the old addresses plus the new one through WMI in
 * SetIPAddress. Only the first adapter that gets that far is changed.
 */
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;

namespace NetworkApplication
{
    class Program
    {
        /// <summary>
        /// Read once when the class is first used, from the IP and Mask app settings; CheckSubnet
        /// splits both on dots, so they must be dotted IPv4 text.
        /// </summary>
        static string ip = ConfigurationManager.AppSettings["IP"];//网卡将要增加的IP
        static string mask = ConfigurationManager.AppSettings["Mask"];//网卡将要增加的掩码
        /// <summary>
        /// Shared between the two steps: ShowAdapterInfo fills it and SetNetworkAdapter reads it,
        /// so Main must call them in that order.
        /// </summary>
        static ObservableCollection<NetworkInfo> networkinfoList = new ObservableCollection<NetworkInfo>();
        static void ShowAdapterInfo()//查询网卡配置
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only Ethernet and Wi-Fi adapters that are currently up are considered; loopback,
                // tunnel and disconnected adapters are skipped.
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet || adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        NetworkInfo networkInfo = new NetworkInfo();
                        networkInfo.Description = adapter.Description;
                        networkInfo.Id = adapter.Id;
                        networkInfo.Name = adapter.Name;
                        networkInfo.NetworkInterfaceType = adapter.NetworkInterfaceType.ToString();
                        // Speed is in bits per second; multiplying twice by 0.001 scales it to
                        // megabits, so 100000000 shows as about 100M, possibly with floating-point
                        // digits.
                        networkInfo.Speed = (adapter.Speed * 0.001 * 0.001).ToString()+"M";
                        networkInfo.OperationalStatus = adapter.OperationalStatus.ToString();
                        IPInterfaceProperties ips = adapter.GetIPProperties();

                        if (ips.GetIPv4Properties() != null)
                        {
                            networkInfo.IsDhcpEnabled = ips.GetIPv4Properties().IsDhcpEnabled;
                        }
                        foreach (UnicastIPAddressInformation unicast in ips.UnicastAddresses)
                        {
                            // Only IPv4 entries are kept, and each address is added together with
                            // its mask so both lists stay the same length and index-aligned.
                            if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                networkInfo.IPAddresses.Add(unicast.Address.ToString());
                                networkInfo.NetmaskAddresses.Add(unicast.IPv4Mask.ToString());
                            }
                        }
                        // Only the first default gateway is recorded, so a later SetGateways call
                        // writes back just that one.
                        if (ips.GatewayAddresses.Count > 0)
                        {
                            networkInfo.GatewayAddresses.Add(ips.GatewayAddresses[0].Address.ToString());
                        }
                        foreach (IPAddress dns in ips.DnsAddresses)
                        {
                            if (dns.AddressFamily == AddressFamily.InterNetwork)
                            {
                                networkInfo.DnsAddresses.Add(dns.ToString());
                            }
                        }

                        // The adapter's Id is used as a subkey name under the network class key,
                        // and its Connection subkey is opened read-only.
                        string path = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + adapter.Id + @"\Connection";
                        RegistryKey rk = Registry.LocalMachine.OpenSubKey(path, false);
                        if (rk != null)
                        {
                            string PnpInstanceID = rk.GetValue("PnpInstanceID", "").ToString();
                            int MediaSubType = Convert.ToInt32(rk.GetValue("MediaSubType", 0));
                            // Only adapters whose PnpInstanceID starts with PCI are added to the
                            // list, so an adapter with no such registry entry or another prefix is
                            // dropped even when it is up.
                            if (PnpInstanceID.Length > 3 &&
                                PnpInstanceID.Substring(0, 3) == "PCI")
                            {
                                networkinfoList.Add(networkInfo);
                            }
                            rk.Close();
                        }
                    }
                }
            }
            // With no matching adapter the message is printed and the 5 second pause leaves time
            // to read it; SetNetworkAdapter then finds nothing to do.
            if(networkinfoList.Count==0)
            {
                Console.WriteLine("未发现可用网卡，无法添加相应网段");
                Thread.Sleep(5000);
            }
        }
        private static void SetNetworkAdapter() //设置网卡IP
        {
            foreach (var info in networkinfoList)
            {
                //判断新IP是否已在该网卡的网段内
                if (CheckedNewIP(info))
                {
                    string[] ips = null;
                    // An adapter with no IPv4 address leaves ips null and is skipped below.
                    if (info.IPAddresses.Count > 0)
                    {
                        ips = new string[info.IPAddresses.Count + 1];
                        for (int i = 0; i < info.IPAddresses.Count; i++) 
                        {
                            ips[i] = info.IPAddresses[i];
                        }
                        ips[info.IPAddresses.Count] = ip;
                    }
                    string[] masks = null;
                    if (info.NetmaskAddresses.Count > 0)
                    {
                        masks = new string[info.NetmaskAddresses.Count+1];
                        for (int i = 0; i < info.NetmaskAddresses.Count; i++)
                        {
                            masks[i] = info.NetmaskAddresses[i];
                        }
                        masks[info.NetmaskAddresses.Count] = mask;
                    }
                    // Gateways and DNS servers are passed back unchanged; null tells SetIPAddress
                    // to leave that setting alone.
                    string[] gateways = null;
                    if (info.GatewayAddresses.Count > 0)
                    {
                        gateways = info.GatewayAddresses.ToArray();
                    }
                    string[] dnsServers = null;
                    if (info.DnsAddresses.Count > 0)
                    {
                        dnsServers = info.DnsAddresses.ToArray();
                    }
                    // Returns after the first adapter that gets an attempt, whether SetIPAddress
                    // succeeded or failed, so at most one adapter is changed per run.
                    if (ips != null && masks != null)
                    {
                        Console.WriteLine("增加IP地址"+ip+(SetIPAddress(info.Id, ips, masks, gateways, dnsServers) ? "成功" : "失败"));
                        Thread.Sleep(5000);
                        return;//目前只处理能成功的IP
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when the configured address lies outside every subnet already on the
        /// adapter, and also when the adapter has no IPv4 address; it reads NetmaskAddresses by the
        /// same index as IPAddresses.
        /// </summary>
        private static bool CheckedNewIP(NetworkInfo info)
        {
            for (int i = 0; i < info.IPAddresses.Count; i++)
            {
                if (CheckSubnet(info.IPAddresses[i], info.NetmaskAddresses[i], ip, mask))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 设置本机网卡IP,子网掩,网关和dns
        /// </summary>
        /// <param name="id">网卡Id，即WMI的SettingID</param>
        /// <param name="ip">IP数组，例如：string[] ip = { "1.1.1.1" }</param>  
        /// <param name="submask">子网掩码数组，例如：string[] submask = { "255.255.255.0" }</param>  
        /// <param name="getway">网关数组，例如：string[] getway = { "1.1.1.254" }</param>  
        /// <param name="dns">DNS数组，例如：string[] dns = { "6.6.6.6" }</param>
        /// <returns>EnableStatic返回0或1（需重启）时为true</returns>
        public static bool SetIPAddress(string id, string[] ip, string[] submask, string[] getway, string[] dns)
        {
            // Enumerates the Win32_NetworkAdapterConfiguration instances and acts on those that
            // are IP-enabled and whose SettingID matches the adapter Id, ignoring case; with no
            // match the result stays false.
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            ManagementBaseObject inPar = null;
            bool added = false;
            foreach (ManagementObject mo in moc)
            {
                if ((bool)mo["IPEnabled"] && string.Equals((string)mo["SettingID"], id, StringComparison.OrdinalIgnoreCase))
                {
                    if (ip != null && submask != null)
                    {
                        inPar = mo.GetMethodParameters("EnableStatic");
                        inPar["IPAddress"] = ip;
                        inPar["SubnetMask"] = submask;
                        // Only the EnableStatic return code decides the result; SetGateways and
                        // SetDNSServerSearchOrder run afterwards and their return codes are not
                        // checked.
                        added = (uint)mo.InvokeMethod("EnableStatic", inPar, null)["ReturnValue"] <= 1;
                    }
                    if (getway != null)
                    {
                        inPar = mo.GetMethodParameters("SetGateways");
                        inPar["DefaultIPGateway"] = getway;
                        mo.InvokeMethod("SetGateways", inPar, null);
                    }
                    if (dns != null)
                    {
                        inPar = mo.GetMethodParameters("SetDNSServerSearchOrder");
                        inPar["DNSServerSearchOrder"] = dns;
                        mo.InvokeMethod("SetDNSServerSearchOrder", inPar, null);
                    }
                }
                // Each instance is disposed as the loop goes, matched or not, and the collection
                // and class are disposed after the loop.
                mo.Dispose();
            }
            moc.Dispose();
            mc.Dispose();
            return added;
        }
        /// <summary>
        /// 判断两个IP是否在同一个网段
        /// </summary>
        /// <param name="ip1"></param>
        /// <param name="subnet1"></param>
        /// <param name="ip2"></param>
        /// <param name="subnet2"></param>
        /// <returns>
        /// 如果返回值为ture则说明二者在同一个网段，反之不是</returns>
        private static bool CheckSubnet(string ip1, string subnet1, string ip2, string subnet2)
        {
            //先把IP地址和子网掩码分离为四段，存到数组里
            var ip1Parts = ip1.Split('.');
            var ip2Parts = ip2.Split('.');
            var subnet1Parts = subnet1.Split('.');
            var subnet2Parts = subnet2.Split('.');

            //依次循环匹配每一个数组，两个ip都先和两个子网掩码匹配（即较短的掩码），再比较结果，如果有一个结果不一样，则二者不在同一个网段
            for (int i = 0; i < ip1Parts.Length; i++)
            {
                int shorter = int.Parse(subnet1Parts[i]) & int.Parse(subnet2Parts[i]);
                if ((int.Parse(ip1Parts[i]) & shorter) != (int.Parse(ip2Parts[i]) & shorter))
                {
                    return false;
                }
            }
            return true;
        }
        private long getIpNum(String ipAddress)
        {
            String[] ip = ipAddress.Split('.');
            long a = int.Parse(ip[0]);
            long b = int.Parse(ip[1]);
            long c = int.Parse(ip[2]);
            long d = int.Parse(ip[3]);
            return a * 256 * 256 * 256 + b * 256 * 256 + c * 256 + d;
        }
        /// <summary>
        /// Both bounds are inclusive, so begin and end themselves count as inside.
        /// </summary>
        private bool isInner(long clientIp, long begin, long end)
        {
            return ((clientIp >= begin) && (clientIp <= end));
        }
        static void Main(string[] args)
        {
            ShowAdapterInfo();
            SetNetworkAdapter();
        }
    }
}
