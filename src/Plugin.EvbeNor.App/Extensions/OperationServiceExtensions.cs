using JetBrains.Annotations;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using System.Linq;

namespace Plugin.EvbeNor.App.Extensions
{
    /// <summary>
    /// Методы расширения для операций iikoFront
    /// </summary>
    [PublicAPI]
    public static class OperationServiceExtensions
    {
        /// <summary>
        /// Получить тип оплаты бонусами (баллами) iikoCard
        /// </summary>
        /// <param name="operationService">Операции</param>
        [NotNull]
        public static PaymentType GetBonusPaymentType([NotNull] this IOperationService operationService)
        {
            // First throws InvalidOperationException when no payment type of kind IikoCard exists,
            // so the result is never null.
            return operationService.GetPaymentTypes().First(item => item.Kind == PaymentTypeKind.IikoCard);
        }
    }
}
