/*
 * Holds one network adapter's identity, status and IPv4 settings as strings and string lists.
 * Program's adapter scan fills it field by field, and the code that adds an address reads it back.
 * IPAddresses and NetmaskAddresses are parallel lists: entry i of one belongs with entry i of the
 * other, and the two are appended together.
 */
using System.Collections.Generic;

namespace NetworkApplication
{
    public class NetworkInfo
    {
        private string description;
        private string id;
        private string name;
        private string networkInterfaceType;
        /// <summary>
        /// Kept as text rather than a number; the scan stores megabits per second with an M suffix.
        /// </summary>
        private string speed;
        private string operationalStatus;
        private string macAddress;
        private bool isNetworkAvailable;

        /// <summary>
        /// These lists are only created in the constructor; the public setters can swap in another
        /// list, which then replaces the one the scan appends to.
        /// </summary>
        private List<string> ipAddresses;
        private List<string> netmaskAddresses;
        private List<string> gatewayAddresses;
        private List<string> dnsAddresses;
        private bool isDhcpEnabled;

        /// <summary>
        /// Creates all four lists empty so the scan can call Add directly, and an adapter with no
        /// gateway or DNS just has a count of zero, which SetNetworkAdapter treats as nothing to
        /// pass.
        /// </summary>
        public NetworkInfo()
        {
            ipAddresses = new List<string>();
            netmaskAddresses = new List<string>();
            gatewayAddresses = new List<string>();
            dnsAddresses = new List<string>();
        }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get => description; set => description = value; }
        /// <summary>
        /// 网络卡Guid
        /// </summary>
        public string Id { get => id; set => id = value; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get => name; set => name = value; }
        /// <summary>
        /// 网络卡类型
        /// </summary>
        public string NetworkInterfaceType { get => networkInterfaceType; set => networkInterfaceType = value; }
        /// <summary>
        /// 速度
        /// </summary>
        public string Speed { get => speed; set => speed = value; }
        /// <summary>
        /// 运行状态
        /// </summary>
        public string OperationalStatus { get => operationalStatus; set => operationalStatus = value; }
        /// <summary>
        /// MAC地址
        /// </summary>
        public string MacAddress { get => macAddress; set => macAddress = value; }
        /// <summary>
        /// 网络是否可用
        /// </summary>
        public bool IsNetworkAvailable { get => isNetworkAvailable; set => isNetworkAvailable = value; }
        /// <summary>
        /// IP地址（子网掩码一一对应）
        /// </summary>
        public List<string> IPAddresses { get => ipAddresses; set => ipAddresses = value; }
        /// <summary>
        /// 子网掩码（IP地址一一对应）
        /// </summary>
        public List<string> NetmaskAddresses { get => netmaskAddresses; set => netmaskAddresses = value; }
        /// <summary>
        /// 网关
        /// </summary>
        public List<string> GatewayAddresses { get => gatewayAddresses; set => gatewayAddresses = value; }
        /// <summary>
        /// DNS
        /// </summary>
        public List<string> DnsAddresses { get => dnsAddresses; set => dnsAddresses = value; }
        /// <summary>
        /// 动态分配
        /// </summary>
        public bool IsDhcpEnabled { get => isDhcpEnabled; set => isDhcpEnabled = value; }
    }
}
