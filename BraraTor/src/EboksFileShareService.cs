/*
 * Writes Eboks delivery receipts as semicolon-separated CSV files into per-customer shared folders
 * whose paths come from system parameters. EboksDelivery either writes the final receipt at once
 * or leaves a one-line tracking file in a folder derived from the message id. EboksBatchRecipt
 * later finds that tracking file for each batch result line, writes the final receipt and passes
 * the item to the caller's action. EboksBatchReciptCleanup prunes old tracking folders. Every
 * write goes through WriteContentToFile, which skips unset or missing folders and any path outside
 * the target folder.
 */
using DorneNia;
using DorneNia.Container;
using DorneNia.EnumTypes;
using DorneNia.Logging;
using DorneNia.Types;
using Polly;
using System;
using System.IO;
using System.Text;

namespace BraraTor
{
	[Service(typeof(IEboksFileShareService))]
	public class EboksFileShareService : IEboksFileShareService
	{
		private readonly IDataAccessCache dataAccessCache;
		public EboksFileShareService(IDataAccessCache dataAccessCache)
		{
			this.dataAccessCache = dataAccessCache;
		}
		public void EboksDelivery(string messageId, string materialType, string recipient, IOutboundMail mail, MailBox mailBox, string errMsg, bool signatureRequest)
		{
			try
			{
				// The receipt is written at once when the parameter for this delivery kind (single
				// or mass) asks for it, when no tracking folder is configured, when an error
				// message is present, or for a signature request. Otherwise a tracking file waits
				// for the batch result.
				if ((!mail.EboksMassDelivery && dataAccessCache.GetSystemParameterAsBool(SystemParameterType.EboksPrivateRestDeliverImmediatelyDefault, mail.CustomerAlias) || mail.EboksMassDelivery && dataAccessCache.GetSystemParameterAsBool(SystemParameterType.EboksPrivateRestMassDeliverImmediatelyDefault, mail.CustomerAlias) || string.IsNullOrWhiteSpace(dataAccessCache.GetSystemParameter(SystemParameterType.EboksPrivateRestBatchDeliveryTrackingSharedFolder, mail.CustomerAlias))
					 || !string.IsNullOrWhiteSpace(errMsg)) || signatureRequest)
				{
					var csvContent = new StringBuilder();
					csvContent.AppendLine("MessageId;SubjectMailId;MaterialType;Recipient;Result;MailSubject");
					// Semicolons are removed from the error and the subject because ';' separates
					// the fields. A null errMsg gives OK; any other value gives a FAILED result.
					csvContent.AppendLine($"{messageId};{mail.EboksReceiptCsvMailLink};{materialType};{recipient};{(errMsg == null ? "OK" : "FAILED: " + errMsg.Replace(";", ""))};{mail.Subject?.Replace(";", "")}");
					WriteContentToFile(mail.CustomerAlias, dataAccessCache.GetSystemParameter(SystemParameterType.EboksPrivateRestOutboundReceiptSharedFolder, mail.CustomerAlias), $"{messageId}-{mailBox.MailAddress.Replace("@", ".")}.csv", csvContent.ToString());
				}
				else
				{
					string fileName = $"{messageId}.csv";
					string extractTrackingFolderName = ExtractTrackingFolderName(messageId, mail.CustomerAlias);
					// Created here because WriteContentToFile only logs and skips a folder that
					// does not exist.
					if (!Directory.Exists(extractTrackingFolderName))
					{
						Directory.CreateDirectory(extractTrackingFolderName);
					}
					// This line has no header, and its field order must match what
					// EboksBatchRecipt reads back: index 3 original sender, 4 mailbox address, 5
					// receipt mail type as a number, 6 subject.
					string content = $"{messageId};{mail.EboksReceiptCsvMailLink};{materialType};{mail.OriginalFromAdd};{mailBox.MailAddress};{(int)mailBox.ReceiptMailType};{mail.Subject?.Replace(";", "")}";
					WriteContentToFile(mail.CustomerAlias, extractTrackingFolderName, fileName, content);
				}
			}
			catch (Exception ex)
			{
				dataAccessCache.LogError(ex, mail.CustomerAlias, false, "Failed to save Eboks receipt in shared folder because of unexpected error");
			}
		}		
		public void EboksBatchRecipt(string data, Action<EboksBatchReciptDataItem> processAction, string customerAlias)
		{
			// Each non-empty line is one result, and fields are taken by position: 0 recipient, 3
			// message id, 5 numeric code, and an optional 6 message.
			foreach (string line in data.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
			{

				try
				{
					string[] parsedLine = line.Split(new string[] { ";" }, StringSplitOptions.None);
					var eboksBatchReceiptDataItem = new EboksBatchReciptDataItem();
					eboksBatchReceiptDataItem.Recipient = parsedLine[0].Trim();
					eboksBatchReceiptDataItem.MessageId = parsedLine[3].Trim();
					eboksBatchReceiptDataItem.Code = int.Parse(parsedLine[5].Trim());
					if (parsedLine.Length > 6)
					{
						eboksBatchReceiptDataItem.Message = parsedLine[6];
					}
					else if (eboksBatchReceiptDataItem.Code != 0)
					{
						// A non-zero code with no message text gets a generated one; for example,
						// code 7 becomes "Eboks delivery failed: 7". A zero code leaves Message
						// null.
						eboksBatchReceiptDataItem.Message = "Eboks delivery failed: " + eboksBatchReceiptDataItem.Code;
					}
					// Find csv with given MessageId
					string extractTrackingFolderName = ExtractTrackingFolderName(eboksBatchReceiptDataItem.MessageId, customerAlias);
					string trackingFileName = $"{eboksBatchReceiptDataItem.MessageId}.csv";
					string filePath = Path.Combine(extractTrackingFolderName, trackingFileName);
					string trackingParentFolder = dataAccessCache.GetSystemParameter(SystemParameterType.EboksPrivateRestBatchDeliveryTrackingSharedFolder, customerAlias);
					// The tracking path is built from the message id, so it is checked to stay
					// inside the tracking folder. A line with no tracking file is skipped without
					// any log entry.
					if (IsPathInsideFolder(trackingParentFolder, filePath) && File.Exists(filePath))
					{
						string[] details = File.ReadAllText(filePath, Encoding.UTF8).Split(new string[] { ";" }, StringSplitOptions.None);
						string subjectMailId = details[1]?.Trim() ?? "";
						string materialType = details[2]?.Trim() ?? "";
						eboksBatchReceiptDataItem.From = details[3]?.Trim() ?? "";
						string mailboxAddress = details[4]?.Trim() ?? "";
						eboksBatchReceiptDataItem.MailBoxAddress = mailboxAddress;
						eboksBatchReceiptDataItem.ReceiptMailType = (ReceiptMailType)int.Parse(details[5].Trim());
						eboksBatchReceiptDataItem.Subject = details[6]?.Trim() ?? "";
						
						StringBuilder csvContent = new StringBuilder();
						csvContent.AppendLine("MessageId;SubjectMailId;MaterialType;Recipient;Result;MailSubject");
						// Message is set whenever Code is non-zero, so the FAILED branch can call
						// Replace on it.
						csvContent.AppendLine($"{eboksBatchReceiptDataItem.MessageId};{subjectMailId};{materialType};{eboksBatchReceiptDataItem.Recipient};{(eboksBatchReceiptDataItem.Code == 0 ? "OK" : "FAILED: " + eboksBatchReceiptDataItem.Message.Replace(";", ""))};{eboksBatchReceiptDataItem.Subject}");
						WriteContentToFile(customerAlias, dataAccessCache.GetSystemParameter(SystemParameterType.EboksPrivateRestOutboundReceiptSharedFolder, customerAlias), $"{eboksBatchReceiptDataItem.MessageId}-{mailboxAddress.Replace("@", ".")}.csv", csvContent.ToString());

						if (!eboksBatchReceiptDataItem.MessageId.Contains("T"))
						{
							// Ignore test messages
							processAction.Invoke(eboksBatchReceiptDataItem);
						}
					}
				}
				catch (Exception ex)
				{

					// Rethrowing ends the loop, so the lines after a failing one are not
					// processed.
					LocalSerilogLogger.Error(ex, customerAlias, "Failed to handle Eboks batch recipt: " + line);
					throw;
				}

			}
		}


		public void EboksBatchReciptCleanup(string customerAlias)
		{
			DateTime now = Time.Now();
			string rootPath = dataAccessCache.GetSystemParameter(SystemParameterType.EboksPrivateRestBatchDeliveryTrackingSharedFolder, customerAlias);
			try
			{
				if (!string.IsNullOrWhiteSpace(rootPath))
				{
					// Walks root/<any folder>/<year>/<month>. Only folder names that parse as
					// integers are treated as years or months.
					foreach (string directory in Directory.EnumerateDirectories(rootPath))
					{
						foreach (string yearFolderPath in Directory.EnumerateDirectories(directory))
						{
							if (int.TryParse(Path.GetFileName(yearFolderPath), out int year))
							{
								// In January and February an earlier year falls to the else
								// branch, where month + 2 < now.Month can never hold, so nothing
								// in it is deleted until March.
								if (year < now.Year && now.Month > 2)
								{
									// Delete earlier years once the current month is past February
									Policy.Handle<Exception>().WaitAndRetry(new[] { TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5) })
										.Execute(() =>
										{
											LocalSerilogLogger.Information(customerAlias, "Deleting folder: " + yearFolderPath);
											// Polly retries after 1 s and again after 5 s, three
											// attempts in all. A final failure reaches the outer
											// catch, which logs it and stops the rest of the
											// cleanup.
											Directory.Delete(yearFolderPath, true);
										});
								}
								else
								{
									foreach (string monthFolderPath in Directory.EnumerateDirectories(yearFolderPath))
									{
										if (int.TryParse(Path.GetFileName(monthFolderPath), out int month))
										{
											// Example: in May (5), months 1 and 2 are deleted, and
											// month 3 is kept because 3 + 2 is not less than 5.
											if (month + 2 < now.Month)
											{
												// Delete months more than 2 months before the current month
												Policy.Handle<Exception>().WaitAndRetry(new[] { TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5) })
												.Execute(() =>
												{
													LocalSerilogLogger.Information(customerAlias, "Deleting folder: " + monthFolderPath);
													Directory.Delete(monthFolderPath, true);
												});
											}
										}
									}
								}
							}
						}

					}
				}
			}
			catch (Exception ex)
			{
				dataAccessCache.LogError(ex, customerAlias, false, "Failed to clean up Eboks receipt shared folder: " + rootPath);

			}
		}

