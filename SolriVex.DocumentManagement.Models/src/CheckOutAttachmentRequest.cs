namespace SolriVex.DocumentManagement.Models
{
    using System.ComponentModel.DataAnnotations;

    public class CheckOutAttachmentRequest
    {
        /// <summary>
        /// If true - the file is copied to the client check out directory on check out
        /// Else - only the file name is saved
        /// </summary>
        public bool DownloadAttachment { get; set; }

        [Required]
        [StringLength(512, MinimumLength = 1)]
        public string ClientCheckOutDir { get; set; }

        /// <summary>
        /// Unlike the directory and machine name, this carries no validation and may be null or
        /// empty.
        /// </summary>
        public string ClientCheckOutFileName { get; set; }

        [Required]
        [StringLength(512, MinimumLength = 1)]
        public string ClientMachineName { get; set; }

        public string ClientUserId { get; set; }
    }
}
