/*
 * Report result: a file name and its content held as a string.
 */
namespace VelvoDex.Models
{
    public class GenerateReportResponse
    {
        public string filename { get; set; }
        public string content { get; set; }
    }
}
