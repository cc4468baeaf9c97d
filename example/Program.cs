// Пример: делает то, что сделали бы iikoFront и iikoCard (их заглушки заполняются данными), создаёт плагин
// так, как его создаёт iikoFront после проверки лицензии, и вызывает задачи плагина для заказов гостя.
using System.Reactive.Linq;
using Clients.IikoCard.Pos;
using Clients.IikoCard.Pos.Models;
using Plugin.EvbeNor.App;
using Plugin.EvbeNor.App.Extensions.Order;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Context = Plugin.EvbeNor.App.PluginContext;


const string phone = "+79990000001";
var host = new OperationService();
// The plugin constructor authenticates with this PIN, so it must be registered before the plugin
// is created or AuthenticateByPin throws.
host.EmployeesByPin[Consts.IikoUserPin] = "Кассир";
var bonus = new PaymentType { Kind = PaymentTypeKind.IikoCard };
// GetBonusPaymentType picks the first type of kind IikoCard, so the bonus type can follow cash in
// the list.
host.PaymentTypes.AddRange(new[] { new PaymentType { Kind = PaymentTypeKind.Cash }, bonus });
var guest = new Client { Phones = { new Phone { Value = "+79990000009" }, new Phone { Value = phone, IsMain = true } } };
host.Clients.Add(guest);
var order = new Order { Number = 1, Status = OrderStatus.New, ResultSum = 800m };
// Order 2 is closed and already paid 150 in bonus points; it later gets order 1 as its parent, so
// those points count against order 1's reserve.
var split = new Order { Number = 2, Status = OrderStatus.Closed, ResultSum = 300m, Customer = guest, Payments = { new Payment { Type = bonus, Sum = 150m } } };
var other = new Order { Number = 3, Status = OrderStatus.Bill, ResultSum = 500m, Customer = guest };
host.Orders.AddRange(new[] { order, split, other });
// The plugin constructor copies this into its own context, so it must be set before the using
// block below.
Resto.Front.Api.PluginContext.Operations = host;

using (new EvbeNorPlugin())
{
    // The wallet id comes from PosConfig.json, which is loaded in the constructor, so wallets can
    // only be seeded inside the block.
    IikoCardServer.Wallets[Context.PosConfig.WalletId!.Value] = new WalletInfo { ProgramName = "Бонусы", PaymentLimit = new PaymentLimit { MaxSum = 700m } };
    IikoCardServer.GuestWallets[phone] = new List<Wallet> { new Wallet { Name = "Бонусы", Balance = 1000m } };

    order.Id.CacheInsert("Comment", "стол у окна", Context.BlobCache);
    // The call without the third argument on a missing key prints "null" through the fallback.
    Console.WriteLine($"кэш: {order.Id.CacheGet<string>("Comment", Context.BlobCache, 1)}; нет ключа: {order.Id.CacheGet<string>("None", Context.BlobCache) ?? "null"}");

    split.SetParentId(order.Id);
    // An order with no saved parent reports its own id, so both checks print True.
    Console.WriteLine($"родитель заказа 2: {split.GetParentId() == order.Id}; заказа 1: {order.GetParentId() == order.Id}");

    order.AddClient(phone);
    Console.WriteLine($"гость заказа 1: {order.GetCustomer(host) == guest}");

    // Order 3 is open in Bill status, so its 200 reserve is subtracted from the guest's 1000
    // balance below.
    other.SetPointsReserve(200m, host);
    Console.WriteLine($"с бонусами до: {order.CheckWithBonuses()}, после: {order.AsWithBonuses().CheckWithBonuses()}");
    Console.WriteLine($"лимит: {order.GetMainPaymentLimit()?.MaxSum}; баланс гостя: {order.GetGuestBalance()}");

    var reserve = order.CalcPointsReserve(host, Context.GuestClient, Context.PosConfig);
    // 1000 - 200 - 150 = 650, below both the 700 wallet limit and the 800 unpaid sum, so 650 is
    // reserved.
    Console.WriteLine($"резерв: {order.SetPointsReserve(reserve, host).GetPointsReserve()} (баланс 1000 - резерв заказа 3: 200 - бонусы заказа 2: 150)");

    // Entries written less than an hour ago are kept here, so this mainly shows that the call
    // completes.
    Context.BlobCache.CacheClearOldData(TimeSpan.FromHours(1));
    Console.WriteLine($"ключей после очистки старых: {Context.BlobCache.GetAllKeys().Wait().Count()}");
    Context.BlobCache.CacheClearAll();
    Console.WriteLine($"ключей после полной очистки: {Context.BlobCache.GetAllKeys().Wait().Count()}");
}
