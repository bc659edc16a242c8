/*
 * Start page whose designer code builds a status label, a user list and six hidden picture boxes
 * through NewPicture.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LanteRex.Wizardseiten
{
    /// <summary>
    /// Startseite: Sperre, angemeldete Benutzer und das Weiter-Bild der Software
    /// </summary>
    public partial class PageStart : BasisPage
    {
      public string SW = "";
      public PageStart()
      {
        InitializeComponent();
      }
      /// <summary>
      /// Each box starts hidden at the top left, 432 by 250, already added to the page.
      /// </summary>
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
    }
}
