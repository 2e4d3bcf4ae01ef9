/*
 * Declares the data access the forms use: the company database map from the master database and,
 * per invoice number, tax invoice headers, rows and log, with delete and update.
 */
using ralnoRel.Models_Master;
using System.Linq;

namespace ralnoRel.Repository
{
    internal interface IRepository
    {
        IQueryable<Dbmap> getDbmap();
        Dbmap findDbmap(string Dbname);
        IQueryable<Models.TaxInvoiceHeader> GetSpecialTaxInvoiceHeader(long norrevan_invoiceNo);
        IQueryable<Models.TaxInvoiceHeader> Get_in_progress_TaxInvoiceHeader();
        IQueryable<Models.TaxInvoiceHeader> GetTaxInvoiceHeaders(cls_config.SendState sendState, string norrevanFactorNo, string factordate);
        IQueryable<Models.TaxInvoiceLog> GetLog(long norrevan_invoiceNo);
        IQueryable<Models.TaxInvoiceRow> GetTaxInvoiceRow(long norrevan_InvoiceNo);
        void DeleteInvoice(long norrevan_InvoiceNo);
        /// <summary>
        /// Two overloads share this name: one records a send result and user, the other stores the
        /// tax id, number and two optional timestamps.
        /// </summary>
        void UpdateInvoice(long norrevan_InvoiceNo, bool SendResult, string MessageResult, int userId, bool is_IN_PROGRESS);
        void UpdateInvoice(long norrevan_InvoiceNo, string taxid, string inno, long? indatim, long? indati2m);
    }
}
