/*
 * Runs one publish request from the command line. It saves a plan under the given id and a new
 * pending request, then packs company, user, request id, plan id and categorization into the
 * DataFields XML of an outbox item. That item goes to PublishPAADispatcherAgent for a single empty
 * recipient. Each report is printed, then the request is read back to show the state and entity
 * identifier the send left, and the agent's write-off list is checked for the item.
 */
namespace Fenlalio.Communication.Library.PublishPAADispatcherAgent.Example
{
    using System;
    using System.Xml.Linq;
    using Fenlalio.CommonLibrary.Entities.Common;
    using Fenlalio.CommonLibrary.Entities.Communications;
    using NextWay.Entities.Marketplace.App;

    /// <summary>
    /// Does the outbox dispatcher's part: holds the plan, saves a pending request, builds the
    /// outbox item for one recipient and hands it to the agent.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Only the fifth argument, the retry counter, is optional. A non-numeric plan id or
            // counter makes Parse throw out of Main uncaught.
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Usage: COMPANY USER PLAN_ID CATEGORIZATION [RETRY_COUNTER]");
                return 1;
            }

            var planId = long.Parse(args[2]);
            AnnualPurchasingPlan.Repository.Save(new AnnualPurchasingPlan { Id = planId });
            var request = new AsyncRequestGenerated();
            // Save turns Id 0 into the next free id, so it must run before request.Id is written
            // into the XML; otherwise asyncRequestId would be 0.
            AsyncRequestGenerated.Repository.Save(request);

            var item = new OutboxItem
            {
                ContentData = new XElement(
                    "DataFields",
                    new XElement("companycode", args[0]),
                    new XElement("usercode", args[1]),
                    new XElement("asyncRequestId", request.Id),
                    new XElement("annualPurchasingPlanToPublishId", planId),
                    new XElement("categorizationMainIdentifier", args[3])).ToString(),
                RetryCounter = args.Length > 4 ? int.Parse(args[4]) : 0
            };

            var agent = new PublishPAADispatcherAgent();
            foreach (var report in agent.SendItem(item, new[] { new CommunicationAddress() }, false))
            {
                Console.WriteLine("Report: " + (report.ErrorMessage ?? report.AcknowledgeType.ToString()));
            }

            // The repository stores and returns copies, so the local object still shows the old
            // state; reading it back shows what the send saved.
            request = AsyncRequestGenerated.Repository.GetById(request.Id);
            Console.WriteLine($"Request {request.Id}: {request.State}, entity {request.EntityIdentifier}");
            Console.WriteLine("Written off: " + agent.OutboxErrorMaxRetryItems.Contains(item));
            return 0;
        }
    }
}
