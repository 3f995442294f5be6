/*
 * Drives PublishPAADispatcherAgent through Send, which builds the DataFields XML for one outbox
 * item, fully enumerates the reports, and checks them against the request state, the agent's
 * write-off list and the notifications sent. xUnit builds a new class instance per test, so the
 * constructor saves plan 42 and a fresh request every time. Because the repositories and
 * SentMessages are static, request ids keep growing and notifications accumulate across tests.
 * That is why tests compare notification counts before and after a send instead of using absolute
 * values.
 */
namespace Fenlalio.Communication.Library.PublishPAADispatcherAgent.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using Fenlalio.CommonLibrary.Entities.Common;
    using Fenlalio.CommonLibrary.Entities.Communications;
    using NextWay.Entities.Marketplace.App;
    using NextWay.Services.Community.Contracts.Administration;
    using Xunit;

    public class PublishPAADispatcherAgentTests
    {
        /// <summary>
        /// Plan 42 is saved in the constructor and plan 43 never is. Request 999999 lies far above
        /// the ids Save hands out (count plus one) in these tests.
        /// </summary>
        private const long HeldPlanId = 42;
        private const long UnheldPlanId = 43;
        private const long UnheldRequestId = 999999;

        /// <summary>
        /// A fresh agent per test keeps OutboxErrorMaxRetryItems empty at the start, which the
        /// exact 0 or 1 counts in AssertWrittenOffAndNotified rely on.
        /// </summary>
        private readonly PublishPAADispatcherAgent agent = new PublishPAADispatcherAgent();
        private readonly CommunicationAddress recipient = new CommunicationAddress();
        private readonly AsyncRequestGenerated request = new AsyncRequestGenerated();

        public PublishPAADispatcherAgentTests()
        {
            AnnualPurchasingPlan.Repository.Save(new AnnualPurchasingPlan { Id = HeldPlanId });
            // Save writes the new id onto this.request before storing a copy, so this.request.Id
            // is usable afterwards.
            AsyncRequestGenerated.Repository.Save(this.request);
        }

        [Fact]
        public void PublishReportsBusinessLevelProcessedAndMarksRequestSuccessful()
        {
            // Two recipients are passed, yet exactly one report is expected, addressed to the
            // first of them.
            var reports = this.Send(this.request.Id, HeldPlanId, "CAT-7", 0, this.recipient, new CommunicationAddress());

            var report = Assert.Single(reports);
            Assert.Same(this.recipient, report.Recipient);
            Assert.Equal(AcknowledgeTypeEnum.BusinessLevelProcessed, report.AcknowledgeType);
            var saved = AsyncRequestGenerated.Repository.GetById(this.request.Id);
            Assert.Equal(AsyncRequestStateEnum.Successful, saved.State);
            // The request is expected to carry the published plan's id, 42, as its entity
            // identifier.
            Assert.Equal(HeldPlanId, saved.EntityIdentifier);
        }

        [Fact]
        public void NoRecipientReportsErrorAndRunsNothing()
        {
            // With no recipients the params array is empty. One report with a null recipient is
            // expected, and the request stays Pending.
            var report = Assert.Single(this.Send(this.request.Id, HeldPlanId, "CAT-7", 0));

            Assert.Null(report.Recipient);
            Assert.Equal("No recipient specified.", report.ErrorMessage);
            Assert.Equal(AsyncRequestStateEnum.Pending, AsyncRequestGenerated.Repository.GetById(this.request.Id).State);
        }

        /// <summary>
        /// Counter 2 is expected to leave the item alone and counter 3 to write it off, matching
        /// MaxNumberOfRetries of 3.
        /// </summary>
        [Theory]
        [InlineData(2, false)]
        [InlineData(3, true)]
        public void FailedSaveReportsErrorAndWritesOffOnlyAtRetryMaximum(int retryCounter, bool writtenOff)
        {
            var notifications = AdministrationServiceClient.SentMessages.Count;

            var report = Assert.Single(this.Send(this.request.Id, UnheldPlanId, "CAT-7", retryCounter, this.recipient));

            // The message ends with the unheld plan id 43 taken from the item.
            Assert.Equal("Error Serializing Files To Publish PAA from App43", report.ErrorMessage);
            Assert.Equal(AsyncRequestStateEnum.Pending, AsyncRequestGenerated.Repository.GetById(this.request.Id).State);
            this.AssertWrittenOffAndNotified(writtenOff, notifications);
        }

        /// <summary>
        /// The first two rows fail publishing with an empty categorization, at counters 2 and 3.
        /// The third row has a valid categorization but points at the unheld request and still
        /// expects the publish error.
        /// </summary>
        [Theory]
        [InlineData("", false, 2, false)]
        [InlineData("", false, 3, true)]
        [InlineData("CAT-7", true, 3, true)]
        public void FailedPublishReportsErrorAndLeavesRequestPending(string categorization, bool unheldRequest, int retryCounter, bool writtenOff)
        {
            var notifications = AdministrationServiceClient.SentMessages.Count;

            var report = Assert.Single(this.Send(unheldRequest ? UnheldRequestId : this.request.Id, HeldPlanId, categorization, retryCounter, this.recipient));

            Assert.Equal("Error Publish PAA from App42", report.ErrorMessage);
            // Only this.request is checked, which stays Pending in every row, including the one
            // aimed at the unheld request.
            Assert.Equal(AsyncRequestStateEnum.Pending, AsyncRequestGenerated.Repository.GetById(this.request.Id).State);
            this.AssertWrittenOffAndNotified(writtenOff, notifications);
        }

        [Fact]
        public void NotificationNamesCreatorCompanyAndPlanAndIsSentOnlyWhenEnabled()
        {
            // Counter 3 with the unheld plan forces a write-off and a notification whose body
            // repeats the user, company and plan id from the XML.
            this.Send(this.request.Id, UnheldPlanId, "CAT-7", 3, this.recipient);

            var body = AdministrationServiceClient.SentMessages.Last().MessageBody;
            Assert.Contains("Creator user: jdoe<br/>", body);
            Assert.Contains("Creator company code: C01<br/>", body);
            Assert.Contains("Annual Purchasing Plan: 43<br/>", body);

            var notifications = AdministrationServiceClient.SentMessages.Count;
            // The config file is shared by all tests, so finally restores "true" even when the
            // send throws.
            SetNotificationEnabled("false");
            try
            {
                this.Send(this.request.Id, UnheldPlanId, "CAT-7", 3, this.recipient);
            }
            finally
            {
                SetNotificationEnabled("true");
            }

            // One write-off per send shows that disabling notifications still writes the item off
            // while sending nothing.
            Assert.Equal(2, this.agent.OutboxErrorMaxRetryItems.Count);
            Assert.Equal(notifications, AdministrationServiceClient.SentMessages.Count);
        }

        [Theory]
        [InlineData("<DataFields><companycode/></DataFields>", typeof(NullReferenceException))]
        [InlineData("<DataFields><companycode/><usercode/><asyncRequestId>x</asyncRequestId></DataFields>", typeof(FormatException))]
        public void MalformedContentDataReachesTheCaller(string contentData, Type exceptionType)
        {
            var item = new OutboxItem { ContentData = contentData };

            // The lambda does not enumerate the result, so the exception is expected from the
            // SendItem call itself.
            Assert.Throws(exceptionType, () => this.agent.SendItem(item, new[] { this.recipient }, false));
        }

        private static void SetNotificationEnabled(string value)
        {
            // Editing the file alone is not enough. RefreshSection makes
            // ConfigurationManager.AppSettings reread it, and Settings[...] is null if the key is
            // missing.
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configuration.AppSettings.Settings["SystemNotificationEnabled"].Value = value;
            configuration.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Categorization is inserted unescaped, so an empty string gives an empty element. ToList
        /// forces the reports out before any assertion runs.
        /// </summary>
        private List<DeliveryReport> Send(long requestId, long planId, string categorization, int retryCounter, params CommunicationAddress[] recipients)
        {
            var item = new OutboxItem
            {
                ContentData = "<DataFields><companycode>C01</companycode><usercode>jdoe</usercode>"
                    + $"<asyncRequestId>{requestId}</asyncRequestId><annualPurchasingPlanToPublishId>{planId}</annualPurchasingPlanToPublishId>"
                    + $"<categorizationMainIdentifier>{categorization}</categorizationMainIdentifier></DataFields>",
                RetryCounter = retryCounter
            };
            return this.agent.SendItem(item, recipients, false).ToList();
        }

        private void AssertWrittenOffAndNotified(bool expected, int notificationsBefore)
        {
            // Expects exactly one written-off item and one new notification together, or neither.
            Assert.Equal(expected ? 1 : 0, this.agent.OutboxErrorMaxRetryItems.Count);
            Assert.Equal(notificationsBefore + (expected ? 1 : 0), AdministrationServiceClient.SentMessages.Count);
        }
    }
}
