namespace LanteRex.Wizardseiten
{
    partial class PageStart
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
          this.lblStatus = new System.Windows.Forms.Label();
          this.lblCon = new System.Windows.Forms.Label();
          this.lstCon = new System.Windows.Forms.ListBox();
          this.SuspendLayout();
          // 
          // lblStatus
          // 
          this.lblStatus.Location = new System.Drawing.Point(20, 260);
          this.lblStatus.Name = "lblStatus";
          this.lblStatus.Size = new System.Drawing.Size(390, 40);
          // 
          // lblCon
          // 
          this.lblCon.AutoSize = true;
          this.lblCon.Location = new System.Drawing.Point(20, 20);
          this.lblCon.Name = "lblCon";
          this.lblCon.Text = "Angemeldete Benutzer:";
          this.lblCon.Visible = false;
          // 
          // lstCon
          // 
          this.lstCon.Location = new System.Drawing.Point(20, 40);
          this.lstCon.Name = "lstCon";
          this.lstCon.Size = new System.Drawing.Size(390, 200);
          this.lstCon.Visible = false;
          // 
          // PageStart
          // 
          this.BackColor = System.Drawing.Color.White;
          this.Controls.Add(this.lblStatus);
          this.Controls.Add(this.lblCon);
          this.Controls.Add(this.lstCon);
          this.Name = "PageStart";
          this.Size = new System.Drawing.Size(432, 377);
          this.picWeiter = NewPicture("picWeiter");
          this.picWeiterPSK = NewPicture("picWeiterPSK");
          this.picWeiterTacholog2 = NewPicture("picWeiterTacholog2");
          this.picWeiterZaarcNext = NewPicture("picWeiterZaarcNext");
          this.picWeiterKiArcDesk = NewPicture("picWeiterKiArcDesk");
          this.picWeiterAZK2 = NewPicture("picWeiterAZK2");
          this.ResumeLayout(false);

        }

        #endregion

      public System.Windows.Forms.Label lblStatus;
      public System.Windows.Forms.Label lblCon;
      public System.Windows.Forms.ListBox lstCon;
      public System.Windows.Forms.PictureBox picWeiter;
      public System.Windows.Forms.PictureBox picWeiterPSK;
      public System.Windows.Forms.PictureBox picWeiterTacholog2;
      public System.Windows.Forms.PictureBox picWeiterZaarcNext;
      public System.Windows.Forms.PictureBox picWeiterKiArcDesk;
      public System.Windows.Forms.PictureBox picWeiterAZK2;
    }
}
