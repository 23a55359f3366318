/*
 * Carries the settings for checking in an attachment: a storage record change date, a chunk
 * number, a last-chunk flag and the file's UTC write time.
 */
namespace SolriVex.DocumentManagement.Models
{
    using System;

    public class CheckInAttachmentRequest
    {
        public DateTime StorageRecordChangeDate { get; set; }

        public int FileChunkNo { get; set; }

        public bool FileChunkLast { get; set; }

        public DateTime LastWriteTimeUtc { get; set; }
    }
}
