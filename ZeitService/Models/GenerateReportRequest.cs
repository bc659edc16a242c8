/*
 * Request body for generating a report: a report id, a parameter string, three on-by-default
 * flags, an off-by-default no-data PDF flag, and access data.
 */
using CYBERO.ComCloud.Models;

namespace VelvoDex.Models
{
    public class GenerateReportRequest
    {
        public int report_id { get; set; }
        public string report_params { get; set; } = "";
        public int print_local_time { get; set; } = 1;
        public int save_color { get; set; } = 1;
        public int show_legende { get; set; } = 1;
        public int create_no_data_pdf { get; set; }
        public Access access { get; set; } = new Access();
    }

}
