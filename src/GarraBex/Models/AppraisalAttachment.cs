/*
 * File attached to an appraisal line, kept as its name and raw bytes.
 */
namespace GarraBex.Models;

public class AppraisalAttachment
{
    public int AppraisalAttachmentId { get; set; }
    public int AppraisalLineId { get; set; }
    public string FileName { get; set; }
    public byte[] Data { get; set; }
}
