/*
 * Data holder for one row of a revenue grid: Month, UPC and Description text, then totals. TTLQty
 * is the only integer total; the others are doubles.
 */
namespace EasyInvoice.Revenue
{
    public class DgRevenueHeaders
    {
        public string Month { get; set; }
        public string UPC { get; set; }
        public string Description { get; set; }
        public int TTLQty { get; set; }
        public double TTLPrice { get; set; }
        public double TTLDiscounts { get; set; }
        public double TTLTaxes { get; set; }
        public double TTLNet { get; set; }
        public double TTLPYNet { get; set; }
        public double TTLDiff { get; set; }
        public double TTLPer { get; set; }
        public double TTLShare { get; set; }
    }
}
