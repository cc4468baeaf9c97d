using System;
using System.IO;
using Newtonsoft.Json;
using Plugin.EvbeNor.App.Interfaces;

namespace Plugin.EvbeNor.App
{
    /// <summary>
    /// Настройки POS iikoCard из файла PosConfig.json рядом со сборкой плагина
    /// </summary>
    public class PosConfig : IPosConfig
    {
        /// <inheritdoc />
        public bool? IsEnabled { get; set; }

        /// <inheritdoc />
        public Guid? WalletId { get; set; }

        /// <summary>
        /// Прочитать настройки из файла
        /// </summary>
        public static PosConfig Load()
        {
            // The file is looked up next to the plugin assembly, not in the working directory.
            // Fields missing from the JSON stay null, which UpdatePaymentLimits treats as
            // disabled.
            var path = Path.Combine(Path.GetDirectoryName(typeof(PosConfig).Assembly.Location), "PosConfig.json");
            return JsonConvert.DeserializeObject<PosConfig>(File.ReadAllText(path));
        }
    }
}
