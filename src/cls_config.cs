/*
 * Builds invoices for the tax service from stored invoice records, and holds the program's shared
 * settings as static fields. GetInvoice reads one stored header and its rows, works out a serial,
 * a tax id and a timestamp, and writes those back to the header through the repository. It then
 * returns the header and rows as library DTOs. The tax id comes from the generator on the
 * TaxApiService singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.EntityFrameworkCore;
using ralnoRel.Models;
using ralnoRel.Repository;
using Microsoft.Data.SqlClient;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.ComponentModel.Design;
using System.Globalization;
using TaxCollectData.Library;
using TaxCollectData.Library.Tools;
using TaxCollectData.Library.Dto.Certificate;
using TaxCollectData.Library.Dto.Content;
using TaxCollectData.Library.Business;
using TaxCollectData.Library.Dto.Tools;
using TaxCollectData.Library.Dto.Response.Fiscal.PacketProcessStatus;
using TaxCollectData.Library.Dto.Response.Fiscal;
using TaxCollectData.Library.Constants;

namespace ralnoRel
{
    public static class cls_config
    {
        /// <summary>
        /// These process-wide settings are read by GetInvoice and by the tax service setup; they
        /// stay empty strings until assigned, and current_userId starts at 1.
        /// </summary>
        public static string SqlConnection = "";
        public static string MemoryId = "";
        public static string ApiUrl = "";
        public static string PrivateKeyPath = "";
        public static string CertificatePath = "";
        public static string SandBoxApiUrl = "";
        public static string MoadianApiUrl = "";
        public static int current_userId = 1;
        public static string current_DbName = "";
        public static string current_SelectedCompany = "";
        /// <summary>
        /// The values are set explicitly from 1 to 4, so no member maps to 0.
        /// </summary>
        public enum SendState { Sended = 1, not_send = 2, all = 3, in_progress = 4 }
        /// <summary>
        /// Returns the first IPv4 address that the local host name resolves to, skipping IPv6
        /// entries, or the literal "No IP" when there is none.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            return "No IP";
        }

        /// <summary>
        /// The serial string is left-padded with zeros to ten characters and parsed as a decimal
        /// long before the generator combines it with the memory id and date; a non-numeric serial
        /// makes Convert.ToInt64 throw.
        /// </summary>
        public static string RequestTaxId(string memoryId, string serial, DateTime date)
        {

            return TaxApiService.Instance.TaxIdGenerator.GenerateTaxId(memoryId, Convert.ToInt64(string.Format("{0:X}", serial).PadLeft(10, '0')), date);
        }


        /// <summary>
        /// Loads the header with this number and, through a second repository call, its rows; the
        /// returned DTO carries both.
        /// </summary>
        public static InvoiceDto GetInvoice(long norrevan_invoiceNo)
        {

            using RalnorelContext context = new RalnorelContext();
            cls_Repository rep = new cls_Repository(context);

            // First() throws if no header row has this invoice number.
            var storedHeader = rep.GetSpecialTaxInvoiceHeader(norrevan_invoiceNo).First();

            long invoiceNo = storedHeader.NorrevanInvoiceNo;

            Random rnd = new Random();
            // Invoice numbers of up to ten digits are used as the serial directly, and longer ones
            // get a random serial below one billion. For example, invoice 12345 gives serial
            // 12345, which serialHex renders as 0000003039.
            long serial = rnd.Next(1000000000);
            if (invoiceNo.ToString().Length <= 10)
                serial = invoiceNo;

            PersianCalendar pc = new PersianCalendar();
            // NorrevanInvoiceDate is read as an eight-character yyyyMMdd string in the Persian
            // calendar, and the result is the Gregorian equivalent at midnight; a shorter string
            // or an invalid day throws.
            DateTime invoiceDate = new DateTime(
            Convert.ToInt32(storedHeader.NorrevanInvoiceDate.Substring(0, 4)), Convert.ToInt32(storedHeader.NorrevanInvoiceDate.Substring(4, 2)), Convert.ToInt32(storedHeader.NorrevanInvoiceDate.Substring(6, 2)),
                    pc);

            string taxId = RequestTaxId(cls_config.MemoryId, serial.ToString(), invoiceDate);
            string serialHex = serial.ToString("X").PadLeft(10, '0');

            // The date has unspecified kind, so DateTimeOffset treats it as local time; the same
            // millisecond value serves as both issue timestamps.
            long taxTime = new DateTimeOffset(invoiceDate).ToUnixTimeMilliseconds();

            using RalnorelContext updateContext = new RalnorelContext();
            // The new tax id, hex serial and timestamps are written back through UpdateInvoice
            // before the DTO is built, so they reach the header even if a later send fails.
            cls_Repository updateRep = new cls_Repository(updateContext);
            updateRep.UpdateInvoice(invoiceNo, taxId, serialHex, taxTime, taxTime);

            // Irtaxid is sent only when Ins is not 1, and Tinb only when Inty is 1; otherwise both
            // are null.
            InvoiceHeaderDto header = new InvoiceHeaderDto
            {
                Taxid = taxId,
                Inno = serialHex,
                Indatim = taxTime,
                Indati2m = taxTime,
                Inty = storedHeader.Inty,
                Tob = storedHeader.Tob,
                Inp = storedHeader.Inp,
                Ins = storedHeader.Ins,
                Tins = storedHeader.Tins,
                Tprdis = storedHeader.Tprdis,
                Tdis = storedHeader.Tdis,
                Tadis = storedHeader.Tadis,
                Tvam = storedHeader.Tvam,
                Todam = storedHeader.Todam,
                Tbill = storedHeader.Tbill,
                Tax17 = storedHeader.Tax17,
                Setm = storedHeader.Setm,
                Cap = storedHeader.Cap,
                Insp = storedHeader.Insp,
                Tonw = storedHeader.Tonw,
                Torv = storedHeader.Torv,
                Tocv = storedHeader.Tocv,
                Irtaxid = storedHeader.Ins != 1 ? storedHeader.irtaxid : null,
                Tinb = storedHeader.Inty == 1 ? storedHeader.Tinb : null
            };

            // فرضا شما یک لیست از آیتم‌های فاکتور دارید که در این قسمت ان را تولید می‌کنیم
            var body = new List<InvoiceBodyDto>();
            // Each stored row maps field by field onto one body item, so an invoice with no rows
            // yields an empty body.
            foreach (var item in rep.GetTaxInvoiceRow(norrevan_invoiceNo).ToList())
            {
                var bodyItem = new InvoiceBodyDto
                {
                    Sstid = item.Sstid,
                    Sstt = item.Sstt,
                    Am = item.Am,
                    Fee = item.Fee,
                    Prdis = item.Prdis,
                    Dis = item.Dis,
                    Adis = item.Adis,
                    Vra = item.Vra,
                    Vam = item.Vam,
                    Tsstam = item.Tsstam,

                    Olr = item.Olr,
                    Olam = item.Olam,

                    Odr = item.Odr,
                    Odam = item.Odam,
                };

                body.Add(bodyItem);
            }

            return new InvoiceDto { Header = header, Body = body };
        }

        /// <summary>
        /// Joins the memory id, the decimal serial and the date's default string form with dashes;
        /// it does not call the library generator that RequestTaxId uses.
        /// </summary>
        public static string GenerateTaxId(long serial, DateTime now)
        {
            return cls_config.MemoryId + "-" + serial.ToString() + "-" + now.ToString();

        }
    }
}
