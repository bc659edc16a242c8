/*
 * Computes how many whole minutes two IZeitraum spans overlap.
 */
using CYBERO.Zeiterfassung.Models;

namespace CYBERO.Zeiterfassung.Extensions
{
    public static class ZeitraumExtensions
    {
        public static int Overlaps(this IZeitraum A, IZeitraum B)
        {
            int result = 0;
            // Comparisons are strict, so spans that only touch, such as one ending at 10:00 and
            // the next starting at 10:00, give 0.
            if (A.Von < B.Bis && A.Bis > B.Von)
            {
                var start = A.Von > B.Von ? A.Von : B.Von;
                result = (int)((A.Bis < B.Bis ? A.Bis : B.Bis) - start).TotalMinutes;
            }
            return result;
        }
    }
}
