// Die Tests starten die Dienste auf festen Ports dieses Rechners: nacheinander ausführen
[assembly: CollectionBehavior(DisableTestParallelization = true)]
