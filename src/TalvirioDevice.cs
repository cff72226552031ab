using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;

namespace EvsaRex
{
    /// <summary>
    /// Holds one module's address and the fields read from its module.xml, and fetches its files
    /// over plain HTTP.
    /// </summary>
    public class TalvirioDevice
    {
        public string? _ip;
        public string? _type;
        public string? _name;
        public string? _hwid;
        public string? _base;
        public string? _slot;
        public string? _position;
        public bool _isOnline = false;
        public bool _isTALVIRIO = false;
        public XDocument? _moduleXML;

        public TalvirioDevice(string? ip)
        {
            _ip = ip;
        }

        /// <summary>
        /// Always returns this instance. On an early return the fields keep whatever was set so
        /// far, and _isOnline then reflects only the ping and HEAD results.
        /// </summary>
        public async Task<TalvirioDevice> Process(HttpClient client)
        {
            //Check HTTP is online
            using Ping pingSender = new Ping();
            // Waits at most 500 ms for a reply. This result is only provisional, because the HEAD
            // request and the XML parse overwrite _isOnline later.
            var reply = await pingSender.SendPingAsync(_ip ?? "8.8.8.8", 500);
            _isOnline = reply.Status == IPStatus.Success;

            string IPAddr = "http://"+_ip;
            string XMLurl = "http://"+_ip+"/module.xml";

            var request = new HttpRequestMessage()
            {
                Method = HttpMethod.Head,
                RequestUri = new Uri(IPAddr),
                Version = new Version(2, 0)
            };
            try
            {
                var response = await client.SendAsync(request);
                // A non-success HEAD status stops processing, so no module description is read and
                // _isOnline stays as the ping set it.
                if (!response.IsSuccessStatusCode)
                {
                    return this;
                }
                _isOnline = response.IsSuccessStatusCode;
            }
            catch
            {
                // Network errors and timeouts end processing the same way a failed status does.
                return this;
            }

            //Check XML is accessible and supported
            try
            {
                var responseString = await client.GetStringAsync(XMLurl);
                // Malformed XML throws here and is caught below, which leaves _moduleXML null.
                XDocument? module = XDocument.Parse(responseString);

                if (module!=null){
                    string? moduleRoot = module?.Root?.Name.LocalName;

                    // Only a root element named "module" is accepted. Any other document counts as
                    // unsupported.
                    if (moduleRoot=="module"){
                        _moduleXML = module;
                    }else{
                        return this;
                    }
                }else{
                    return this;
                }


            }
            catch
            {
                return this;
            }


            //parsing XML
            var xml = _moduleXML?.Root ?? new XElement("");
            _type = xml.XPathSelectElement("/module/name")?.Value ?? "";
            // When display-name is missing, the type name is used instead, and that value also
            // ends up in the folder name.
            _name = xml.XPathSelectElement("/module/display-name")?.Value ?? _type;
            _hwid = xml.XPathSelectElement("/module/hwid")?.Value;
            _base = xml.XPathSelectElement("/module/base")?.Value;
            _slot = xml.XPathSelectElement("/module/slot")?.Value;
            // For base "1" and slot "3" this gives "B1_S3". If either element is missing, its part
            // is empty, as in "B_S".
            _position = "B"+_base+"_S"+_slot;

            // _type is "" when the name element is absent, so it matches only if the supported
            // list contains an empty entry.
            _isTALVIRIO = Common.supportedDevices.Contains(_type);

            // This is reached only after the ping, the HEAD request and the XML parse have all
            // been handled, so the device is marked online even if the ping failed.
            _isOnline = true;

            return this;
        }




