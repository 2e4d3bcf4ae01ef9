/*
 * Holds one row of the TaxInvoice_Header table, keyed by NorrevanInvoiceNo, with RalnorelContext
 * supplying its column names and lengths. Nullable value-type properties map to columns that
 * accept NULL. SendResult has no entry in the context's configuration, so EF Core maps it by
 * convention to a column with the same name.
 */
#nullable disable

namespace ralnoRel.Models
{
    public class TaxInvoiceHeader
    {
        /// <summary>
        /// Primary key, never generated by the database, so it must be assigned before the header
        /// is added.
        /// </summary>
        public long NorrevanInvoiceNo { get; set; }
        public string NorrevanInvoiceDate { get; set; }
        public string Taxid { get; set; }
        public string Inno { get; set; }
        public long? Indatim { get; set; }
        public long? Indati2m { get; set; }
        public int? Inty { get; set; }
        public int? Tob { get; set; }
        public int? Inp { get; set; }
        public int? Ins { get; set; }
        public string Tins { get; set; }
        public string irtaxid { get; set; }
        public string Tinb { get; set; }
        public long? Tprdis { get; set; }
        public long? Tdis { get; set; }
        public long? Tadis { get; set; }
        public long? Tvam { get; set; }
        public long? Todam { get; set; }
        public long? Tbill { get; set; }
        public long? Tax17 { get; set; }
        public int? Setm { get; set; }
        public long? Cap { get; set; }
        public long? Insp { get; set; }
        public decimal? Tonw { get; set; }
        public long? Torv { get; set; }
        public decimal? Tocv { get; set; }
        public bool SendResult { get; set; }
        public string TaxTaxId { get; set; }
        public string TaxReferenceNumber { get; set; }
        public string TaxUid { get; set; }
    }
}
