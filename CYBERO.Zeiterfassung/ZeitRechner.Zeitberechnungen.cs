/*
 * Splits an ended shift's net working time into normal time and general overtime, then applies the
 * profile's rules. Each rule writes or deletes a further Zeitgruppe by intersecting a time window
 * with the shift's working times. The split must come first, because a rule can take its span from
 * a group written earlier, such as the overtime group. Rules run in profile order, with children
 * handled depth-first. All of them share one list of working times and one set of destinations
 * already written in this pass.
 */
using System;
using System.Collections.Generic;
using CYBERO.Zeiterfassung.Extensions;
using CYBERO.Zeiterfassung.Models;
using CYBERO.Zeiterfassung.Common;

namespace CYBERO.Zeiterfassung
{
    public partial class ZeitRechner
    {
        /// <summary>
        /// Time (scheduled last) Working Time Calculation
        /// </summary>
        /// <param name="aSchicht"></param>
        private void UpdateZeitgruppen(ISchicht aSchicht)
        {
            // Normal minutes depend only on the weekday of the shift start. For example, a Monday
            // with 480 normal minutes and 540 net minutes gives mehrzeit 60.
            var normalarbeitszeit = _profile.GetNormalarbeitszeit(aSchicht.Von);
            DateTime? von = aSchicht.Bis;
            int? mehrzeit = (aSchicht.GetNettoDauer() - normalarbeitszeit);
            if(mehrzeit != null && mehrzeit > 0)
            {
                // With overtime, normal time ends at the instant where the normal minutes are
                // reached, falling back to the shift end. Overtime then runs from there to the
                // shift end.
                von = aSchicht.GetZeitpunkt(normalarbeitszeit) ?? aSchicht.Bis;
            }

            // The normal group is given the profile's daily minutes as its value, not the net
            // duration.
            aSchicht.SetZeitgruppe((int)Zeitgruppen.Normalarbeitszeit, aSchicht.Von, von, normalarbeitszeit);

            if (mehrzeit != null && mehrzeit > 0)
            {
                // Mehrzeit vorhanden, Normalarbeitszeit abgeschlossen
                aSchicht.SetZeitgruppe((int)Zeitgruppen.UebstAllgemein, von, aSchicht.Bis, mehrzeit.GetValueOrDefault());
            }
            else {
                // Without overtime, the group is kept with no span and the difference as minutes,
                // which is zero or negative. For example, 450 net minutes against 480 gives -30,
                // and an unknown net duration gives 0.
                aSchicht.SetZeitgruppe((int)Zeitgruppen.UebstAllgemein, null, null, mehrzeit.GetValueOrDefault());
            }

            ProcessRules(aSchicht);
        }

        // ##########################################################################
        // Methods
        // ##########################################################################

