/*
 * Runs NetworkApplication.exe under mono inside a freshly built Linux network namespace and checks
 * what it prints. NamespaceFixture builds the namespace once for the test class with the ip tool
 * and deletes it afterwards. Each test calls Run, which copies the program and
 * System.Management.dll into a private folder, writes an exe.config with the IP and Mask to add,
 * and points MONO_REGISTRY_PATH at a registry folder. The System.Management.dll shown here prints
 * every InvokeMethod call and changes nothing, so the assertions read the calls made on eth0 and
 * eth1 from standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace NetworkApplication.Tests
{
    /// <summary>
    /// A network namespace holding a veth pair: eth0 with 198.51.100.2/24 and 192.0.2.66/26,
    /// eth1 with 198.51.100.1/24, a default route via 198.51.100.1 and DNS 198.51.100.53.
    /// Made anew for each run; needs root and iproute2.
    /// </summary>
    public class NamespaceFixture : IDisposable
    {
        public const string Name = "netapp-test";

        public NamespaceFixture()
        {
            // Deleting first, with the exit code ignored, clears a namespace left by a run that
            // never reached Dispose; without this, "netns add" fails on the existing name.
            Ip("netns del " + Name, checkExit: false);
            Ip("netns add " + Name);
            Ip("-n " + Name + " link add eth0 type veth peer name eth1");
            Ip("-n " + Name + " addr add 198.51.100.2/24 dev eth0");
            Ip("-n " + Name + " addr add 192.0.2.66/26 dev eth0");
            Ip("-n " + Name + " addr add 198.51.100.1/24 dev eth1");
            Ip("-n " + Name + " link set eth0 up");
            Ip("-n " + Name + " link set eth1 up");
            // This route and the resolv.conf below supply the gateway and DNS server that the
            // program reads back and passes to SetGateways and SetDNSServerSearchOrder.
            Ip("-n " + Name + " route add default via 198.51.100.1 dev eth0");
            Directory.CreateDirectory("/etc/netns/" + Name);
            // ip netns exec bind-mounts files under /etc/netns/<name> over /etc, so the program
            // sees this resolv.conf.
            File.WriteAllText("/etc/netns/" + Name + "/resolv.conf", "nameserver 198.51.100.53\n");
        }

        public void Dispose()
        {
            Ip("netns del " + Name, checkExit: false);
            Directory.Delete("/etc/netns/" + Name, true);
        }

        private static void Ip(string arguments, bool checkExit = true)
        {
            var process = Process.Start(new ProcessStartInfo("ip", arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            });
            // Standard error is read to the end before WaitForExit, so a full pipe cannot stall
            // the child; the text becomes the exception message.
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (checkExit && process.ExitCode != 0)
            {
                throw new InvalidOperationException("ip " + arguments + ": " + error);
            }
        }
    }

    public class ProgramTests : IClassFixture<NamespaceFixture>
    {
        private static readonly string OutputDirectory = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The shipped registry stand-in: eth0 has a PCI PnpInstanceID, eth1 a ROOT one.
        /// </summary>
        private static readonly string ShippedRegistry = Path.Combine(OutputDirectory, "registry");

        /// <summary>
        /// Runs NetworkApplication.exe under mono inside the namespace, from a folder of its own
        /// whose exe.config holds the given IP and Mask; returns what it printed.
        /// </summary>
        private static string Run(string ip, string mask, string registryPath)
        {
            // A random folder per call keeps each run's exe.config apart, since mono reads the
            // config from beside the exe.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            foreach (string file in new[] { "NetworkApplication.exe", "System.Management.dll" })
            {
                File.Copy(Path.Combine(OutputDirectory, file), Path.Combine(folder, file));
            }
            File.WriteAllText(Path.Combine(folder, "NetworkApplication.exe.config"),
                "<configuration><appSettings>" +
                "<add key=\"IP\" value=\"" + ip + "\" /><add key=\"Mask\" value=\"" + mask + "\" />" +
                "</appSettings></configuration>");

            var start = new ProcessStartInfo("ip",
                "netns exec " + NamespaceFixture.Name + " mono " + Path.Combine(folder, "NetworkApplication.exe"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // A UTF-8 locale plus a UTF-8 output encoding keep the non-ASCII messages intact, so
            // they compare equal to the literals in the tests.
            start.EnvironmentVariables["LANG"] = "C.UTF-8";
            // Mono's file-based registry reads its keys from this folder, so each test chooses
            // which PnpInstanceID eth0 has.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryPath;
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The folder is deleted before the assert, so a failing run leaves nothing behind;
                // the printed output becomes the failure message.
                Directory.Delete(folder, true);
                Assert.True(process.ExitCode == 0, output);
                return output;
            }
        }

        [Fact]
        public void AddsNewAddressToPciAdapterKeepingItsSettings()
        {
            string output = Run("203.0.113.9", "255.255.255.0", ShippedRegistry);

            Assert.Contains("EnableStatic eth0: IPAddress=198.51.100.2,192.0.2.66,203.0.113.9 " +
                "SubnetMask=255.255.255.0,255.255.255.192,255.255.255.0", output);
            Assert.Contains("SetGateways eth0: DefaultIPGateway=198.51.100.1", output);
            Assert.Contains("SetDNSServerSearchOrder eth0: DNSServerSearchOrder=198.51.100.53", output);
            Assert.Contains("增加IP地址203.0.113.9成功", output);
            // eth1 is not a PCI adapter: its own set stays as it is.
            Assert.DoesNotContain("eth1", output);
        }

        [Fact]
        public void ReportsFailureWhenAddressIsRejected()
        {
            // 300 does not parse as a byte, so IsDottedQuad fails and EnableStatic answers 70,
            // which must be reported as a failure.
            string output = Run("203.0.113.300", "255.255.255.0", ShippedRegistry);

            Assert.Contains("增加IP地址203.0.113.300失败", output);
            Assert.DoesNotContain("成功", output);
        }

        [Fact]
        public void SkipsAdapterWhoseSubnetAlreadyHoldsAddress()
        {
            string output = Run("198.51.100.77", "255.255.255.0", ShippedRegistry);

            // eth0 is found, so there is no message either: nothing at all is printed.
            Assert.Equal("", output);
        }

        [Fact]
        public void ReportsNoAdapterWhenNoneIsPci()
        {
            // eth0 is known to the registry, but as a virtual adapter.
            string registry = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Each registry key is a folder and its values live in values.xml; only eth0's
            // connection key is written here.
            string connection = Path.Combine(registry, "LocalMachine", "system", "currentcontrolset", "control",
                "network", "{4d36e972-e325-11ce-bfc1-08002be10318}", "eth0", "connection");
            Directory.CreateDirectory(connection);
            File.WriteAllText(Path.Combine(connection, "values.xml"),
                "<values><value name=\"PnpInstanceID\" type=\"string\">ROOT\\NET\\0001</value></values>");

            // With a ROOT PnpInstanceID and no key for eth1, no adapter qualifies, so the program
            // prints only its no-adapter message.
            string output = Run("203.0.113.9", "255.255.255.0", registry);
            Directory.Delete(registry, true);

            Assert.Contains("未发现可用网卡，无法添加相应网段", output);
            Assert.DoesNotContain("EnableStatic", output);
        }
    }
}
