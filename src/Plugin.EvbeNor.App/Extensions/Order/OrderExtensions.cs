using JetBrains.Annotations;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

namespace Plugin.EvbeNor.App.Extensions.Order
{
    /// <summary>
    /// Методы расширения для получения заказа и его гостя из iikoFront
    /// </summary>
    [PublicAPI]
    public static class OrderExtensions
    {
        /// <summary>
        /// Получить актуальную версию заказа
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <returns>Заказ или null, если заказа больше нет</returns>
        [CanBeNull]
        public static IOrder TryGetCurrentVersion([NotNull] this IOrder order)
        {
            // This depends on the global PluginContext.Operations and gives null once the order no
            // longer exists.
            return PluginContext.Operations.TryGetOrderById(order.Id);
        }

        /// <summary>
        /// Получить гостя заказа
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="operationService">Операции</param>
        [CanBeNull]
        public static Client GetCustomer([NotNull] this IOrder order, [NotNull] IOperationService operationService)
        {
            // The order is re-read by id, so the customer comes from the current version rather
            // than the passed snapshot. The result is null when the order is gone or has no
            // customer.
            return operationService.TryGetOrderById(order.Id)?.Customer;
        }
    }
}
