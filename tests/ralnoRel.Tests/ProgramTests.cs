using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows.Forms;
using ralnoRel.Models;
using ralnoRel.Repository;
using Xunit;

// The program keeps its state in cls_config's static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ralnoRel.Tests
{
    /// <summary>
    /// Runs against the stand-ins that stubs/run starts. Alpha1402's invoices are only read; the
    /// tests that change invoices work on Beta1403's, each on its own invoice.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Sets the static connection, catalog, memory ID and API URL, then builds a repository
        /// over a new context; the returned repository is optional, since the fields stay set for
        /// the rest of the test.
        /// </summary>
        private static cls_Repository Company(string dbName, string memoryId)
        {
            cls_config.SqlConnection = ConfigurationManager.ConnectionStrings["NorrevanMaster"].ConnectionString;
            cls_config.current_DbName = dbName;
            cls_config.MemoryId = memoryId;
            cls_config.ApiUrl = "http://127.0.0.1:5080/";
            return new cls_Repository(new RalnorelContext());
        }

        /// <summary>
        /// Searches nested controls too, and Single throws unless exactly one control has that
        /// name, so a renamed or duplicated control fails the test here.
        /// </summary>
        private static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>
        /// Opens a new context on each call so each assertion reads the invoice as stored after the
        /// preceding send or inquiry.
        /// </summary>
        private static TaxInvoiceHeader Header(long no) => new cls_Repository(new RalnorelContext()).GetSpecialTaxInvoiceHeader(no).Single();

        /// <summary>
        /// Only the TaxMessage text of each log entry is kept; the tests check the count and the
        /// start of the first entry.
        /// </summary>
        private static List<string> Log(long no) => new cls_Repository(new RalnorelContext()).GetLog(no).Select(a => a.TaxMessage).ToList();

        [Fact]
        public void RequestTaxId_BuildsTheTaxIdWithItsCheckDigit()
        {
            // The expected ID is fixed, so any change to the serial padding, the day count or the
            // check digit breaks this test.
            Assert.Equal("A1121604BFB00000030398", cls_config.RequestTaxId("A11216", "12345", new DateTime(2023, 4, 4)));
        }

        [Fact]
        public void Start_LoginListsCompaniesWithAMemoryId_AndTheChoiceOpensItsInvoices()
        {
            using (var background = new Frmbackground())
            {
                background.Show();
                var login = background.OwnedForms.OfType<frmLogin>().Single();
                var companies = Find<ComboBox>(login, "cmb_company");
                // Two entries are expected, one per seeded company that has a memory ID.
                Assert.Equal(2, companies.Items.Count);

                companies.SelectedValue = "Alpha1402";
                Find<Button>(login, "btn_ok").PerformClick();
                // Clicking OK must fill all four settings from the chosen company, including the
                // key path keys/Alpha1402.key.
                Assert.Equal(("Alpha1402", "A11216", "http://127.0.0.1:5080/", "keys/Alpha1402.key"),
                    (cls_config.current_DbName, cls_config.MemoryId, cls_config.ApiUrl, cls_config.PrivateKeyPath));

                var invoices = background.OwnedForms.OfType<frmInvoices>().Single();
                Assert.Contains("شرکت نمونه آلفا", invoices.Text);
                var grid = Find<DataGridView>(invoices, "grd_invoice");
                // All four Alpha1402 invoices show before any filter is applied.
                Assert.Equal(4, grid.Rows.Count);
                Find<ComboBox>(invoices, "cmb_sendState").SelectedValue = cls_config.SendState.Sended;
                Find<Button>(invoices, "btn_search").PerformClick();
                // With the Sended filter only invoice 3 remains, and its number cell holds a long,
                // so the expected value is written as 3L.
                Assert.Equal(3L, grid.Rows.Cast<DataGridViewRow>().Single().Cells["NorrevanInvoiceNo"].Value);
                invoices.Dispose();
            }
        }

        [Fact]
        public void GetTaxInvoiceHeaders_FiltersBySendStateNumberAndDate()
        {
            var rep = Company("Alpha1402", "A11216");
            long[] Numbers(cls_config.SendState state, string no, string date) =>
                rep.GetTaxInvoiceHeaders(state, no, date).Select(a => a.NorrevanInvoiceNo).ToArray();

            // Numbers come back in descending order, so a change to the repository's ordering
            // breaks these arrays.
            Assert.Equal(new long[] { 4, 3, 2, 1 }, Numbers(cls_config.SendState.all, "", ""));
            Assert.Equal(new long[] { 4, 2, 1 }, Numbers(cls_config.SendState.not_send, "", ""));
            Assert.Equal(new long[] { 3 }, Numbers(cls_config.SendState.Sended, "", ""));
            Assert.Empty(Numbers(cls_config.SendState.in_progress, "", ""));
            Assert.Equal(new long[] { 1 }, Numbers(cls_config.SendState.all, "1", ""));
            // The date filter is a string; among the unsent invoices 4, 2 and 1, only invoice 2
            // matches 140202.
            Assert.Equal(new long[] { 2 }, Numbers(cls_config.SendState.not_send, "", "140202"));
        }

        [Fact]
        public void RowsScreen_OpensWithPersianHeaders()
        {
            var rep = Company("Alpha1402", "A11216");
            using (var detail = new frmShowDetail(rep.GetTaxInvoiceRow(1)))
            {
                detail.Show();
                var grid = Find<DataGridView>(detail, "grd_invoiceDetail");
                // Invoice 1 of Alpha1402 has two rows; the header check shows that columns are
                // relabelled in Persian by property name.
                Assert.Equal(2, grid.Rows.Count);
                Assert.Equal("مبلغ واحد", grid.Columns["Fee"].HeaderText);
            }
        }

        [Fact]
        public void Send_GoodInvoice_GoesInProgress_AndItsInquiryMakesItSent()
        {
            var rep = Company("Beta1403", "B22327");
            string uid = cls_moadian.Run(1, out string referenceNumber, out string status);

            var sent = Header(1);
            // Right after the send, TaxTaxId holds the marker IN_PROGRESS rather than a tax ID,
            // the returned uid and reference number are stored on the header, and the status is
            // PENDING.
            Assert.Equal(("IN_PROGRESS", uid, referenceNumber, "PENDING"), (sent.TaxTaxId, sent.TaxUid, sent.TaxReferenceNumber, status));
            Assert.StartsWith("B22327", sent.Taxid);
            // With a six-character memory ID such as B22327 followed by five hex day digits,
            // characters 11 to 20 of the tax ID are the ten-digit hex serial, and Inno must equal
            // them.
            Assert.Equal(sent.Taxid.Substring(11, 10), sent.Inno);
            Assert.Contains(1L, rep.GetTaxInvoiceHeaders(cls_config.SendState.in_progress, "", "").Select(a => a.NorrevanInvoiceNo));

            // The inquiry by uid is what sets SendResult and copies Taxid into TaxTaxId, and it
            // adds the second log entry.
            cls_moadian.FetchDataFromWebByUid(new List<string> { uid }, 1);
            var done = Header(1);
            Assert.True(done.SendResult);
            Assert.Equal(done.Taxid, done.TaxTaxId);
            Assert.StartsWith("Send Result:True", Log(1).First());
            Assert.Equal(2, Log(1).Count);
        }

        [Fact]
        public void Send_BadInvoice_EndsFailedWithItsReasons_ThroughTheInquiryByDate()
        {
            Company("Beta1403", "B22327");
            cls_moadian.Run(4, out _, out _);
            cls_moadian.FetchDataFromWebByDate();

            Assert.False(Header(4).SendResult);
            // The rejection reasons go into the log, and one of them names the tbill field.
            Assert.Contains("tbill", Log(4).First());
        }

        [Fact]
        public void Send_UnreachableApi_IsLoggedAndThrown()
        {
            Company("Alpha1402", "A11216");
            // Nothing listens on port 1, so the send fails before any response arrives.
            cls_config.ApiUrl = "http://127.0.0.1:1/";
            Assert.ThrowsAny<Exception>(() => cls_moadian.Run(2, out _, out _));
            Assert.False(Header(2).SendResult);
            // Even a failed send writes exactly one log entry, and SendResult stays false.
            Assert.Single(Log(2));
        }

        [Fact]
        public void DeleteInvoice_RemovesAnUnsentInvoiceWithItsRows_AndKeepsASentOne()
        {
            var rep = Company("Beta1403", "B22327");
            rep.DeleteInvoice(2);
            // Invoice 3 is sent, so this delete must leave it whole; the return-invoice test also
            // needs its Taxid.
            rep.DeleteInvoice(3);

            Assert.Empty(rep.GetSpecialTaxInvoiceHeader(2));
            Assert.Empty(rep.GetTaxInvoiceRow(2));
            Assert.Single(rep.GetSpecialTaxInvoiceHeader(3));
            // The kept sent invoice still has both of its rows.
            Assert.Equal(2, rep.GetTaxInvoiceRow(3).Count());
        }

        [Fact]
        public void ReturnInvoice_OfASentInvoice_IsSentWithItsIrtaxid()
        {
            var rep = Company("Beta1403", "B22327");
            string taxid = Header(3).Taxid;
            // Builds a new invoice that refers to sent invoice 3; the second argument shows up as
            // its Ins value of 4.
            cls_moadian.RunSP_tax_CreateReturnedInvoice(3, 4);

            // Single requires exactly one invoice carrying invoice 3's tax ID as its irtaxid.
            var returned = rep.GetTaxInvoiceHeaders(cls_config.SendState.all, "", "").Single(a => a.irtaxid == taxid);
            Assert.Equal((4, false), (returned.Ins, returned.SendResult));
            Assert.Equal(2, rep.GetTaxInvoiceRow(returned.NorrevanInvoiceNo).Count());

            // The return invoice goes through the same send and uid inquiry as a new one and must
            // end with SendResult true.
            string uid = cls_moadian.Run(returned.NorrevanInvoiceNo, out _, out _);
            cls_moadian.FetchDataFromWebByUid(new List<string> { uid }, returned.NorrevanInvoiceNo);
            Assert.True(Header(returned.NorrevanInvoiceNo).SendResult);
        }
    }
}
