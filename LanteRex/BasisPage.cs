using System.Windows.Forms;
using CYBERO.AutoUpdate;

namespace LanteRex
{
    /// <summary>
    /// Basisklasse der Wizardseiten
    /// </summary>
    public partial class BasisPage : UserControl
    {
      public UpdateManager update = null;
      public bool Inited = false;
      public BasisPage()
      {
        InitializeComponent();
      }
      /// <summary>
      /// Wird bei jedem Anzeigen der Seite aufgerufen
      /// </summary>
      public void Init()
      {
        // Runs on every display of the page. Inited becomes true on the first DoInit that returns
        // true and is never reset here.
        if (DoInit())
          Inited = true;
      }
      protected virtual bool DoInit()
      {
        return true;
      }
    }
}
