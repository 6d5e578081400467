namespace Priveren.Web.Mail
{
    using System.Collections;
    using System.Linq;
    using System.Web;

    /// <summary>
    /// One line of a contact list.
    /// </summary>
    public class ContactInfo
    {
        public int id;
        public string displayname;
        public string emailaddress;

        /// <summary>C a contact, G a group, R a recipient of the group asked for.</summary>
        public string contacttype;
        public long folderid;
    }

    /// <summary>
    /// Lists the contacts of a folder as ContactInfo.
    /// </summary>
    public class ContactList
    {
        public ContactList()
        {
            HTMLEncode = true;
            CreateGroupAddressString = true;
        }

        /// <summary>Whether names and addresses are HTML-encoded.</summary>
        public bool HTMLEncode { get; set; }

        /// <summary>Whether a group's address is the joined addresses of its recipients.</summary>
        public bool CreateGroupAddressString { get; set; }

        public IContactSource ContactSource { get; set; }

        /// <summary>
        /// Gets the contacts and groups of a folder (at most max of them, 0 for all) and,
        /// for a groupId, the recipients of that group with the type R.
        /// </summary>
        public ArrayList GetContacts(long folderId, long groupId, long max)
        {
            ArrayList contacts = new ArrayList();
            foreach (IContact contact in ContactSource.getContacts((int)folderId))
            {
                if (max > 0 && contacts.Count >= max)
                {
                    break;
                }
                string address = contact.ContactType == "G" && CreateGroupAddressString
                    ? string.Join(", ", contact.Recipients.Cast<WgsRecipient>().Select(r => r.Address))
                    : contact.EmailAddress;
                contacts.Add(Info(contact.Id, contact.DisplayName, address, contact.ContactType, folderId));
            }
            IContact group = groupId > 0 ? Group((int)groupId, (int)folderId) : null;
            if (group != null)
            {
                foreach (WgsRecipient recipient in group.Recipients)
                {
                    contacts.Add(Info(0, recipient.Name, recipient.Address, "R", folderId));
                }
            }
            return contacts;
        }

        /// <summary>
        /// The group with that id in the folder listed, else in another folder of the user (contact ids are unique
        /// across them): ContactGroup lists its first folder beside a group that may lie in another.
        /// </summary>
        private IContact Group(int groupId, int folderId)
        {
            return new[] { folderId }.Concat(ContactSource.getFolders().Cast<IContactFolder>().Select(f => f.Id))
                .Select(id => ContactSource.getContact(groupId, id)).FirstOrDefault(c => c != null && c.ContactType == "G");
        }

        private ContactInfo Info(int id, string name, string address, string contactType, long folderId)
        {
            return new ContactInfo
            {
                id = id,
                displayname = HTMLEncode ? HttpUtility.HtmlEncode(name) : name,
                emailaddress = HTMLEncode ? HttpUtility.HtmlEncode(address) : address,
                contacttype = contactType,
                folderid = folderId
            };
        }
    }
}
