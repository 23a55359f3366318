/*
 * Defines the event payloads raised through the event service: a generic wrapper whose subclass
 * says whether an item was created, modified or reversed, plus folio, trust transfer and
 * paid-voucher notifications. The event service tells events apart by runtime type, so each
 * subclass must stay a distinct type even when it adds nothing.
 */
using SolriVex.Common.Enums;
using SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Interfaces;
using SolriVex.Models.Accounting;
using System.Linq;
using System;

namespace SolriVex.PracticeManagement.ApplicationService.Helpers.Events.Notifications
{
    public class FolioNotificationEvent
    {
        public int FolioId { get; set; }
        public string FolioSummary { get; set; }
        public Models.Folio.FolioContainerType ContainerType { get; set; }
        public int ContainerId { get; set; }
        public string ActionedByUser { get; set; }
        public bool ClientWebAccess { get; set; }

        public static Models.Folio.FolioContainerType GetByCode(string code)
        {
            // Scans every enum value and returns the first whose GetCode() equals code under ==.
            // When none matches, FirstOrDefault yields the enum's default, the value 0, whether or
            // not that is a defined member.
            return Enum.GetValues(typeof(Models.Folio.FolioContainerType))
                .Cast<Models.Folio.FolioContainerType>()
                .FirstOrDefault(e => e.GetCode() == code);
        }
    }

    public abstract class ItemEvent<T> : Interfaces.IEvent where T : new()
    {
        /// <summary>
        /// Set only in the constructor and exposed read-only, so a handler cannot replace the item
        /// reference on a raised event.
        /// </summary>
        public T Item { get; }

        protected ItemEvent(T item)
        {
            Item = item;
        }
    }

    public class ItemCreated<T> : ItemEvent<T> where T : new()
    {
        public ItemCreated(T item) : base(item)
        {
        }
    }

    public class ItemModified<T> : ItemEvent<T> where T : new()
    {
        public ItemModified(T item)
            : base(item)
        {
        }
    }

    public class ItemReversed<T> : ItemEvent<T> where T : new()
    {        
        public ItemReversed(T item)
            : base(item)
        {
        }
    }

    [Serializable]
    public class TrustTransferNotification : Interfaces.IEvent
    {
        public int MatterNo { get; set; }
        public string Reference { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public decimal Interest { get; set; }
        public decimal Fees { get; set; }
        public decimal Disbursements { get; set; }
        public decimal Gst { get; set; }
        public string ActionedByUser { get; set; }
    }

    public class VouchersPaidNotification : ItemEvent<PaymentVoucher>
    {
        public VouchersPaidNotification(PaymentVoucher item) : base(item)
        {
        }
    }
}
