// LanteRex-Tests teilen sich die appSettings und das Fenster: nacheinander ausführen
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