		/// <summary>
		/// Splits the first 16 characters of the message id into nested folders of 6, 4, 2, 2 and 2
		/// characters under the tracking folder. A shorter id makes Substring throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		private string ExtractTrackingFolderName(string messageId, string customerAlias)
		{
			string year = messageId.Substring(0, 6);
			string month = messageId.Substring(6, 4);
			string day = messageId.Substring(10, 2);
			string hour = messageId.Substring(12, 2);
			string minute = messageId.Substring(14, 2);

			string trackingParentFolder = dataAccessCache.GetSystemParameter(SystemParameterType.EboksPrivateRestBatchDeliveryTrackingSharedFolder, customerAlias);
			return Path.Combine(trackingParentFolder, year, month, day, hour, minute);
		}

		public void SignatureInfoMessageRecieved(string xmlMessage, string customerAlias)
		{
			try
			{
				// A timestamp down to fractions of a second plus a GUID gives each stored response
				// its own file name.
				string fileName = Time.Now().ToString("yyyyMMddHHmmssfffff") + "-" + Guid.NewGuid().ToString("N") + ".xml";
				WriteContentToFile(customerAlias, dataAccessCache.GetSystemParameter(SystemParameterType.EboksPrivateRestSignatureXmlResponseSharedFolder, customerAlias), fileName, xmlMessage);
			}
			catch (Exception ex)
			{
				dataAccessCache.LogError(ex, customerAlias, false, "Failed to save Signature XML in shared folder because of unexpected error");
			}
		}

