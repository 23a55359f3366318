/*
 * Email parts for AddEmailContent: the subject or body of signing and completion emails.
 */
namespace PelvaNix.SignIt.Client.Enums
{
    public enum EmailContentType
    {
        SigningEmailSubject,
        SigningEmailBody,
        CompleteEmailSubject,
        CompleteEmailBody
    }
}
