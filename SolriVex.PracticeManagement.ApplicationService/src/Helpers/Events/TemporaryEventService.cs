/*
 * Routes each raised event to the manager that handles it, choosing by the event's runtime type
 * and generic argument and creating a fresh manager for every call.
 */
using SolriVex.PracticeManagement.ApplicationService.BringUps;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Interfaces;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Notifications;
using SolriVex.PracticeManagement.ApplicationService.Accounting;
using System.Threading.Tasks;

namespace SolriVex.PracticeManagement.ApplicationService.Helpers.Events
{
    public class TemporaryEventService : Interfaces.IEventService
    {
        public Task Raise<T>(T args) where T : Interfaces.IEvent
        {
            // Note - do not over-engineer this until
            // we require multiple event handlers for a single event.
            // At the moment this service will do.

            if (args is ItemCreated<FolioNotificationEvent> folio && folio.Item != null)
                return new BringUpsManager().Handle(folio);

            // VouchersPaidNotification is its own class, so it needs a separate check and is not
            // matched as ItemCreated<PaymentVoucher>.
            if (args is ItemCreated<Models.Accounting.PaymentVoucher> paymno && paymno.Item != null)
                return new TrustManager().Handle(paymno);
            if (args is VouchersPaidNotification paymnos && paymnos.Item != null)
                return new TrustManager().Handle(paymnos);

            if (args is ItemReversed<Models.Accounting.Receipt> receiptRev && receiptRev.Item != null)
                return new TrustManager().Handle(receiptRev);

            // Events with a null item, and any other type such as ItemModified or
            // TrustTransferNotification, are not routed and get an already completed task.
            return Task.FromResult(0);
        }
    }
}
