/*
 * Publishes an annual purchasing plan described by an outbox item whose ContentData is XML with a
 * DataFields root holding the company, user, async request id, plan id and categorization
 * identifier. A first business transaction writes the plan's acquisitions, related acquisitions
 * and needs files, and their ids feed a second transaction that publishes the plan. On success the
 * linked async request is saved as Successful and a success report is returned. On any failure an
 * error report is returned, and once the item's retry counter reaches the base class maximum the
 * item is recorded as failed and a system notification may be emailed.
 */
namespace Fenlalio.Communication.Library.PublishPAADispatcherAgent
{
    using System;
    using System.Linq;
    using System.Xml;
    using System.Collections.Generic;
    using Fenlalio.Communication.Library.DispatcherAgent;
    using Fenlalio.CommonLibrary.Entities.Communications;
    using Fenlalio.CommonLibrary.Common;
    using Fenlalio.CommonLibrary.Helpers;
    using System.Configuration;
    using Fenlalio.CommonLibrary.SOA;
    using NextWay.Services.Community.Contracts.Administration;
    using NextWay.BLTemplate.Entities.App.BusinessTransactions;
    using NextWay.Entities.Marketplace.App;
    using Fenlalio.CommonLibrary.Entities.Common;

    public class PublishPAADispatcherAgent : DispatcherAgentBase
    {
        /// <summary>
        /// Only the first address in targetRecipients is used, so the returned list holds a single
        /// report for that recipient.
        /// </summary>
        public override  IEnumerable<DeliveryReport> SendItem(OutboxItem item, IEnumerable<CommunicationAddress> targetRecipients, bool isAsyncCall)
        {  
            var retList = new List<DeliveryReport>();
            var targetRecipient = targetRecipients.FirstOrDefault();

            // An empty recipient sequence yields one error report with a null recipient, and no
            // XML is read.
            if (targetRecipient == null)
            {
                var errorMessage = "No recipient specified.";

                this.AddErrorsToDeliveryReportList(retList, targetRecipient, errorMessage);                
            }
            else
            {
                var dataFields = new XmlDocument();
                // The XML is read outside any try block, so malformed content, a missing
                // DataFields child (null indexer result) or a non-numeric id makes the exception
                // leave SendItem rather than become an error report.
                dataFields.LoadXml(item.ContentData);

                var envCompanyCode = dataFields["DataFields"]["companycode"].InnerXml;
                var envUserCode = dataFields["DataFields"]["usercode"].InnerXml;
                var asyncRequestId = long.Parse(dataFields["DataFields"]["asyncRequestId"].InnerXml);
                var annualPurchasingPlanToPublishId = long.Parse(dataFields["DataFields"]["annualPurchasingPlanToPublishId"].InnerXml);
                var categorizationMainIdentifier = dataFields["DataFields"]["categorizationMainIdentifier"].InnerXml;

                // These stay empty only on the failure path, which returns early, so the publish
                // step always receives the ids from a successful serialization.
                var acquisitionsFileId = string.Empty;
                var relatedAcquisitionsFileId = string.Empty;
                var needsFileId = string.Empty;

                // The session carries the user and company taken from the XML, so both
                // transactions run on behalf of the plan's creator rather than the system account.
                using (var saveFilesBT = new SerializeAnnualPurchasingPlanAcqsAndNeedsBusinessTransaction(
                   new Fenlalio.CommonLibrary.BusinessTransactions.ApplicationInfo
                   {
                       ClientApplicationName = CommonSettings.ApplicationName,
                       ClientApplicationDateTime = DateTime.UtcNow
                   },
                   new Fenlalio.CommonLibrary.BusinessTransactions.SessionInfo
                   {
                       ResponsibleUser = envUserCode,
                       LoggedCompanyCode = envCompanyCode
                   },
                   new Fenlalio.CommonLibrary.BusinessTransactions.ProcessInfo()))
                {
                    saveFilesBT.Input = new SerializeAnnualPurchasingPlanAcqsAndNeedsBusinessTransactionInput();

                    // Only the plan's Id is set; the transaction is given nothing else about the
                    // plan.
                    saveFilesBT.Input.CurrentAnnualPurchasingPlan = new AnnualPurchasingPlan();
                    saveFilesBT.Input.CurrentAnnualPurchasingPlan.Id = annualPurchasingPlanToPublishId;

                    saveFilesBT.Execute();

                    // A null Output counts as a failure in the same way as Success being false.
                    if (saveFilesBT.Output != null && saveFilesBT.Output.Success)
                    {
                        acquisitionsFileId = saveFilesBT.Output.AcquisitionsFileId;
                        relatedAcquisitionsFileId = saveFilesBT.Output.RelatedAcquisitionsFileId;
                        needsFileId = saveFilesBT.Output.NeedsFileId;
                    }
                    else
                    {
                        this.AddErrorsToDeliveryReportList(retList, targetRecipient, string.Format("Error Serializing Files To Publish PAA from App{0}", annualPurchasingPlanToPublishId.ToString()));

                        // The error report is added on every failed attempt, and the max-retry
                        // handling only on top of it; for example, with a maximum of 3, a counter
                        // of 2 gives just the report, while 3 also records the failure and
                        // notifies.
                        if (item.RetryCounter >= DispatcherAgentBase.MaxNumberOfRetries)
                        {
                            this.InsertOutboxErrorMaxRetry(item);
                            this.SendSystemNotification(envUserCode, envCompanyCode, annualPurchasingPlanToPublishId.ToString());
                        }

                        // Returning here skips the async request lookup and the publish
                        // transaction entirely.
                        return retList;
                    }
                }
                                
                // The lookup sits outside the try block, so an exception from the repository
                // leaves SendItem instead of producing an error report.
                var asyncRequestToGiveFeedbackTo = Fenlalio.CommonLibrary.Entities.Common.AsyncRequestGenerated.Repository.GetById(asyncRequestId);

                using (var publishAnnualPurchasingPlanBusinessTransaction = new PublishAnnualPurchasingPlanBusinessTransaction(
                    new Fenlalio.CommonLibrary.BusinessTransactions.ApplicationInfo
                    {
                        ClientApplicationName = CommonSettings.ApplicationName,
                        ClientApplicationDateTime = DateTime.UtcNow
                    },
                    new Fenlalio.CommonLibrary.BusinessTransactions.SessionInfo
                    {
                        ResponsibleUser = envUserCode,
                        LoggedCompanyCode = envCompanyCode
                    },
                    new Fenlalio.CommonLibrary.BusinessTransactions.ProcessInfo()))
                {
                    // The try covers input setup, execution and saving the async request, so a
                    // failure in any of these takes the same retry path.
                    try
                    {
                        publishAnnualPurchasingPlanBusinessTransaction.Input = new PublishAnnualPurchasingPlanBusinessTransactionInput();

                        publishAnnualPurchasingPlanBusinessTransaction.Input.AnnualPurchasingPlanId = annualPurchasingPlanToPublishId;

                        publishAnnualPurchasingPlanBusinessTransaction.Input.CategorizationMainIdentifier = categorizationMainIdentifier;
                        publishAnnualPurchasingPlanBusinessTransaction.Input.AcquisitionsFileId = acquisitionsFileId;
                        publishAnnualPurchasingPlanBusinessTransaction.Input.RelatedAcquisitionsFileId = relatedAcquisitionsFileId;
                        publishAnnualPurchasingPlanBusinessTransaction.Input.NeedsFileId = needsFileId;

                        publishAnnualPurchasingPlanBusinessTransaction.Execute();

                        // A null Output, SavedAnnualPurchasingPlan or request throws, and the
                        // catch below handles it the same way as a failed publish.
                        if (!publishAnnualPurchasingPlanBusinessTransaction.Output.Success)
                        {
                            // On a failed publish the async request is not touched and keeps
                            // whatever state it already had.
                            this.AddErrorsToDeliveryReportList(retList, targetRecipient, String.Format("Error Publish PAA from App{0}", annualPurchasingPlanToPublishId.ToString()));
                            if (item.RetryCounter >= DispatcherAgentBase.MaxNumberOfRetries)
                            {
                                this.InsertOutboxErrorMaxRetry(item);
                                this.SendSystemNotification(envUserCode, envCompanyCode, annualPurchasingPlanToPublishId.ToString());
                            }

                        }
                        else
                        {
                            // The request is marked Successful and BusinessLevelProcessed is reported
                            // only when the publish transaction returns Success.
                            asyncRequestToGiveFeedbackTo.EntityIdentifier = publishAnnualPurchasingPlanBusinessTransaction.Output.SavedAnnualPurchasingPlan.Id;
                            asyncRequestToGiveFeedbackTo.State = Fenlalio.CommonLibrary.Entities.Common.AsyncRequestStateEnum.Successful;
                            // The request is saved before the success report is added, so an
                            // exception in the save moves to the catch and returns an error report
                            // instead.
                            Fenlalio.CommonLibrary.Entities.Common.AsyncRequestGenerated.Repository.Save(asyncRequestToGiveFeedbackTo);
                            this.AddSuccessToDeliveryReportList(retList, targetRecipient, Fenlalio.CommonLibrary.Entities.Communications.AcknowledgeTypeEnum.BusinessLevelProcessed);
                        }

                    }
                    catch (Exception ex)
                    {
                        // The exception is logged before the error report is added; apart from the
                        // log, the handling matches the unsuccessful-Output branch.
                        LogHelper.Instance.Error(ex);

                        this.AddErrorsToDeliveryReportList(retList, targetRecipient, String.Format("Error Publish PAA from App{0}", annualPurchasingPlanToPublishId.ToString()));
                        if (item.RetryCounter >= DispatcherAgentBase.MaxNumberOfRetries)
                        {
                            this.InsertOutboxErrorMaxRetry(item);
                            this.SendSystemNotification(envUserCode, envCompanyCode, annualPurchasingPlanToPublishId.ToString());
                        }
                    }
                }                
            }

            // Reached after an empty recipient list or after the publish attempt; the early return
            // covers a failed serialization.
            return retList;
        }

