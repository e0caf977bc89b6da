/*
 * Sends one outbound mail to NgDP as MeMo messages over REST and records per-message outcomes on
 * the mail. SendMeMo has the memo builder split the mail into delivery parts and validates message
 * size and attachment counts, first against global caps and then against each recipient's own
 * limits. It then starts one long-running task per part; each task turns every message into XML,
 * posts it with retries and stores a legal notification when the header asks for one. All tasks
 * append to one shared result list under a lock, and after they finish the counts and error flags
 * are written to the mail and its flow log. The two classes at the end are plain data holders for
 * receipt links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using TalriRel.Models;
using TalriRel.Services.Interfaces;
using DorneNia.Extensions;
using DorneNia.Logging;
using DorneNia.Types;
using BraraTor;
using Dk.Digst.Digital.Post.Memolib;
using Dk.Digst.Digital.Post.Memolib.Model;
using DorneNia.Container;
using JaltaRia.Entities;
using DorneNia.EnumTypes;
using JaltaRia.Repositories;
using DorneNia.Exceptions;
using Castle.Windsor;
using Castle.MicroKernel.Lifestyle;
using JaltaRia.DataContext;
using System.Globalization;
using RestSharp;
using System.Data;
using Newtonsoft.Json.Linq;
using SyraVan.Certificates;
using Polly;

namespace TalriRel.Services
{
    [Service(typeof(IMeMoPushService))]
    public class MeMoPushSenderService : BaseRestRequestSenderService, IMeMoPushService
    {
        private readonly IMemoBuilder memoBuilder;
        private readonly IOrganisationService organisationService;
        /// <summary>
        /// Per-recipient limit checks in ValidateDataAgainstRecipientLimitations run only when both
        /// this cache and organisationService are non-null.
        /// </summary>
        private readonly INgDpOrganisationCache organisationCache;
        /// <summary>
        /// Used only by InsertNotification to resolve a scoped database context; when null, legal
        /// notifications are not stored.
        /// </summary>
        private readonly IWindsorContainer windsorContainer;

        /// <summary>
        /// dataAccessCache, certificateService and limitationService go to the base class, and
        /// dataAccessCache is read here through the inherited field.
        /// </summary>
        public MeMoPushSenderService(IMemoBuilder memoBuilder, IDataAccessCache dataAccessCache, ICertificateService certificateService, IOrganisationService organisationService, INgDpOrganisationCache organisationCache, INgDpSenderLimitation limitationService, IWindsorContainer windsorContainer) : base(dataAccessCache, certificateService, limitationService)
        {
            this.memoBuilder = memoBuilder;
            this.organisationService = organisationService;
            this.organisationCache = organisationCache;
            this.windsorContainer = windsorContainer;
        }


        public void SendMeMo(IOutboundMail mail)
        {
            var messageId = string.Empty;
            // Read once per mail. When true, each recipient written to the results has its last
            // four values masked by HideLast4ValuesInCpr.
            var anonymize = dataAccessCache.GetSystemParameterAsBool(SystemParameterType.EboksNgdpAndMitdkAnonymizeRecipientsInReceipt, mail.CustomerAlias);
            var result = new List<NgDpDeliveryItemResult>();
           
            // Each element of the returned list becomes one task below, so the list's Count is
            // also the number of parallel sends.
            var deliveryData = memoBuilder.CreateMemoThreadParts(mail);
            
            // Runs before any task starts, so a limit breach throws here and nothing is posted.
            ValidateDataAgainstRecipientLimitations(mail, deliveryData);

            mail.AddToMailFlow($"Splitting NgDP delivery in {deliveryData.Count} threads");

            var taskList = new List<Task>();
            var taskFactory = new TaskFactory();
            // Start of the whole send, used for the total duration written to the mail flow.
            var recipientsProcessedTimestamp = Time.Now();
            // Pairs each part with its position. The index only labels the log lines of that
            // part's task.
            foreach (var part in deliveryData.Select((p, index) => new { Data = p, Index = index }))
            {
                // LongRunning asks the scheduler for a dedicated thread instead of a pool thread.
                // The task returns the shared list, but the caller reads result directly after
                // WaitAll.
                var taskItem = taskFactory.StartNew(() =>
                {
                    var processedTimestamp = Time.Now();
                    var processedMessages = 0;
                    var threadIndex = part.Index;
                    foreach (var massDeliveryItem in part.Data.MassDeliveryItems)
                    {
                        // Logs progress after every 100 mass delivery items (100, 200, …).
                        // processedMessages counts items, not individual messages, because it is
                        // incremented once per item after the inner loop.
                        if (processedMessages > 0 && processedMessages % 100 == 0)
                        {
                            LocalSerilogLogger.Information(mail.CustomerAlias, $"{processedMessages} ngDp messsages of {part.Data.MassDeliveryItems.Count} handled in thread task {threadIndex}");
                        }
                        // A single mass delivery item can expand into several messages; each is
                        // sent, timed and recorded on its own.
                        foreach (var message in part.Data.MessagesFromMassDeliveryItem(massDeliveryItem))
                        {
                            // Every task writes to this one variable, so the MessageId stored on
                            // the delivery result is whichever header was assigned last.
                            messageId = message.MessageHeader.messageID;

                            var timestamp = Time.Now();
                            var messageUuid = Guid.Parse(message.MessageHeader.messageUUID);
                            // Uses recipientID alone, or "recipientID.contactPointID" when a
                            // non-blank contact point is present. For example, recipient X with
                            // contact point Y gives "X.Y".
                            var recipient = string.IsNullOrWhiteSpace(message.MessageHeader.Recipient.ContactPoint?.contactPointID) ?
                                message.MessageHeader.Recipient.recipientID : $"{message.MessageHeader.Recipient.recipientID}.{message.MessageHeader.Recipient.ContactPoint.contactPointID}";
                            if (anonymize)
                            {
                                recipient = recipient.HideLast4ValuesInCpr();
                            }

                            try
                            {
                                var xmlMemoContent = memoBuilder.ToXmlContent(message, mail.CustomerAlias);
                                // Handles any exception and retries twice, waiting 10 ms and then
                                // 100 ms, so there are at most three attempts. If the third
                                // attempt fails, the exception reaches the catch below and the
                                // message is recorded as failed instead of stopping the task.
                                var retryPolicy = Policy.Handle<Exception>().WaitAndRetry(new[]
                                {
                                    TimeSpan.FromMilliseconds(10),
                                    TimeSpan.FromMilliseconds(100)
                                });
                                // The message UUID goes into the query string. Sender ID and
                                // customer alias are passed to the inherited SendPostRequest.
                                retryPolicy.Execute(() => SendPostRequest(xmlMemoContent, $"/memos/?memo-message-uuid={message.MessageHeader.messageUUID}", message.MessageHeader.Sender.senderID, mail.CustomerAlias));
                                // Reached only after the post succeeded. InsertNotification logs
                                // and swallows its own errors, so a failed insert never marks the
                                // message as failed.
                                if (message.MessageHeader.legalNotification)
                                {
                                    InsertNotification(new LegalNotification 
                                    {
                                        Created = Time.Now(), 
                                        From = mail.FromAdd, 
                                        OriginalFrom = mail.OriginalFromAdd, 
                                        MessageUuid = messageUuid
                                    },
                                    mail.CustomerAlias);
                                }
                                // Duration covers XML building, all retry attempts and the
                                // notification insert. Type is parsed by name from the header's
                                // messageType into NgDpMessageType.
                                AddResult(result, new NgDpDeliveryItemResult 
                                {
                                    Duration = Time.Now().Subtract(timestamp),
                                    ExecutionTime = Time.Now(),
                                    MessageUuid = messageUuid,
                                    Recipient = recipient,
                                    Type = Enum.Parse<NgDpMessageType>(message.MessageHeader.messageType.ToString())
                                });
                            }
                            catch(Exception ex)
                            {
                                // A failure affects only this message: it is logged, recorded with
                                // ErrorMessage set, and the loop continues with the next message.
                                LocalSerilogLogger.Error(ex, mail.CustomerAlias, $"Error in NgDP handling in thread task {threadIndex}");
                                AddResult(result, new NgDpDeliveryItemResult { 
                                    Duration = Time.Now().Subtract(timestamp), 
                                    ExecutionTime = Time.Now(), 
                                    MessageUuid = messageUuid, 
                                    Recipient = recipient, 
                                    Type = Enum.Parse<NgDpMessageType>(message.MessageHeader.messageType.ToString()),
                                    ErrorMessage = ex.Message 
                                });
                            }
                        }
                        processedMessages++;
                    }
                    LocalSerilogLogger.Information(mail.CustomerAlias, $"NgDp thread task {threadIndex} completed and {part.Data.MassDeliveryItems.Count} ngDp messsages handled (duration={(Time.Now().Subtract(processedTimestamp).TotalMilliseconds)} ms)");
                    return result;
                }, TaskCreationOptions.LongRunning);
                taskList.Add(taskItem);
            }
            // Blocks until every part has finished. An exception thrown outside the per-message
            // try faults its task, and WaitAll then throws an AggregateException.
            Task.WaitAll(taskList.ToArray());
            // Counts include failed results. The two error flags are true when at least one result
            // of that type carries an ErrorMessage.
            var memoCount = result.Count(r => r.Type == NgDpMessageType.DIGITALPOST);
            var nemSmsCount = result.Count(r => r.Type == NgDpMessageType.NEMSMS);
            var memoErrors = result.Any(r => r.Type == NgDpMessageType.DIGITALPOST && r.ErrorMessage != null);
            var smsErrors = result.Any(r => r.Type == NgDpMessageType.NEMSMS && r.ErrorMessage != null);
            // Assigned before the zero-memo check below, so the results stay on the mail even when
            // that exception is thrown.
            mail.NgDpDeliveryResult = new NgDpDeliveryResult 
                { 
                    MessageId = messageId, 
                    MemoCount = memoCount, 
                    MemoErrors = memoErrors, 
                    NemSmsCount = nemSmsCount,
                    NemSmsErrors = smsErrors,
                    NgDpDeliveryItemResults = result 
                };
            mail.AddToMailFlow($"{memoCount} MeMo's send {(memoErrors ? "with errors" : "")} to NgDP (duration={Time.Now().Subtract(recipientsProcessedTimestamp).TotalMilliseconds} ms)");
            if (nemSmsCount>0)
            {
                mail.AddToMailFlow($"{nemSmsCount} NemSms notifications send {(smsErrors ? "with errors" : "")} to NgDP");
            }
            // Throws when no DIGITALPOST result was recorded at all, for example when the parts
            // produced only NemSms messages or no messages.
            if (memoCount == 0)
            {
                throw new Exception("Unexpected error occured. No MeMo's created");
            }
        }

        /// <summary>
        /// Throws IxnebexSystemException with a user-facing message when the global caps or any
        /// recipient's limits are exceeded, and returns normally otherwise. Both size and
        /// attachment count are measured once, on a single message, and then applied to every
        /// recipient.
        /// </summary>
        public void ValidateDataAgainstRecipientLimitations(IOutboundMail mail, List<MassDeliveryData> deliveryData)
        {
            // First() throws InvalidOperationException if deliveryData is empty or the first part
            // has no items. Only the last message of the first item of the first part is measured.
            var firstMessagePart = deliveryData.First();
            var messageBody = firstMessagePart.MessageBody;
            var lastMessage = firstMessagePart.MessagesFromMassDeliveryItem(firstMessagePart.MassDeliveryItems.First()).Last();

            // Divides by 1,048,576 bytes per MB. For example, 52,428,800 bytes gives 50.0.
            var messageSizeInMb = (double)memoBuilder.MessageSizeInBytes(lastMessage) / 1048576;
            // Counts additional and technical documents from the first part's body; the main
            // document is not counted.
            var numberOfAttachements = messageBody.AdditionalDocument.Length + messageBody.TechnicalDocument.Length;
            mail.AddToMailFlow($"Calculated NgDpMessageSize={messageSizeInMb} MB and NumberOfAttachments={numberOfAttachements}");
            // Throws above 99.5 MB or above 10 attachments. The message template receives the two
            // caps, then the measured size and the measured count, in that order.
            if (messageSizeInMb > 99.5 || numberOfAttachements > 10)
            {
                throw new IxnebexSystemException($"MeMo is over the max limits allowed by NgDP ({messageSizeInMb} MB with {numberOfAttachements} attachments)", string.Format(dataAccessCache.GetMessage(MessageType.MsgSendMemoFailedBecauseOfMaxLimitations, mail.CustomerAlias), 99.5, 10, messageSizeInMb, numberOfAttachements));
            }
            // Per-file cap is 10 × 1024 × 1024 = 10,485,760 in content length. It is checked
            // across the files of the main, additional and technical documents.
            if (lastMessage.MessageBody.MainDocument.File.Any(f => f.content.Length > 10 * 1024 * 1024) ||
                lastMessage.MessageBody.AdditionalDocument.SelectMany(a => a.File).Any(f => f.content.Length > 10 * 1024 * 1024) ||
                lastMessage.MessageBody.TechnicalDocument.SelectMany(a => a.File).Any(f=>f.content.Length > 10*1024*1024))
            {
                throw new IxnebexSystemException("A MeMo attachement may not exceed 10 MB", dataAccessCache.GetMessage(MessageType.MsgSendMemoFailedBecauseOfMaxLimitationOnAttachment, mail.CustomerAlias));
            }


            if (organisationCache != null && organisationService != null)
            {
                var removeErrors = new List<string>();
                // Checks every item of every part, not only the first one that was measured.
                foreach (var item in deliveryData.SelectMany(d => d.MassDeliveryItems))
                {
                    // Cached by recipient ID and contact point ID. On a cache miss, the callback
                    // asks organisationService for the recipient's contact points as seen from
                    // this item's sender.
                    var limit = organisationCache.Get(item.MessageHeader.Recipient.recipientID, item.MessageHeader.Recipient.ContactPoint?.contactPointID, () => organisationService.GetContactPoints(item.MessageHeader.Recipient.recipientID, item.MessageHeader.Sender.senderID, mail.CustomerAlias));
                    // A recipient fails only when its threshold is strictly below the measured
                    // value. A limit exactly equal to the size or the count passes.
                    if (limit.MemoSizeThresholdMb < messageSizeInMb || limit.AllowedNumberOfAttachments < numberOfAttachements)
                    {
                        // Builds "label (contactPointID) for recipientID" when a contact point is
                        // set, otherwise "label (recipientID)", with labels and IDs masked.
                        var recipientName = !string.IsNullOrWhiteSpace(item.MessageHeader.Recipient.ContactPoint?.contactPointID) ? 
                            (item.MessageHeader.Recipient.ContactPoint.label?.HideLast4ValuesInCpr() + " (" + item.MessageHeader.Recipient.ContactPoint.contactPointID + ") for " + item.MessageHeader.Recipient.recipientID?.HideLast4ValuesInCpr()) :
                            item.MessageHeader.Recipient.label?.HideLast4ValuesInCpr() + " (" + item.MessageHeader.Recipient.recipientID?.HideLast4ValuesInCpr() + ")";
                        // Formats the size with the da-DK culture and the "##.###" pattern, so
                        // 12.3456 becomes "12,346".
                        removeErrors.Add(string.Format(dataAccessCache.GetMessage(MessageType.MsgSendMemoFailedBecauseOfLimitationsRecipeint, mail.CustomerAlias), recipientName, limit.MemoSizeThresholdMb, limit.AllowedNumberOfAttachments, messageSizeInMb.ToString("##.###", CultureInfo.CreateSpecificCulture("da-DK")), numberOfAttachements));
                    }
                }
                // All offending recipients are collected first, so a single exception lists every
                // one of them, one per line, under the general header message.
                if (removeErrors.Any())
                {
                    var removeInformation = dataAccessCache.GetMessage(MessageType.MsgSendMemoFailedBecauseOfLimitations, mail.CustomerAlias) + Environment.NewLine;
                    removeInformation += removeErrors.JoinToString(Environment.NewLine);
                    throw new IxnebexSystemException($"MeMo is over the max limits allowed for some recipients", removeInformation);
                }
            }
        }

        /// <summary>
        /// Every task adds results through this method. Locking on the list itself keeps concurrent
        /// Add calls from corrupting it.
        /// </summary>
        private void AddResult(List<NgDpDeliveryItemResult> list, NgDpDeliveryItemResult newItem)
        {
            lock (list)
            {
                list.Add(newItem);
            }
        }

        /// <summary>
        /// Never lets an exception escape. It returns silently when no container is set or the
        /// feature is disabled, and it logs any database failure.
        /// </summary>
        public virtual void InsertNotification(LegalNotification legalNotification, string customerAlias)
        {
            if (windsorContainer == null) return;
            try
            {
                // Both the enable flag and a non-blank CVR parameter are required; missing either
                // one skips the insert.
                if (!dataAccessCache.GetSystemParameterAsBool(SystemParameterType.NgDpEnableLegalNotification, customerAlias) ||
                    string.IsNullOrWhiteSpace(dataAccessCache.GetSystemParameter(SystemParameterType.NgDpEnableLegalNotificationCvr, customerAlias)))
                    return;
                // The context is resolved inside a container scope and released in the finally
                // block, even when the transaction fails.
                using (var scope = windsorContainer.BeginScope())
                {
                    var context = windsorContainer.Resolve<ILegalNotificationContext>();
                    try
                    {
                        using (var trans = context.BeginTransaction())
                        {
                            try
                            {
                                new LegalNotificationRepository(context).Insert(legalNotification);
                                context.SaveChanges();
                                context.CommitTrancaction();
                               
                            }
                            catch (Exception)
                            {
                                // Rolls back, then rethrows to the outer catch, which logs the
                                // failure without rethrowing.
                                context.RolleBackTransaction();
                                throw;
                            }
                        }
                    }
                    finally
                    {
                        windsorContainer.Release(context);
                    }
                }
            }
            catch (Exception ex)
            {
                LocalSerilogLogger.Error(ex, customerAlias, "failed to store LegalNotification in database");
            }
        }
    }

    /// <summary>
    /// Data holder pairing a message UUID and recipient with a Receipt and its creation time.
    /// </summary>
    public class NgDpReceiptLinkItem
    {
        public string MessageUuid
        {
            get;
            set;
        }

        public DateTime Created
        {
            get;
            set;
        }

        public string RecipientId
        {
            get;
            set;
        }

        public Receipt Receipt
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Data holder describing one delivery together with its receipt link items.
    /// </summary>
    public class NgDpReceiptLinkData
    {
        /// <summary>
        /// TimeStamp when delivery took place
        /// </summary>
        public DateTime Created
        {
            get;
            set;
        }

        /// <summary>
        /// Id of message as declated by sender in message
        /// </summary>
        public string MessageId
        {
            get;
            set;
        }

        /// <summary>
        /// MailAddress that is the source of the delivery.
        /// </summary>
        public string MailAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Subject of the message.
        /// </summary>
        public string Subject
        {
            get;
            set;
        }

        public string Cvr
        {
            get;
            set;
        }

        public string ContactPointId
        {
            get;
            set;
        }

        /// <summary>
        /// Set true once all receipt links for the delivery have been added.
        /// </summary>
        public bool AllLinksAdded
        {
            get;
            set;
        }

        /// <summary>
        /// Receipt link items stored by a string key.
        /// </summary>
        public Dictionary<string, NgDpReceiptLinkItem> LinkItems
        {
            get;
            set;
        }
    }
}
