namespace Priveren.Web.Mail
{
    using System;
    using System.Collections;
    using System.Data;
    using IMailAPI_NET;
    using MimeKit;

    /// <summary>
    /// The mail store of one user.
    /// </summary>
    public interface IMailSource
    {
        UserData User { get; }

        /// <summary>The top folders (IMailFolder).</summary>
        ArrayList Folders { get; }

        /// <summary>Gets a folder by its name, such as "INBOX" or "Projects/2026"; null if there is none.</summary>
        IMailFolder GetFolder(string name);

        /// <summary>Hands a message to IMail's delivery: kept in the Sent folder, and put into the INBOX of each recipient who is a user of the store.</summary>
        void SendMessage(MimeMessage message);

        /// <summary>Keeps a message in the Drafts folder.</summary>
        void SaveDraft(MimeMessage message);
    }

    public interface IMailFolder
    {
        string Name { get; }
        string DisplayName { get; }
        ArrayList SubFolders { get; }

        /// <summary>Gets a message and marks it read in the store; null if there is none.</summary>
        IMessage GetMessage(uint sequenceNumber);

        void CopyMessages(uint[] sequenceNumbers, IMailFolder destination);
        void MoveMessages(uint[] sequenceNumbers, IMailFolder destination);
        void DeleteMessages(uint[] sequenceNumbers);
        void MarkUnread(uint[] sequenceNumbers);
        void DeleteAllMessages();
        void GetMessageCounts(out int total, out int unread);

        /// <summary>
        /// The folder's list table: SeqNo, unread marker, attachment marker, To, From, Subject, Received, Size.
        /// </summary>
        DataSet GetMessagesAsDataSet(string userFolderPath);

        /// <summary>
        /// The list table of the messages that match all the IMAP SEARCH criteria, also written as XML to resultsFileName.
        /// </summary>
        DataSet GetSearchedMessagesAsDataSet(UserData user, string folder, string charset, string criteria, string resultsFileName, bool hasAttachment);
    }

    public interface IMessage
    {
        string Header { get; }
        IAddress From { get; }
        ArrayList To { get; }
        ArrayList Cc { get; }
        DateTime Date { get; }
        string Subject { get; }
        string Body { get; }
        ArrayList Attachments { get; }

        /// <summary>The decoded content of the part with this reference, and its content type; null if there is none.</summary>
        byte[] GetPartContent(string partReference, out string contentType);
    }

    public interface IAddress
    {
        string DisplayName { get; }
        string EmailAddress { get; }
    }

    public interface IAttachment
    {
        string FileName { get; }
        string PartReference { get; }
        string Encoding { get; }
    }

    /// <summary>
    /// The contact folders of one user, and the public contacts (folder id 0).
    /// </summary>
    public interface IContactSource
    {
        ArrayList getFolders();
        ArrayList getWriteableFolders();
        bool publicContactsExist();

        /// <summary>The contacts and groups (IContact) of a folder.</summary>
        ArrayList getContacts(int folderId);
        IContact getContact(int id, int folderId);
        IContact createNewContact();
        IContact createNewGroup();

        /// <summary>Saves a contact or group in a folder; throws where the folder can't take it.</summary>
        void saveContact(IContact contact, int folderId);
    }

    public interface IContactFolder
    {
        int Id { get; }
        string Name { get; }
        bool Shared { get; }
        string Owner { get; }
    }

    /// <summary>
    /// A contact, or a group of recipients.
    /// </summary>
    public interface IContact
    {
        int Id { get; }

        /// <summary>C for a contact, G for a group.</summary>
        string ContactType { get; }
        string DisplayName { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string EmailAddress { get; set; }

        /// <summary>A group's recipients (WgsRecipient).</summary>
        ArrayList Recipients { get; }

        void addRecipient(string name, string address);
        void removeAllRecipients();
    }

    /// <summary>
    /// One recipient of a contact group.
    /// </summary>
    public class WgsRecipient
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }
}
