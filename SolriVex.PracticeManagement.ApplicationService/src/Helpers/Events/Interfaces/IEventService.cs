    /*
     * Raises an event of any IEvent type and returns a Task to await.
     */
    using System.Threading.Tasks;

    namespace SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Interfaces
    {
        public interface IEventService
        {
            Task Raise<T>(T args)
                where T : IEvent;
        }
    }
