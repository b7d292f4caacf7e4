/*
 * The program's own device description. Main calls Init once with the app version, build number,
 * OS version and machine make and model; every API, blob and websocket request then sends
 * GetDeviceVersion as its device-version header. The value is base64 of the UTF-8 JSON of those
 * four fields, so it stays a valid header value whatever characters the make and model hold.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Desktop
{
    internal class DeviceVersion
    {
        private static DeviceVersion _instance;

        private readonly string _deviceVersion;

        private DeviceVersion(string deviceVersion)
        {
            _deviceVersion = deviceVersion;
        }

        public static void Init(string version, int buildNumber, string osVersion, string makeAndModel)
        {
            var fields = new Dictionary<string, object>
            {
                { "version", version },
                { "build_number", buildNumber },
                { "os_version", osVersion },
                { "make_and_model", makeAndModel },
            };
            var json = JsonConvert.SerializeObject(fields);
            _instance = new DeviceVersion(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
        }

        public static DeviceVersion Instance()
        {
            return _instance;
        }

        public string GetDeviceVersion()
        {
            return _deviceVersion;
        }
    }
}
