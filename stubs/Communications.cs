// Stand-in for the outbox entities of Fenlalio.CommonLibrary.Entities.Communications: plain data.
namespace Fenlalio.CommonLibrary.Entities.Communications
{
    public enum AcknowledgeTypeEnum
    {
        BusinessLevelProcessed
    }

    public class OutboxItem
    {
        public string ContentData { get; set; }

        public int RetryCounter { get; set; }
    }

    public class CommunicationAddress
    {
    }

    public class DeliveryReport
    {
        public CommunicationAddress Recipient { get; set; }

        /// <summary>
        /// Set on a success report; null on an error report.
        /// </summary>
        public AcknowledgeTypeEnum? AcknowledgeType { get; set; }

        public string ErrorMessage { get; set; }
    }
}
