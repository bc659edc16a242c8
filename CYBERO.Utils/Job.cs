using System.Collections.Concurrent;

namespace CYBERO.Utils
{
    //zum Starten des Prozesses ein OnGetJobDelegate übergeben. //Wird vom BackgroundWorker aufgerufen
    public delegate BasisJob OnGetJobDelegate();
    /// <summary>
    /// Takes one BasisJob, as the counterpart to OnGetJobDelegate, which supplies one.
    /// </summary>
    public delegate void OnAddJobDelegate(BasisJob aJob);

}
