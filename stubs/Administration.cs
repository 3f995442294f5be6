// Stand-in for the administration service of NextWay.Services.Community.Contracts.Administration:
// prints each system notification and keeps it in memory.
namespace NextWay.Services.Community.Contracts.Administration
{
    using System;
    using System.Collections.Generic;
    using Fenlalio.CommonLibrary.SOA;

    public class SendSystemNotificationRequestMessage
    {
        public SendSystemNotificationRequestMessage(RequestMessageInfo requestMessageInfo)
        {
        }

        public string MessageSubject { get; set; }

        public string MessageBody { get; set; }
    }

    public class AdministrationServiceClient : IDisposable
    {
        public static List<SendSystemNotificationRequestMessage> SentMessages { get; } = new List<SendSystemNotificationRequestMessage>();

        public void SendSystemNotification(SendSystemNotificationRequestMessage message)
        {
            Console.WriteLine("Notification: " + message.MessageSubject);
            Console.WriteLine(message.MessageBody);
            SentMessages.Add(message);
        }

        public void Dispose()
        {
        }
    }
}
