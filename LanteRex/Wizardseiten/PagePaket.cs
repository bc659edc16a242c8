/*
 * Scans the package directory of the shared update object once and lists the version of each
 * package it finds. Whatever the result, it reports whether any updates exist through OnScanned.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CYBERO.Delegates;
using LanteRex.Basisklassen;

namespace LanteRex.Wizardseiten
{
    public partial class PagePaket : BasisTitlePage
    {
      public NotifyBoolDelegate OnScanned;
      public string SW = "";
      public string str_search="Suche nach Paketen ...";
      public string str_nopakets="Keine Updates verfügbar";
      public string str_err_paket_path="Ungültiger Paketpfad";
      public bool UpdatesAvailable=false;
      public PagePaket()
      {
        InitializeComponent();
      }
      protected override bool DoInit()
      {
        // The Inited guard makes the scan run only on the first initialisation. Later calls leave
        // the list and UpdatesAvailable as they are.
        if (!Inited)
        {
          lstPaket.Items.Clear();
          lstPaket.Items.Add(str_search);
          this.Update();
          // A missing directory shows an error box and the "no updates" row. It does not change
          // UpdatesAvailable.
          if (Directory.Exists(update.PaketPath))
          {
            UpdatesAvailable = update.FindUpdates();
            if (UpdatesAvailable)
            {
              lstPaket.Items.Clear();
              for (int i = 0; i < update.Count; i++)
              {
                lstPaket.Items.Add(update[i].Version);
              }
            }
            else
            {
              lstPaket.Items.Clear();
              lstPaket.Items.Add(str_nopakets);
            }
          }
          else
          {
            lstPaket.Items.Clear();
            lstPaket.Items.Add(str_nopakets);
            MessageBox.Show(str_err_paket_path, "Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
          // OnScanned fires after both branches, including when the path is invalid.
          if (OnScanned != null)
          {
            OnScanned(UpdatesAvailable);
          }
        }
        return true;
      }
    }
}
