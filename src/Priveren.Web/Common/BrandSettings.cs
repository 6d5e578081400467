namespace Priveren.Web.Common
{
    using System.Web.UI;
    using Priveren.Web.Mail;

    /// <summary>
    /// Puts the brand of the installation on a page.
    /// </summary>
    public static class BrandSettings
    {
        /// <summary>
        /// Sets the page title to the brand name of the BrandName app setting.
        /// </summary>
        public static void BrandPage(Page page)
        {
            page.Title = AppSettings.GetSetting("BrandName", "iMail Web Client");
        }
    }
}
