/*
 * Links a shift to an attachment by id, optionally tied to one allowance id.
 */
namespace CYBERO.Zeiterfassung.Service.Entities
{
    public class ZeSchichtAttachment
    {
        public int Id { get; set; }
        public int ZeSchichtId { get; set; }
        public int? ZulageId { get; set; }
        public int AttachmentId { get; set; }
    }
}
