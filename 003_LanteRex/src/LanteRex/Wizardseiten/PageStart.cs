using System.Drawing;
using System.Windows.Forms;

namespace LanteRex.Wizardseiten
{
    /// <summary>
    /// Startseite: Sperre, angemeldete Benutzer und das Weiter-Bild der Software
    /// </summary>
    public class PageStart : BasisPage
    {
        public string SW = "";
        public Label lblStatus;
        public Label lblCon;
        public ListBox lstCon;
        public PictureBox picWeiter;
        public PictureBox picWeiterPSK;
        public PictureBox picWeiterTacholog2;
        public PictureBox picWeiterZaarcNext;
        public PictureBox picWeiterKiArcDesk;
        public PictureBox picWeiterAZK2;

        public PageStart()
        {
            InitializeComponent();
        }

        private PictureBox NewPicture(string aName)
        {
            PictureBox pic = new PictureBox();
            pic.Name = aName;
            pic.Location = new Point(0, 0);
            pic.Size = new Size(432, 250);
            pic.Visible = false;
            this.Controls.Add(pic);
            return pic;
        }

        private void InitializeComponent()
        {
            this.lblStatus = new Label();
            this.lblCon = new Label();
            this.lstCon = new ListBox();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new Point(20, 260);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(390, 40);
            // 
            // lblCon
            // 
            this.lblCon.AutoSize = true;
            this.lblCon.Location = new Point(20, 20);
            this.lblCon.Name = "lblCon";
            this.lblCon.Text = "Angemeldete Benutzer:";
            this.lblCon.Visible = false;
            // 
            // lstCon
            // 
            this.lstCon.Location = new Point(20, 40);
            this.lstCon.Name = "lstCon";
            this.lstCon.Size = new Size(390, 200);
            this.lstCon.Visible = false;
            // 
            // PageStart
            // 
            this.BackColor = Color.White;
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblCon);
            this.Controls.Add(this.lstCon);
            this.Name = "PageStart";
            this.Size = new Size(432, 377);
            this.picWeiter = NewPicture("picWeiter");
            this.picWeiterPSK = NewPicture("picWeiterPSK");
            this.picWeiterTacholog2 = NewPicture("picWeiterTacholog2");
            this.picWeiterZaarcNext = NewPicture("picWeiterZaarcNext");
            this.picWeiterKiArcDesk = NewPicture("picWeiterKiArcDesk");
            this.picWeiterAZK2 = NewPicture("picWeiterAZK2");
            this.ResumeLayout(false);
        }
    }
}
