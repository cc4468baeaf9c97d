using JetBrains.Annotations;
using Resto.Front.Api.Data.Orders;

namespace Plugin.EvbeNor.App.Extensions.Order
{
    /// <summary>
    /// Методы расширения для работы с балансом гостя в заказе
    /// </summary>
    [PublicAPI]
    public static class OrderGuestBalanceExtensions
    {
        /// <summary>
        /// Имя внешних данных заказа по которому сохраняется баланс гостя в программе лояльности кошелька
        /// </summary>
        private const string GuestBalanceKey = "GuestBalance";

        /// <summary>
        /// Сохранить баланс гостя в заказе
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="balance">Баланс гостя</param>
        [NotNull]
        public static IOrder SetClientBalance([NotNull] this IOrder order, decimal balance)
        {
            // This goes through PluginContext.Operations, so it works only after plugin start. A
            // failed write is only logged.
            return order.TrySetExternalData(GuestBalanceKey, balance, PluginContext.Operations);
        }

        /// <summary>
        /// Получить сохраненный в заказе баланс гостя
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <returns>Баланс гостя или 0, если он не сохранен</returns>
        public static decimal GetGuestBalance([NotNull] this IOrder order)
        {
            // Reading as decimal? makes an absent key give 0, so "never saved" and a zero balance
            // look the same.
            return order.GetExternalData<decimal?>(GuestBalanceKey, PluginContext.Operations) ?? 0.0M;
        }
    }
}
