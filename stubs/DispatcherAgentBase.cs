// Stand-in for the outbox dispatcher's agent base class (Fenlalio.Communication.Library.DispatcherAgent).
namespace Fenlalio.Communication.Library.DispatcherAgent
{
    using System.Collections.Generic;
    using Fenlalio.CommonLibrary.Entities.Communications;

    public abstract class DispatcherAgentBase
    {
        public const int MaxNumberOfRetries = 3;

        /// <summary>
        /// The items written off as failed at the retry maximum.
        /// </summary>
        public List<OutboxItem> OutboxErrorMaxRetryItems { get; } = new List<OutboxItem>();

        public abstract IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall);

        protected void AddErrorsToDeliveryReportList(List<DeliveryReport> reports, CommunicationAddress recipient, string errorMessage)
        {
            reports.Add(new DeliveryReport { Recipient = recipient, ErrorMessage = errorMessage });
        }

        protected void AddSuccessToDeliveryReportList(List<DeliveryReport> reports, CommunicationAddress recipient, AcknowledgeTypeEnum acknowledgeType)
        {
            reports.Add(new DeliveryReport { Recipient = recipient, AcknowledgeType = acknowledgeType });
        }

        protected void InsertOutboxErrorMaxRetry(OutboxItem item)
        {
            this.OutboxErrorMaxRetryItems.Add(item);
        }
    }
}
