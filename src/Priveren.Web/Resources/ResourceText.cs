namespace Priveren.Web.Resources
{
    using System.Resources;

    /// <summary>
    /// The localized texts of the client, from Priveren.Web.Resources.Strings.
    /// </summary>
    public static class ResourceText
    {
        /// <summary>
        /// The base name must match the embedded resource. Texts follow the current UI culture.
        /// </summary>
        private static readonly ResourceManager Strings = new ResourceManager("Priveren.Web.Resources.Strings", typeof(ResourceText).Assembly);

        /// <summary>
        /// Gets the text of a key; an unknown key gives a text that contains "Missing".
        /// </summary>
        public static string GetString(string key)
        {
            // A key missing from every culture gives null, which is replaced by a visible text.
            return Strings.GetString(key) ?? "Missing resource: " + key;
        }

        /// <summary>
        /// Gets the localized name of INBOX, Sent, Drafts and Deleted; other folder names are given back as they are.
        /// </summary>
        public static string GetSpecialFolderName(string folderName)
        {
            // Comparison ignores case, so "INBOX" and "Inbox" both match.
            switch (folderName.ToLowerInvariant())
            {
                case "inbox":
                    return GetString("FolderInbox");
                case "sent":
                    return GetString("FolderSent");
                case "drafts":
                    return GetString("FolderDrafts");
                case "deleted":
                    return GetString("FolderDeleted");
                default:
                    return folderName;
            }
        }
    }
}
