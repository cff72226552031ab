/*
 * Console entry point that builds a list of addresses, either hosts .1 to .254 of a typed
 * three-part prefix or one typed address. It narrows that list with Common.GetOnlineDevices and
 * then Common.GetOnlineDevicesTalvirio, and prints one tab-separated line per device found. If the
 * user confirms, it then downloads each device's files in turn with one shared HttpClient.
 */
namespace EvsaRex
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            Common.ConfigureServicePointManager();
            Console.WriteLine(Common.initialwarning);

            List<string> ipCollection;
            if (Common.Confirm("Scan a whole IP-range?"))
            {
                string range = Common.GetSubnetRange();
                ipCollection = Enumerable.Range(1, 254).Select((i) => $"{range}.{i}").ToList();
            }
            else
            {
                ipCollection = new List<string>() { Common.GetSingleIP() };
            }

            List<string> online = await Common.GetOnlineDevices(ipCollection);
            List<TalvirioDevice> devices = await Common.GetOnlineDevicesTalvirio(online);
            // Returning here means the download prompt is never shown when the scan found nothing.
            if (devices.Count == 0)
            {
                Console.WriteLine("No TALVIRIO device found.");
                return;
            }
            foreach (var device in devices)
            {
                Console.WriteLine($"{device._ip}\t{device._type}\t{device._name}\t{device._position}\t{device._hwid}");
            }

            if (Common.Confirm("Download configuration files?"))
            {
                HttpClient client = new HttpClient();
                foreach (var device in devices)
                {
                    // The first command-line argument, if given, is the base folder; otherwise an
                    // empty string is passed, which the tests expect to mean TALVIRIO_files beside
                    // the program.
                    await device.DownloadFiles(client, args.Length > 0 ? args[0] : "");
                }
            }
        }
    }
}
