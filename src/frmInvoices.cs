/*
 * Lists the chosen company's sales invoices, filtered by send state, invoice number and date, and
 * shows the log of the current row. Actions on an invoice run through cls_moadian or the
 * repository. Every per-invoice action goes through OnInvoice, which needs a selected row, shows
 * any exception as a message and then reloads. LoadInvoices keeps the current invoice selected
 * across reloads by matching its number. Each query opens a new RalnorelContext, so it sees the
 * database as it is now.
 */
using ralnoRel.Models;
using ralnoRel.Repository;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ralnoRel
{
    /// <summary>
    /// The invoices of the chosen company: search, rows, log, send, inquiries, delete and the
    /// correction, cancellation or return invoice. Closing it ends the program.
    /// </summary>
    public class frmInvoices : Form
    {
        private FlowLayoutPanel pnl_filter;
        private FlowLayoutPanel pnl_buttons;
        private ComboBox cmb_sendState;
        private TextBox txt_invoiceNo;
        private TextBox txt_date;
        private ComboBox cmb_factorType;
        private DataGridView grd_invoice;
        private DataGridView grd_log;

        public frmInvoices()
        {
            InitializeComponent();
            // The company name is read only here, so cls_config must hold it before the form is
            // built, as frmLogin does.
            Text = "فاکتورهای فروش - " + cls_config.current_SelectedCompany;
            // Display and value members are set before DataSource so that SelectedValue gives the
            // SendState or the int at once.
            cmb_sendState.DisplayMember = cmb_factorType.DisplayMember = "Text";
            cmb_sendState.ValueMember = cmb_factorType.ValueMember = "Value";
            cmb_sendState.DataSource = new[] {
                new { Text = "همه", Value = cls_config.SendState.all },
                new { Text = "ارسال نشده", Value = cls_config.SendState.not_send },
                new { Text = "در حال ارسال", Value = cls_config.SendState.in_progress },
                new { Text = "ارسال شده", Value = cls_config.SendState.Sended } };
            // The Value is the invoice type that btn_createReturned_Click passes to
            // RunSP_tax_CreateReturnedInvoice.
            cmb_factorType.DataSource = new[] {
                new { Text = "اصلاحی", Value = 2 }, new { Text = "ابطالی", Value = 3 }, new { Text = "برگشت از فروش", Value = 4 } };
        }

        /// <summary>
        /// Null when the grid has no current row.
        /// </summary>
        private TaxInvoiceHeader SelectedInvoice => grd_invoice.CurrentRow?.DataBoundItem as TaxInvoiceHeader;

        private void LoadInvoices()
        {
            // The number is taken before rebinding, because a new DataSource moves the current
            // row.
            long? selected = SelectedInvoice?.NorrevanInvoiceNo;
            try
            {
                grd_invoice.DataSource = new cls_Repository(new RalnorelContext())
                    .GetTaxInvoiceHeaders((cls_config.SendState)cmb_sendState.SelectedValue, txt_invoiceNo.Text, txt_date.Text).ToList();
                // There is no break, so if two rows had the same number the last one would become
                // current; when none matches, the row chosen by binding stays.
                foreach (DataGridViewRow row in grd_invoice.Rows)
                    if (((TaxInvoiceHeader)row.DataBoundItem).NorrevanInvoiceNo == selected)
                        grd_invoice.CurrentCell = row.Cells[0];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Runs even after a failed query, so the log always matches whatever row is current.
            ShowLog();
        }

        private void ShowLog()
        {
            // Also called from SelectionChanged, so it runs while the grid is rebound; with no
            // current row the log is emptied.
            grd_log.DataSource = SelectedInvoice == null ? null
                : new cls_Repository(new RalnorelContext()).GetLog(SelectedInvoice.NorrevanInvoiceNo).ToList();
            grd_log.AutoResizeColumns();
        }

        /// <summary>Runs a job on the selected invoice, shows its error if any, and shows the new state.</summary>
        private void OnInvoice(Action<TaxInvoiceHeader> job)
        {
            if (SelectedInvoice == null)
            {
                MessageBox.Show("لطفا یک فاکتور را انتخاب کنید");
                return;
            }
            try
            {
                job(SelectedInvoice);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Reloads whether the job succeeded or threw, so any change made before an error is
            // still shown.
            LoadInvoices();
        }

        private void btn_rows_Click(object sender, EventArgs e) => OnInvoice(inv =>
            new frmShowDetail(new cls_Repository(new RalnorelContext()).GetTaxInvoiceRow(inv.NorrevanInvoiceNo)).ShowDialog(this));

        private void btn_send_Click(object sender, EventArgs e) => OnInvoice(inv =>
        {
            cls_moadian.Run(inv.NorrevanInvoiceNo, out string refereceNumber, out string status);
            MessageBox.Show("شماره پیگیری: " + refereceNumber + Environment.NewLine + "وضعیت: " + status);
        });

        private void btn_inquiry_Click(object sender, EventArgs e) => OnInvoice(inv =>
            cls_moadian.FetchDataFromWebByUid(new List<string> { inv.TaxUid }, inv.NorrevanInvoiceNo));

        /// <summary>
        /// Needs no selected row, so it skips OnInvoice but keeps the same error handling and
        /// reload.
        /// </summary>
        private void btn_inquiryAll_Click(object sender, EventArgs e)
        {
            try
            {
                cls_moadian.FetchDataFromWebByDate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            LoadInvoices();
        }

        private void btn_delete_Click(object sender, EventArgs e) => OnInvoice(inv =>
        {
            // Answering No deletes nothing, but OnInvoice still reloads the grid.
            if (MessageBox.Show("فاکتور " + inv.NorrevanInvoiceNo + " حذف شود؟", Text, MessageBoxButtons.YesNo) == DialogResult.Yes)
                new cls_Repository(new RalnorelContext()).DeleteInvoice(inv.NorrevanInvoiceNo);
        });

        private void btn_createReturned_Click(object sender, EventArgs e) => OnInvoice(inv =>
            cls_moadian.RunSP_tax_CreateReturnedInvoice(inv.NorrevanInvoiceNo, (int)cmb_factorType.SelectedValue));

        private static T Add<T>(Control parent, T control, string name, string text, int width) where T : Control
        {
            control.Name = name;
            control.Text = text;
            control.Size = new Size(width, 30);
            parent.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// Controls dock in reverse order of adding: pnl_filter takes the top, pnl_buttons the
        /// bottom, grd_log the strip above the buttons, and grd_invoice fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            pnl_filter = new FlowLayoutPanel();
            pnl_buttons = new FlowLayoutPanel();
            grd_invoice = new DataGridView();
            grd_log = new DataGridView();
            ((System.ComponentModel.ISupportInitialize)grd_invoice).BeginInit();
            ((System.ComponentModel.ISupportInitialize)grd_log).BeginInit();
            SuspendLayout();
            // 
            // pnl_filter
            // 
            pnl_filter.Dock = DockStyle.Top;
            pnl_filter.FlowDirection = FlowDirection.RightToLeft;
            pnl_filter.Height = 40;
            pnl_filter.Name = "pnl_filter";
            Add(pnl_filter, new Label { TextAlign = ContentAlignment.MiddleRight }, "lbl_sendState", "وضعیت ارسال:", 100);
            cmb_sendState = Add(pnl_filter, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "cmb_sendState", "", 140);
            Add(pnl_filter, new Label { TextAlign = ContentAlignment.MiddleRight }, "lbl_invoiceNo", "شماره فاکتور:", 100);
            txt_invoiceNo = Add(pnl_filter, new TextBox(), "txt_invoiceNo", "", 120);
            Add(pnl_filter, new Label { TextAlign = ContentAlignment.MiddleRight }, "lbl_date", "تاریخ:", 60);
            txt_date = Add(pnl_filter, new TextBox(), "txt_date", "", 120);
            Add(pnl_filter, new Button(), "btn_search", "جستجو", 100).Click += (s, e) => LoadInvoices();
            // 
            // pnl_buttons
            // 
            pnl_buttons.Dock = DockStyle.Bottom;
            pnl_buttons.FlowDirection = FlowDirection.RightToLeft;
            pnl_buttons.Height = 40;
            pnl_buttons.Name = "pnl_buttons";
            Add(pnl_buttons, new Button(), "btn_rows", "سطرهای فاکتور", 120).Click += new EventHandler(btn_rows_Click);
            Add(pnl_buttons, new Button(), "btn_send", "ارسال", 100).Click += new EventHandler(btn_send_Click);
            Add(pnl_buttons, new Button(), "btn_inquiry", "استعلام", 100).Click += new EventHandler(btn_inquiry_Click);
            Add(pnl_buttons, new Button(), "btn_inquiryAll", "استعلام همه در حال ارسال", 180).Click += new EventHandler(btn_inquiryAll_Click);
            Add(pnl_buttons, new Button(), "btn_delete", "حذف", 100).Click += new EventHandler(btn_delete_Click);
            cmb_factorType = Add(pnl_buttons, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "cmb_factorType", "", 140);
            Add(pnl_buttons, new Button(), "btn_createReturned", "صدور فاکتور", 120).Click += new EventHandler(btn_createReturned_Click);
            // 
            // grd_invoice
            // 
            grd_invoice.Dock = DockStyle.Fill;
            grd_invoice.Name = "grd_invoice";
            grd_invoice.ReadOnly = true;
            grd_invoice.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grd_invoice.MultiSelect = false;
            grd_invoice.SelectionChanged += (s, e) => ShowLog();
            // 
            // grd_log
            // 
            grd_log.Dock = DockStyle.Bottom;
            grd_log.Height = 180;
            grd_log.Name = "grd_log";
            grd_log.ReadOnly = true;
            grd_log.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            // 
            // frmInvoices
            // 
            BackColor = Color.Gainsboro;
            ClientSize = new Size(1200, 650);
            Controls.Add(grd_invoice);
            Controls.Add(grd_log);
            Controls.Add(pnl_buttons);
            Controls.Add(pnl_filter);
            Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            Name = "frmInvoices";
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;
            Load += (s, e) => LoadInvoices();
            FormClosed += (s, e) => Application.Exit();
            ((System.ComponentModel.ISupportInitialize)grd_invoice).EndInit();
            ((System.ComponentModel.ISupportInitialize)grd_log).EndInit();
            ResumeLayout(false);
        }
    }
}
