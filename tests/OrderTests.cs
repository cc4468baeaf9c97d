/*
 * xUnit tests for the order extensions that link a guest, save the wallet limit and guest balance
 * in the order's external data and compute the bonus reserve. PluginTest supplies the host, the
 * guest with phone Phone, the bonus payment type and AddOrder, and seeds the iikoCard stub data
 * that these tests change. The reserve cases trace how the guest balance is cut by other orders'
 * reserves and bonus payments, then capped by the unpaid sum and the wallet limit.
 */
using Clients.IikoCard.Pos;
using Clients.IikoCard.Pos.Models;
using Plugin.EvbeNor.App.Extensions.Order;
using Resto.Front.Api.Data.Orders;
using Xunit;

namespace Plugin.EvbeNor.App.Tests
{
    public class OrderTests : PluginTest
    {
        /// <summary>
        /// Runs every reserve calculation against the test host and the shared guest client and POS
        /// settings.
        /// </summary>
        private decimal CalcPointsReserve(Order order) =>
            order.CalcPointsReserve(Host, PluginContext.GuestClient, PluginContext.PosConfig);

        [Fact]
        public void AddClient_MakesGuestWithPhoneTheCustomer_AndUnknownPhoneThrows()
        {
            var order = AddOrder();
            // Customer is cleared first, so the assertion can only pass if AddClient sets it.
            order.Customer = null;

            order.AddClient(Phone);

            Assert.Same(Guest, order.GetCustomer(Host));
            // A phone that no guest has makes AddClient throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => order.AddClient("+70000000000"));
        }

        [Fact]
        public void UpdatePaymentLimits_SavesWalletLimit_AndBalanceByMainPhoneInWalletProgram()
        {
            var order = AddOrder();

            // While the order still exists, the call returns that same instance.
            Assert.Same(order, order.UpdatePaymentLimits(PluginContext.GuestClient, PluginContext.PosConfig));

            Assert.Equal(700m, order.GetMainPaymentLimit()!.MaxSum);
            Assert.Equal(1000m, order.GetGuestBalance());

            // Removing the guest's second wallet turns the saved balance to 0 while the limit
            // stays 700, so the balance comes from that wallet alone.
            IikoCardServer.GuestWallets[Phone].RemoveAt(1);
            order.UpdatePaymentLimits(PluginContext.GuestClient, PluginContext.PosConfig);

            Assert.Equal(700m, order.GetMainPaymentLimit()!.MaxSum);
            Assert.Equal(0m, order.GetGuestBalance());
        }

        [Fact]
        public void UpdatePaymentLimits_PosDisabledSavesNothing_AndVanishedOrderGivesNull()
        {
            var order = AddOrder();

            // With the POS disabled, nothing is saved: the limit reads null and the balance reads
            // its default of 0.
            order.UpdatePaymentLimits(PluginContext.GuestClient, new PosConfig { IsEnabled = false, WalletId = PluginContext.PosConfig.WalletId });

            Assert.Null(order.GetMainPaymentLimit());
            Assert.Equal(0m, order.GetGuestBalance());

            Host.Orders.Remove(order);
            // Once the host no longer holds the order, UpdatePaymentLimits returns null.
            Assert.Null(order.UpdatePaymentLimits(PluginContext.GuestClient, PluginContext.PosConfig));
        }

