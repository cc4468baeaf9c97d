using JetBrains.Annotations;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;

namespace Plugin.EvbeNor.App.Extensions.Order
{
    /// <summary>
    /// Методы расширения для работы с внешними данными заказа
    /// </summary>
    [PublicAPI]
    public static class OrderExternalDataExtensions
    {
        /// <summary>
        /// Записать значение во внешние данные заказа (и вернуть актуальный заказ)
        /// </summary>
        /// <typeparam name="T">Тип данных</typeparam>
        /// <param name="order">Заказ</param>
        /// <param name="key">Ключ</param>
        /// <param name="value">Значение, хранится в JSON</param>
        /// <param name="operationService">Операции</param>
        [NotNull]
        public static IOrder TrySetExternalData<T>(
            [NotNull] this IOrder order,
            [NotNull] string key,
            [CanBeNull] T value,
            [NotNull] IOperationService operationService)
        {
            try
            {
                // The value is stored as JSON. A null value is written as "null", and
                // GetExternalData turns that back into default.
                operationService.AddOrderExternalData(key, JsonConvert.SerializeObject(value), order, PluginContext.Credentials);
                Log.Information("Во внешние данные заказа {OrderNumber}:{OrderId} по ключу {Key} записано значение {@Value}", order.Number, order.Id, key, value);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "При записи внешних данных заказа {OrderNumber}:{OrderId} по ключу {Key} произошла ошибка: {ErrorMessage}", order.Number, order.Id, key, ex.Message);
            }

            // The passed instance does not show the write, so the fresh version is returned. If
            // the order is gone, the passed one is returned instead.
            return operationService.TryGetOrderById(order.Id) ?? order;
        }

        /// <summary>
        /// Получить значение из внешних данных заказа
        /// </summary>
        /// <typeparam name="T">Тип данных</typeparam>
        /// <param name="order">Заказ</param>
        /// <param name="key">Ключ</param>
        /// <param name="operationService">Операции</param>
        /// <returns>Значение или default, если его нет</returns>
        [CanBeNull]
        public static T GetExternalData<T>(
            [NotNull] this IOrder order,
            [NotNull] string key,
            [NotNull] IOperationService operationService)
        {
            // An absent key gives null and therefore default. Malformed JSON throws from
            // DeserializeObject to the caller.
            var json = operationService.TryGetOrderExternalDataByKey(order, key);

            return json is null ? default : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
