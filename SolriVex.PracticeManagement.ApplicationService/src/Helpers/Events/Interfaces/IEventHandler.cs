/*
 * Asynchronous handler for one event type, contravariant in T.
 */
using System.Threading.Tasks;

namespace SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Interfaces
{
    public interface IEventHandler<in T> where T : IEvent
    {
        Task Handle(T args);
    }
}