        private void ProcessRules(ISchicht aSchicht)
        {
            // Working times are fetched once and shared by every rule and child rule.
            var arbzeiten = aSchicht.GetArbeitszeiten();
            // Zielgruppen, die eine Regel dieser Berechnung geschrieben hat: eine spätere Regel ohne Minuten löscht sie nicht
            var geschrieben = new HashSet<int>();

            foreach (var rule in _profile.Regeln)
            {
                ProcessRule(aSchicht, arbzeiten, rule, geschrieben);
            }
        }
        private void ProcessRule(ISchicht aSchicht, List<Zeitraum> aArbeitszeiten, IProfileRule aRule, HashSet<int> aGeschrieben)
        {
            Zeitraum zeitraum = new Zeitraum();
            // A source group narrows the base period to that group's span. For example, a rule
            // keyed on overtime only counts minutes after normal time ended.
            if (aRule.ZeitgruppeSrcID != null)
            {
                ISchichtZgrp srcZeitgruppe = aSchicht.GetZeitgruppe((int)aRule.ZeitgruppeSrcID, false);
                bool zgrpNull = false;
                if (srcZeitgruppe == null)
                {
                    zgrpNull = true;
                }

                if (srcZeitgruppe != null)
                {
                    if (srcZeitgruppe.Von == null)
                    {
                        zgrpNull = true;
                    }
                }

                if (srcZeitgruppe != null)
                {
                    if (srcZeitgruppe.Bis == null)
                    {
                        zgrpNull = true;
                    }
                }

                if (zgrpNull == false)
                {
                    zeitraum.Von = (DateTime)(srcZeitgruppe.Von == null ? (aSchicht.Bis == null ? aSchicht.Von : aSchicht.Bis) : srcZeitgruppe.Von);
                    zeitraum.Bis = (DateTime)(srcZeitgruppe.Bis == null ? (aSchicht.Bis == null ? aSchicht.Von : aSchicht.Bis) : srcZeitgruppe.Bis);
                }
                else
                {
                    // A missing or open source group removes the destination, unless another rule
                    // already wrote it in this pass. The child rules are skipped.
                    if (!aGeschrieben.Contains(aRule.ZeitgruppeDestId))
                        aSchicht.DeleteZeitgruppe(aRule.ZeitgruppeDestId);
                    return;
                }
            }
            else
            {
                zeitraum.Von = aSchicht.Von;
                zeitraum.Bis = (DateTime)(aSchicht.Bis == null ? aSchicht.Von : aSchicht.Bis);
            }


            // The window loop keeps firstAdd, lastAdd and the running minute sum across all
            // windows of the rule.
            Zeitraum? ruleZeitraum = GetRuleZeitraum(zeitraum, aRule);
            int minutenSumme = 0;
            DateTime? firstAdd = null;
            DateTime? lastAdd = null;
            while (ruleZeitraum != null)
            {
                if (ruleZeitraum.Overlaps(zeitraum) != 0)
                {
                    // The window is clipped to the base period, and only its overlap with each
                    // working time is counted, so time between working times adds nothing.
                    Zeitraum trimZeitraum = new Zeitraum
                    {
                        Von = zeitraum.Von > ruleZeitraum.Von ? zeitraum.Von : ruleZeitraum.Von,
                        Bis = zeitraum.Bis < ruleZeitraum.Bis ? zeitraum.Bis : ruleZeitraum.Bis,
                    };

                    foreach (var arbz in aArbeitszeiten)
                    {
                        var mins = trimZeitraum.Overlaps(arbz);
                        if (mins > 0)
                        {
                            // firstAdd keeps the start of the first counted piece and lastAdd the
                            // end of the last one. The destination group therefore spans from the
                            // first to the last counted minute, even across breaks.
                            if (firstAdd == null)
                            {
                                firstAdd = trimZeitraum.Von > arbz.Von ? trimZeitraum.Von : arbz.Von;
                            }

                            lastAdd = trimZeitraum.Bis < arbz.Bis ? trimZeitraum.Bis : arbz.Bis;
                        }
                        minutenSumme += mins;
                    }
                }


                // Weekday rules repeat daily: the window moves forward one day at a time until it
                // starts after the base period, so an overnight shift can collect from two
                // consecutive windows. Any rule with FixTag set is evaluated once.
                if (aRule.FixTag == null)
                {
                    ruleZeitraum.Von = ruleZeitraum.Von.AddDays(1);
                    ruleZeitraum.Bis = ruleZeitraum.Bis.AddDays(1);
                    if (ruleZeitraum.Von > zeitraum.Bis)
                    {
                        ruleZeitraum = null;
                    }
                }
                else
                {
                    ruleZeitraum = null;
                }
            }

            // Writing the group also records its id, so a later rule with zero minutes cannot
            // remove it within this pass.
            if (minutenSumme > 0)
            {
                aSchicht.SetZeitgruppe(aRule.ZeitgruppeDestId, firstAdd, lastAdd, minutenSumme);
                aGeschrieben.Add(aRule.ZeitgruppeDestId);
            }
            else if (!aGeschrieben.Contains(aRule.ZeitgruppeDestId))
            {
                aSchicht.DeleteZeitgruppe(aRule.ZeitgruppeDestId);
            }

            // Children run only when this rule counted minutes; otherwise their destinations are
            // left as they were.
            if (minutenSumme > 0)
            {
                foreach (var childrule in aRule.Regeln)
                {
                    ProcessRule(aSchicht, aArbeitszeiten, childrule, aGeschrieben);
                }
            }
        }

