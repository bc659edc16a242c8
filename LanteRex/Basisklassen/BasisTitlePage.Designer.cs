namespace LanteRex.Basisklassen
{
    partial class BasisTitlePage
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
          this.pnlTop = new System.Windows.Forms.Panel();
          this.pnlContent = new System.Windows.Forms.Panel();
          this.lblTitle = new System.Windows.Forms.Label();
          this.lblSubTitle = new System.Windows.Forms.Label();
          this.pnlTop.SuspendLayout();
          this.SuspendLayout();
          // 
          // pnlTop
          // 
          this.pnlTop.BackColor = System.Drawing.Color.White;
          this.pnlTop.Controls.Add(this.lblSubTitle);
          this.pnlTop.Controls.Add(this.lblTitle);
          this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
          this.pnlTop.Name = "pnlTop";
          this.pnlTop.Size = new System.Drawing.Size(432, 51);
          // 
          // lblTitle
          // 
          this.lblTitle.AutoSize = true;
          this.lblTitle.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
          this.lblTitle.Location = new System.Drawing.Point(10, 8);
          this.lblTitle.Name = "lblTitle";
          // 
          // lblSubTitle
          // 
          this.lblSubTitle.AutoSize = true;
          this.lblSubTitle.Location = new System.Drawing.Point(20, 28);
          this.lblSubTitle.Name = "lblSubTitle";
          // 
          // pnlContent
          // 
          this.pnlContent.Dock = System.Windows.Forms.DockStyle.Fill;
          this.pnlContent.Name = "pnlContent";
          // 
          // BasisTitlePage
          // 
          this.Controls.Add(this.pnlContent);
          this.Controls.Add(this.pnlTop);
          this.Name = "BasisTitlePage";
          this.Size = new System.Drawing.Size(432, 377);
          this.pnlTop.ResumeLayout(false);
          this.pnlTop.PerformLayout();
          this.ResumeLayout(false);
          this.PerformLayout();

        }

        #endregion

      protected System.Windows.Forms.Panel pnlTop;
      protected System.Windows.Forms.Panel pnlContent;
      private System.Windows.Forms.Label lblTitle;
      private System.Windows.Forms.Label lblSubTitle;
    }
}
