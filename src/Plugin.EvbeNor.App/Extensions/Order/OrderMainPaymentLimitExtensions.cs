using System;
using System.Linq;
using JetBrains.Annotations;
using Plugin.EvbeNor.App.Interfaces;
using Clients.IikoCard.Pos;
using Clients.IikoCard.Pos.Enum;
using Clients.IikoCard.Pos.Exceptions;
using Clients.IikoCard.Pos.Interfaces;
using Clients.IikoCard.Pos.Models;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.EvbeNor.App.Extensions.Order
{
    /// <summary>
    /// Методы расширения для работы с основным бонусным лимитом заказа
    /// </summary>
    [PublicAPI]
    public static class OrderMainPaymentLimitExtensions
    {
        /// <summary>
        /// Имя внешних данных заказа по которому получается основной бонусный лимит заказа
        /// </summary>
        private const string MainPaymentLimitKey = "MainPaymentLimit";

        /// <summary>
        /// Установить основной бонусный лимит заказа
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="paymentLimit">Основной бонусный лимит оплат для заказа</param>
        [NotNull]
        public static IOrder SetMainPaymentLimit([NotNull] this IOrder order, [CanBeNull] PaymentLimit paymentLimit)
        {
            // A null limit is stored as JSON "null" and reads back as null.
            return order.TrySetExternalData(MainPaymentLimitKey, paymentLimit, PluginContext.Operations);
        }

        /// <summary>
        /// Получить основной бонусный лимит заказа
        /// </summary>
        [CanBeNull]
        public static PaymentLimit GetMainPaymentLimit([NotNull] this IOrder order)
        {
            try
            {
                // Unreadable JSON is logged and gives null, the same as when no limit was ever
                // stored.
                return order.GetExternalData<PaymentLimit>(MainPaymentLimitKey, PluginContext.Operations);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Обновить кэш лимитов оплат заказа (и вернуть обновленный заказ)
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="guestClient"></param>
        /// <param name="posConfig"></param>
        /// <exception cref="AuthenticationException"></exception>
        [CanBeNull]
        public static IOrder UpdatePaymentLimits([NotNull] this IOrder order, IGuestClient guestClient, IPosConfig posConfig)
        {
            // On any failure except authentication, a zero limit is stored so that the previous
            // value is not left in place.
            try
            {
                // Повторные запросы в случае таймаута, отсутствие кошелька, лимита
                var retryPolicy = Polly.Policy
                    .Handle<WalletIdNotFoundException>().OrInner<PaymentLimitNotFoundException>()
                    .WaitAndRetry(10,
                        retryAttempt => TimeSpan.FromMilliseconds(500),
                        (ex, timeSpan, retryNumber, context) =>
                        {
                            Log.Information("Get limits failed. Error: {Error}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}. ", ex.GetType().Name, timeSpan, retryNumber);
                        });

                // Таймаут запроса
                var timeoutPolicy = Polly.Policy.Timeout(3, Polly.Timeout.TimeoutStrategy.Pessimistic);

                // Обновляем заказ до актуальной версии
                order = order.TryGetCurrentVersion();
                // Callers must handle null, which means the order no longer exists.
                if (order is null) return null;

                // A null IsEnabled counts as disabled.
                if (posConfig.IsEnabled != true)
                {
                    Log.Information("Обращение к POS пропущено так как POS отключен в конфигурации плагина.");
                    return order;
                }

                Guid? mainWalletId = posConfig.WalletId;

                // Обращаемся к IikoCard
                if (mainWalletId is not null)
                {
                    // This one-second pause blocks the calling thread and is not counted in the 3
                    // s timeout.
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));

                    Log.Information("Для поиска будет использован WalletId со значением: {WalletId}", mainWalletId);

                    var walletInfo = Polly.Policy.Wrap(timeoutPolicy, retryPolicy).Execute(() => order.GetWallet(mainWalletId.Value));
                    var programName = walletInfo.ProgramName;
                    var paymentLimit = walletInfo.PaymentLimit;

                    var customer = order.GetCustomer(PluginContext.Operations);
                    // Only a phone marked as main is used. Without one, the balance step is
                    // skipped and any balance stored earlier stays unchanged.
                    var clientPhone = customer?.Phones.FirstOrDefault(item => item.IsMain)?.Value; // сначала пытаемся взять главный номер телефона

                    if (!string.IsNullOrWhiteSpace(clientPhone))
                    {
                        // Получаем все кошельки с помощью API
                        var walletsInfo = guestClient.GetWallets(clientPhone, SearchScopeMode.Global).Data.Wallets;

                        // Достаем необходимый баланс только по программе лояльности
                        // кошелька по программе у гостя может не быть, тогда баланс 0
                        var guestBalance = walletsInfo?.FirstOrDefault(item => item.Name.Equals(programName, StringComparison.OrdinalIgnoreCase))?.Balance ?? 0.0M;
                        order.SetClientBalance(guestBalance);
                    }

                    // Сохраняем бонусные лимиты
                    order.SetMainPaymentLimit(paymentLimit);
                }

                return order;
            }
            catch (Resto.Front.Api.Exceptions.AuthenticationException)
            {
                // On authentication errors, unlike the other failures, no limit is written.
                return order;
            }
            catch (Polly.Timeout.TimeoutRejectedException)
            {
                Log.Information("Не удалось обновить бонусные лимиты для заказа {OrderNumber}:{OrderId} из-за ошибки: {ExceptionName}",
                    order.Number,
                    order.Id,
                    nameof(Polly.Timeout.TimeoutRejectedException));

                // Сохраняем бонусные лимиты в заказе с нулевыми значениями
                order.SetMainPaymentLimit(new PaymentLimit { MaxSum = 0.0m, MinSum = 0.0m });

                return order;
            }
            catch (WalletIdNotFoundException)
            {
                Log.Information("Не удалось обновить бонусные лимиты для заказа {OrderNumber}:{OrderId} из-за ошибки: {ExceptionName}",
                    order.Number,
                    order.Id,
                    nameof(WalletIdNotFoundException));

                // Сохраняем бонусные лимиты в заказе с нулевыми значениями
                order.SetMainPaymentLimit(new PaymentLimit { MaxSum = 0.0m, MinSum = 0.0m });

                return order;
            }
            catch (PaymentLimitNotFoundException)
            {
                Log.Information("Не удалось обновить бонусные лимиты для заказа {OrderNumber}:{OrderId} из-за ошибки: {ExceptionName}",
                    order.Number,
                    order.Id,
                    nameof(PaymentLimitNotFoundException));

                // Сохраняем бонусные лимиты в заказе с нулевыми значениями
                order.SetMainPaymentLimit(new PaymentLimit { MaxSum = 0.0m, MinSum = 0.0m });

                return order;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Не удалось обновить бонусные лимиты для заказа {OrderNumber}:{OrderId} из-за ошибки: {ErrorMessage}",
                    order.Number,
                    order.Id,
                    ex.Message);

                // Сохраняем бонусные лимиты в заказе с нулевыми значениями
                order.SetMainPaymentLimit(new PaymentLimit { MaxSum = 0.0m, MinSum = 0.0m });

                return order;
            }
        }
    }
}
