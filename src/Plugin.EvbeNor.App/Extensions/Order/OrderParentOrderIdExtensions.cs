using JetBrains.Annotations;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;

namespace Plugin.EvbeNor.App.Extensions.Order
{
    /// <summary>
    /// Методы расширения для работы с ParentOrderId
    /// </summary>
    [PublicAPI]
    public static class OrderParentOrderIdExtensions
    {
        /// <summary>
        /// Имя внешних данных заказа по которому при создании заказа сохраняется его Id для дальнейшей работы с ним и внешними данными
        /// </summary>
        private const string ParentOrderIdKey = "ParentOrderId";

        /// <summary>
        /// Добавить нового клиента в заказ
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="guestPhone">Телефон гостя</param>
        /// <exception cref="InvalidOperationException">Бросает когда не удалось найти клиента по номеру телефона</exception>
        [NotNull]
        public static IOrder AddClient(
            [NotNull] this IOrder order,
            [NotNull] string guestPhone)
        {
            // The client is added to the current version of the order rather than the passed
            // snapshot.
            order = order.TryGetCurrentVersion();

            var client = PluginContext.Operations.TryGetClientByPhone(PluginContext.Credentials, guestPhone);

            // An unknown phone throws, so the order is never left half-updated with a missing
            // guest.
            if (client == null)
            {
                throw new InvalidOperationException("Номер телефона гостя не найден в системе");
            }

            PluginContext.Operations.AddClientToOrder(PluginContext.Credentials, order, client);

            return order;
        }

        /// <summary>
        /// Установить родительский Id заказа
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="parentOrderId">Id родительского заказа</param>
        public static void SetParentId(
            [NotNull] this IOrder order,
            Guid parentOrderId)
        {
            // The parent id lives only in PluginContext.BlobCache, not in the order's external
            // data. The plugin creates a new in-memory cache at each start, so the link does not
            // survive a restart.
            order.Id.CacheInsert(ParentOrderIdKey, parentOrderId, PluginContext.BlobCache);
        }

        /// <summary>
        /// Установить родительский Id заказа
        /// </summary>
        /// <param name="orderId">Id заказа</param>
        /// <param name="parentOrderId">Id родительского заказа</param>
        public static void SetParentId(
            this Guid orderId,
            Guid parentOrderId)
        {
            orderId.CacheInsert(ParentOrderIdKey, parentOrderId, PluginContext.BlobCache);
        }

        /// <summary>
        /// Получить внешний Id родительского заказа
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <returns>Id родительского заказа</returns>
        public static Guid? GetParentId([NotNull] this IOrder order)
        {
            var parentId = order.Id.CacheGet<Guid?>(ParentOrderIdKey, PluginContext.BlobCache);

            // With no stored parent, the order's own id is returned, so the result is never null.
            // A root order counts as its own parent: order 1 in the example gives its own id.
            return parentId ?? order.Id;
        }

        /// <summary>
        /// Получить внешний Id родительского заказа
        /// </summary>
        /// <param name="orderId">Id заказа</param>
        /// <returns>Id родительского заказа</returns>
        public static Guid? GetParentId(this Guid orderId)
        {
            var parentId = orderId.CacheGet<Guid?>(ParentOrderIdKey, PluginContext.BlobCache);

            // Same rule as above: with no stored parent, the order is its own parent.
            return parentId ?? orderId;
        }

        /// <summary>
        /// Очистить кэш родительского заказа
        /// </summary>
        public static void ClearParentIdCache(
            [NotNull] this IOrder order)
        {
            // Only this order's link is removed. Orders whose stored parent is this order keep
            // their link.
            order.Id.CacheClear(ParentOrderIdKey, PluginContext.BlobCache);
        }
    }
}
