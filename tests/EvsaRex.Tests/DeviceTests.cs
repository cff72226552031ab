using Xunit;

namespace EvsaRex.Tests
{
    /// <summary>
    /// Runs against the device stand-ins of stubs/devices.sh, which must be answering.
    /// One class, so the tests that set the console's input never run beside each other.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// One static client is shared by every test instead of one per call.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        static string[] Files(string basefolder, string devicefolder)
        {
            // Bare file names are sorted with the default string comparer so they can be compared
            // against a fixed array whatever order the file system returns.
            return Directory.GetFiles(Path.Combine(basefolder, devicefolder)).Select((f) => Path.GetFileName(f)).Order().ToArray();
        }

        [Fact]
        public async Task ScanListsOnlySupportedDevices()
        {
            List<string> ipCollection = Enumerable.Range(10, 5).Select((i) => $"127.0.0.{i}").ToList();
            List<TalvirioDevice> devices = await Common.GetOnlineDevicesTalvirio(await Common.GetOnlineDevices(ipCollection));
            Assert.Collection(devices,
                (d) => Assert.Equal(("127.0.0.11", "U159", "Headend1", "0A1B2C", "B1_S3"), (d._ip, d._type, d._name, d._hwid, d._position)),
                (d) => Assert.Equal(("127.0.0.12", "QAMBOX", "QAMBOX", "3D4E5F", "B_S"), (d._ip, d._type, d._name, d._hwid, d._position)));
        }

        [Fact]
        public void TypedAddressesSkipBadLines()
        {
            // Replacing console input feeds the prompt canned lines; "localhost" is expected to be
            // refused and the next line returned.
            Console.SetIn(new StringReader("localhost\n127.0.0.11\n"));
            Assert.Equal("127.0.0.11", Common.GetSingleIP());
            // The first line is expected to be refused, and the second returned without its
            // trailing dot.
            Console.SetIn(new StringReader("8.8.8.\n127.0.0.\n"));
            Assert.Equal("127.0.0", Common.GetSubnetRange());
        }

        [Fact]
        public async Task DownloadWritesEachDevicesFiles()
        {
            string basefolder = Directory.CreateTempSubdirectory().FullName;
            // Process runs first so that the type, name, position and hwid used in the folder name
            // are filled in before DownloadFiles.
            await (await new TalvirioDevice("127.0.0.11").Process(client)).DownloadFiles(client, basefolder);
            Assert.Equal(new[] { "log.csv", "module.xml", "modules.xml", "network.xml", "settings.xml", "status.xml" },
                Files(basefolder, "B1_S3__Headend1__127.0.0.11__0A1B2C"));
            Assert.Contains("<name>U159</name>", File.ReadAllText(Path.Combine(basefolder, "B1_S3__Headend1__127.0.0.11__0A1B2C", "module.xml")));

            // With no base folder, TALVIRIO_files beside the program; the stand-in lacks fm_program_printinfo.html.
            string defaultfolder = Path.Combine(AppContext.BaseDirectory, "TALVIRIO_files");
            // Clearing the default folder first makes the count of nine reflect only this run.
            if (Directory.Exists(defaultfolder)) { Directory.Delete(defaultfolder, true); }
            await (await new TalvirioDevice("127.0.0.12").Process(client)).DownloadFiles(client, "");
            string[] qambox = Files(defaultfolder, "QAMBOX__127.0.0.12__3D4E5F");
            Assert.Equal(9, qambox.Length);
            Assert.DoesNotContain("fm_program_printinfo.html", qambox);
        }

        [Fact]
        public async Task SupportedTypeWithoutFileListGetsCommonFiles()
        {
            string basefolder = Directory.CreateTempSubdirectory().FullName;
            // Fields are set directly, bypassing Process; type U261 is expected to get only the
            // three files shared by all types.
            TalvirioDevice device = new TalvirioDevice("127.0.0.11") { _type = "U261", _name = "U261", _hwid = "1", _position = "B2_S4" };
            await device.DownloadFiles(client, basefolder);
            Assert.Equal(new[] { "module.xml", "settings.xml", "status.xml" }, Files(basefolder, "B2_S4__U261__127.0.0.11__1"));
        }

        [Fact]
        public async Task DeviceFolderOutsideBaseIsRefused()
        {
            string parent = Directory.CreateTempSubdirectory().FullName;
            // The ../ segments in the hwid would put the device folder outside base; since parent
            // must stay empty, not even the base folder may be created.
            TalvirioDevice device = new TalvirioDevice("127.0.0.11") { _type = "U159", _name = "U159", _hwid = "/../../escaped", _position = "B1_S3" };
            await device.DownloadFiles(client, Path.Combine(parent, "base"));
            Assert.Empty(Directory.GetFileSystemEntries(parent));
        }
    }
}
