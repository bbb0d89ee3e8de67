// The start: iikoFront is not available here, so this example does the host's part with the host stand-in
// (stubs/Resto.Front.Api): it sets PluginContext, points the plug-in's SailPlay setting at the SailPlay stand-in,
// creates the plug-in, presses its plug-ins menu button, goes to payment with one order and disposes the plug-in.
// Usage: Plugin.Example.exe [SAILPLAY_URL], by default http://127.0.0.1:8090/ (start stubs/SailPlay first).
using System;
using System.IO;
using System.Linq;
using Clients.SailPlay.Models;
using Plugin.App.Models.Configs;
using Plugin.App.Processors;
using Plugin.App.Services;
using Plugin.Sdk.Serializers;
using Resto.Front.Api;

namespace Plugin.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new FrontHost(Path.Combine(Path.GetTempPath(), "sailplay-plugin-example")).Start();
            host.UserPins.Add(new GeneralConstantsService().IikoUserPin);
            host.AddPaymentType(PointProcessor.PointSystemName, PointProcessor.PointSystemKey);
            host.AddPaymentType(DiscountProcessor.DiscountSystemName, DiscountProcessor.DiscountSystemKey);
            var order = host.CreateOrder((host.AddProduct("101", "Борщ", 250m), 2m));

            XmlFileSerializer.Serialize(
                new SailPlayPluginConfig
                {
                    FirstSailPlayAccount = new SailPlayConfig
                    {
                        Server = args.FirstOrDefault() ?? "http://127.0.0.1:8090/",
                        StoreDepartmentId = "1001",
                        StoreDepartmentKey = "department-key",
                        PinCode = "1234"
                    },
                    SecondSailPlayAccount = new SailPlayConfig(),
                    IsBonusesUse = true,
                    PrintAdditionalInformation = true,
                    DarkMode = true
                },
                Path.Combine(host.ConfigsDirectory, "sailplay_plugin_config.xml"));

            using (new EntryPoint())
            {
                foreach (var caption in host.Buttons.ToList())
                    host.PressButton(caption);

                Console.WriteLine(host.GoToPayment(order) ? "The payment screen opened." : "The cashier stays on the order.");
            }

            foreach (var line in host.Log)
                Console.WriteLine(line);
        }
    }
}
