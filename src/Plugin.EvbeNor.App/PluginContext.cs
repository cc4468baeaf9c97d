using Akavache;
using Clients.IikoCard.Pos.Interfaces;
using Plugin.EvbeNor.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;

namespace Plugin.EvbeNor.App
{
    /// <summary>
    /// Контекст плагина, заполняется при его запуске
    /// </summary>
    public static class PluginContext
    {
        /// <summary>
        /// Операции iikoFront
        /// </summary>
        public static IOperationService Operations { get; internal set; }

        /// <summary>
        /// Учётные данные сотрудника, полученные по PIN плагина
        /// </summary>
        public static Credentials Credentials { get; internal set; }

        /// <summary>
        /// Локальный кэш
        /// </summary>
        public static IBlobCache BlobCache { get; internal set; }

        /// <summary>
        /// Клиент iikoCard для работы с гостями
        /// </summary>
        public static IGuestClient GuestClient { get; internal set; }

        /// <summary>
        /// Настройки POS iikoCard
        /// </summary>
        public static IPosConfig PosConfig { get; internal set; }
    }
}
