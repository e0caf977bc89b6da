/*
 * Produces HTML describing available versions from the release server, or an error page instead.
 * Execute reads the version-info URL, user and password from the "default" customer's system
 * parameters, falling back to each type's DefaultDescriptionAttribute text. It decrypts the
 * password when it is AES-encrypted and a root password exists, then passes all three values to
 * the updater service. The returned version information is rendered through
 * UpdateNotification.CreateHtml. Any exception on the way, including the one for missing settings,
 * is caught and turned into a small HTML page that carries its message.
 */
using DorneNia.AutoUpdate;
using DorneNia.Container;
using DorneNia.Extensions;
using SyraVan.Crypto;
using LorveTix.Entities;
using LorveTix.Repositories;
using LorveTix.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DralaLix.WorkTasks
{
    [Service(typeof(GetVersionHtmlFromReleaseServerWorkTask))]
    public class GetVersionHtmlFromReleaseServerWorkTask : IWorkTask
    {
        private readonly IUpdaterService updaterService;
        private readonly ISystemParameterRepository systemParameterRepository;
        private readonly ICryptoService cryptoService;
        private readonly IRootPassword rootPassword;

        public GetVersionHtmlFromReleaseServerWorkTask() { }
        public GetVersionHtmlFromReleaseServerWorkTask(IUpdaterService updaterService, ISystemParameterRepository systemParameterRepository, ICryptoService cryptoService, IRootPassword rootPassword)
        {
            this.updaterService = updaterService;
            this.systemParameterRepository = systemParameterRepository;
            this.cryptoService = cryptoService;
            this.rootPassword = rootPassword;
        }

        public string Html { get; set; }

        public void Execute()
        {
            try
            {
                var parameters = systemParameterRepository.GetAllByCustomer("default").ToList();
                var versionUrl = GetParameterTypeValue(parameters, DorneNia.EnumTypes.SystemParameterType.IxnebexVersionInfoUrl);
                var release = GetParameterTypeValue(parameters, DorneNia.EnumTypes.SystemParameterType.IxnebexUpdateUrlUser);
                var password = GetParameterTypeValue(parameters, DorneNia.EnumTypes.SystemParameterType.IxnebexUpdateUrlPassword);

                // Without a root password, the stored encrypted text is passed on unchanged.
                if (password.IsAesEncryptedWithIv() && rootPassword.HasPassword())
                {
                    password = cryptoService.Decrypt(password, rootPassword.GetPassword(), 256);
                }

                if (string.IsNullOrWhiteSpace(versionUrl) || string.IsNullOrWhiteSpace(release) || string.IsNullOrWhiteSpace(password))
                {
                    // This lands in the surrounding catch, so callers see the message inside the
                    // error HTML rather than as an exception.
                    throw new Exception("In order to retrieve version info from the release server the following systemparameters must be spceified: IxnebexVersionInfoUrl, IxnebexUpdateUrlUser and IxnebexUpdateUrlPassword");
                }
                else
                {
                    var updateNotification = new UpdateNotification()
                    {
                        VersionInformation = updaterService.GetVersionInfo(versionUrl, release, password)
                    };

                    Html = updateNotification.CreateHtml(false, false);
                }
            }
            catch (Exception ex)
            {
                // Because of this catch, Html is always set after Execute, either to the rendered
                // version info or to this fallback page.
                Html = "<html>\r\n<body>\r\n<div>\r\n<p>Failed to retrieve version info.</p>\r\n<p>" + ex.Message + "</p>\r\n</div>\r\n</body>\r\n</html>";
            }
        }

        private string GetParameterTypeValue(List<LorveTix.Entities.SystemParameter> parameters, DorneNia.EnumTypes.SystemParameterType systemParameterType)
        {
            // A missing row or a blank value falls back to the enum member's
            // DefaultDescriptionAttribute Description. The member must carry that attribute, or
            // First throws and Execute produces the error HTML.
            var value = parameters.FirstOrDefault(p => p.ParameterType == systemParameterType)?.Value;
            if (string.IsNullOrWhiteSpace(value))
            {
                var fieldInfo = typeof(DorneNia.EnumTypes.SystemParameterType).GetFields(BindingFlags.Static | BindingFlags.Public).First(s => (DorneNia.EnumTypes.SystemParameterType)s.GetValue(s) == systemParameterType);
                var defaultAttr = (DorneNia.EnumTypes.DefaultDescriptionAttribute)fieldInfo.GetCustomAttributes(typeof(DorneNia.EnumTypes.DefaultDescriptionAttribute)).First();
                value = defaultAttr.Description;
            }

            return value;
        }
    }
}
