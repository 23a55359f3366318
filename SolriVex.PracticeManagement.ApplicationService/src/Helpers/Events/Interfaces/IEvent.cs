namespace SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Interfaces
{
    /// <summary>
    /// Marks the types that IEventService raises to the handlers.
    /// </summary>
    public interface IEvent
    {
    }
}
