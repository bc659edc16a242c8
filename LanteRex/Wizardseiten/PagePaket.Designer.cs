namespace LanteRex.Wizardseiten
{
    partial class PagePaket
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
          this.lblPaket = new System.Windows.Forms.Label();
          this.lstPaket = new System.Windows.Forms.ListBox();
          this.pnlTop.SuspendLayout();
          this.pnlContent.SuspendLayout();
          this.SuspendLayout();
          // 
          // pnlTop
          // 
          this.pnlTop.Size = new System.Drawing.Size(435, 51);
          // 
          // pnlContent
          // 
          this.pnlContent.Controls.Add(this.lstPaket);
          this.pnlContent.Controls.Add(this.lblPaket);
          this.pnlContent.Size = new System.Drawing.Size(435, 269);
          // 
          // lblPaket
          // 
          this.lblPaket.AutoSize = true;
          this.lblPaket.Location = new System.Drawing.Point(10, 22);
          this.lblPaket.Name = "lblPaket";
          this.lblPaket.Size = new System.Drawing.Size(79, 13);
          this.lblPaket.TabIndex = 0;
          this.lblPaket.Text = "Update Pakete";
          // 
          // lstPaket
          // 
          this.lstPaket.FormattingEnabled = true;
          this.lstPaket.Items.AddRange(new object[] {
            "Suche nach Paketen ..."});
          this.lstPaket.Location = new System.Drawing.Point(13, 38);
          this.lstPaket.Name = "lstPaket";
          this.lstPaket.Size = new System.Drawing.Size(396, 186);
          this.lstPaket.TabIndex = 1;
          // 
          // PagePaket
          // 
          this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.Name = "PagePaket";
          this.Size = new System.Drawing.Size(435, 320);
          this.pnlTop.ResumeLayout(false);
          this.pnlTop.PerformLayout();
          this.pnlContent.ResumeLayout(false);
          this.pnlContent.PerformLayout();
          this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox lstPaket;
        public System.Windows.Forms.Label lblPaket;
    }
}