        [Fact]
        public void UpdatePaymentLimits_UnknownWalletOrLimitOrSlowServer_SavesZeroLimit()
        {
            var order = AddOrder();
            // The 5 s delay is expected to make the update give up and save a limit with MaxSum 0.
            IikoCardServer.ResponseDelay = TimeSpan.FromSeconds(5);

            order.UpdatePaymentLimits(PluginContext.GuestClient, PluginContext.PosConfig);
            Assert.Equal(0m, order.GetMainPaymentLimit()!.MaxSum);

            IikoCardServer.ResponseDelay = TimeSpan.Zero;
            // A wallet with no limit is also saved as a zero limit.
            IikoCardServer.Wallets[PluginContext.PosConfig.WalletId!.Value].PaymentLimit = null;

            order.UpdatePaymentLimits(PluginContext.GuestClient, PluginContext.PosConfig);
            Assert.Equal(0m, order.GetMainPaymentLimit()!.MaxSum);

            // The earlier limit of 1 is overwritten with 0 when the wallet cannot be found.
            order.SetMainPaymentLimit(new PaymentLimit { MaxSum = 1m });
            IikoCardServer.Wallets.Clear();

            order.UpdatePaymentLimits(PluginContext.GuestClient, PluginContext.PosConfig);
            Assert.Equal(0m, order.GetMainPaymentLimit()!.MaxSum);
        }

        [Fact]
        public void WithBonuses_IsSavedOnOrder_AndFalseWhenNeverSet()
        {
            var order = AddOrder();
            Assert.False(order.CheckWithBonuses());

            Assert.True(order.AsWithBonuses().CheckWithBonuses());
            // Marking the order as paid with bonuses also saves the 700 wallet limit.
            Assert.Equal(700m, order.GetMainPaymentLimit()!.MaxSum);

            Assert.False(order.AsWithoutBonuses().CheckWithBonuses());
        }

        [Fact]
        public void CalcPointsReserve_SubtractsOpenReservesAndSameParentBonusPayments()
        {
            var order = AddOrder();
            var split = AddOrder(300m, OrderStatus.Closed);
            split.Payments.Add(new Payment { Type = Bonus, Sum = 150m });
            split.SetParentId(order.Id);
            // Split is closed, so its 100 reserve is expected not to be subtracted; only its 150
            // bonus payment counts.
            split.SetPointsReserve(100m, Host);
            AddOrder(500m, OrderStatus.Bill).SetPointsReserve(200m, Host);
            var otherParent = AddOrder(500m, OrderStatus.Closed);
            // Its parent is not order, so this 50 bonus payment is left out.
            otherParent.Payments.Add(new Payment { Type = Bonus, Sum = 50m });

            var reserve = CalcPointsReserve(order);

            // 1000 balance - 200 reserve of the open Bill order - 150 paid by split = 650.
            Assert.Equal(650m, reserve);
            // Even with a null host, the returned order reads back the 650 reserve.
            Assert.Equal(650m, order.SetPointsReserve(reserve, null).GetPointsReserve());
        }

        [Fact]
        public void CalcPointsReserve_GivesZero_WhenPaidOrNoLimitOrBalanceBelowReserves()
        {
            var order = AddOrder(100m);
            order.Payments.Add(new Payment { Type = Bonus, Sum = 100m });
            // The 100 order is fully paid by 100 in bonus points, so nothing is left to reserve.
            Assert.Equal(0m, CalcPointsReserve(order));

            var other = AddOrder(2000m, OrderStatus.New);
            other.SetPointsReserve(1001m, Host);
            // Another order's 1001 reserve exceeds the 1000 balance, so the reserve is 0 rather
            // than negative.
            Assert.Equal(0m, CalcPointsReserve(AddOrder()));

            IikoCardServer.Wallets[PluginContext.PosConfig.WalletId!.Value].PaymentLimit = new PaymentLimit();
            // The other reserve is reset to 0, so only the empty limit (MaxSum 0) forces the
            // result to 0.
            other.SetPointsReserve(0m, Host);
            Assert.Equal(0m, CalcPointsReserve(AddOrder()));
        }

        [Fact]
        public void CalcPointsReserve_IsCappedByUnpaidSumThenByLimit()
        {
            var order = AddOrder(500m);
            order.Payments.Add(new Payment { Type = Bonus, Sum = 100m });
            // 500 - 100 already paid leaves 400, below the 700 limit, so 400 is reserved.
            Assert.Equal(400m, CalcPointsReserve(order));

            // 900 unpaid is above the 700 limit, so the limit caps the reserve.
            Assert.Equal(700m, CalcPointsReserve(AddOrder(900m)));
        }
    }
}
