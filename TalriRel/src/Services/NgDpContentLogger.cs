/*
 * Writes debugging copies of NgDP content into a folder given by a per-customer system parameter,
 * and does nothing when the parameter is empty or the folder does not exist. Each file name starts
 * with the current local time, down to five fractional-second digits, followed by the given
 * postfix. The string overload takes raw content and an extension and only logs errors. The
 * Message overload serializes the MeMo message as indented JSON.
 */
using System;
using System.IO;
using System.Text;
using DorneNia.Container;
using BraraTor;
using Dk.Digst.Digital.Post.Memolib.Model;
using DorneNia.EnumTypes;
using Newtonsoft.Json;
using DorneNia.Logging;
using TalriRel.Services.Interfaces;

namespace TalriRel.Services
{
    [Service(typeof(INgDpContentLogger))]
    public class NgDpContentLogger : INgDpContentLogger
    {
        private readonly IDataAccessCache dataAccessCache;

        public NgDpContentLogger(IDataAccessCache dataAccessCache)
        {
            this.dataAccessCache = dataAccessCache;
        }

        public void LogContent(string filePostFix, string content, string customerAlias, string fileExt = "xml")
        {
            try
            {
                var logPath = dataAccessCache.GetSystemParameter(SystemParameterType.NgDpDebugLogFolder, customerAlias);
                if (!string.IsNullOrWhiteSpace(logPath) && Directory.Exists(logPath))
                {
                    // For example, a postfix of "send" with the default extension gives a name
                    // such as <timestamp>.send.xml in the configured folder.
                    System.IO.File.WriteAllText(Path.Combine(logPath, $"{DateTime.Now:yyyyMMddHHmmssfffff}.{filePostFix}.{fileExt}"), content, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                LocalSerilogLogger.Error(ex, customerAlias, "unexpected error trying to log NgDP content for debugging");
            }
        }

        /// <summary>
        /// Unlike the string overload, this one has no try/catch, so IO and serialization errors
        /// reach the caller. A null message writes nothing.
        /// </summary>
        public void LogContent(string filePostFix, Message memoMessage, string customerAlias)
        {
            if (memoMessage != null)
            {
                var logPath = dataAccessCache.GetSystemParameter(SystemParameterType.NgDpDebugLogFolder, customerAlias);
                if (!string.IsNullOrWhiteSpace(logPath) && Directory.Exists(logPath))
                {
                    System.IO.File.WriteAllText(Path.Combine(logPath, $"{DateTime.Now:yyyyMMddHHmmssfffff}.{filePostFix}.json"), JsonConvert.SerializeObject(memoMessage, Formatting.Indented), Encoding.UTF8);
                }
            }
        }
    }
}
