/*
 * One expense item as the details grid shows it: row serial, database ID as text, report code,
 * date text, title, category and cost.
 */
namespace EasyInvoice.Expenses
{
    public class ExpenseRecords
    {
        public int ExpSN { get; set; }
        public string ExpID { get; set; }
        public string ExpCode { get; set; }
        public string ExpDate { get; set; }
        public string ExpTitle { get; set; }
        public string ExpCategory { get; set; }
        public double ExpCost { get; set; }
    }
}