        private Zeitraum? GetRuleZeitraum(IZeitraum aZeitraum, IProfileRule aRule)
        {
            Zeitraum? zeitraum = null;
            // The fixed date uses the year of the base period start. new DateTime throws for a
            // date that does not exist in that year, such as 29 February outside a leap year.
            // Without ZeitBis, the window lasts 24 hours from its start.
            if (aRule.FixTag != null && aRule.FixMonat != null)
            {
                zeitraum = new Zeitraum();
                zeitraum.Von = new DateTime(aZeitraum.Von.Year, (int)aRule.FixMonat, (int)aRule.FixTag);
                zeitraum.Von = zeitraum.Von.AddMinutes(aRule.ZeitVon.GetValueOrDefault());
                if (aRule.ZeitBis != null)
                {
                    zeitraum.Bis = zeitraum.Von.Date.AddMinutes((int)aRule.ZeitBis);
                }
                else {
                    zeitraum.Bis = zeitraum.Von.AddDays(1);
                }
            }
            else {
                zeitraum = new Zeitraum();
                // The window goes on the local date of the period start if that weekday passes the
                // mask, otherwise on the date of the period end. If neither passes, the rule has
                // no window and adds nothing.
                if (CheckWeekday(aZeitraum.Von, aRule))
                {
                    zeitraum.Von = aZeitraum.Von.ToLocalTime().Date;
                }
                else if (CheckWeekday(aZeitraum.Bis, aRule))
                {
                    zeitraum.Von = aZeitraum.Bis.ToLocalTime().Date;
                }
                else {
                    return null;
                }

                zeitraum.Von = zeitraum.Von.AddMinutes(aRule.ZeitVon.GetValueOrDefault());

                zeitraum.Bis = zeitraum.Von.Date;
                zeitraum.Bis = zeitraum.Bis.AddMinutes(aRule.ZeitBis.GetValueOrDefault());
                // A window ending before it starts wraps to the next day: Monday 22:00 to Monday
                // 06:00 becomes Monday 22:00 to Tuesday 06:00.
                if (zeitraum.Bis < zeitraum.Von)
                {
                    zeitraum.Bis = zeitraum.Bis.AddDays(1);
                }

                // This moves the window back a day when the earlier window still reaches into the
                // period. For a period starting Tuesday 02:00 with a 22:00 to 06:00 rule, the
                // window is first Tuesday 22:00 to Wednesday 06:00. Because Tuesday 06:00 is after
                // the start and passes the mask, it becomes Monday 22:00 to Tuesday 06:00 and
                // covers 02:00 to 06:00.
                if (zeitraum.Bis.AddDays(-1) > aZeitraum.Von)
                {
                    if (CheckWeekday(zeitraum.Bis.AddDays(-1), aRule))
                    {
                        zeitraum.Von = zeitraum.Von.AddDays(-1);
                        zeitraum.Bis = zeitraum.Bis.AddDays(-1);
                    }
                }

            }

            // Both branches build local wall-clock times; ToUniversalTime treats the fixed date's
            // unspecified kind as local. The window is returned in UTC.
            zeitraum.Von = zeitraum.Von.ToUniversalTime();
            zeitraum.Bis = zeitraum.Bis.ToUniversalTime();
            return zeitraum;
        }

        private bool CheckWeekday(DateTime aZeitpunkt, IProfileRule aRule)
        {
            // A null mask accepts every day. Otherwise one bit per weekday is tested, so 31 means
            // Monday to Friday and 96 means the weekend.
            if (aRule.Tag == null)
            {
                return true;
            }

            switch (aZeitpunkt.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return (aRule.Tag & 1) > 0;
                case DayOfWeek.Tuesday:
                    return (aRule.Tag & 2) > 0;
                case DayOfWeek.Wednesday:
                    return (aRule.Tag & 4) > 0;
                case DayOfWeek.Thursday:
                    return (aRule.Tag & 8) > 0;
                case DayOfWeek.Friday:
                    return (aRule.Tag & 16) > 0;
                case DayOfWeek.Saturday:
                    return (aRule.Tag & 32) > 0;
                case DayOfWeek.Sunday:
                    return (aRule.Tag & 64) > 0;
                default:
                    break;
            }

            return false;
        }
    }
}
