using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Text.RegularExpressions;


namespace EvsaRex
{


    public static class Common
    {
        public static readonly List<string> supportedDevices = new List<string>() { "QAMBOX", "U100-C", "U144", "U148", "U149", "U164", "U168", "U154", "U158", "U174", "U116", "U118", "U208", "U124", "U125", "U194", "U159", "U159-T", "U159-D", "U159-X", "U159-S", "U159-SD", "U261", "U262" };
        public static readonly String initialwarning = "\n*******************************************************************\n*** TALVIRIO HELPER\n*** Find online TALVIRIO devices and download configuration files.\n*******************************************************************";



        public static string GetSubnetRange()
        {
            string ip = "";
            string pattern = "\\b(22[0-3]|2[01][0-9]|[1]+[0-9][0-9]?)\\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)";
            while (ip == "")
            {
                Console.Write("Enter first three bytes of IP-range (like 192.168.1.): ");
                Match m = Regex.Match(Console.ReadLine() ?? "", pattern);
                if(m.Success) { ip = m.Value; }
            }
            return ip;
        }

        public static string GetSingleIP()
        {
            string ip = "";
            string pattern = "\\b(22[0-3]|2[01][0-9]|[1]+[0-9][0-9]?)\\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.(?:25[0-4]|2[0-4][0-9]|[01]?[0-9][0-9]?)";
            while (ip == "")
            {
                Console.Write("Enter IP:\t");
                Match m = Regex.Match(Console.ReadLine() ?? "", pattern);
                if (m.Success) { ip = m.Value; }
            }
            return ip;
        }

        public static bool Confirm(string title)
        {
            Console.Write($"{title} [y/n] : ");
            ConsoleKey key;
            do
            {
                key = Console.ReadKey(intercept: true).Key;
            } while (key != ConsoleKey.Y && key != ConsoleKey.N && key != ConsoleKey.Enter);
            switch (key)
            {
                case ConsoleKey.N:
                    {
                        Console.Write("n\n");
                        return false;
                    }
                case ConsoleKey.Y:
                    {
                        Console.Write("y\n");
                        return true;
                    }
                default:
                    {
                        Console.Write("n\n");
                        return false;
                    }
            }
        }

        public static async Task<List<string>> GetOnlineDevices(List<string> ipCollection)
        {
            if (!IsZeroConfAllowed())
            {
                if (ipCollection[0].StartsWith("169.254."))
                {
                    Console.WriteLine("Scan cancelled [NetworkAdapter must be in DHCP/APIPA mode]");
                    return new List<string>();
                }
            }

            PingReply[] result;
            try
            {
                result = await Task.WhenAll(ipCollection.Select(async (ip) => { using Ping ping = new Ping(); return await ping.SendPingAsync(ip, timeout: 500); }));
                await Task.Delay(500);
                result = await Task.WhenAll(ipCollection.Select(async (ip) => { using Ping ping = new Ping(); return await ping.SendPingAsync(ip, timeout: 30000); }));
            }
            catch(Exception ex) {
                Console.WriteLine(ex);
                return new List<string>();
            }
            return result.Where((r) => r.Status == IPStatus.Success).Select((r) => $"{r.Address}").ToList();
        }

        public static async Task<List<TalvirioDevice>> GetOnlineDevicesTalvirio(List<string> onlineDevices)
        {
            List<TalvirioDevice> devices = onlineDevices.Select((str) => new TalvirioDevice(str)).ToList();
            HttpClientHandler httpClientHandler = new HttpClientHandler() { ServerCertificateCustomValidationCallback = (message, cert, chain, sslErrors) => { return true; } };
            HttpClient httpClient = new HttpClient(httpClientHandler) { Timeout = TimeSpan.FromSeconds(30) };
            List<Task<TalvirioDevice>> check = devices.Select((device) => device.Process(httpClient)).ToList();
            await Task.WhenAll(check);
            return check.Where((t) => t.Result._isTALVIRIO).Select((t) => t.Result).ToList();


        }

        public static void ConfigureServicePointManager()
        {
            ServicePointManager.MaxServicePointIdleTime = 1000;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
            ServicePointManager.UseNagleAlgorithm = false;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.CheckCertificateRevocationList = true;
            ServicePointManager.EnableDnsRoundRobin = true;
            ServicePointManager.ReusePort = true;
            ServicePointManager.DefaultConnectionLimit = 1000;
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => { return true; };
        }

        public static bool IsZeroConfAllowed()
        {
            IEnumerable<NetworkInterface> networkInterfaces = NetworkInterface.GetAllNetworkInterfaces().Where(ni => ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                foreach (var networkInterface in networkInterfaces)
                {
                    if (networkInterface.Supports(NetworkInterfaceComponent.IPv4))
                    {
                        IPv4InterfaceProperties IPv4 = networkInterface.GetIPProperties().GetIPv4Properties();
                        if (IPv4 != null)
                        {
                            if (IPv4.IsAutomaticPrivateAddressingActive && IPv4.IsAutomaticPrivateAddressingEnabled)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else
            {
                return true;
            }
            return false;
        }
    }
}
