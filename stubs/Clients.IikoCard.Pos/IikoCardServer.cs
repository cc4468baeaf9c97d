// Заглушка (stand-in) сервера iikoCard, недоступного здесь: кошельки и кошельки гостей хранятся в памяти,
// их заполняет пример или тест так, как их держал бы iikoCard.
using System;
using System.Collections.Generic;
using Clients.IikoCard.Pos.Exceptions;
using Clients.IikoCard.Pos.Models;
using Resto.Front.Api.Data.Orders;

namespace Clients.IikoCard.Pos
{
    /// <summary>
    /// Данные iikoCard в памяти
    /// </summary>
    public static class IikoCardServer
    {
        /// <summary>
        /// Кошельки по Id: программа и бонусный лимит оплат (null, если лимита нет)
        /// </summary>
        public static Dictionary<Guid, WalletInfo> Wallets { get; } = new Dictionary<Guid, WalletInfo>();

        /// <summary>
        /// Кошельки гостей по номеру телефона
        /// </summary>
        public static Dictionary<string, List<Wallet>> GuestWallets { get; } = new Dictionary<string, List<Wallet>>();

        /// <summary>
        /// Время, за которое сервер отвечает на запрос кошелька
        /// </summary>
        public static TimeSpan ResponseDelay { get; set; }
    }

    /// <summary>
    /// Запросы к POS iikoCard по заказу
    /// </summary>
    public static class OrderPosExtensions
    {
        /// <summary>
        /// Получить программу и бонусный лимит оплат кошелька для заказа
        /// </summary>
        /// <exception cref="WalletIdNotFoundException">Кошелёк не найден</exception>
        /// <exception cref="PaymentLimitNotFoundException">У кошелька нет лимита</exception>
        public static WalletInfo GetWallet(this IOrder order, Guid walletId)
        {
            System.Threading.Thread.Sleep(IikoCardServer.ResponseDelay);

            if (!IikoCardServer.Wallets.TryGetValue(walletId, out var wallet))
                throw new WalletIdNotFoundException($"Кошелёк {walletId} не найден");

            if (wallet.PaymentLimit is null)
                throw new PaymentLimitNotFoundException($"Для кошелька {walletId} не найден лимит оплат");

            return wallet;
        }
    }
}

namespace Clients.IikoCard.Pos.Models
{
    public class PaymentLimit
    {
        public decimal MinSum { get; set; }

        public decimal MaxSum { get; set; }
    }

    public class WalletInfo
    {
        public string ProgramName { get; set; }

        public PaymentLimit PaymentLimit { get; set; }
    }

    /// <summary>
    /// Кошелёк гостя в программе лояльности
    /// </summary>
    public class Wallet
    {
        public string Name { get; set; }

        public decimal Balance { get; set; }
    }

    public class GuestWallets
    {
        public List<Wallet> Wallets { get; set; }
    }

    public class Response<T>
    {
        public T Data { get; set; }
    }
}

namespace Clients.IikoCard.Pos.Enum
{
    public enum SearchScopeMode
    {
        Global
    }
}

namespace Clients.IikoCard.Pos.Exceptions
{
    public class WalletIdNotFoundException : System.Exception
    {
        public WalletIdNotFoundException(string message) : base(message)
        {
        }
    }

    public class PaymentLimitNotFoundException : System.Exception
    {
        public PaymentLimitNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Clients.IikoCard.Pos.Interfaces
{
    using Clients.IikoCard.Pos.Enum;
    using Clients.IikoCard.Pos.Models;

    /// <summary>
    /// Клиент iikoCard для работы с гостями
    /// </summary>
    public interface IGuestClient
    {
        Response<GuestWallets> GetWallets(string phone, SearchScopeMode searchScope);
    }
}
