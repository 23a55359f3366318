/*
 * Pairs a matter's lawyer contact details with whether file upload is enabled.
 */
namespace SolriVex.Service.Models
{
    public class MatterContactDto
    {
        public MatterLawyerDto Lawyer { get; set; }
        public bool IsFileUploadEnabled { get; set; }
    }
}