        /// <summary>
        /// Emails a warning naming the creator user, company and plan id, but only when the
        /// SystemNotificationEnabled app setting exists and parses as true. A missing key sends
        /// nothing, and Convert.ToBoolean throws a FormatException for any value other than true or
        /// false (case and surrounding spaces ignored).
        /// </summary>
        private void SendSystemNotification(string userCode, string companyCode, string appId)
        {
            if(ConfigurationManager.AppSettings["SystemNotificationEnabled"] != null && Convert.ToBoolean(ConfigurationManager.AppSettings["SystemNotificationEnabled"]))
            { 
                // The request identifies itself with the system company and user codes from
                // CommonSettings, not with the plan creator's codes passed in.
                SendSystemNotificationRequestMessage adminSendSystemNotificationRequestMessage = new SendSystemNotificationRequestMessage(
                new RequestMessageInfo()
                {
                    ApplicationName = CommonSettings.ApplicationName,
                    CompanyCode = CommonSettings.SystemCompanyCode,
                    UserCode = CommonSettings.SystemUserCode
                });

                //build email body
                string messageBody = "The maximum number of retries were reached when trying to publish the PAA." + "<br/><br/>### IMPUT DATA ###<br/><br/>";
                // The body is HTML built with br tags, and the three values are inserted as given.
                messageBody = messageBody + String.Format("Creator user: {0}<br/>", userCode); 
                messageBody = messageBody + String.Format("Creator company code: {0}<br/>", companyCode);
                messageBody = messageBody + String.Format("Annual Purchasing Plan: {0}<br/>", appId);

                adminSendSystemNotificationRequestMessage.MessageSubject = "[Nextway - Warning] - An outboxitem is in failed state!";
                adminSendSystemNotificationRequestMessage.MessageBody = messageBody;

                // The using block disposes the service client once the single
                // SendSystemNotification call returns or throws.
                using (AdministrationServiceClient administrationServiceClient = new AdministrationServiceClient())
                {
                    administrationServiceClient.SendSystemNotification(adminSendSystemNotificationRequestMessage);
                }
            }
        }
    }
}
