/*
 * Makes the shift's country segments cover the shift without gaps. With no segments on an ended
 * shift, it adds one for the profile's country over the whole shift. Otherwise it sorts the
 * segments by start, stretches them to the shift start and end, and closes each gap by extending
 * the earlier segment.
 */
using System;
using System.Linq;
using CYBERO.Zeiterfassung.Models;

namespace CYBERO.Zeiterfassung
{
    public partial class ZeitRechner
    {
        /// <summary>
        /// Try to correct the data of the shift.
        /// </summary>
        /// <param name="aSchicht"></param>
        public void AutoCorrection(ISchicht aSchicht)
        {
            
            if (aSchicht.Laender.Count == 0 && aSchicht.Bis != null)
            {
                aSchicht.AddLand(_profile.IsoCode, aSchicht.Von, (DateTime)aSchicht.Bis);
            }
            else
            {
                var laender = aSchicht.Laender.OrderBy(e => e.Von).ToList();
                // This branch is also reached with no segments while the shift is still open, and
                // then there is nothing to adjust.
                if (laender.Count == 0)
                {
                    return;
                }
                laender.First().Von = aSchicht.Von;
                for (int i = 1; i < laender.Count; i++)
                {
                    // Only gaps are closed; overlaps are left as they are. For example, AT ending
                    // at 10:00 followed by DE from 10:30 makes AT end at 10:30.
                    if (laender[i - 1].Bis < laender[i].Von)
                    {
                        laender[i - 1].Bis = laender[i].Von;
                    }
                }

                // For an open shift, the last segment keeps its own end.
                if (aSchicht.Bis != null)
                {
                    laender.Last().Bis = (DateTime)aSchicht.Bis;
                }
            }
        }
    }
}
