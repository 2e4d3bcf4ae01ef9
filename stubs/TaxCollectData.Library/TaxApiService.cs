// Stand-in for the tax authority's client library TaxCollectData.Library, which no registry serves.
// It holds only what ralnoRel calls: the invoice DTOs, the tax ID generator (computed for real) and
// the send and the two inquiries, which go as JSON over HTTP to the API URL it is given (the tax API
// stand-in in stubs/TaxApi). Signing and the authority's sign-in are not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using TaxCollectData.Library.Business;
using TaxCollectData.Library.Dto.Certificate;
using TaxCollectData.Library.Dto.Content;
using TaxCollectData.Library.Dto.Response.Fiscal;
using TaxCollectData.Library.Dto.Response.Fiscal.PacketProcessStatus;
using TaxCollectData.Library.Dto.Tools;
using TaxCollectData.Library.Tools;

namespace TaxCollectData.Library
{
    public class TaxApiService
    {
        public static TaxApiService Instance { get; } = new TaxApiService();
        public TaxIdGenerator TaxIdGenerator { get; } = new TaxIdGenerator();
        private ApiConfig _api;
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Only the API settings are kept and the signatory is dropped, whereas the library's
        /// service uses it to sign what it sends.
        /// </summary>
        public void Init(ApiConfig api, SignatoryConfig signatory) => _api = api;

        public List<PacketResponse> SendInvoices(List<InvoiceDto> invoices) =>
            Post<List<PacketResponse>>("invoices", new { _api.MemoryId, Invoices = invoices });

        public List<InquiryResultDto> InquiryByUid(List<string> uids) =>
            Post<List<InquiryResultDto>>("inquiry/uid", new { _api.MemoryId, Uids = uids });

        public List<InquiryResultDto> InquiryByTime(TimeRangeDto range) =>
            Post<List<InquiryResultDto>>("inquiry/time", new { _api.MemoryId, range.Start, range.End });

        private T Post<T>(string path, object request)
        {
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            var response = Http.PostAsync(_api.ApiUrl.TrimEnd('/') + "/" + path, content).GetAwaiter().GetResult();
            string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException((int)response.StatusCode + " " + text);
            return JsonConvert.DeserializeObject<T>(text);
        }
    }
}

namespace TaxCollectData.Library.Business
{
    public class TaxIdGenerator
    {
        // Verhoeff check digit tables: the dihedral group D5, the position permutations and the inverses.
        private static readonly string[] D = { "0123456789", "1234067895", "2340178956", "3401289567", "4012395678",
                                               "5987604321", "6598710432", "7659821043", "8765932104", "9876543210" };
        private static readonly string[] P = { "0123456789", "1576283094", "5803796142", "8916043527",
                                               "9453126870", "4286573901", "2793806415", "7046913258" };
        private const string Inv = "0432156789";

        public string GenerateTaxId(string memoryId, long serial, DateTime date)
        {
            int days = (int)(date.Date - new DateTime(1970, 1, 1)).TotalDays;
            string digits = string.Concat(memoryId.Select(c => char.IsDigit(c) ? c.ToString() : ((int)c).ToString()))
                            + days.ToString("D6") + serial.ToString("D12");
            int check = 0;
            for (int i = 0; i < digits.Length; i++)
                check = D[check][P[(i + 1) % 8][digits[digits.Length - 1 - i] - '0'] - '0'] - '0';
            return memoryId + days.ToString("X5") + serial.ToString("X10") + Inv[check];
        }
    }
}

namespace TaxCollectData.Library.Dto.Content
{
    public class InvoiceDto
    {
        public InvoiceHeaderDto Header { get; set; }
        public List<InvoiceBodyDto> Body { get; set; }
    }

    public class InvoiceHeaderDto
    {
        public string Taxid { get; set; }
        public string Inno { get; set; }
        public long? Indatim { get; set; }
        public long? Indati2m { get; set; }
        public int? Inty { get; set; }
        public int? Tob { get; set; }
        public int? Inp { get; set; }
        public int? Ins { get; set; }
        public string Tins { get; set; }
        public string Tinb { get; set; }
        public string Irtaxid { get; set; }
        public decimal? Tprdis { get; set; }
        public decimal? Tdis { get; set; }
        public decimal? Tadis { get; set; }
        public decimal? Tvam { get; set; }
        public decimal? Todam { get; set; }
        public decimal? Tbill { get; set; }
        public decimal? Tax17 { get; set; }
        public int? Setm { get; set; }
        public decimal? Cap { get; set; }
        public decimal? Insp { get; set; }
        public decimal? Tonw { get; set; }
        public decimal? Torv { get; set; }
        public decimal? Tocv { get; set; }
    }

    public class InvoiceBodyDto
    {
        public string Sstid { get; set; }
        public string Sstt { get; set; }
        public decimal? Am { get; set; }
        public decimal? Fee { get; set; }
        public decimal? Prdis { get; set; }
        public decimal? Dis { get; set; }
        public decimal? Adis { get; set; }
        public decimal? Vra { get; set; }
        public decimal? Vam { get; set; }
        public decimal? Tsstam { get; set; }
        public decimal? Olr { get; set; }
        public decimal? Olam { get; set; }
        public decimal? Odr { get; set; }
        public decimal? Odam { get; set; }
    }
}

namespace TaxCollectData.Library.Dto.Certificate
{
    /// <summary>Where the signing key and certificate lie. The stand-in keeps them and signs nothing.</summary>
    public class SignatoryConfig
    {
        public SignatoryConfig(string privateKeyPath, string certificatePath)
        {
            PrivateKeyPath = privateKeyPath;
            CertificatePath = certificatePath;
        }
        public string PrivateKeyPath { get; }
        public string CertificatePath { get; }
    }
}

namespace TaxCollectData.Library.Tools
{
    public class ApiConfig
    {
        public ApiConfig(string apiUrl, string memoryId)
        {
            ApiUrl = apiUrl;
            MemoryId = memoryId;
        }
        public string ApiUrl { get; }
        public string MemoryId { get; }
    }
}

namespace TaxCollectData.Library.Dto.Tools
{
    /// <summary>A span of send times in milliseconds since the Unix epoch.</summary>
    public class TimeRangeDto
    {
        public TimeRangeDto(long start, long end)
        {
            Start = start;
            End = end;
        }
        public long Start { get; }
        public long End { get; }
    }
}

namespace TaxCollectData.Library.Dto.Response.Fiscal
{
    public class PacketResponse
    {
        public string Uid { get; set; }
        public string ReferenceNumber { get; set; }
        public string Status { get; set; }
    }
}

namespace TaxCollectData.Library.Dto.Response.Fiscal.PacketProcessStatus
{
    public class InquiryResultDto
    {
        public string Uid { get; set; }
        public string ReferenceNumber { get; set; }
        public string Status { get; set; }
        public List<string> Errors { get; set; }
    }
}

namespace TaxCollectData.Library.Constants
{
    public static class PacketStatus
    {
        public const string Success = "SUCCESS";
        public const string Failed = "FAILED";
        public const string Pending = "PENDING";
    }
}