        public async Task DownloadFiles(HttpClient client, string basefolder){

            // Use TALVIRIO_files beside the executable when no base folder is given
            if (string.IsNullOrEmpty(basefolder))
            {
                // With no base folder given, files go into TALVIRIO_files next to the running
                // assembly.
                string? exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                basefolder = Path.Combine(exeFolder, "TALVIRIO_files");
            }

            // Create folder for device inside TALVIRIO_files
            string devicefolder = _name == "QAMBOX" ? $"{_name}__{_ip}__{_hwid}" : $"{_position}__{_name}__{_ip}__{_hwid}";

            string fullpath = Path.Combine(basefolder, devicefolder);

            try
            {
                // The trailing separator makes the prefix check match whole folder names only, so
                // for a base of "C:\out" a device path under "C:\out2" is rejected.
                string baseFull = Path.TrimEndingDirectorySeparator(Path.GetFullPath(basefolder)) + Path.DirectorySeparatorChar;
                if (!Path.GetFullPath(fullpath).StartsWith(baseFull, StringComparison.Ordinal))
                {
                    Console.WriteLine("Device folder is outside the base folder: " + devicefolder);
                    return;
                }

                // CreateDirectory also creates any missing parent folders under the base.
                if (!Directory.Exists(fullpath))
                {
                    Directory.CreateDirectory(fullpath);
                }
            }
            catch(Exception ex) {
                Console.WriteLine(ex.Message);
                return;
            }
            

            // Check for supported files and create URLS
            List<string> DownloadFiles = new List<string>();
            DownloadFiles.Add( "module.xml");
            DownloadFiles.Add( "status.xml");
            DownloadFiles.Add( "settings.xml" );

            // The switch is keyed on the module type, while the folder name above is chosen from
            // the display name, so the two can differ for the same device.
            switch (_type){
                case "QAMBOX":
                    DownloadFiles = new List<string>();
                    DownloadFiles.Add("module.xml");
                    DownloadFiles.Add("status.xml");
                    DownloadFiles.Add("settings.xml");
                    DownloadFiles.Add("log.csv");
                    DownloadFiles.Add("box_configuration.xml");
                    DownloadFiles.Add("qam_box_printinfo.html");
                    DownloadFiles.Add("tv_program_printinfo.html");
                    DownloadFiles.Add("lcn_table_printinfo.html");
                    DownloadFiles.Add("radio_program_printinfo.html");
                    DownloadFiles.Add("fm_program_printinfo.html");
                    break;
                case "U100-C":
                    DownloadFiles = new List<string>();
                    DownloadFiles.Add("module.xml");
                    DownloadFiles.Add("status.xml");
                    DownloadFiles.Add("settings.xml");
                    DownloadFiles.Add("module_status.xml");
                    DownloadFiles.Add("module_settings.xml");
                    break;
                case "U159":
                case "U159-T":
                case "U159-X":
                case "U159-S":
                case "U159-D":
                    DownloadFiles = new List<string>();
                    DownloadFiles.Add("module.xml");
                    DownloadFiles.Add("status.xml");
                    DownloadFiles.Add("settings.xml");
                    DownloadFiles.Add("network.xml");
                    DownloadFiles.Add("modules.xml");
                    DownloadFiles.Add("log.csv");
                    break;
                case "U114":
                case "U115":
                case "U116":
                case "U118":
                case "U208":
                case "U124":
                case "U125":
                    DownloadFiles = new List<string>();
                    DownloadFiles.Add("module.xml");
                    DownloadFiles.Add("status.xml");
                    DownloadFiles.Add("settings.xml");
                    DownloadFiles.Add("log.csv");
                    break;
                case "U144":
                case "U148":
                case "U149":
                case "U164":
                case "U168":
                    DownloadFiles = new List<string>();
                    DownloadFiles.Add("module.xml");
                    DownloadFiles.Add("status.xml");
                    DownloadFiles.Add("settings.xml");
                    DownloadFiles.Add("services.xml");
                    DownloadFiles.Add("log.csv");
                    break;
                case "U174":
                case "U154":
                case "U158":
                case "U194":
                    DownloadFiles = new List<string>();
                    DownloadFiles.Add("module.xml");
                    DownloadFiles.Add("status.xml");
                    DownloadFiles.Add("settings.xml");
                    DownloadFiles.Add("log.csv");
                    break;
                default:
                    // Types not listed here get the common files above.
                    break;
            }

            // iterate files url and target file
            foreach (var filename in DownloadFiles){
                var url = "http://"+_ip+"/"+filename;
                var targetFile = Path.Combine(fullpath, filename);
                try{
                    using (WebClient webClient = new WebClient()){
                        Uri uri = new Uri(url);
                        string fileContents = await webClient.DownloadStringTaskAsync(uri);
                        // Any existing file is overwritten. A failure on one file is logged and
                        // the loop continues with the next file.
                        File.WriteAllText(targetFile, fileContents, System.Text.Encoding.UTF8);
                }
                }catch(Exception ex){
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }
}
