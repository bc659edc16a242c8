namespace LanteRex.Basisklassen
{
    /// <summary>
    /// Wizardseite mit Titelbereich (Titel und Untertitel) und Inhaltsbereich
    /// </summary>
    public partial class BasisTitlePage : BasisPage
    {
      public BasisTitlePage()
      {
        InitializeComponent();
      }
      /// <summary>
      /// Both labels are AutoSize, so long texts widen them rather than being cut off.
      /// </summary>
      public void setTitle(string aTitle, string aSubTitle)
      {
        lblTitle.Text = aTitle;
        lblSubTitle.Text = aSubTitle;
      }
    }
}
