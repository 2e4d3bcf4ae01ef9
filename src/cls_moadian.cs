/*
 * Sends stored invoices to the tax service and records the outcome on each invoice header through
 * cls_Repository. Run builds the DTO via cls_config.GetInvoice, sends it, and stores the returned
 * uid and reference number. FetchDataFromWebByUid and FetchDataFromWebByDate later query the
 * service and pass each result to ApplyResult, which writes success or failure back. Every API
 * call here is preceded by InitTaxApi, which sets up the shared TaxApiService singleton again from
 * the current cls_config values. RunSP_tax_CreateReturnedInvoice calls a database procedure
 * directly through ADO.NET instead of the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using ralnoRel.Models;
using ralnoRel.Repository;
using TaxCollectData.Library;
using TaxCollectData.Library.Constants;
using TaxCollectData.Library.Dto.Certificate;
using TaxCollectData.Library.Dto.Content;
using TaxCollectData.Library.Dto.Response.Fiscal;
using TaxCollectData.Library.Dto.Response.Fiscal.PacketProcessStatus;
using TaxCollectData.Library.Dto.Tools;
using TaxCollectData.Library.Tools;

namespace ralnoRel
{
    public static class cls_moadian
    {


        public static void RunSP_tax_CreateReturnedInvoice(long norrevan_InvoiceNo, int factorType)
        {

            try
            {
                // The configured connection string names the master database; both capitalisations
                // are replaced with current_DbName so that the procedure runs in the selected
                // database. If neither spelling appears, the string is used unchanged.
                string connectionString = cls_config.SqlConnection.Replace("norrevanMaster", cls_config.current_DbName).Replace("NorrevanMaster", cls_config.current_DbName);

                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("tax_CreateReturnedInvoice", con))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        // Add parameters to the stored procedure
                        cmd.Parameters.AddWithValue("@givno", norrevan_InvoiceNo);
                        // The invoice number and factor type are the only inputs, and the
                        // procedure's result is not read.
                        cmd.Parameters.AddWithValue("@factorType", factorType);

                        con.Open();

                        cmd.ExecuteNonQuery();
                    }
                }

            }
            catch(Exception err)
            {
                // Errors are shown to the user and thrown on, so callers know the procedure failed.
                MessageBox.Show(err.ToString());
                throw;
            }

        }


        /// <summary>
        /// Because the settings are read at each call, a change to ApiUrl, MemoryId or the key
        /// paths takes effect on the next send or inquiry.
        /// </summary>
        private static void InitTaxApi()
        {
            TaxApiService.Instance.Init(new ApiConfig(cls_config.ApiUrl, cls_config.MemoryId),
                                        new SignatoryConfig(cls_config.PrivateKeyPath, cls_config.CertificatePath));
        }

        /// <summary>
        /// Sends the invoice and marks it in progress. A failed send is logged on the invoice and
        /// thrown on to the caller.
        /// </summary>
        public static string Run(long norrevan_InvoiceNo, out string referenceNumber, out string status)
        {
            cls_Repository rep = new cls_Repository(new RalnorelContext());
            try
            {
                // GetInvoice also writes a new tax id and serial to the header before the send is
                // attempted.
                InvoiceDto invoice = cls_config.GetInvoice(norrevan_InvoiceNo);
                InitTaxApi();
                // Only one invoice is sent, so the first response belongs to it.
                PacketResponse response = TaxApiService.Instance.SendInvoices(new List<InvoiceDto> { invoice }).First();

                // The header is tracked, so UpdateInvoice saves the uid and reference number with it.
                TaxInvoiceHeader inv = rep.GetSpecialTaxInvoiceHeader(norrevan_InvoiceNo).First();
                inv.TaxUid = response.Uid;
                inv.TaxReferenceNumber = response.ReferenceNumber;
                rep.UpdateInvoice(norrevan_InvoiceNo, false, "uid: " + response.Uid + " - reference number: " + response.ReferenceNumber + " - " + response.Status, cls_config.current_userId, true);

                referenceNumber = response.ReferenceNumber;
                status = response.Status;
                return response.Uid;
            }
            catch (Exception err)
            {
                // The error is recorded through a new repository and context rather than rep, and
                // the final flag here is false, unlike the true passed after a successful send.
                new cls_Repository(new RalnorelContext()).UpdateInvoice(norrevan_InvoiceNo, false, err.Message, cls_config.current_userId, false);
                throw;
            }
        }

        /// <summary>
        /// Every result returned for the uid list is applied to the single invoice number given, so
        /// the list should hold only that invoice's uids.
        /// </summary>
        public static void FetchDataFromWebByUid(List<string> Uids, long norrevan_InvoiceNo)
        {
            InitTaxApi();
            foreach (InquiryResultDto result in TaxApiService.Instance.InquiryByUid(Uids))
                ApplyResult(result, norrevan_InvoiceNo);
        }


        public static void FetchDataFromWebByDate()
        {
            var inProgress = new cls_Repository(new RalnorelContext()).Get_in_progress_TaxInvoiceHeader().ToList();
            // When nothing is in progress, no API call is made.
            if (inProgress.Count == 0)
                return;
            InitTaxApi();
            // The query window runs from the earliest stored Indatim to now, and a null Indatim
            // counts as 0, which stretches the window back to the Unix epoch. For example,
            // timestamps 500 and 1000 give a window that starts at 500.
            var results = TaxApiService.Instance.InquiryByTime(new TimeRangeDto(inProgress.Min(a => a.Indatim ?? 0), DateTimeOffset.Now.ToUnixTimeMilliseconds()));
            foreach (TaxInvoiceHeader inv in inProgress)
                foreach (InquiryResultDto result in results.Where(r => r.Uid == inv.TaxUid))
                    ApplyResult(result, inv.NorrevanInvoiceNo);
        }

        /// <summary>SUCCESS marks the invoice sent, FAILED logs the reasons, and a pending one is left as it is.</summary>
        private static void ApplyResult(InquiryResultDto result, long norrevan_InvoiceNo)
        {
            cls_Repository rep = new cls_Repository(new RalnorelContext());
            // On failure the error strings are joined with single spaces into the stored message;
            // both branches pass false as the final flag.
            if (result.Status == PacketStatus.Success)
                rep.UpdateInvoice(norrevan_InvoiceNo, true, "reference number: " + result.ReferenceNumber, cls_config.current_userId, false);
            else if (result.Status == PacketStatus.Failed)
                rep.UpdateInvoice(norrevan_InvoiceNo, false, string.Join(" ", result.Errors), cls_config.current_userId, false);
        }
    }
}
