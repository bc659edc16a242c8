using System.Drawing;
using System.Windows.Forms;

namespace LanteRex.Basisklassen
{
    /// <summary>
    /// Wizardseite mit Titelbereich (Titel und Untertitel) und Inhaltsbereich
    /// </summary>
    public class BasisTitlePage : BasisPage
    {
        protected Panel pnlTop;
        protected Panel pnlContent;
        private Label lblTitle;
        private Label lblSubTitle;

        public BasisTitlePage()
        {
            InitializeComponent();
        }

        public void setTitle(string aTitle, string aSubTitle)
        {
            lblTitle.Text = aTitle;
            lblSubTitle.Text = aSubTitle;
        }

        private void InitializeComponent()
        {
            this.pnlTop = new Panel();
            this.pnlContent = new Panel();
            this.lblTitle = new Label();
            this.lblSubTitle = new Label();
            this.pnlTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = Color.White;
            this.pnlTop.Controls.Add(this.lblSubTitle);
            this.pnlTop.Controls.Add(this.lblTitle);
            this.pnlTop.Dock = DockStyle.Top;
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new Size(432, 51);
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font(this.Font, FontStyle.Bold);
            this.lblTitle.Location = new Point(10, 8);
            this.lblTitle.Name = "lblTitle";
            // 
            // lblSubTitle
            // 
            this.lblSubTitle.AutoSize = true;
            this.lblSubTitle.Location = new Point(20, 28);
            this.lblSubTitle.Name = "lblSubTitle";
            // 
            // pnlContent
            // 
            this.pnlContent.Dock = DockStyle.Fill;
            this.pnlContent.Name = "pnlContent";
            // 
            // BasisTitlePage
            // 
            this.Controls.Add(this.pnlContent);
            this.Controls.Add(this.pnlTop);
            this.Name = "BasisTitlePage";
            this.Size = new Size(432, 377);
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