		private void WriteContentToFile(string customerAlias, string filePath, string filename, string content)
		{
			// An unset folder parameter turns the write off without a log entry, while a
			// configured folder that does not exist is logged as an error.
			if (string.IsNullOrWhiteSpace(filePath))
			{
				return;
			}

			if (!Directory.Exists(filePath))
			{
				dataAccessCache.LogError(customerAlias, false, "Unable to save eboks content to fileshare as it does not exist: " + filePath);
				return;
			}
			string fullFileName = Path.Combine(filePath, filename);
			if (!IsPathInsideFolder(filePath, fullFileName))
			{
				dataAccessCache.LogError(customerAlias, false, "Unable to save eboks content to fileshare as the file name is not inside the folder: " + filename);
				return;
			}
			// Retries once after 10 ms, two attempts in all. A second failure propagates to the
			// caller's catch.
			Policy.Handle<Exception>().WaitAndRetry(new[] { TimeSpan.FromMilliseconds(10) })
				.Execute(() =>
				{
					File.WriteAllText(fullFileName, content, Encoding.UTF8);
				});
		}

		private static bool IsPathInsideFolder(string folder, string path)
		{
			// The trailing separator stops a sibling folder with the same prefix from passing: for
			// the folder share, the path share2\x does not start with share\. The comparison
			// ignores case, and an empty folder means the current directory.
			string baseFullPath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				baseFullPath += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase);
		}
	}
}
