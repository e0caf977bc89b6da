/*
 * Loads mailbox settings from two files in one folder under the local application data directory.
 * One file is encrypted and comma-separated, and is decrypted with a caller-supplied password. The
 * other is a plain semicolon-separated list of tunnel mailboxes. The constructor fixes both paths,
 * and each read method checks that its file exists through the file service before reading it.
 * Each decrypted line becomes a MailBox whose columns are pulled out by Parse, which converts one
 * field or handles a missing one.
 */
using DorneNia.Container;
using DorneNia.Filehandling;
using DorneNia.Types;
using SyraVan.Crypto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DralaLix.MailboxFile
{
    [Service(typeof(IMailboxConfigurationFileService))]
    public class MailboxConfigurationFileService : IMailboxConfigurationFileService
    {
        private readonly IFileService fileService;
        private readonly ICryptoService cryptoService;
        private readonly string mailBoxfileAndPath;
        private readonly string tunnelMailBoxfileAndPath;
        private readonly string filePath;

        public MailboxConfigurationFileService(IFileService fileService, ICryptoService cryptoService)
        {
            this.fileService = fileService;
            this.cryptoService = cryptoService;
            // Both files sit in this folder, so only the two file names differ.
            filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvevel", "IXNEBEX");
            mailBoxfileAndPath = Path.Combine(filePath, @"conf.sys");
            tunnelMailBoxfileAndPath = Path.Combine(filePath, @"TunnelMail.csv");
        }

        /// <summary>
        /// Reports only the encrypted mailbox file; the tunnel file's path is not exposed.
        /// </summary>
        public string FileLocation => mailBoxfileAndPath;

        /// <summary>
        /// Checks the encrypted mailbox file only, not the tunnel file.
        /// </summary>
        public bool FileExist => fileService.FileExist(mailBoxfileAndPath);

        public List<MailBox> ReadMailBoxesFromFile(string password)
        {
            var result = new List<MailBox>();
            // A missing file yields one default-constructed MailBox rather than an empty list, so
            // callers still get one entry.
            if (!fileService.FileExist(mailBoxfileAndPath))
            {
                result.Add(new MailBox());
                return result;
            }

            // The whole file is decrypted at once, and lines and columns are split from the
            // resulting plaintext.
            var fileContent = cryptoService.Decrypt(fileService.ReadFile(mailBoxfileAndPath), password, 128);

            // Empty lines are dropped before indexing, so the index below counts only non-empty
            // lines. Columns split on every comma with no quoting.
            result.AddRange(fileContent.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                                       .Select(mailboxtext => mailboxtext.Split(',').ToList())
                                       .Select((mailboxItems, index) =>
                                        {
                                            return new MailBox
                                            {
                                                MailBoxType = (index == 1) ? DorneNia.EnumTypes.MailBoxType.SecuredDefaultTunnelMailBox : (index == 0 ? DorneNia.EnumTypes.MailBoxType.SystemMailBox : DorneNia.EnumTypes.MailBoxType.SecuredMailBox),
                                                DisplaySenderName = Parse<string>(mailboxItems, 0, true),
                                                PasswordToMailAccount = Parse<string>(mailboxItems, 1, true),
                                                Username = Parse<string>(mailboxItems, 2, true),
                                                ImapServer = Parse<string>(mailboxItems, 3, true),
                                                SmtpMailAddress = Parse<string>(mailboxItems, 4, true),
                                                MailAddress = Parse<string>(mailboxItems, 4, true),
                                                ImapPort = Parse<int>(mailboxItems, 5, true),
                                                SendBufferSize = Parse<int>(mailboxItems, 6, true),
                                                ConnectTimeout = Parse<int>(mailboxItems, 7, true),
                                                ImapSsl = Parse<bool>(mailboxItems, 8, true),
                                                SmtpSsl = Parse<bool>(mailboxItems, 9, true),
                                                StartTls = Parse<bool>(mailboxItems, 10, true),
                                                ImapStartTls = Parse<bool>(mailboxItems, 10, true),
                                                SmtpPort = Parse<int>(mailboxItems, 11, true),
                                                SmtpServer = Parse<string>(mailboxItems, 12, false),
                                                AlwaysSecure = Parse<bool>(mailboxItems, 13, false),
                                                SmtpAuth = Parse<string>(mailboxItems, 14, false),
                                                DigitalPostConfig = $"##DKALIndholdstype=161829##{Environment.NewLine}##DKALSysId=1875##{Environment.NewLine}"

                                            };
                                        }));
            // AddRange enumerates the query right away, so any Parse or conversion exception
            // escapes here and no partial list is returned.
            return result;
        }

        public List<TunnelMailBox> ReadTunnalMailBoxesFromFile()
        {
            var result = new List<TunnelMailBox>();
            // Unlike the mailbox file, a missing tunnel file gives an empty list.
            if (!fileService.FileExist(tunnelMailBoxfileAndPath))
            {
                return result;
            }

            // This file is read as plain text without decryption. Lines without exactly three
            // semicolon-separated fields are skipped silently.
            result.AddRange(fileService.ReadFile(tunnelMailBoxfileAndPath)
                                       .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                                       .Select(line => line.Split(';').ToList())
                                       .Where(items => items.Count() == 3)
                                       .Select(items =>
                                       {
                                           return new TunnelMailBox()
                                           {
                                               Name = items[0],
                                               MailBoxDomaine = items[1],
                                               MailBox = items[2],
                                           };
                                       })
                                       );
            return result;
        }

        /// <summary>
        /// Returns field itemLocation converted to T. For example, with 12 fields, index 11 is the
        /// last valid one, and index 12 either throws or returns default(T): null, 0 or false.
        /// </summary>
        public T Parse<T>(List<string> mailboxItems, int itemLocation, bool exceptionLocationDoesNotExist)
        {
            if ((mailboxItems.Count - 1) < itemLocation)
            {
                if (exceptionLocationDoesNotExist)
                {
                    throw new Exception("Unexpected result when decrypting file.");
                }
                return default(T);
            }


            // Convert.ChangeType uses the current culture and throws when the text doesn't fit T,
            // such as "abc" read as an int.
            return (T)Convert.ChangeType(mailboxItems.Skip(itemLocation).First(), typeof(T));
        }
    }
}
