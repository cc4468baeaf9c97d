/*
 * Plugin entry point that iikoFront creates after the license check. The constructor sends Serilog
 * output to the iikoFront log, then fills the static PluginContext that the extension methods
 * read. Operations must be set before AuthenticateByPin, which runs on it. PosConfig is read from
 * PosConfig.json beside the assembly, so a missing file makes the constructor throw. Dispose logs
 * the stop and flushes the logger.
 */
using Akavache;
using Clients.IikoCard.Pos;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Serilog;

namespace Plugin.EvbeNor.App
{
    /// <summary>
    /// Плагин, который создаёт iikoFront
    /// </summary>
    [PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
    public sealed class EvbeNorPlugin : IFrontPlugin
    {
        public EvbeNorPlugin()
        {
            Log.Logger = new LoggerConfiguration().WriteTo.IikoSink().CreateLogger();

            PluginContext.Operations = Resto.Front.Api.PluginContext.Operations;
            PluginContext.Credentials = PluginContext.Operations.AuthenticateByPin(Consts.IikoUserPin);
            PluginContext.BlobCache = new InMemoryBlobCache();
            PluginContext.GuestClient = new GuestClient();
            PluginContext.PosConfig = PosConfig.Load();

            Log.Information("Плагин {PluginName} {ReleaseVersion} запущен", Consts.PluginName, Consts.ReleaseVersion);
        }

        public void Dispose()
        {
            Log.Information("Плагин {PluginName} остановлен", Consts.PluginName);
            Log.CloseAndFlush();
        }
    }
}
