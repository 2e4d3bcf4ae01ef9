/*
 * Lists companies and fiscal years from the master database. On OK it looks up the chosen database
 * name again and copies its settings into cls_config before opening frmInvoices, which reads them.
 * A connection failure in either step is shown as a message.
 */
using ralnoRel.Models_Master;
using ralnoRel.Repository;
using System;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ralnoRel
{
    /// <summary>
    /// The company choice. The list is read on Load, so an instance that is only measured (as
    /// Frmbackground does) never reaches the database.
    /// </summary>
    public class frmLogin : Form
    {
        private Label lbl_company;
        private ComboBox cmb_company;
        private Button btn_ok;
        private Button btn_exit;

        public frmLogin()
        {
            InitializeComponent();
        }

        private void frmLogin_Load(object sender, EventArgs e)
        {
            cls_config.SqlConnection = ConfigurationManager.ConnectionStrings["NorrevanMaster"].ConnectionString;
            try
            {
                cls_Repository rep = new cls_Repository(new NorrevanMasterContext());
                cmb_company.DisplayMember = "Text";
                cmb_company.ValueMember = "Dbname";
                // ToList runs the query first, so the label text is built in memory; ValueMember
                // makes SelectedValue the database name.
                cmb_company.DataSource = rep.getDbmap().ToList()
                    .Select(a => new { Text = a.CompanyName + " - سال مالی " + a.FiscalYearDesc, a.Dbname }).ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show("اتصال به پایگاه داده برقرار نشد" + Environment.NewLine + ex.Message);
            }
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // Null when the list is empty, for example after Load failed to reach the database.
            if (cmb_company.SelectedValue == null)
            {
                MessageBox.Show("لطفا یک شرکت را انتخاب کنید");
                return;
            }
            try
            {
                // If findDbmap gives null, the next line throws and the connection message is
                // shown.
                Dbmap map = new cls_Repository(new NorrevanMasterContext()).findDbmap(cmb_company.SelectedValue.ToString());
                cls_config.current_DbName = map.Dbname;
                cls_config.current_SelectedCompany = map.CompanyName + " - سال مالی " + map.FiscalYearDesc;
                cls_config.MemoryId = map.MemoryId;
                cls_config.ApiUrl = map.DefaultApiUrl;
                cls_config.SandBoxApiUrl = map.SandBoxApiUrl;
                cls_config.MoadianApiUrl = map.MoadianApiUrl;
                cls_config.PrivateKeyPath = map.PrivateKeyFileName;
                cls_config.CertificatePath = map.CertificatePathFileName;
            }
            catch (Exception ex)
            {
                MessageBox.Show("اتصال به پایگاه داده برقرار نشد" + Environment.NewLine + ex.Message);
                return;
            }
            // Opened only after every setting is copied, since the new form's constructor reads
            // current_SelectedCompany.
            new frmInvoices().Show(Owner);
            Close();
        }

        private void btn_exit_Click(object sender, EventArgs e)
        {
            // Needed because ControlBox is off, so the form has no close box.
            Application.Exit();
        }

        private void InitializeComponent()
        {
            lbl_company = new Label();
            cmb_company = new ComboBox();
            btn_ok = new Button();
            btn_exit = new Button();
            SuspendLayout();
            // 
            // lbl_company
            // 
            lbl_company.Location = new Point(20, 30);
            lbl_company.Name = "lbl_company";
            lbl_company.Size = new Size(340, 23);
            lbl_company.Text = "شرکت و سال مالی را انتخاب کنید:";
            // 
            // cmb_company
            // 
            cmb_company.DropDownStyle = ComboBoxStyle.DropDownList;
            cmb_company.Location = new Point(20, 60);
            cmb_company.Name = "cmb_company";
            cmb_company.Size = new Size(340, 24);
            cmb_company.TabIndex = 0;
            // 
            // btn_ok
            // 
            btn_ok.Location = new Point(200, 120);
            btn_ok.Name = "btn_ok";
            btn_ok.Size = new Size(160, 32);
            btn_ok.TabIndex = 1;
            btn_ok.Text = "ورود";
            btn_ok.Click += new EventHandler(btn_ok_Click);
            // 
            // btn_exit
            // 
            btn_exit.Location = new Point(20, 120);
            btn_exit.Name = "btn_exit";
            btn_exit.Size = new Size(160, 32);
            btn_exit.TabIndex = 2;
            btn_exit.Text = "خروج";
            btn_exit.Click += new EventHandler(btn_exit_Click);
            // 
            // frmLogin
            // 
            AcceptButton = btn_ok;
            BackColor = Color.Gainsboro;
            ClientSize = new Size(380, 180);
            ControlBox = false;
            Controls.Add(lbl_company);
            Controls.Add(cmb_company);
            Controls.Add(btn_ok);
            Controls.Add(btn_exit);
            Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "frmLogin";
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "انتخاب شرکت";
            Load += new EventHandler(frmLogin_Load);
            ResumeLayout(false);
        }
    }
}
