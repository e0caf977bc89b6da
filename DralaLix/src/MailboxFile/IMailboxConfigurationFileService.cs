/*
 * Declares reading of password-decrypted mailboxes and tunnel mailboxes from files, plus the main
 * file's path and existence.
 */
using DorneNia.Types;
using System.Collections.Generic;

namespace DralaLix.MailboxFile
{
    public interface IMailboxConfigurationFileService
    {
        List<MailBox> ReadMailBoxesFromFile(string password);
        List<TunnelMailBox> ReadTunnalMailBoxesFromFile();
        string FileLocation { get; }
        bool FileExist { get; }
    }
}
