using Clients.IikoCard.Pos.Interfaces;
using JetBrains.Annotations;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using System.Linq;
using Plugin.EvbeNor.App.Interfaces;

namespace Plugin.EvbeNor.App.Extensions.Order
{
    /// <summary>
    /// Методы расширения для работы с резервом баллов в заказе
    /// </summary>
    [PublicAPI]
    public static class OrderPointsReserveExtensions
    {
        /// <summary>
        /// Имя внешних данных заказа по которому получается размер резерва баллов в заказе
        /// </summary>
        private const string PointsReserveKey = "PointsReserve";

        /// <summary>
        /// Установить размер резерва баллов в заказе
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="value">Размер резерва</param>
        /// <param name="operationService">Операции</param>
        public static IOrder SetPointsReserve([NotNull] this IOrder order, decimal? value, [CanBeNull] IOperationService operationService)
        {
            // A null operationService falls back to PluginContext.Operations, so callers may pass
            // null to use the plugin-wide service.
            return order.TrySetExternalData(PointsReserveKey, value, operationService ?? PluginContext.Operations);
        }

        /// <summary>
        /// Получить размер резерва баллов в заказе
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <returns>Размер резерва баллов</returns>
        public static decimal? GetPointsReserve([NotNull] this IOrder order)
        {
            try
            {
                return order.GetExternalData<decimal?>(PointsReserveKey, PluginContext.Operations);
            }
            catch (Exception ex)
            {
                // Any read failure is logged and reported as "no reserve". CalcPointsReserve
                // counts null as 0, so a broken order never blocks the calculation.
                Log.Error(ex, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Расчитать резерв баллов для заказа
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="operationService">Операции</param>
        /// <param name="guestClient">Клиент для работы с POS</param>
        /// <param name="posConfig"></param>
        public static decimal CalcPointsReserve(
            [NotNull] this IOrder order,
            [NotNull] IOperationService operationService,
            IGuestClient guestClient,
            IPosConfig posConfig)
        {
            // This is the part of the total not yet covered by processed payments. The reserve can
            // never exceed it.
            var notProccessedSum = order.ResultSum - order.ProcessedPaymentsSum;

            // When nothing is left to pay, return 0 before any limit request or order scan.
            if (notProccessedSum <= 0)
            {
                return 0.0M;
            }

            // определяем максимальную возможную сумму списания для заказа
            order = order.UpdatePaymentLimits(guestClient, posConfig);
            // A missing limit is treated as 0, which gives a zero reserve.
            var systemMaxBonusLimit = order.GetMainPaymentLimit()?.MaxSum ?? 0.0M;
            if (systemMaxBonusLimit <= 0.0M)
            {
                // Лимит 0 и его использование не возможно, резерв принимаем за 0
                Log.Information("Бонусный лимит по заказу меньше либо равен 0, бонусный резерв для заказа так же равен нулю.");
                return 0.0M;
            }

            // Тип оплаты бонусами (баллами)
            var bonusType = operationService.GetBonusPaymentType();

            // Получим другие заказы этого же гостя
            var processingFastOrders = operationService.GetOrders(false, false)
                .Where(item => item.GetCustomer(operationService) != null && item.GetCustomer(operationService)?.Id == order.GetCustomer(operationService)?.Id)
                .Where(item => item.Id != order.Id && item.Id != order.GetParentId());

            // processingFastOrders is a deferred query. The customer filter runs again for this
            // log and for each Sum below.
            Log.Information("Заказы принадлежащие гостю на момент расчета: {@OrderNumList}.", processingFastOrders.Select(item => item.Number));

            var guestBalance = order.GetGuestBalance();
            Log.Information("Баланс гостя на момент расчета: {GuestBalance}.", guestBalance);

            // Cумма бонусов в резерве возможных оплат по заказу для гостя
            var totalPointsReserve = processingFastOrders
                .Where(item => item.Status is OrderStatus.New or OrderStatus.Bill)
                .Sum(item => item.GetPointsReserve() ?? 0.0M);

            Log.Information("Общая сумма резерва для гостя (без учета текущего заказа {OrderNum}:{OrderId}): {TotalPointsReserve}.", order.Number, order.Id, totalPointsReserve);


            // Сумма уже заксплаченных бонусов
            var totalSpentedPoints = processingFastOrders
                .Where(item => item.GetParentId() == order.GetParentId())
                .SelectMany(item => item.Payments)
                .Where(item => item.Type.Id == bonusType.Id)
                .Sum(item => item.Sum);

            Log.Information("Общая сумма использованных бонусов в закрытых заказах с id родителя таким же как у текущего заказа {OrderNum}:{OrderId}: {TotalPointsReserve}.", order.Number, order.Id, totalSpentedPoints);

            // Если не удалось получить данные о баллах гостя, то мы получим 0.0M и проверка отработает
            if (guestBalance < totalPointsReserve)
            {
                // Only the reserve is compared here. If spent points push the result below zero,
                // the check at 129 catches it.
                Log.Warning("Общий резерв баллов превысил баланс гостя! Вероятно не удалось запросить баланс гостя. Order:{OrderNum}:{OrderId}", order.Number, order.Id);
                return 0M;
            }

            // Example: balance 500, others reserved 120, siblings spent 80, so 300. With 250
            // unpaid it is clamped to 250. With a limit of 200 the method returns 200.
            var prelimCalc = guestBalance - totalPointsReserve - totalSpentedPoints;
            Log.Information("Предварительный расчет резерва для заказа {OrderNum}:{OrderId}: {CurrentBalance}.", order.Number, order.Id, prelimCalc);

            // Clamping happens before the negative check. notProccessedSum is positive here, so
            // clamping cannot make the value negative.
            if (prelimCalc > notProccessedSum)
            {
                prelimCalc = notProccessedSum;
                Log.Information("Расчет резерва превысил сумму заказа {OrderNum}:{OrderId} не покрытую платежами: {NotProcessedSum}. Резерв был ограничен этой суммой.", order.Number, order.Id, notProccessedSum);
            }

            if (prelimCalc < 0)
            {
                Log.Information("Расчет резерва для заказа {OrderNum}:{OrderId} получился меньше нуля: {CurrentBalance}.", order.Number, order.Id, prelimCalc);
                return 0M;
            }

            // The system bonus limit is the last cap. The value returned is never above it.
            if (prelimCalc <= systemMaxBonusLimit)
            {
                Log.Information("Расчет резерва для заказа {OrderNum}:{OrderId}: {CurrentBalance}.", order.Number, order.Id, prelimCalc);
                return prelimCalc;
            }

            Log.Information("Расчет резерва для заказа {OrderNum}:{OrderId} привысил сумму лимита: {Limit}. Резерв был ограничен этой суммой.", order.Number, order.Id, systemMaxBonusLimit);
            return systemMaxBonusLimit;
        }
    }
}
