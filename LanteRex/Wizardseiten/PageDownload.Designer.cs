namespace LanteRex.Wizardseiten
{
    partial class PageDownload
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
          this.components = new System.ComponentModel.Container();
          System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PageDownload));
          this.lstDownload = new System.Windows.Forms.ListBox();
          this.lblDownload = new System.Windows.Forms.Label();
          this.imgList = new System.Windows.Forms.ImageList(this.components);
          this.pnlTop.SuspendLayout();
          this.pnlContent.SuspendLayout();
          this.SuspendLayout();
          // 
          // pnlContent
          // 
          this.pnlContent.Controls.Add(this.lblDownload);
          this.pnlContent.Controls.Add(this.lstDownload);
          // 
          // lstDownload
          // 
          this.lstDownload.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
          this.lstDownload.FormattingEnabled = true;
          this.lstDownload.Items.AddRange(new object[] {
            "Suche Updatepakete ..."});
          this.lstDownload.Location = new System.Drawing.Point(23, 51);
          this.lstDownload.Name = "lstDownload";
          this.lstDownload.Size = new System.Drawing.Size(396, 186);
          this.lstDownload.TabIndex = 2;
          this.lstDownload.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lstDownload_DrawItem);
          // 
          // lblDownload
          // 
          this.lblDownload.AutoSize = true;
          this.lblDownload.Location = new System.Drawing.Point(20, 35);
          this.lblDownload.Name = "lblDownload";
          this.lblDownload.Size = new System.Drawing.Size(79, 13);
          this.lblDownload.TabIndex = 3;
          this.lblDownload.Text = "Update Pakete";
          // 
          // imgList
          // 
          this.imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgList.ImageStream")));
          this.imgList.TransparentColor = System.Drawing.Color.Transparent;
          this.imgList.Images.SetKeyName(0, "ok2.bmp");
          this.imgList.Images.SetKeyName(1, "abbruch3.bmp");
          // 
          // PageDownload
          // 
          this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.Name = "PageDownload";
          this.pnlTop.ResumeLayout(false);
          this.pnlTop.PerformLayout();
          this.pnlContent.ResumeLayout(false);
          this.pnlContent.PerformLayout();
          this.ResumeLayout(false);

        }

        #endregion

      public  System.Windows.Forms.Label lblDownload;
      private System.Windows.Forms.ListBox lstDownload;
      private System.Windows.Forms.ImageList imgList;
    }
}
