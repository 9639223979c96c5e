using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Threading;
using DaldeZo.Common.Material;
using DaldeZo.Core;
using DaldeZo.InspectorServer.Services.MaterialLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;
using SysaLix.Imaging.GDI;
using SysaLix.Service;
using Xunit;
using static Tests.Utility.TestImages;

namespace Tests.Inspector
{
    /// <summary>
    /// What the inspector tests make: a material library folder, the program's shipped service set
    /// in a folder of its own (pointed at free ports), the material library service.
    /// </summary>
    internal static class InspectorTestData
    {
        // The shipped default service set, in the source folder of 009.
        public static readonly string ShippedSet = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "009_DaldeZoInspectorServerServices"));

        public static string NewDir(string prefix)
        {
            var dir = Path.Combine(Path.GetTempPath(), prefix + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // The board's copper: two lines, a pad and a large area inside the outbox (20, 20, 560, 360).
        public static bool Copper(int x, int y) =>
            In(x, y, 60, 60, 480, 30) || In(x, y, 60, 150, 30, 220) || In(x, y, 200, 200, 80, 80) || In(x, y, 350, 180, 180, 160);

        public static readonly Rectangle Outbox = new Rectangle(20, 20, 560, 360);

        /// <summary>
        /// Writes &lt;lib&gt;/&lt;name&gt;/&lt;layer&gt;/ as MaterialLibService reads it: MaterialConfig.json,
        /// Thumbnail.bmp, Full.raw.gz with its Full.raw.info, DrillList.bin.
        /// </summary>
        public static void MakeMaterial(string lib, string name, string layer, DrillData[] drills)
        {
            var dir = Directory.CreateDirectory(Path.Combine(lib, name, layer)).FullName;
            File.WriteAllText(Path.Combine(dir, "MaterialConfig.json"),
                JsonConvert.SerializeObject(new MaterialConfigData { Outbox = Outbox }));
            using (var cad = Gray(600, 400, (x, y) => Copper(x, y) ? (byte)255 : (byte)0))
            {
                using (var thumb = Gray(60, 40, (x, y) => At(cad, x * 10, y * 10)))
                    thumb.SaveToBitmapFile(Path.Combine(dir, "Thumbnail.bmp"));
                var raw = Path.Combine(dir, "Full.raw");
                cad.SaveLBTRawFile(raw);
                using (var input = File.OpenRead(raw))
                using (var output = new GZipStream(File.Create(raw + ".gz"), CompressionMode.Compress))
                    input.CopyTo(output);
                File.Delete(raw);
            }
            DrillDataTool.Save(drills, Path.Combine(dir, "DrillList.bin"));
        }

        /// <summary>
        /// Copies the shipped service set into dir, the inspector's Uri and the node's hub port
        /// changed to the given ports and the material library pointed at lib.
        /// </summary>
        public static void ShippedServiceSet(string dir, ushort inspectorPort, ushort hubPort, string lib)
        {
            foreach (var file in Directory.GetFiles(ShippedSet, "*", SearchOption.AllDirectories))
            {
                var relative = file.Substring(ShippedSet.Length + 1);
                if (!relative.StartsWith("Services" + Path.DirectorySeparatorChar) && !relative.StartsWith("Data" + Path.DirectorySeparatorChar))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, relative)));
                File.Copy(file, Path.Combine(dir, relative));
            }
            Edit(Path.Combine(dir, "Data", "Services", "InspectorServer", "InspectorServerConfig.json"),
                c => c["Uri"] = ((string)c["Uri"]).Replace(":6002/", $":{inspectorPort}/"));
            Edit(Path.Combine(dir, "Data", "Services", "InspectorNode", "NodeConfig.json"), c => c["Port"] = hubPort);
            Edit(Path.Combine(dir, "Data", "Services", "MaterialLib", "MaterialLibServiceConfig.json"), c => c["MaterialLibPath"] = lib);
        }

        private static void Edit(string file, Action<JObject> edit)
        {
            var config = JObject.Parse(File.ReadAllText(file));
            edit(config);
            File.WriteAllText(file, config.ToString());
        }

        /// <summary>
        /// The material library service as the program's service host creates it, started on lib.
        /// </summary>
        public static ContainerItem StartMaterialLib(string lib)
        {
            var dir = NewDir("inspector-services");
            // The discoverer sees loaded assemblies only: the inspector server's is loaded here.
            var inspectorServer = typeof(IMaterialLib2).Assembly;
            var manager = new ServiceHostBuilder()
                .UseBuiltinDiscoverer(config => config.UseCustomFilter((assembly, _, _) => assembly == inspectorServer))
                .UseLocalMetaStorage(Path.Combine(dir, "Services"))
                .UseLocalDataStorage(Path.Combine(dir, "Data"))
                .Build();
            var item = manager.Container.CreateService("资料库管理", "资料库管理", "").Data;
            ((MaterialLibService)item.ServiceInstance).Config.MaterialLibPath = lib;
            Assert.True(item.Start().Success);
            Assert.True(SpinWait.SpinUntil(() => item.Status == ServiceState.Running, 10000), item.Status.ToString());
            return item;
        }
    }
}
