namespace Priveren.Web.Mail
{
    using System.IO;
    using System.Web;
    using IMailAPI_NET;

    /// <summary>
    /// Opens the IMail store of the MailRoot app setting (relative paths are taken from the application root).
    /// </summary>
    public static class MailSourceHelper
    {
        public static string MailRoot
        {
            get { return Path.Combine(HttpRuntime.AppDomainAppPath, AppSettings.GetSetting("MailRoot")); }
        }

        /// <summary>
        /// Creates the mail source of a user: the mail folders of his store folder.
        /// </summary>
        public static IMailSource GetMailSource(UserData user)
        {
            return new StoreMailSource(user, Path.Combine(MailRoot, user.Name));
        }
    }
}
