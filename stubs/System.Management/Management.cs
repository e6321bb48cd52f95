// Stand-in for WMI (System.Management), which Mono does not implement. It serves only the
// members NetworkApplication calls on Win32_NetworkAdapterConfiguration. Its instances are this
// machine's network interfaces; InvokeMethod changes nothing and prints the call it was given.
// EnableStatic answers 70 for an address and 66 for a mask that is not a dotted quad, else 0.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementBaseObject : IDisposable
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get => properties.TryGetValue(propertyName, out object value) ? value : null;
            set => properties[propertyName] = value;
        }

        internal IEnumerable<KeyValuePair<string, object>> Properties => properties;

        /// <summary>
        /// Holds no handle: nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly string adapterName;

        internal ManagementObject(NetworkInterface adapter)
        {
            adapterName = adapter.Name;
            this["SettingID"] = adapter.Id;
            this["IPEnabled"] = adapter.OperationalStatus == OperationalStatus.Up
                && adapter.Supports(NetworkInterfaceComponent.IPv4);
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject();
        }

        /// <summary>
        /// Prints "Method adapter: Name=v1,v2 ..." (every in-parameter of Program's is a string
        /// array) and returns the out-parameter ReturnValue.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            var parameters = inParameters.Properties.Select(p => p.Key + "=" + string.Join(",", (string[])p.Value));
            Console.WriteLine(methodName + " " + adapterName + ": " + string.Join(" ", parameters));
            var outParameters = new ManagementBaseObject();
            outParameters["ReturnValue"] = 0u;
            if (methodName == "EnableStatic")
            {
                if (!((string[])inParameters["IPAddress"]).All(IsDottedQuad))
                {
                    outParameters["ReturnValue"] = 70u;
                }
                else if (!((string[])inParameters["SubnetMask"]).All(IsDottedQuad))
                {
                    outParameters["ReturnValue"] = 66u;
                }
            }
            return outParameters;
        }

        private static bool IsDottedQuad(string address)
        {
            string[] parts = address.Split('.');
            return parts.Length == 4 && parts.All(part => byte.TryParse(part, out _));
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            this.objects = objects.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Serves Win32_NetworkAdapterConfiguration whatever the path names.
    /// </summary>
    public class ManagementClass : ManagementBaseObject
    {
        public ManagementClass(string path)
        {
        }

        /// <summary>
        /// One instance per interface, loopback left out.
        /// </summary>
        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(adapter => new ManagementObject(adapter)));
        }
    }
}
