using Xunit;

namespace EasyInvoice.Tests
{
    /// <summary>
    /// The net-sales rule that the inventory form stores: discount off the price, then tax on the
    /// discounted price for a taxable item only.
    /// </summary>
    public class CalculationsTests
    {
        [Fact]
        public void NetSalesTaxesTheDiscountedPrice()
        {
            Calculations taxable = new Calculations { Qty = 1, Price = 100, Discount = 0.10, Tax = 0.08 };
            Assert.Equal(97.2, taxable.NetPrice(), 6);

            // An untaxable item is given a tax rate of 0.
            Calculations untaxable = new Calculations { Qty = 2, Price = 10, Discount = 0.10, Tax = 0 };
            Assert.Equal(18, untaxable.NetPrice(), 6);
        }
    }
}
