using GalaSoft.MvvmLight.Messaging;

namespace RentaRex
{
    /// <summary>
    /// Login data of the configuration client and its messenger, shared by the view models and
    /// the REST clients. A plain class: the WPF Application it was part of is not built here.
    /// </summary>
    public class App
    {
        public static string RestApiUrl { get; set; }

        public static string Username { get; set; }

        public static string Password { get; set; }

        public static string ApiKey { get; set; }

        public static bool LoginInformationRequired { get; set; }

        /// <summary>
        /// The view models send their user notifications here.
        /// </summary>
        public static IMessenger Messenger => GalaSoft.MvvmLight.Messaging.Messenger.Default;
    }
}
