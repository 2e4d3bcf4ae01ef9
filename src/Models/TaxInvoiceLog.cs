/*
 * Maps one row of TaxInvoiceLog: an invoice number with a sending time, computer name, IP address,
 * optional user and a TaxMessage mapped by convention.
 */
using System;

#nullable disable

namespace ralnoRel.Models
{
    public class TaxInvoiceLog
    {
        public long Id { get; set; }
        public long NorrevanInvoiceNo { get; set; }
        public DateTime SendingTime { get; set; }
        public string ComputerName { get; set; }
        public string IpAddress { get; set; }
        public int? UserId { get; set; }
        public string TaxMessage { get; set; }    

    }
}
