/*
 * Reads and changes sales-invoice headers, rows and send logs, and reads DBMap entries. Every
 * query returns an IQueryable, so it runs against the database only when the caller enumerates it.
 * A header counts as in progress when TaxTaxId holds the marker "IN_PROGRESS": the status overload
 * of UpdateInvoice writes it, and Get_in_progress_TaxInvoiceHeader and GetTaxInvoiceHeaders filter
 * on it. Each write saves at once, and a status update then adds a log row with a second save.
 */
using ralnoRel.Models;
using ralnoRel.Models_Master;
using System;
using System.Linq;

namespace ralnoRel.Repository
{
    /// <summary>
    /// Each constructor sets only one context and leaves the other null. An instance built on
    /// RalnorelContext serves only the invoice methods, one built on NorrevanMasterContext serves
    /// only the Dbmap methods, and calling the other set throws NullReferenceException.
    /// </summary>
    internal class cls_Repository : IRepository
    {
        private RalnorelContext _context = null;
        private NorrevanMasterContext _norrevanMasterContext = null;
        public cls_Repository(RalnorelContext context)
        {
            _context = context;
        }

        public cls_Repository(NorrevanMasterContext norrevanMasterContext)
        {
            _norrevanMasterContext = norrevanMasterContext;
        }

        /// <summary>
        /// Only building the query sits inside the try; on a repository with no master context,
        /// reading Dbmaps throws there and the method returns null instead.
        /// </summary>
        public IQueryable<Dbmap> getDbmap()
        {
            try
            {
                return _norrevanMasterContext.Dbmaps.Where(a => a.MemoryId != null);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when no row has this Dbname; when several rows
        /// match, it returns whichever the database yields first.
        /// </summary>
        public Dbmap findDbmap(string Dbname)
        {
            return _norrevanMasterContext.Dbmaps.Where(a => a.Dbname == Dbname).First();
        }

        public IQueryable<Models.TaxInvoiceHeader> GetSpecialTaxInvoiceHeader(long norrevan_invoiceNo)
        {
            return _context.TaxInvoiceHeaders.Where(a => a.NorrevanInvoiceNo == norrevan_invoiceNo);
        }


        public IQueryable<Models.TaxInvoiceHeader> Get_in_progress_TaxInvoiceHeader()
        {
            // Newest invoice numbers come first.
            return _context.TaxInvoiceHeaders.Where(a => a.TaxTaxId == "IN_PROGRESS").OrderByDescending(b => b.NorrevanInvoiceNo);
        }

        /// <summary>
        /// Both text filters are substring matches, so norrevanFactorNo "12" matches invoices 1203
        /// and 512, and empty strings leave that filter open. all ignores status, not_send wants
        /// SendResult false outside the marker, in_progress wants only the marker, and any other
        /// SendState wants SendResult true outside the marker.
        /// </summary>
        public IQueryable<Models.TaxInvoiceHeader> GetTaxInvoiceHeaders(cls_config.SendState sendState, string norrevanFactorNo,string factordate)
        {
            IQueryable<Models.TaxInvoiceHeader> res;
            if (sendState == cls_config.SendState.all)
            {
                res = _context.TaxInvoiceHeaders.Where(a => a.NorrevanInvoiceNo.ToString().Contains(norrevanFactorNo) && a.NorrevanInvoiceDate.Contains(factordate)).OrderByDescending(d => d.NorrevanInvoiceDate).OrderByDescending(d => d.NorrevanInvoiceNo);
            }
            else if (sendState == cls_config.SendState.not_send)
            {
                res = _context.TaxInvoiceHeaders.Where(a => a.SendResult == false && a.TaxTaxId != "IN_PROGRESS" && a.NorrevanInvoiceNo.ToString().Contains(norrevanFactorNo) && a.NorrevanInvoiceDate.Contains(factordate)).OrderByDescending(d => d.NorrevanInvoiceDate).OrderByDescending(d => d.NorrevanInvoiceNo);
            }
            else if(sendState == cls_config.SendState.in_progress)
            {
                res = _context.TaxInvoiceHeaders.Where(a => a.TaxTaxId == "IN_PROGRESS" && a.NorrevanInvoiceNo.ToString().Contains(norrevanFactorNo) && a.NorrevanInvoiceDate.Contains(factordate)).OrderByDescending(d => d.NorrevanInvoiceDate).OrderByDescending(d => d.NorrevanInvoiceNo);
            }
            else
            {
                res = _context.TaxInvoiceHeaders.Where(a => a.SendResult == true && a.TaxTaxId != "IN_PROGRESS" && a.NorrevanInvoiceNo.ToString().Contains(norrevanFactorNo) && a.NorrevanInvoiceDate.Contains(factordate)).OrderByDescending(d => d.NorrevanInvoiceDate).OrderByDescending(d => d.NorrevanInvoiceNo);
            }
            return res;
        }

        public IQueryable<Models.TaxInvoiceLog> GetLog(long norrevan_invoiceNo)
        {
            // Highest Id first, so the newest log entry leads.
            return _context.TaxInvoiceLogs.Where(a => a.NorrevanInvoiceNo == norrevan_invoiceNo).OrderByDescending(s=>s.Id);
        }

        public IQueryable<Models.TaxInvoiceRow> GetTaxInvoiceRow(long norrevan_InvoiceNo)
        {
            return _context.TaxInvoiceRows.Where(a => a.NorrevanInvoiceNo == norrevan_InvoiceNo);
        }


        /// <summary>
        /// A header already sent (SendResult true) is left in place together with its rows. Rows
        /// are removed and saved before the header, in two separate saves, so a failure in the
        /// second save leaves the header without its rows.
        /// </summary>
        public void DeleteInvoice(long norrevan_InvoiceNo)
        {
            try
            {
                Models.TaxInvoiceHeader inv = _context.TaxInvoiceHeaders.Where(a => a.NorrevanInvoiceNo == norrevan_InvoiceNo).First();
                if (inv == null)
                    return;
                if (inv.SendResult == true)
                    return;
                var invRow = _context.TaxInvoiceRows.Where(a => a.NorrevanInvoiceNo == norrevan_InvoiceNo);
                _context.TaxInvoiceRows.RemoveRange(invRow);
                _context.SaveChanges();
                _context.TaxInvoiceHeaders.Remove(inv);
                _context.SaveChanges();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Records one send attempt. With is_IN_PROGRESS set, TaxTaxId becomes the marker whatever
        /// SendResult is. Otherwise a success copies Taxid into TaxTaxId, and a failure leaves
        /// TaxTaxId unchanged. For example, SendResult true with Taxid "A1" gives TaxTaxId "A1",
        /// which moves the header out of the in_progress filter and into the sent filter.
        /// </summary>
        public void UpdateInvoice(long norrevan_InvoiceNo, bool SendResult, string MessageResult, int userId,bool is_IN_PROGRESS)
        {
            try
            {
                Models.TaxInvoiceHeader inv = _context.TaxInvoiceHeaders.Where(a => a.NorrevanInvoiceNo == norrevan_InvoiceNo).First();
                inv.SendResult = SendResult;
                if (is_IN_PROGRESS)
                {
                    inv.TaxTaxId = "IN_PROGRESS";
                }
                else
                {
                    if (SendResult)
                        inv.TaxTaxId = inv.Taxid;
                }
                _context.TaxInvoiceHeaders.Update(inv);
                _context.SaveChanges();
                // The log is written only after the header save succeeds, since an exception from
                // SaveChanges skips this call.
                makeLog(norrevan_InvoiceNo, SendResult, MessageResult, userId);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Stores the identifiers returned for an invoice. The header is tracked from the query, so
        /// SaveChanges persists these fields without Update, and no log row is added.
        /// </summary>
        public void UpdateInvoice(long norrevan_InvoiceNo,
                                           string taxid,
                                           string inno,
                                           long? indatim,
                                           long? indati2m)
        {
            try
            {
                Models.TaxInvoiceHeader inv = _context.TaxInvoiceHeaders.Where(a => a.NorrevanInvoiceNo == norrevan_InvoiceNo).First();

                inv.Taxid = taxid;
                inv.Inno = inno;
                inv.Indatim = indatim;
                inv.Indati2m = indati2m;
                _context.SaveChanges();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the message as "Send Result:" plus the bool text, then the result message; for
        /// example true and "ok" give "Send Result:True - ok".
        /// </summary>
        private void makeLog(
           long norrevan_InvoiceNo,
           bool SendResult,
           string MessageResult,
           int userId)
        {
            Models.TaxInvoiceLog iLog = new Models.TaxInvoiceLog();
            iLog.NorrevanInvoiceNo = norrevan_InvoiceNo;
            iLog.IpAddress = cls_config.GetLocalIPAddress();
            iLog.ComputerName = Environment.MachineName;
            iLog.TaxMessage = "Send Result:" + SendResult.ToString() + " - " + MessageResult;
            iLog.UserId = userId;
            // Local machine time, not UTC.
            iLog.SendingTime = DateTime.Now;
            _context.TaxInvoiceLogs.Add(iLog);

            _context.SaveChanges(true);
        }
    }
}
