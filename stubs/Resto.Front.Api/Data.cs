// Заглушка (stand-in) данных iikoFront: заказы, гости, типы оплат и учётные данные хранятся в памяти.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Common
{
    /// <summary>
    /// Учётные данные сотрудника, полученные по PIN
    /// </summary>
    public class Credentials
    {
        public string EmployeeName { get; set; }
    }

    /// <summary>
    /// Гость
    /// </summary>
    public class Client
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public List<Phone> Phones { get; set; } = new List<Phone>();
    }

    /// <summary>
    /// Телефон гостя
    /// </summary>
    public class Phone
    {
        public string Value { get; set; }

        public bool IsMain { get; set; }
    }

    /// <summary>
    /// Вид типа оплаты
    /// </summary>
    public enum PaymentTypeKind
    {
        Cash,
        Card,
        IikoCard
    }

    /// <summary>
    /// Тип оплаты
    /// </summary>
    public class PaymentType
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public PaymentTypeKind Kind { get; set; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    /// <summary>
    /// Оплата в заказе
    /// </summary>
    public class Payment
    {
        public PaymentType Type { get; set; }

        public decimal Sum { get; set; }
    }

    /// <summary>
    /// Заказ
    /// </summary>
    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }

        OrderStatus Status { get; }

        decimal ResultSum { get; }

        decimal ProcessedPaymentsSum { get; }

        IReadOnlyList<Payment> Payments { get; }

        Client Customer { get; }
    }

    /// <summary>
    /// Заказ в памяти iikoFront
    /// </summary>
    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public int Number { get; set; }

        public OrderStatus Status { get; set; }

        public decimal ResultSum { get; set; }

        public decimal ProcessedPaymentsSum => Payments.Sum(payment => payment.Sum);

        public List<Payment> Payments { get; set; } = new List<Payment>();

        IReadOnlyList<Payment> IOrder.Payments => Payments;

        public Client Customer { get; set; }

        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();
    }
}
