using System;
using System.Net.Http;
using System.Text;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll.ATOInterface
{
    /// <summary>
    /// Builds what a pay event is posted to the messaging gateway with: the authorisation header
    /// value and the form that carries the document and its lodgement details.
    /// </summary>
    public class MXCPostMessage
    {
        /// <summary>
        /// HTTP basic credentials: "Basic " and the base64 of "userId:password" in UTF-8.
        /// </summary>
        public static string BuildAuthorisationKey(string userId, string password)
        {
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userId + ":" + password));
        }

        /// <summary>
        /// A multipart form: the conversation id (under which the response is read back), the
        /// payer's ABN, the service (PAYEVNT2018 or PAYEVNT2020), whether this is an update event,
        /// and the pay event XML itself.
        /// </summary>
        public HttpContent BuildContent(string xml, string conversationId, bool updateEvent, string ABN, string stpService)
        {
            var content = new MultipartFormDataContent();
            content.Add(new StringContent(conversationId), "ConversationId");
            content.Add(new StringContent(ABN), "ABN");
            content.Add(new StringContent(stpService), "Service");
            content.Add(new StringContent(updateEvent ? "true" : "false"), "UpdateEvent");
            content.Add(new StringContent(xml, Encoding.UTF8, "application/xml"), "Message", "payevnt.xml");
            return content;
        }
    }
}
