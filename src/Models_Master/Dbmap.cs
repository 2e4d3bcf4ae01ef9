/*
 * A plain data row of the DBMap master table, mapped in NorrevanMasterContext with a composite key
 * of CompanyId, FiscalYearId and ClientId.
 */
namespace ralnoRel.Models_Master
{
    public partial class Dbmap
    {
        public string CompanyId { get; set; }
        public string CompanyName { get; set; }
        public int FiscalYearId { get; set; }
        public string FiscalYearDesc { get; set; }
        public string FiscalYearStartDate { get; set; }
        public string FiscalYearEndDate { get; set; }
        /// <summary>
        /// findDbmap looks a row up by this value.
        /// </summary>
        public string Dbname { get; set; }
        public bool ReadOnly { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// getDbmap returns only rows where this is not null.
        /// </summary>
        public string MemoryId { get; set; }
        public string SandBoxApiUrl { get; set; }
        public string MoadianApiUrl { get; set; }
        public string DefaultApiUrl { get; set; }
        /// <summary>
        /// Stored as varchar(1000), the same as the certificate path below.
        /// </summary>
        public string PrivateKeyFileName { get; set; }
        public string CertificatePathFileName { get; set; }
    }
}
