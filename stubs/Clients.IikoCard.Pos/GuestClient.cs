// Заглушка (stand-in) клиента iikoCard: отвечает по данным IikoCardServer в памяти.
using Clients.IikoCard.Pos.Enum;
using Clients.IikoCard.Pos.Interfaces;
using Clients.IikoCard.Pos.Models;

namespace Clients.IikoCard.Pos
{
    /// <summary>
    /// Клиент iikoCard для работы с гостями
    /// </summary>
    public class GuestClient : IGuestClient
    {
        /// <summary>
        /// Кошельки гостя с этим телефоном (Wallets = null, если гость неизвестен)
        /// </summary>
        public Response<GuestWallets> GetWallets(string phone, SearchScopeMode searchScope) => new Response<GuestWallets>
        {
            Data = new GuestWallets { Wallets = IikoCardServer.GuestWallets.TryGetValue(phone, out var wallets) ? wallets : null }
        };
    }
}
