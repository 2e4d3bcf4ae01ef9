using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;

namespace ralnoRel
{
    public static class cls_moadian
    {


        public static void RunSP_tax_CreateReturnedInvoice(long norrevan_InvoiceNo, int factorType)
        {

            try
            {
                // Both casings are replaced because Replace is case-sensitive. The procedure then
                // runs in the selected company's database.
                string connectionString = cls_config.SqlConnection.Replace("norrevanMaster", cls_config.current_DbName).Replace("NorrevanMaster", cls_config.current_DbName);

                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("tax_CreateReturnedInvoice", con))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        // Add parameters to the stored procedure
                        cmd.Parameters.AddWithValue("@givno", norrevan_InvoiceNo);
                        cmd.Parameters.AddWithValue("@factorType", factorType);

                        con.Open();

                        cmd.ExecuteNonQuery();
                    }
                }

            }
            catch(Exception err)
            {
                // Errors are only shown to the user, so callers cannot tell whether the procedure
                // ran.
                MessageBox.Show(err.ToString());
            }

        }


        public static string Run(long norrevan_InvoiceNo, out string RefereceNumber, out string status)
        {
            RefereceNumber = "-";
            status = "-";
            return "-";
        }
        public static void FetchDataFromWebByUid(List<string> Uids, long norrevan_InvoiceNo)
        {
        }


        public static void FetchDataFromWebByDate()
        {
        }


    }
}
