/*
 * Acts as a borderless, black, 70%-opaque maximized backdrop. On load it shows the login form as a
 * window it owns, and on each activation it places its picture box beside where a centered login
 * form sits.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ralnoRel
{
    public class Frmbackground : Form
    {
        private System.ComponentModel.IContainer components;
        private PictureBox pictureBox1;

        public Frmbackground()
        {
            InitializeComponent();
        }

        private void Frmbackground_Load(object sender, EventArgs e)
        {
            frmLogin myCurrentForm = new frmLogin();
            myCurrentForm.Show(this);
        }

        private void Frmbackground_Activated(object sender, EventArgs e)
        {
            using frmLogin myCurrentForm = new frmLogin();

            // A login form is created only to read its size and is disposed at once. On a
            // 1920x1080 screen with a 400x300 form, the image lands at top 330 and left 1220, to
            // the right of the centered form.
            pictureBox1.Top = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 2 - myCurrentForm.Height / 2 - 60;
            pictureBox1.Left = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / 2 + myCurrentForm.Width / 2 + 60;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Frmbackground));
            pictureBox1 = new PictureBox();
            ((ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // pictureBox1
            // 
            pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pictureBox1.BackColor = Color.Transparent;
            pictureBox1.BackgroundImageLayout = ImageLayout.Stretch;
            pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            pictureBox1.Location = new Point(826, 199);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(98, 95);
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox1.TabIndex = 1;
            pictureBox1.TabStop = false;
            // 
            // Frmbackground
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Black;
            ClientSize = new Size(1269, 657);
            ControlBox = false;
            Controls.Add(pictureBox1);
            FormBorderStyle = FormBorderStyle.None;
            Name = "Frmbackground";
            Opacity = 0.7D;
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;
            Activated += new EventHandler(Frmbackground_Activated);
            Load += new EventHandler(Frmbackground_Load);
            ((ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
        }
    }
}
