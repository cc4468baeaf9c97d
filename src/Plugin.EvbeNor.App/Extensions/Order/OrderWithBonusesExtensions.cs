using JetBrains.Annotations;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;

namespace Plugin.EvbeNor.App.Extensions.Order
{
    /// <summary>
    /// Методы расширения для работы с с/б в заказе
    /// </summary>
    [PublicAPI]
    public static class OrderWithBonusesExtensions
    {
        /// <summary>
        /// Имя внешних данных заказа по которому получается использованы ли бонусы в заказе
        /// </summary>
        internal const string WithBonusesKey = "WithBonuses";

        /// <summary>
        /// Учитывать с/б в заказе
        /// </summary>
        /// <param name="order">Заказ</param>
        [NotNull]
        public static IOrder AsWithBonuses([NotNull] this IOrder order)
        {
            // If anything here throws, the error is logged and the original order is returned
            // without the flag.
            try
            {
                // Сразу запрошаиваем данные о лимитах чтобы минимизировать запросы
                var orderWithLimits = order.UpdatePaymentLimits(PluginContext.GuestClient, PluginContext.PosConfig);

                // Payment limits are fetched before the flag is set, so a bonus order already
                // carries them. Callers should keep using the returned instance.
                return orderWithLimits.TrySetExternalData(WithBonusesKey, true, PluginContext.Operations);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return order;
            }
        }

        /// <summary>
        /// Не учитывать с/б в заказе
        /// </summary>
        /// <param name="order">Заказ</param>
        [NotNull]
        public static IOrder AsWithoutBonuses([NotNull] this IOrder order)
        {
            try
            {
                // On failure the order is returned unchanged and the previous flag stays in place.
                return order.TrySetExternalData(WithBonusesKey, false, PluginContext.Operations);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return order;
            }
        }

        /// <summary>
        /// Проверить, предполагается ли использований с/б в заказе
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <returns>Да/Нет</returns>
        public static bool CheckWithBonuses([NotNull] this IOrder order)
        {
            try
            {
                // An absent flag or a read error both mean "without bonuses".
                return order.GetExternalData<bool?>(WithBonusesKey, PluginContext.Operations) ?? false;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
        }
    }
}
