/*
 * Carries a single drag-and-drop URL string as the whole response.
 */
namespace PelvaNix.SignIt.Client.Responses
{
    public class DragAndDropUrlResponse
    {
        public string DragAndDropUrl { get; set; }
    }
}
