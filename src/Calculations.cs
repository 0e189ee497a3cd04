/*
 * Computes an invoice line's gross, discount, tax and net amounts; each method recomputes earlier
 * results from the current properties.
 */
namespace EasyInvoice
{
    class Calculations
    {

        public int Qty { get; set; }
        public double Price { get; set; }
        public double Discount { get; set; }
        public double Tax { get; set; }

        //Calculations for invoices
        public double TotalPrice()
        {
            return ( (Price * Qty));
        }

        public double TotalDiscount()
        {
            return (TotalPrice() * Discount);
        }

        public double TotalTaxes()
        {
            // Tax applies after discount: Price 10, Qty 3, Discount 0.1, Tax 0.2 gives (30 - 3) *
            // 0.2 = 5.4.
            return ((TotalPrice() - TotalDiscount()) * Tax);
        }

        public double NetPrice()
        {
            //find the net price
            return (TotalPrice() - TotalDiscount() + TotalTaxes());
        }
    }
}
