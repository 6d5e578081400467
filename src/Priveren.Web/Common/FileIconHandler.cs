namespace Priveren.Web.Common
{
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Web;

    /// <summary>
    /// Finds the icon of a file type in images/fileicons/; a type without art gets the blank placeholder.
    /// </summary>
    public class FileIconHandler
    {
        public string GetFileIconImageUrl(string extension)
        {
            string url = "images/fileicons/" + extension.ToLower() + ".gif";
            if (Regex.IsMatch(extension, "^[A-Za-z0-9]+$") && File.Exists(HttpContext.Current.Server.MapPath(url)))
            {
                return url;
            }
            return "images/fileicons/blank.gif";
        }
    }
}
