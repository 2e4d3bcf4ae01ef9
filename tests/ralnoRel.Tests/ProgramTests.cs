using System;
using System.Linq;
using ralnoRel.Models;
using ralnoRel.Models_Master;
using ralnoRel.Repository;
using Xunit;

namespace ralnoRel.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void RequestTaxId_BuildsTheTaxIdWithItsCheckDigit()
        {
            Assert.Equal("A1121604BFB00000030398", cls_config.RequestTaxId("A11216", "12345", new DateTime(2023, 4, 4)));
        }

        [Fact]
        public void Smoke()
        {
            cls_config.SqlConnection = System.Configuration.ConfigurationManager.ConnectionStrings["NorrevanMaster"].ConnectionString;
            var maps = new cls_Repository(new NorrevanMasterContext()).getDbmap().ToList();
            Assert.Equal(2, maps.Count);
            var map = new cls_Repository(new NorrevanMasterContext()).findDbmap("Alpha1402");
            cls_config.current_DbName = map.Dbname;
            var rep = new cls_Repository(new RalnorelContext());
            var all = rep.GetTaxInvoiceHeaders(cls_config.SendState.all, "", "").ToList();
            Assert.Equal(4, all.Count);
            Assert.Single(rep.GetTaxInvoiceHeaders(cls_config.SendState.Sended, "", "").ToList());
            var rows = rep.GetTaxInvoiceRow(1).ToList();
            Assert.Equal(2, rows.Count);
            rep.UpdateInvoice(1, false, "hello", 1, true);
            var log = new cls_Repository(new RalnorelContext()).GetLog(1).ToList();
            Assert.Single(log);
        }
    }
}
