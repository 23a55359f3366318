/*
 * Summarises one workflow event for a matter: its descriptions, task counts and completion;
 * nothing here ties TasksActioned to TasksTotal or to Actioned.
 */
namespace SolriVex.Service.Models
{
    public class MatterEventSummary
    {
        public string TemplateId { get; set; }
        public string EventId { get; set; }
        public string EventDescription { get; set; }
        public string EventDescriptionClientWebAccess { get; set; }
        public int TasksTotal { get; set; }
        public int TasksActioned { get; set; }
        public bool Actioned { get; set; }
        public string Template { get; set; }
    } 
}
