/*
 * Holds one line of TaxInvoice_Row, identified by invoice number plus NorrevanRowId. Decimal
 * properties map to decimal(18, 2) and the rest to nullable columns.
 */
#nullable disable

namespace ralnoRel.Models
{
    public class TaxInvoiceRow
    {
        public long NorrevanInvoiceNo { get; set; }
        /// <summary>
        /// Line number within its invoice; the same value may repeat across different invoices.
        /// </summary>
        public int NorrevanRowId { get; set; }
        public string Sstid { get; set; }
        public string Sstt { get; set; }
        public decimal? Am { get; set; }
        public decimal? Fee { get; set; }
        public long? Prdis { get; set; }
        public long? Dis { get; set; }
        public long? Adis { get; set; }
        public decimal? Vra { get; set; }
        public long? Vam { get; set; }
        public long? Tsstam { get; set; }
        public decimal? Olr { get; set; }
        public long? Olam { get; set; }
        public decimal? Odr { get; set; }
        public long? Odam { get; set; }
    }
}
