using System;
using System.Collections.Generic;
using System.Linq;
using CYBERO.Zeiterfassung.Service.Entities;

namespace CYBERO.Zeiterfassung.Service.Extensions
{
    public static class ZeSchichtExtensions
    {
        /// <summary>
        /// Übernimmt die Daten der übergebenen Schicht samt Untereinträgen in die (getrackte) Schicht.
        /// Untereinträge mit Id > 0 werden aktualisiert, alle anderen sind neu und werden hinzugefügt.
        /// </summary>
        public static void FromSource(this ZeSchicht aSchicht, ZeSchicht aSource)
        {
            // FahrerId is taken from the source only while it is 0, so an existing shift never
            // moves to another driver.
            if (aSchicht.FahrerId == 0)
            {
                aSchicht.FahrerId = aSource.FahrerId;
            }
            aSchicht.ErsatzzeitId = aSource.ErsatzzeitId;
            aSchicht.Von = aSource.Von;
            aSchicht.Bis = aSource.Bis;
            aSchicht.Dauer = aSource.Dauer;
            aSchicht.Orte = aSource.Orte;
            aSchicht.Notizen = aSource.Notizen;
            aSchicht.Unterschrift = aSource.Unterschrift;
            aSchicht.FlFixiert = aSource.FlFixiert;
            aSchicht.Naechtigung = aSource.Naechtigung;
            aSchicht.Source = aSource.Source;
            aSchicht.Deleted = aSource.Deleted;
            aSchicht.EditUserId = aSource.EditUserId;
            aSchicht.EditFahrerId = aSource.EditFahrerId;

            // Children are updated by Id. Children present here but absent from the source stay
            // unchanged, so removal works only through Deleted copied by CopyEdit.
            Merge(aSchicht.Zeiten, aSource.Zeiten, e => e.Id, (d, s) =>
            {
                d.Typ = s.Typ;
                d.Von = s.Von;
                d.Bis = s.Bis;
                d.Dauer = s.Dauer;
                CopyEdit(d, s);
            });
            Merge(aSchicht.Zeitgruppen, aSource.Zeitgruppen, e => e.Id, (d, s) =>
            {
                d.ZgrpId = s.ZgrpId;
                d.Von = s.Von;
                d.Bis = s.Bis;
                d.Dauer = s.Dauer;
                d.Notizen = s.Notizen;
                CopyEdit(d, s);
            });
            Merge(aSchicht.Zulagen, aSource.Zulagen, e => e.Id, (d, s) =>
            {
                d.ZulageId = s.ZulageId;
                d.Betrag = s.Betrag;
                d.Notizen = s.Notizen;
                d.Beleg = s.Beleg;
                CopyEdit(d, s);
            });
            Merge(aSchicht.Laender, aSource.Laender, e => e.Id, (d, s) =>
            {
                d.IsoCode = s.IsoCode;
                d.Von = s.Von;
                d.Bis = s.Bis;
                d.Dauer = s.Dauer;
                d.BetragTag = s.BetragTag;
                d.BetragNacht = s.BetragNacht;
                d.FlLeistung = s.FlLeistung;
                d.Notizen = s.Notizen;
                CopyEdit(d, s);
            });
            Merge(aSchicht.Fahrzeuge, aSource.Fahrzeuge, e => e.Id, (d, s) =>
            {
                d.FahrzeugID = s.FahrzeugID;
                d.Von = s.Von;
                d.Bis = s.Bis;
                d.KmStart = s.KmStart;
                d.KmEnde = s.KmEnde;
                d.Kennzeichen = s.Kennzeichen;
                d.Notizen = s.Notizen;
                CopyEdit(d, s);
            });
        }

        /// <summary>
        /// Source items with Id &gt; 0 update the destination entry with the same Id. If no such
        /// entry exists, for example because it was filtered out as deleted, the item is skipped.
        /// Items with Id &lt;= 0 are added as the source instance itself. Lookup is linear per
        /// item.
        /// </summary>
        private static void Merge<T>(ICollection<T> aDest, ICollection<T> aSource, Func<T, int> aId, Action<T, T> aCopy) where T : class
        {
            foreach (T src in aSource)
            {
                if (aId(src) > 0)
                {
                    T? dest = aDest.FirstOrDefault(e => aId(e) == aId(src));
                    if (dest != null)
                    {
                        aCopy(dest, src);
                    }
                }
                else
                {
                    aDest.Add(src);
                }
            }
        }

        /// <summary>
        /// Copies soft-delete and editor fields; this is how a child deletion from the source
        /// reaches the stored row.
        /// </summary>
        private static void CopyEdit(IEditableEntity aDest, IEditableEntity aSource)
        {
            aDest.Deleted = aSource.Deleted;
            aDest.EditUserId = aSource.EditUserId;
            aDest.EditFahrerId = aSource.EditFahrerId;
        }
    }
}
