// Заглушка (stand-in) операций iikoFront: поиск и изменение данных, которые хост держит в памяти.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api
{
    /// <summary>
    /// Операции iikoFront, доступные плагину
    /// </summary>
    public interface IOperationService
    {
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool onlyOpened);

        IOrder TryGetOrderById(Guid orderId);

        string TryGetOrderExternalDataByKey(IOrder order, string key);

        void AddOrderExternalData(string key, string value, IOrder order, Credentials credentials);

        Client TryGetClientByPhone(Credentials credentials, string phone);

        void AddClientToOrder(Credentials credentials, IOrder order, Client client);

        IReadOnlyList<PaymentType> GetPaymentTypes();

        Credentials AuthenticateByPin(string pin);
    }

    /// <summary>
    /// Операции над данными iikoFront в памяти
    /// </summary>
    public class OperationService : IOperationService
    {
        public List<Order> Orders { get; } = new List<Order>();

        public List<Client> Clients { get; } = new List<Client>();

        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();

        /// <summary>
        /// Сотрудники по PIN
        /// </summary>
        public Dictionary<string, string> EmployeesByPin { get; } = new Dictionary<string, string>();

        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool onlyOpened) => Orders
            .Where(order => includeDeleted || order.Status != OrderStatus.Deleted)
            .Where(order => !onlyOpened || order.Status is OrderStatus.New or OrderStatus.Bill)
            .ToList();

        public IOrder TryGetOrderById(Guid orderId) => Orders.FirstOrDefault(order => order.Id == orderId);

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            Find(order).ExternalData.TryGetValue(key, out var value) ? value : null;

        public void AddOrderExternalData(string key, string value, IOrder order, Credentials credentials)
        {
            Check(credentials);
            Find(order).ExternalData[key] = value;
        }

        public Client TryGetClientByPhone(Credentials credentials, string phone)
        {
            Check(credentials);
            return Clients.FirstOrDefault(client => client.Phones.Any(item => item.Value == phone));
        }

        public void AddClientToOrder(Credentials credentials, IOrder order, Client client)
        {
            Check(credentials);
            Find(order).Customer = client;
        }

        public IReadOnlyList<PaymentType> GetPaymentTypes() => PaymentTypes;

        public Credentials AuthenticateByPin(string pin) => EmployeesByPin.TryGetValue(pin, out var name)
            ? new Credentials { EmployeeName = name }
            : throw new AuthenticationException("Неизвестный PIN");

        private Order Find(IOrder order) => Orders.FirstOrDefault(item => item.Id == order.Id)
            ?? throw new InvalidOperationException($"Заказ {order.Id} не найден");

        private static void Check(Credentials credentials)
        {
            if (credentials is null) throw new AuthenticationException("Нет учётных данных");
        }
    }
}
