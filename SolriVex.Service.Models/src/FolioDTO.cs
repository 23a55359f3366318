/*
 * Holds a folio summary whose values are set through the constructor, with Clone producing a copy.
 */
using System;

namespace SolriVex.Service.Models
{
    public class FolioDTO
    {
        public int Id { get; set; }

        public string Description { get; set; }

        public DateTime DateCreated { get; set; }

        public string FileExtension { get; set; }

        public string Author { get; set; }

        public string Url { get; set; }

        public FolioDTO(int id, string description, DateTime dateCreated, string fileExtension, string author, string url)
        {
            Id = id;
            Description = description;
            DateCreated = dateCreated;
            FileExtension = fileExtension;
            Author = author;
            Url = url;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy; since every field is an int, a DateTime or an
        /// immutable string, changing the copy's properties leaves the original untouched.
        /// </summary>
        public FolioDTO Clone()
        {
            return (FolioDTO)MemberwiseClone();
        }
    }
}
