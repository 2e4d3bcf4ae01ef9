// Stand-in for the tax authority's invoice API, which can't be reached here. It takes packets of invoices
// from the library stand-in (stubs/TaxCollectData.Library) on loopback HTTP, checks each invoice and
// answers it with a uid, a reference number and PENDING; inquiries by uid or by time answer the kept
// verdicts: SUCCESS, or FAILED with the reasons. Usage: TaxApi [url, default http://127.0.0.1:5080]
using System.Collections.Concurrent;

var verdicts = new ConcurrentDictionary<string, Verdict>();
var app = WebApplication.CreateSlimBuilder(args).Build();

app.MapPost("/invoices", (Packet p) => p.Invoices.Select(invoice =>
{
    var v = new Verdict(Guid.NewGuid().ToString(), Guid.NewGuid().ToString("N")[..16].ToUpperInvariant(), p.MemoryId,
                        DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Check(p.MemoryId, invoice));
    verdicts[v.Uid] = v;
    return new { v.Uid, v.ReferenceNumber, Status = "PENDING" };
}).ToList());

app.MapPost("/inquiry/uid", (Inquiry q) => q.Uids.Select(uid => verdicts.TryGetValue(uid, out var v) && v.MemoryId == q.MemoryId
    ? Answer(v) : new Result(uid, null, "NOT_FOUND", ["No packet with this uid."])));

app.MapPost("/inquiry/time", (Inquiry q) => verdicts.Values
    .Where(v => v.MemoryId == q.MemoryId && v.Time >= q.Start && v.Time <= q.End).Select(Answer));

app.Run(args.Length > 0 ? args[0] : "http://127.0.0.1:5080");

static Result Answer(Verdict v) => new(v.Uid, v.ReferenceNumber, v.Errors.Count == 0 ? "SUCCESS" : "FAILED", v.Errors);

static List<string> Check(string memoryId, Invoice invoice)
{
    var errors = new List<string>();
    var h = invoice.Header;
    if (h.Taxid?.Length != 22 || !h.Taxid.StartsWith(memoryId) || h.Taxid.Substring(memoryId.Length + 5, 10) != h.Inno)
        errors.Add("taxid does not fit the memory ID and inno.");
    if (string.IsNullOrEmpty(h.Tins)) errors.Add("tins is missing.");
    if (h.Inty == 1 && string.IsNullOrEmpty(h.Tinb)) errors.Add("tinb is missing for inty 1.");
    if (h.Ins != 1 && string.IsNullOrEmpty(h.Irtaxid)) errors.Add("irtaxid is missing for ins " + h.Ins + ".");
    if (invoice.Body == null || invoice.Body.Count == 0) errors.Add("The invoice has no rows.");
    else
    {
        if (h.Tbill != invoice.Body.Sum(b => b.Tsstam ?? 0)) errors.Add("tbill is not the sum of the rows' tsstam.");
        if (h.Tvam != invoice.Body.Sum(b => b.Vam ?? 0)) errors.Add("tvam is not the sum of the rows' vam.");
    }
    return errors;
}

record Header(string Taxid, string Inno, int? Inty, int? Ins, string Tins, string Tinb, string Irtaxid, decimal? Tbill, decimal? Tvam);
record Row(decimal? Tsstam, decimal? Vam);
record Invoice(Header Header, List<Row> Body);
record Packet(string MemoryId, List<Invoice> Invoices);
record Inquiry(string MemoryId, List<string> Uids, long Start, long End);
record Verdict(string Uid, string ReferenceNumber, string MemoryId, long Time, List<string> Errors);
record Result(string Uid, string ReferenceNumber, string Status, List<string> Errors);
