/*
 * Fills a ZeProfileDto from an IConfigProfile. It copies the name, shift-split time, minimum pause
 * and the weekly and per-weekday Naz values, then converts each source rule through the rule
 * CopyFrom, which recurses into sub-rules.
 */
using CYBERO.Zeiterfassung.Interface.Models;
using CYBERO.Zeiterfassung.Models;

namespace CYBERO.Zeiterfassung.Interface.Extensions
{
    public static class ZeProfileDtoExtensions
    {
        public static void CopyFrom(this ZeProfileDto profile, IConfigProfile? aSource)
        {
            // A null source leaves the profile untouched.
            if (aSource == null)
                return;

            profile.Bezeichnung = aSource.Bezeichnung;
            profile.SchichtTrennZeit = aSource.SchichtTrennZeit;
            profile.MinPause = aSource.MinPause;
            profile.NazWoche = aSource.NazWoche;

            profile.NazMo = aSource.NazMo;
            profile.NazDi = aSource.NazDi;
            profile.NazMi = aSource.NazMi;
            profile.NazDo = aSource.NazDo;
            profile.NazFr = aSource.NazFr;
            profile.NazSa = aSource.NazSa;
            profile.NazSo = aSource.NazSo;

            // Rules are appended, so copying twice into the same DTO duplicates them.
            foreach(var m in aSource.Regeln)
            {
                var d = new ZeProfileRuleDto();
                d.CopyFrom(m);
                profile.Regeln.Add(d);
            }
        }
    }
}
