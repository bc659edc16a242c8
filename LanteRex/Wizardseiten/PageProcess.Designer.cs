namespace LanteRex.Wizardseiten
{
    partial class PageProcess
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
          this.btnStart = new System.Windows.Forms.Button();
          this.lblTotalProgress = new System.Windows.Forms.Label();
          this.lblProgress = new System.Windows.Forms.Label();
          this.lblAktivity = new System.Windows.Forms.Label();
          this.pgbTotal = new System.Windows.Forms.ProgressBar();
          this.pgbPaket = new System.Windows.Forms.ProgressBar();
          this.lstAktivity = new System.Windows.Forms.ListBox();
          this.pnlContent.SuspendLayout();
          this.SuspendLayout();
          // 
          // btnStart
          // 
          this.btnStart.Location = new System.Drawing.Point(20, 10);
          this.btnStart.Name = "btnStart";
          this.btnStart.Size = new System.Drawing.Size(100, 23);
          this.btnStart.Text = "Start";
          this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
          // 
          // lblTotalProgress
          // 
          this.lblTotalProgress.AutoSize = true;
          this.lblTotalProgress.Location = new System.Drawing.Point(20, 45);
          this.lblTotalProgress.Name = "lblTotalProgress";
          this.lblTotalProgress.Text = "Gesamt";
          // 
          // pgbTotal
          // 
          this.pgbTotal.Location = new System.Drawing.Point(90, 42);
          this.pgbTotal.Name = "pgbTotal";
          this.pgbTotal.Size = new System.Drawing.Size(320, 18);
          // 
          // lblProgress
          // 
          this.lblProgress.AutoSize = true;
          this.lblProgress.Location = new System.Drawing.Point(20, 70);
          this.lblProgress.Name = "lblProgress";
          this.lblProgress.Text = "Paket";
          // 
          // pgbPaket
          // 
          this.pgbPaket.Location = new System.Drawing.Point(90, 67);
          this.pgbPaket.Name = "pgbPaket";
          this.pgbPaket.Size = new System.Drawing.Size(320, 18);
          // 
          // lblAktivity
          // 
          this.lblAktivity.AutoSize = true;
          this.lblAktivity.Location = new System.Drawing.Point(20, 95);
          this.lblAktivity.Name = "lblAktivity";
          this.lblAktivity.Text = "Aktion";
          // 
          // lstAktivity
          // 
          this.lstAktivity.Location = new System.Drawing.Point(20, 112);
          this.lstAktivity.Name = "lstAktivity";
          this.lstAktivity.Size = new System.Drawing.Size(390, 160);
          // 
          // pnlContent
          // 
          this.pnlContent.Controls.Add(this.btnStart);
          this.pnlContent.Controls.Add(this.lblTotalProgress);
          this.pnlContent.Controls.Add(this.pgbTotal);
          this.pnlContent.Controls.Add(this.lblProgress);
          this.pnlContent.Controls.Add(this.pgbPaket);
          this.pnlContent.Controls.Add(this.lblAktivity);
          this.pnlContent.Controls.Add(this.lstAktivity);
          // 
          // PageProcess
          // 
          this.Name = "PageProcess";
          this.pnlContent.ResumeLayout(false);
          this.pnlContent.PerformLayout();
          this.ResumeLayout(false);

        }

        #endregion

      public System.Windows.Forms.Button btnStart;
      public System.Windows.Forms.Label lblTotalProgress;
      public System.Windows.Forms.Label lblProgress;
      public System.Windows.Forms.Label lblAktivity;
      private System.Windows.Forms.ProgressBar pgbTotal;
      private System.Windows.Forms.ProgressBar pgbPaket;
      private System.Windows.Forms.ListBox lstAktivity;
    }
}
