/*
 * Mutable task record filled in through its constructor, with Clone giving a copy that can be
 * edited apart from the source.
 */
namespace SolriVex.Service.Models
{
    using System;

    public class MatterTaskDto
    {
        public MatterTaskDto(DateTime? dueDate, string description, string sortOrder, bool done)
        {
            this.DueDate = dueDate;
            this.Description = description;
            this.SortOrder = sortOrder;
            this.Done = done;
        }

        public DateTime? DueDate { get; set; }

        public string Description { get; set; }

        public string SortOrder { get; set; }

        public bool Done { get; set; }

        public MatterTaskDto Clone()
        {
            // This is a shallow copy, but every field is a value type or an immutable string, so
            // nothing is shared that could change.
            return (MatterTaskDto)this.MemberwiseClone();
        }
    }
}
