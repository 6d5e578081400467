namespace Priveren.Web.Mail
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using IMailAPI_NET;
    using MimeKit;
    using MimeKit.IO;
    using Priveren.Web.Common;

    /// <summary>
    /// The mail folders of a user in the IMail store: each folder is a file &lt;Folder&gt;.mbx in mbox format,
    /// and its subfolders lie in a folder &lt;Folder&gt;/ beside it.
    /// </summary>
    public class StoreMailSource : IMailSource
    {
        /// <summary>
        /// Path of this user's folder in the store. Its parent holds users.txt and the folders of
        /// all the other users, each named by its user name.
        /// </summary>
        private readonly string userFolder;

        public StoreMailSource(UserData user, string userFolder)
        {
            User = user;
            this.userFolder = userFolder;
        }

        public UserData User { get; private set; }

        public ArrayList Folders
        {
            // Top folders lie in the user folder itself and have no name prefix. The list is
            // rebuilt from the disk on every get.
            get { return StoreMailFolder.List(userFolder, userFolder, string.Empty); }
        }

        public IMailFolder GetFolder(string name)
        {
            // Returns null when no folder has that name.
            return Find(Folders, name);
        }

        /// <summary>
        /// The stand-in of IMail's delivery: keeps the message, read, in the Sent folder, and puts it, unread, into the
        /// INBOX of each recipient who is a user of the store at the MailDomain; other addresses are not relayed.
        /// </summary>
        public void SendMessage(MimeMessage message)
        {
            // The Sent copy is written first and marked read. It is kept even when no recipient is
            // a local user.
            StoreMailFolder.Open(userFolder, "Sent").Append(message, true);
            // The store root is the parent of the user folder. A recipient's folder is
            // <root>/<user name>.
            string root = Path.GetDirectoryName(userFolder);
            string domain = "@" + AppSettings.GetSetting("MailDomain");
            List<string> recipients = message.To.Mailboxes.Concat(message.Cc.Mailboxes).Concat(message.Bcc.Mailboxes).Select(m => m.Address).ToList();
            // users.txt holds one user a line, with the name before the first ':'. Lines beginning
            // with '#' are skipped.
            foreach (string line in File.ReadAllLines(Path.Combine(root, "users.txt")))
            {
                string user = line.Split(':')[0];
                // The address is built as name + "@" + MailDomain and compared ignoring case.
                if (!line.StartsWith("#") && recipients.Contains(user + domain, StringComparer.OrdinalIgnoreCase))
                {
                    // This is the same MimeMessage that went to Sent. Append sets its Status
                    // header again on each call, so each copy is written with its own read state.
                    StoreMailFolder.Open(Path.Combine(root, user), "INBOX").Append(message, false);
                }
            }
        }

        public void SaveDraft(MimeMessage message)
        {
            StoreMailFolder.Open(userFolder, "Drafts").Append(message, true);
        }

        private static IMailFolder Find(ArrayList folders, string name)
        {
            foreach (IMailFolder folder in folders)
            {
                // An exact match compares with case. The descent below ignores case.
                if (string.Compare(folder.Name, name) == 0)
                {
                    return folder;
                }
                // Only the first folder whose name prefixes the path is searched. For example,
                // "Projects/2026" goes into "Projects", whose subfolders are named "Projects/...".
                if (name.StartsWith(folder.Name + "/", StringComparison.OrdinalIgnoreCase))
                {
                    return Find(folder.SubFolders, name);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// One mail folder of the store; its messages have the sequence numbers 1.. in file order.
    /// </summary>
    public class StoreMailFolder : IMailFolder
    {
        /// <summary>
        /// Matches a word, whitespace, then a double-quoted value in which a backslash escapes the
        /// next character. For example, SUBJECT "a \"b\"" gives SUBJECT and, once unescaped, a "b".
        /// </summary>
        private static readonly Regex SearchKey = new Regex(@"(\w+)\s+""((?:[^""\\]|\\.)*)""");

        /// <summary>Held while a folder file is read and written again, or added to.</summary>
        private static readonly object FileLock = new object();
        private readonly string userFolder;
        private readonly string path;

        private StoreMailFolder(string userFolder, string path, string name)
        {
            this.userFolder = userFolder;
            this.path = path;
            Name = name;
        }

        /// <summary>The folder's path in the store, such as "Projects/2026", in modified UTF-7.</summary>
        public string Name { get; private set; }

        /// <summary>The last part of the name, decoded.</summary>
        public string DisplayName
        {
            // "Projects/2026" gives "2026". A name with no '/' is used whole, since LastIndexOf
            // gives -1 and the substring starts at 0.
            get { return Utility.DecodeModBase64Text(Name.Substring(Name.LastIndexOf('/') + 1)); }
        }

        public ArrayList SubFolders
        {
            // The subfolder directory is the file path without ".mbx", and subfolder names get the
            // prefix "Name/".
            get { return List(userFolder, Path.ChangeExtension(path, null), Name + "/"); }
        }

        /// <summary>The top folder of that name in a user's store folder, whether its file is there yet or not.</summary>
        internal static StoreMailFolder Open(string userFolder, string name)
        {
            // No file is created here; Append creates it. The other members open the file and need
            // it to be there.
            return new StoreMailFolder(userFolder, Path.Combine(userFolder, name + ".mbx"), name);
        }

        internal static ArrayList List(string userFolder, string directory, string parentName)
        {
            ArrayList folders = new ArrayList();
            if (Directory.Exists(directory))
            {
                // INBOX.mbx, in any case, sorts first because its key is the empty string. The
                // other files sort by full path, ordinal.
                foreach (string file in Directory.GetFiles(directory, "*.mbx").OrderBy(f => Path.GetFileName(f).ToUpper() == "INBOX.MBX" ? string.Empty : f, StringComparer.Ordinal))
                {
                    folders.Add(new StoreMailFolder(userFolder, file, parentName + Path.GetFileNameWithoutExtension(file)));
                }
            }
            return folders;
        }

        /// <summary>
        /// Returns null for 0 or a number past the end. The lock spans the read and the rewrite, so
        /// no append lands between them.
        /// </summary>
        public IMessage GetMessage(uint sequenceNumber)
        {
            lock (FileLock)
            {
                List<string> markers = new List<string>();
                List<MimeMessage> messages = ReadMessages(markers);
                if (sequenceNumber < 1 || sequenceNumber > messages.Count)
                {
                    return null;
                }
                MimeMessage message = messages[(int)sequenceNumber - 1];
                if (!IsRead(message))
                {
                    SetStatus(message, true);
                    // Rewrites the whole file, keeping each message's mbox marker, just to set the
                    // R flag.
                    Write(markers, messages, FileMode.Create);
                }
                return new StoreMessage(message);
            }
        }

        public void CopyMessages(uint[] sequenceNumbers, IMailFolder destination)
        {
            // The destination must be a StoreMailFolder. Copies keep their markers and Status.
            // Numbers out of range are ignored, and duplicates copy once.
            WriteMessages((seq, m) => sequenceNumbers.Contains(seq), (StoreMailFolder)destination, FileMode.Append);
        }

        public void MoveMessages(uint[] sequenceNumbers, IMailFolder destination)
        {
            // Copying comes first, so a failing copy leaves the messages in this folder.
            CopyMessages(sequenceNumbers, destination);
            DeleteMessages(sequenceNumbers);
        }

        public void DeleteMessages(uint[] sequenceNumbers)
        {
            // The messages after a deleted one move down, so their sequence numbers change.
            WriteMessages((seq, m) => !sequenceNumbers.Contains(seq), this, FileMode.Create);
        }

        public void MarkUnread(uint[] sequenceNumbers)
        {
            // keep returns true for every message; only the Status of the chosen ones is cleared
            // before the rewrite.
            WriteMessages((seq, m) => { if (sequenceNumbers.Contains(seq)) { SetStatus(m, false); } return true; }, this, FileMode.Create);
        }

        public void DeleteAllMessages()
        {
            // Writing no messages with FileMode.Create leaves an empty file.
            WriteMessages((seq, m) => false, this, FileMode.Create);
        }

        public void GetMessageCounts(out int total, out int unread)
        {
            List<MimeMessage> messages = ReadMessages();
            total = messages.Count;
            unread = messages.Count(m => !IsRead(m));
        }

        /// <summary>
        /// Adds a message, read or unread, at the end of the folder; a folder file that isn't there yet is created.
        /// </summary>
        internal void Append(MimeMessage message, bool read)
        {
            // Both this and the encoding change below alter the caller's MimeMessage, not a copy.
            SetStatus(message, read);
            // a text line that begins with "From " would start a new message in the mbox
            foreach (TextPart part in message.BodyParts.OfType<TextPart>().Where(p => Regex.IsMatch(p.Text, "^From ", RegexOptions.Multiline)))
            {
                // Base64 makes sure no body line begins with "From ". Only text parts with such a
                // line are changed.
                part.ContentTransferEncoding = ContentEncoding.Base64;
            }
            // This is needed for subfolders, whose directory may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The message needs at least one From mailbox, since First throws otherwise. The date
            // is UTC with the invariant culture, so day and month names are English whatever the
            // thread culture.
            string marker = "From " + message.From.Mailboxes.First().Address + " " + DateTime.UtcNow.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture);
            lock (FileLock)
            {
                Write(new List<string> { marker }, new List<MimeMessage> { message }, FileMode.Append);
            }
        }

        /// <summary>
        /// Gets the list table, kept in Session["MessageList"] and handed back while it holds this folder.
        /// </summary>
        public DataSet GetMessagesAsDataSet(string userFolderPath)
        {
            // The list is rebuilt only when the session holds none or holds one for another path.
            DataSet list = HttpContext.Current.Session["MessageList"] as DataSet;
            if (list != null && (string)list.ExtendedProperties["Folder"] == userFolderPath)
            {
                return list;
            }
            list = ListMessages(message => true);
            list.ExtendedProperties["Folder"] = userFolderPath;
            HttpContext.Current.Session["MessageList"] = list;
            return list;
        }

        /// <summary>
        /// Lists the messages that match all the criteria, IMAP SEARCH keys with quoted values
        /// (TEXT, FROM, TO, CC, SUBJECT, BODY); the results are also written as XML to resultsFileName in the user's store folder.
        /// </summary>
        public DataSet GetSearchedMessagesAsDataSet(UserData user, string folder, string charset, string criteria, string resultsFileName, bool hasAttachment)
        {
            // Text outside KEY "value" pairs is ignored. With no keys, All is true and every
            // message matches. An unknown key searches the empty string, so nothing matches unless
            // its value is empty.
            var keys = SearchKey.Matches(criteria).Cast<Match>()
                .Select(key => new { Name = key.Groups[1].Value, Value = Regex.Replace(key.Groups[2].Value, @"\\(.)", "$1") }).ToList();
            DataSet results = ListMessages(message =>
                (!hasAttachment || message.Attachments.Any()) &&
                keys.All(key => SearchText(message, key.Name).IndexOf(key.Value, StringComparison.OrdinalIgnoreCase) != -1));
            // Overwrites any earlier results file of that name.
            results.WriteXml(Path.Combine(userFolder, resultsFileName));
            return results;
        }

        private static string SearchText(MimeMessage message, string key)
        {
            // The text body is preferred over the HTML body; with neither, the body is empty.
            string body = message.TextBody ?? message.HtmlBody ?? string.Empty;
            switch (key.ToUpper())
            {
                case "TEXT":
                    // Cc is searched here only through the raw header block.
                    return new StoreMessage(message).Header + "\n" + message.Subject + "\n" + Addresses(message.From) + "\n" + Addresses(message.To) + "\n" + body;
                case "FROM":
                    return Addresses(message.From);
                case "TO":
                    return Addresses(message.To);
                case "CC":
                    return Addresses(message.Cc);
                case "SUBJECT":
                    return message.Subject ?? string.Empty;
                case "BODY":
                    return body;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The names and addresses of a header, one a line, for a search.
        /// </summary>
        private static string Addresses(InternetAddressList list)
        {
            // A null name is joined as empty, giving " address".
            return string.Join("\n", list.Mailboxes.Select(m => m.Name + " " + m.Address));
        }

        /// <summary>
        /// The names (or addresses, where there is no name) of a header, for the list.
        /// </summary>
        private static string Names(InternetAddressList list)
        {
            return string.Join(", ", list.Mailboxes.Select(m => string.IsNullOrEmpty(m.Name) ? m.Address : m.Name));
        }

        /// <summary>
        /// SeqNo is the position in the whole folder, not in the filtered list, so it can be handed
        /// back to GetMessage and the other calls.
        /// </summary>
        private DataSet ListMessages(Func<MimeMessage, bool> filter)
        {
            DataTable table = new DataTable("Messages");
            table.Columns.Add("SeqNo", typeof(int));
            table.Columns.Add("Unread");
            table.Columns.Add("Attachment");
            table.Columns.Add("To");
            table.Columns.Add("From");
            table.Columns.Add("Subject");
            table.Columns.Add("Received", typeof(DateTime));
            table.Columns.Add("Size", typeof(int));
            List<MimeMessage> messages = ReadMessages();
            for (int i = 0; i < messages.Count; i++)
            {
                MimeMessage message = messages[i];
                if (!filter(message))
                {
                    continue;
                }
                // The size uses the default format options, so it may differ from the bytes in the
                // file, which are written with LF line ends.
                using (MeasuringStream size = new MeasuringStream())
                {
                    message.WriteTo(size);
                    // Unread and Attachment hold HTML entities, and the text columns are
                    // HTML-encoded here. Received is the clock time at the message's own offset.
                    table.Rows.Add(i + 1, IsRead(message) ? string.Empty : "&#9679;",
                        message.Attachments.Any() ? "&#128206;" : string.Empty, HttpUtility.HtmlEncode(Names(message.To)),
                        HttpUtility.HtmlEncode(Names(message.From)), HttpUtility.HtmlEncode(message.Subject), message.Date.DateTime, (int)size.Length);
                }
            }
            DataSet list = new DataSet("MessageList");
            list.Tables.Add(table);
            return list;
        }

        /// <summary>
        /// Reads the folder's messages and, where markers is given, their mbox "From " lines.
        /// </summary>
        private List<MimeMessage> ReadMessages(List<string> markers = null)
        {
            List<MimeMessage> messages = new List<MimeMessage>();
            using (FileStream stream = File.OpenRead(path))
            {
                MimeParser parser = new MimeParser(stream, MimeFormat.Mbox);
                // An empty file gives no messages without parsing.
                while (stream.Length > 0 && !parser.IsEndOfStream)
                {
                    messages.Add(parser.ParseMessage());
                    // After ParseMessage this is the marker of the message just read, so
                    // markers[i] belongs to messages[i].
                    markers?.Add(parser.MboxMarker);
                }
            }
            return messages;
        }

        /// <summary>
        /// Writes the messages of this folder that keep returns true for (by sequence number; keep may change them)
        /// to the target folder's file: FileMode.Create replaces it, FileMode.Append adds to it.
        /// </summary>
        private void WriteMessages(Func<uint, MimeMessage, bool> keep, StoreMailFolder target, FileMode mode)
        {
            lock (FileLock)
            {
                List<string> markers = new List<string>();
                List<MimeMessage> messages = ReadMessages(markers);
                // Sequence numbers are index + 1.
                List<int> kept = Enumerable.Range(0, messages.Count).Where(i => keep((uint)i + 1, messages[i])).ToList();
                // The target's file is written under the same static lock, and source markers are
                // kept.
                target.Write(kept.Select(i => markers[i]).ToList(), kept.Select(i => messages[i]).ToList(), mode);
            }
        }

        /// <summary>
        /// Writes messages to this folder's file, each after its mbox "From " line.
        /// </summary>
        private void Write(List<string> markers, List<MimeMessage> messages, FileMode mode)
        {
            // The clone leaves FormatOptions.Default untouched. Mbox lines end in LF.
            FormatOptions options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Unix;
            using (FileStream stream = new FileStream(path, mode))
            {
                for (int i = 0; i < messages.Count; i++)
                {
                    // A newline goes before each marker except at the start of the file, leaving a
                    // blank line between messages. In Append mode the position starts at the end
                    // of the file.
                    byte[] marker = Encoding.UTF8.GetBytes((stream.Position > 0 ? "\n" : string.Empty) + markers[i] + "\n");
                    stream.Write(marker, 0, marker.Length);
                    messages[i].WriteTo(options, stream);
                }
            }
        }

        private static bool IsRead(MimeMessage message)
        {
            // Any R counts as read: "RO" is read, "O" or no header is unread.
            return (message.Headers["Status"] ?? string.Empty).Contains("R");
        }

        /// <summary>
        /// Sets or clears the R (read) of the message's Status header.
        /// </summary>
        private static void SetStatus(MimeMessage message, bool read)
        {
            // "O" set read gives "RO"; "RO" cleared gives "O"; "R" cleared gives "", and the
            // header is removed.
            string status = (read ? "R" : string.Empty) + (message.Headers["Status"] ?? string.Empty).Replace("R", string.Empty);
            if (status.Length == 0)
            {
                message.Headers.Remove("Status");
            }
            else
            {
                message.Headers["Status"] = status;
            }
        }
    }

    /// <summary>
    /// A message of the store, read with MimeKit.
    /// </summary>
    public class StoreMessage : IMessage
    {
        /// <summary>
        /// The MimeMessage is held as given, so changes made to it show here.
        /// </summary>
        private readonly MimeMessage message;

        public StoreMessage(MimeMessage message)
        {
            this.message = message;
        }

        public string Header
        {
            get
            {
                using (MemoryStream header = new MemoryStream())
                {
                    message.Headers.WriteTo(header);
                    return Encoding.UTF8.GetString(header.ToArray());
                }
            }
        }

        public IAddress From
        {
            // Null when the message has no From mailbox.
            get { return Addresses(message.From).Cast<IAddress>().FirstOrDefault(); }
        }

        public ArrayList To
        {
            get { return Addresses(message.To); }
        }

        public ArrayList Cc
        {
            get { return Addresses(message.Cc); }
        }

        public DateTime Date
        {
            get { return message.Date.DateTime; }
        }

        public string Subject
        {
            get { return message.Subject ?? string.Empty; }
        }

        /// <summary>The HTML body, else the text body HTML-encoded with line breaks.</summary>
        public string Body
        {
            get { return message.HtmlBody ?? Utility.GetHTMLString(HttpUtility.HtmlEncode(message.TextBody ?? string.Empty)); }
        }

        public ArrayList Attachments
        {
            get
            {
                ArrayList attachments = new ArrayList();
                foreach (KeyValuePair<string, MimePart> part in Parts())
                {
                    if (part.Value.IsAttachment)
                    {
                        // A part with no file name gets "". The encoding is the enum name, such as
                        // "Base64".
                        attachments.Add(new StoreAttachment(part.Value.FileName ?? string.Empty, part.Key, part.Value.ContentTransferEncoding.ToString()));
                    }
                }
                return attachments;
            }
        }

        public byte[] GetPartContent(string partReference, out string contentType)
        {
            // An unknown reference gives null content and a null content type.
            MimePart part = Parts().Where(p => p.Key == partReference).Select(p => p.Value).FirstOrDefault();
            contentType = part?.ContentType.MimeType;
            if (part == null)
            {
                return null;
            }
            using (MemoryStream content = new MemoryStream())
            {
                // The transfer encoding is undone, so the bytes are the part's raw content.
                part.Content.DecodeTo(content);
                return content.ToArray();
            }
        }

        /// <summary>
        /// The leaf parts of the message with their part references (IMAP part specifiers such as "2" or "1.2").
        /// </summary>
        private IEnumerable<KeyValuePair<string, MimePart>> Parts()
        {
            MimeIterator part = new MimeIterator(message);
            while (part.MoveNext())
            {
                if (part.Current is MimePart)
                {
                    // The PathSpecifier is the reference that GetPartContent matches exactly.
                    yield return new KeyValuePair<string, MimePart>(part.PathSpecifier, (MimePart)part.Current);
                }
            }
        }

        private static ArrayList Addresses(InternetAddressList list)
        {
            return new ArrayList(list.Mailboxes.Select(m => new StoreAddress(m.Name ?? string.Empty, m.Address)).ToList());
        }

        private class StoreAddress : IAddress
        {
            public StoreAddress(string displayName, string emailAddress)
            {
                DisplayName = displayName;
                EmailAddress = emailAddress;
            }

            public string DisplayName { get; private set; }
            public string EmailAddress { get; private set; }
        }

        private class StoreAttachment : IAttachment
        {
            public StoreAttachment(string fileName, string partReference, string encoding)
            {
                FileName = fileName;
                PartReference = partReference;
                Encoding = encoding;
            }

            public string FileName { get; private set; }
            public string PartReference { get; private set; }
            public string Encoding { get; private set; }
        }
    }
}
