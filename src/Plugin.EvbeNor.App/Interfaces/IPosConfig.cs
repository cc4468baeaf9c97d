using System;

namespace Plugin.EvbeNor.App.Interfaces
{
    /// <summary>
    /// Настройки обращения к POS iikoCard
    /// </summary>
    public interface IPosConfig
    {
        /// <summary>
        /// Включено ли обращение к POS
        /// </summary>
        bool? IsEnabled { get; }

        /// <summary>
        /// Id кошелька, по которому запрашивается бонусный лимит
        /// </summary>
        Guid? WalletId { get; }
    }
}
