/*
 * Serializable record holding an id and a date that defaults to today's midnight.
 */
namespace SolriVex.PracticeManagement.ApplicationService.TaskManagement
{
    [System.Serializable]
    public class RecordDetails
    {
        public int id;
        public System.DateTime dateTime = System.DateTime.Today;

        public RecordDetails(){}
    }
}
