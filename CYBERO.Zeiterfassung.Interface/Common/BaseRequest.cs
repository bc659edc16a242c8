/*
 * Base of the request classes; Access starts as a new instance rather than null.
 */
using CYBERO.ComCloud.Models;

namespace CYBERO.Zeiterfassung.Interface.Common
{
    public class BaseRequest
    {
        public Access Access { get; set; }  = new Access();
    }
}
