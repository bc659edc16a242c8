/*
 * Copies one IProfileRule into a ZeProfileRuleDto, then walks its sub-rules depth-first. It builds
 * a new DTO for each sub-rule and calls itself on it, so the whole rule tree is mirrored.
 */
using CYBERO.Zeiterfassung.Interface.Models;
using CYBERO.Zeiterfassung.Models;

namespace CYBERO.Zeiterfassung.Interface.Extensions
{
    public static class ZeProfileRuleDtoExtensions
    {
        public static void CopyFrom(this ZeProfileRuleDto rule, IProfileRule aSource)
        {
            rule.Bezeichnung = aSource.Bezeichnung;

            rule.Idx = aSource.Idx;
            rule.ZeitgruppeSrcID = aSource.ZeitgruppeSrcID;
            rule.Tag = aSource.Tag;
            rule.ZeitVon = aSource.ZeitVon;
            rule.ZeitBis = aSource.ZeitBis;
            rule.FixTag = aSource.FixTag;
            rule.FixMonat = aSource.FixMonat;
            rule.ZeitgruppeDestId = aSource.ZeitgruppeDestId;

            // Sub-rules are appended to the existing Regeln; Id, ConfigProfileId and ParentId are
            // not set here.
            foreach(var m in aSource.Regeln)
            {
                var d = new ZeProfileRuleDto();
                d.CopyFrom(m);
                rule.Regeln.Add(d);
            }
        }
    }
}
