/*
 * Starts the plugin the way the host does, against a stubbed host API and a stubbed iikoCard
 * server, and checks the shared plugin context and the log output. The base constructor fills the
 * host stubs and publishes them before constructing the plugin, then resets the static server
 * wallets, and xUnit's Dispose disposes the plugin after each test. The host context, server stubs
 * and Console.Out are all static, so test parallelization is turned off for the assembly.
 */
using Clients.IikoCard.Pos;
using Clients.IikoCard.Pos.Models;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.EvbeNor.App.Tests
{
    /// <summary>
    /// Запускает плагин так, как это делает iikoFront, с данными iikoFront и iikoCard в заглушках
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected const string Phone = "+79990000001";
        protected readonly OperationService Host = new();
        protected readonly PaymentType Bonus = new() { Kind = PaymentTypeKind.IikoCard };
        /// <summary>
        /// Only the second phone is marked main, and the constructor gives each phone its own
        /// wallet list at the server stub.
        /// </summary>
        protected readonly Client Guest = new() { Phones = { new Phone { Value = "+79990000002" }, new Phone { Value = Phone, IsMain = true } } };
        protected readonly EvbeNorPlugin Plugin;

        protected PluginTest()
        {
            Host.EmployeesByPin[Consts.IikoUserPin] = "Кассир";
            Host.PaymentTypes.AddRange(new[] { new PaymentType { Kind = PaymentTypeKind.Cash }, Bonus });
            Host.Clients.Add(Guest);
            // Set before the plugin is constructed, because StartTests expects the plugin's
            // context to hold this same host right after construction.
            Resto.Front.Api.PluginContext.Operations = Host;
            Plugin = new EvbeNorPlugin();

            IikoCardServer.ResponseDelay = TimeSpan.Zero;
            IikoCardServer.Wallets.Clear();
            // Runs after the plugin is built, since the wallet id comes from the plugin's loaded
            // POS config; a null id throws here. The 700 limit sits below AddOrder's default sum
            // of 800.
            IikoCardServer.Wallets[PluginContext.PosConfig.WalletId!.Value] = new WalletInfo { ProgramName = "Бонусы", PaymentLimit = new PaymentLimit { MaxSum = 700m } };
            IikoCardServer.GuestWallets["+79990000002"] = new List<Wallet> { new() { Name = "Бонусы", Balance = 5m } };
            IikoCardServer.GuestWallets[Phone] = new List<Wallet> { new() { Name = "Другая", Balance = 7m }, new() { Name = "бонусы", Balance = 1000m } };
        }

        protected Order AddOrder(decimal sum = 800m, OrderStatus status = OrderStatus.New)
        {
            // Numbers follow insertion order: the first order gets 1, the second 2.
            var order = new Order { Number = Host.Orders.Count + 1, ResultSum = sum, Status = status, Customer = Guest };
            Host.Orders.Add(order);
            return order;
        }

        /// <summary>
        /// Swaps Console.Out for a buffer while the action runs and restores it in finally, so a
        /// throwing action still leaves the console intact.
        /// </summary>
        protected static string CaptureIikoLog(Action action)
        {
            var output = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(output);
            }

            return writer.ToString();
        }

        public void Dispose() => Plugin.Dispose();
    }

    public class StartTests : PluginTest
    {
        [Fact]
        public void Start_FillsContext_AndDisposeFlushesLog()
        {
            Assert.Same(Host, PluginContext.Operations);
            Assert.Equal("Кассир", PluginContext.Credentials.EmployeeName);
            Assert.NotNull(PluginContext.BlobCache);
            Assert.IsType<GuestClient>(PluginContext.GuestClient);
            Assert.True(PluginContext.PosConfig.IsEnabled);

            var log = CaptureIikoLog(() =>
            {
                Log.Information("проверка {Value}", 1);
                Plugin.Dispose();
            });

            // The message template is rendered with its value, so 1 appears in the text.
            Assert.Contains("INFO проверка 1", log);
            Assert.Contains("остановлен", log);
        }

        [Fact]
        public void IikoSink_SendsEachLevelToIikoLogCall()
        {
            var log = CaptureIikoLog(() =>
            {
                Log.Error(new InvalidOperationException("сбой"), "ошибка с исключением");
                Log.Error("ошибка");
                Log.Information("информация");
                Log.Warning("предупреждение");
                Log.Fatal("авария");
                Log.Debug("отладка");
            }).Split(Environment.NewLine);

            // The exception type and message follow the log message on the same line.
            Assert.Contains("[iikoFront] ERROR ошибка с исключением System.InvalidOperationException: сбой", log);
            Assert.Contains("[iikoFront] ERROR ошибка", log);
            Assert.Contains("[iikoFront] INFO информация", log);
            Assert.Contains("[iikoFront] WARN предупреждение", log);
            // Fatal events come out at WARN level, and Debug events are not written at all.
            Assert.Contains("[iikoFront] WARN авария", log);
            Assert.DoesNotContain(log, line => line.Contains("отладка"));
        }
    }
}
