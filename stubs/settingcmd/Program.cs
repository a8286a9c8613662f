// Stand-in for Brother's settingcmd.exe together with the Brother printers it reaches, so that
// BrotherLibrary can run where neither can be had. Not Brother's tool: each printer is a JSON file
// <ip>.json in the folder named by SETTINGCMD_DEVICES, holding its admin password, its installed
// applications (name and URL) and its installed certificates. Commands:
//   settingcmd get  <ip> <password>                  prints the applications and certificates
//   settingcmd set  <ip> <password> <settings.json>  adds ("action": "add") or removes an application
//   settingcmd cert <ip> <password> <file>           installs a certificate
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Braravik.Stubs.SettingCmd
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3 || (args[0] != "get" && args.Length < 4))
            {
                Console.Error.WriteLine("Usage: settingcmd get|set|cert <ip> <password> [file]");
                return 1;
            }
            var devicePath = Path.Combine(Environment.GetEnvironmentVariable("SETTINGCMD_DEVICES") ?? ".", args[1] + ".json");
            if (!File.Exists(devicePath))
            {
                Console.Error.WriteLine($"No device answers at {args[1]}.");
                return 2;
            }
            var device = JsonNode.Parse(File.ReadAllText(devicePath));
            if ((string)device["password"] != args[2])
            {
                Console.Error.WriteLine("Authentication failed: wrong password.");
                return 3;
            }

            var applications = device["applications"].AsArray();
            switch (args[0])
            {
                case "get":
                    Console.WriteLine(new JsonObject
                    {
                        ["applications"] = applications.DeepClone(),
                        ["certificates"] = device["certificates"].DeepClone()
                    }.ToJsonString());
                    return 0;
                case "set":
                    var settings = JsonNode.Parse(File.ReadAllText(args[3]));
                    var name = (string)settings["name"];
                    foreach (var installed in applications.Where(a => (string)a["name"] == name).ToList())
                    {
                        applications.Remove(installed);
                    }
                    if ((string)settings["action"] == "add")
                    {
                        applications.Add(new JsonObject { ["name"] = name, ["url"] = (string)settings["url"] });
                    }
                    break;
                case "cert":
                    if (!File.Exists(args[3]))
                    {
                        Console.Error.WriteLine($"Certificate file {args[3]} not found.");
                        return 4;
                    }
                    device["certificates"].AsArray().Add(Path.GetFileName(args[3]));
                    break;
                default:
                    Console.Error.WriteLine($"Unknown command {args[0]}.");
                    return 1;
            }
            File.WriteAllText(devicePath, device.ToJsonString());
            return 0;
        }
    }
}
