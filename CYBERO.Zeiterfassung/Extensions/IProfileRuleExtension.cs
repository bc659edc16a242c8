/*
 * Copies every scalar field of one profile rule onto another, Id and parent link included, so the
 * target becomes a field-for-field duplicate of the source.
 */
using CYBERO.Zeiterfassung.Models;

namespace CYBERO.Zeiterfassung.Extensions
{
    public static class IProfileRuleExtension
    {
        /// <summary>
        /// The child collection Regeln is not touched, so the target keeps its own children.
        /// </summary>
        public static void CopyFrom(this IProfileRule rule, IProfileRule aSource)
        {
            rule.Id = aSource.Id;
            rule.ConfigProfileId = aSource.ConfigProfileId;
            rule.ParentId = aSource.ParentId;
            rule.Bezeichnung = aSource.Bezeichnung;
            rule.Idx = aSource.Idx;
            rule.ZeitgruppeSrcID = aSource.ZeitgruppeSrcID;
            rule.Tag = aSource.Tag;
            rule.ZeitVon = aSource.ZeitVon;
            rule.ZeitBis = aSource.ZeitBis;
            rule.FixTag = aSource.FixTag;
            rule.FixMonat = aSource.FixMonat;
            rule.ZeitgruppeDestId = aSource.ZeitgruppeDestId;
        }
    }
}
