using System.Linq;
using CYBERO.Zeiterfassung.Models;
using CYBERO.Zeiterfassung.Common;

namespace CYBERO.Zeiterfassung
{
    public partial class ZeitRechner
    {
        /// <summary>
        /// Nightwork and Tagesgeld calculation
        /// </summary>
        /// <param name="aSchicht"></param>
        private void UpdateDiaeten(ISchicht aSchicht)
        {
            // With TgCalcMode None an existing Tagesgeld is left untouched; Nachtgeld is always
            // evaluated.
            if (_profile.TgCalcMode != TgCalcMode.None)
            {
                CalcTagesgeld(aSchicht);
            }
            CalcNachtgeld(aSchicht);
        }

        private void CalcTagesgeld(ISchicht aSchicht)
        {
            // Unter der Schwelle 1 gibt es noch kein Tagesgeld
            if (aSchicht.Dauer < _profile.TgSchwelle1)
            {
                aSchicht.DeleteZulage(ZulagenTyp.Tagesgeld);
                return;
            }

            IProfileDiaeten? diaeten = null;
            // The rate follows the last entry of Laender as enumerated, falling back to the
            // profile default.
            var lLand = aSchicht.Laender.LastOrDefault();
            if (lLand != null)
            {
                diaeten = GetDiaetenSatz(lLand.IsoCode);
            }

            // No rate for the country and no default: no Tagesgeld.
            if (diaeten == null)
            {
                aSchicht.DeleteZulage(ZulagenTyp.Tagesgeld);
                return;
            }

            // ab der Schwelle 2 (falls gesetzt) gilt der zweite Tagessatz
            decimal satz = (_profile.TgSchwelle2 != null && aSchicht.Dauer >= _profile.TgSchwelle2) ? diaeten.Tagesgeld2 : diaeten.Tagesgeld;

            // Modes other than Pauschal and Aliquot12 leave the allowance unchanged.
            if (_profile.TgCalcMode == TgCalcMode.Pauschal)
            {
                aSchicht.SetZulage(ZulagenTyp.Tagesgeld, satz);
            }
            else if (_profile.TgCalcMode == TgCalcMode.Aliquot12)
            {
                // aliquot erst ab der aliquoten Schwelle: je angefangene Stunde ein Zwölftel, höchstens zwölf Zwölftel
                if (aSchicht.Dauer < _profile.TgSchwelleA)
                {
                    aSchicht.DeleteZulage(ZulagenTyp.Tagesgeld);
                    return;
                }
                // One twelfth per started hour, at most twelve. Example: 430 minutes gives (430 +
                // 59) / 60 = 8, so a rate of 30 becomes 20.00. Math.Round on decimal rounds
                // midpoints to even by default.
                int zwoelftel = Math.Min(12, (aSchicht.Dauer.GetValueOrDefault() + 59) / 60);
                aSchicht.SetZulage(ZulagenTyp.Tagesgeld, Math.Round(satz * zwoelftel / 12, 2));
            }
        }

        /// <summary>
        /// Calculation of the night allowance
        /// </summary>
        /// <param name="aSchicht"></param>
        private void CalcNachtgeld(ISchicht aSchicht)
        {
            // Naechtigung values other than 0 and 1 leave Nachtgeld as it is.
            if (aSchicht.Naechtigung == 1)
            {
                IProfileDiaeten? diaeten = null;
                var lLand = aSchicht.Laender.LastOrDefault();
                if (lLand != null)
                {
                    diaeten = GetDiaetenSatz(lLand.IsoCode);
                }

                if (diaeten != null)
                {
                    aSchicht.SetZulage(ZulagenTyp.Nachtgeld, diaeten.Nachtgeld);
                }
                else
                {
                    aSchicht.DeleteZulage(ZulagenTyp.Nachtgeld);
                }
            }
            else if (aSchicht.Naechtigung == 0)
            {
                aSchicht.DeleteZulage(ZulagenTyp.Nachtgeld);
            }
        }

        /// <summary>
        /// Get the allowance for the country from the profile. 
        /// If no entry could be found, the defaults are used.
        /// </summary>
        /// <param name="aIsoCode"></param>
        /// <returns></returns>
        private IProfileDiaeten? GetDiaetenSatz(string aIsoCode)
        {
            IProfileDiaeten? ret = null;

            // An exact IsoCode match wins; otherwise the entry with a null IsoCode acts as the
            // default. Null if neither exists.
            ret = _profile?.Diaeten.Where(e => e.IsoCode == aIsoCode).FirstOrDefault();
            if (ret == null)
            {
                ret = _profile?.Diaeten.Where(e => e.IsoCode == null).FirstOrDefault();
            }

            return ret;
        }
    }


}
