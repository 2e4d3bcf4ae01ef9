/*
 * Shows the rows of one sales invoice in a maximized right-to-left grid. The constructor stores
 * the row query and builds the controls. The Load handler then runs the query, binds the list and
 * formats the columns. It sets money formats, Persian header texts, centered headers and
 * light-blue shading on alternate rows.
 */
using ralnoRel.Repository;
using System;
using System.Linq;
using System.Windows.Forms;

namespace ralnoRel
{
    public class frmShowDetail : Form
    {
        /// <summary>
        /// Static, so every instance shares one query; each new form overwrites the value that a
        /// form not yet loaded would later run.
        /// </summary>
        private static IQueryable<Models.TaxInvoiceRow> _data = null;
        private System.ComponentModel.IContainer components = null;
        private DataGridView grd_invoiceDetail;
        
        public frmShowDetail(IQueryable<Models.TaxInvoiceRow> taxInvoiceRow)
        {
            _data = taxInvoiceRow; 
            InitializeComponent();
        }

        private void frmShowDetail_Load(object sender, EventArgs e)
        {
            // The query runs here, at load time, so the context behind it must still be usable
            // when the form opens.
            grd_invoiceDetail.DataSource = _data.ToList();

            // Groups digits with the culture's separator and shows no decimals, so 1234567 shows
            // as 1,234,567 and a zero shows as an empty cell.
            grd_invoiceDetail.Columns["Fee"].DefaultCellStyle.Format = "###,###,###,###,###,###,###,###";
            grd_invoiceDetail.Columns["Prdis"].DefaultCellStyle.Format = "###,###,###,###,###,###,###,###";
            grd_invoiceDetail.Columns["Dis"].DefaultCellStyle.Format = "###,###,###,###,###,###,###,###";
            grd_invoiceDetail.Columns["Adis"].DefaultCellStyle.Format = "###,###,###,###,###,###,###,###";
            grd_invoiceDetail.Columns["Vra"].DefaultCellStyle.Format = "###,###,###,###,###,###,###,###";
            grd_invoiceDetail.Columns["Vam"].DefaultCellStyle.Format = "###,###,###,###,###,###,###,###";
            grd_invoiceDetail.Columns["Tsstam"].DefaultCellStyle.Format = "###,###,###,###,###,###,###,###";

            #region Set HeaderText to persian

            // Columns are looked up by TaxInvoiceRow property name; the indexer returns null for
            // an unknown name, so renaming a property makes these lines throw.
            grd_invoiceDetail.Columns["NorrevanInvoiceNo"].HeaderText = "شماره فاکتور فروش سامانه فروش";
            grd_invoiceDetail.Columns["NorrevanRowId"].HeaderText = "ردیف";
            grd_invoiceDetail.Columns["Sstid"].HeaderText = "شناسه کالا/خدمت";
            grd_invoiceDetail.Columns["Sstt"].HeaderText = "شرح کالا/خدمت";
            grd_invoiceDetail.Columns["Am"].HeaderText = "تعداد/مقدار";
            grd_invoiceDetail.Columns["Fee"].HeaderText = "مبلغ واحد";
            grd_invoiceDetail.Columns["Prdis"].HeaderText = "مبلغ قبل از تخفیف";
            grd_invoiceDetail.Columns["Dis"].HeaderText = "مبلغ تخفیف";
            grd_invoiceDetail.Columns["Adis"].HeaderText = "مبلغ بعد از تخفیف";
            grd_invoiceDetail.Columns["Vra"].HeaderText = "نرخ مالیات بر ارزش افزوده";
            grd_invoiceDetail.Columns["Vam"].HeaderText = "مبلغ مالیات بر ارزش افزوده";
            grd_invoiceDetail.Columns["Tsstam"].HeaderText = "مبلغ کل کالا/خدمت";
            grd_invoiceDetail.Columns["Olr"].HeaderText = "نرخ سایر وجوه قانونی";
            grd_invoiceDetail.Columns["Olam"].HeaderText = "مبلغ سایر وجوه قانونی";
            grd_invoiceDetail.Columns["Odr"].HeaderText = "نرخ سایر مالیات و عوارض";
            grd_invoiceDetail.Columns["Odam"].HeaderText = "مبلغ سایر مالیات و عوارض";
            grd_invoiceDetail.ColumnHeadersHeight = 20;

            foreach (DataGridViewColumn column in grd_invoiceDetail.Columns)
            {
                column.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }

            // The description column takes the width left over by the other columns.
            grd_invoiceDetail.Columns["Sstt"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            #endregion

            try
            {
                // Row indexes start at zero, so the second, fourth and later visible rows get the
                // light-blue background.
                for (int i = 0; i < grd_invoiceDetail.Rows.Count; i++)
                {
                    if (IsOdd(i))
                        grd_invoiceDetail.Rows[i].DefaultCellStyle.BackColor = System.Drawing.Color.LightBlue;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// A negative odd value gives a remainder of -1, which is still not zero, so IsOdd(-3) is
        /// true.
        /// </summary>
        public static bool IsOdd(int value)
        {
            return value % 2 != 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Anchors the grid to all four edges so it resizes with the form, loads the icon from the
        /// form's resources and attaches the Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmShowDetail));
            this.grd_invoiceDetail = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.grd_invoiceDetail)).BeginInit();
            this.SuspendLayout();
            // 
            // grd_invoiceDetail
            // 
            this.grd_invoiceDetail.AllowUserToOrderColumns = true;
            this.grd_invoiceDetail.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grd_invoiceDetail.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grd_invoiceDetail.GridColor = System.Drawing.Color.LightCyan;
            this.grd_invoiceDetail.Location = new System.Drawing.Point(12, 33);
            this.grd_invoiceDetail.Name = "grd_invoiceDetail";
            this.grd_invoiceDetail.RowTemplate.Height = 25;
            this.grd_invoiceDetail.Size = new System.Drawing.Size(1479, 590);
            this.grd_invoiceDetail.TabIndex = 4;
            // 
            // frmShowDetail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.ClientSize = new System.Drawing.Size(1503, 658);
            this.Controls.Add(this.grd_invoiceDetail);
            this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmShowDetail";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "سطرهای فاکتور فروش";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmShowDetail_Load);
            ((System.ComponentModel.ISupportInitialize)(this.grd_invoiceDetail)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
