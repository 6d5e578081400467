/*
 * Keeps contacts in two XML files: the user's file nests contacts in folder elements, while the
 * public file holds them straight under its root. Nothing is cached beyond the two paths; each
 * reader loads its file again, and saveContact loads, changes and writes back the whole user file.
 * Stored elements become StoreContact objects, and ToXml turns them back into elements on save.
 */
namespace Priveren.Web.Mail
{
    using System.Collections;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Priveren.Web.Common;
    using Priveren.Web.Resources;

    /// <summary>
    /// The contacts of a user in the IMail store, &lt;user&gt;/contacts.xml: folders (id, name, shared, owner, writeable)
    /// holding contacts (type C) and groups (type G) with their recipients. The public contacts lie in
    /// public-contacts.xml at the store's root and are read as folder id 0.
    /// </summary>
    public class StoreContactSource : IContactSource
    {
        /// <summary>
        /// Path of the user's contacts file, the only file this class writes.
        /// </summary>
        private readonly string file;
        private readonly string publicFile;

        public StoreContactSource(string mailRoot, string userName)
        {
            file = Path.Combine(mailRoot, userName, "contacts.xml");
            publicFile = Path.Combine(mailRoot, "public-contacts.xml");
        }

        public ArrayList getFolders()
        {
            return new ArrayList(Load(file).Root.Elements("folder").Select(f => new StoreContactFolder(f)).ToList());
        }

        public ArrayList getWriteableFolders()
        {
            // A missing or false writeable attribute leaves the folder out; these are the folders
            // saveContact accepts.
            return new ArrayList(Load(file).Root.Elements("folder").Where(f => (bool?)f.Attribute("writeable") == true).Select(f => new StoreContactFolder(f)).ToList());
        }

        public bool publicContactsExist()
        {
            // Counts only contacts directly under the public root; with no public file, Load gives
            // an empty root, so this is false.
            return Load(publicFile).Root.Elements("contact").Any();
        }

        public ArrayList getContacts(int folderId)
        {
            XElement folder = Folder(folderId);
            // An unknown folder id gives an empty list rather than null, so callers can loop
            // without a check.
            return new ArrayList(folder == null ? new StoreContact[0] : folder.Elements("contact").Select(c => new StoreContact(c)).ToArray());
        }

        public IContact getContact(int id, int folderId)
        {
            // Loads and scans the folder again; null when the folder or the id is absent, as the
            // id is looked up only in that folder.
            return getContacts(folderId).Cast<IContact>().FirstOrDefault(c => c.Id == id);
        }

        public IContact createNewContact()
        {
            // A new contact has id 0, which saveContact treats as unsaved and replaces with a
            // fresh id.
            return new StoreContact("C");
        }

        public IContact createNewGroup()
        {
            return new StoreContact("G");
        }

        /// <summary>
        /// Saves a contact or group in a writeable folder of the user; a new one gets the next free id.
        /// </summary>
        public void saveContact(IContact contact, int folderId)
        {
            XDocument contacts = Load(file);
            // Only writeable folders of the user's file qualify, so a read-only or unknown folder
            // id throws below.
            XElement folder = contacts.Root.Elements("folder").FirstOrDefault(f => (int)f.Attribute("id") == folderId && (bool?)f.Attribute("writeable") == true);
            if (folder == null)
            {
                throw new CustomException(ResourceText.GetString("errFolderNotWriteable"));
            }
            // The cast requires a contact made by this class; another IContact implementation
            // throws InvalidCastException.
            StoreContact saved = (StoreContact)contact;
            if (saved.Id == 0)
            {
                // One more than the highest id in the whole user file, across folders: ids 3 and 7
                // in two folders give 8, and an empty file gives 1. The id is set on the caller's
                // object.
                saved.Id = contacts.Descendants("contact").Select(c => (int)c.Attribute("id")).DefaultIfEmpty(0).Max() + 1;
            }
            XElement stored = folder.Elements("contact").FirstOrDefault(c => (int)c.Attribute("id") == saved.Id);
            if (stored != null)
            {
                stored.ReplaceWith(saved.ToXml());
            }
            else
            {
                // A contact not yet in this folder is added; a contact already saved elsewhere
                // thus gets a second element here, and the first one stays.
                folder.Add(saved.ToXml());
            }
            contacts.Save(file);
        }

        private static XDocument Load(string path)
        {
            // A missing file reads as an empty contacts root, so readers see no folders or
            // contacts instead of an error.
            return File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("contacts"));
        }

        private XElement Folder(int folderId)
        {
            // Id 0 takes the public root itself as the folder, whose contact children getContacts
            // then lists; other ids search the user's folders, giving null if none matches.
            return folderId == 0 ? Load(publicFile).Root : Load(file).Root.Elements("folder").FirstOrDefault(f => (int)f.Attribute("id") == folderId);
        }

        private class StoreContactFolder : IContactFolder
        {
            public StoreContactFolder(XElement folder)
            {
                Id = (int)folder.Attribute("id");
                Name = (string)folder.Attribute("name");
                Shared = (bool?)folder.Attribute("shared") == true;
                Owner = (string)folder.Attribute("owner");
            }

            public int Id { get; private set; }
            public string Name { get; private set; }
            public bool Shared { get; private set; }
            public string Owner { get; private set; }
        }

        private class StoreContact : IContact
        {
            public StoreContact(string contactType)
            {
                ContactType = contactType;
                DisplayName = FirstName = LastName = EmailAddress = string.Empty;
                Recipients = new ArrayList();
            }

            /// <summary>
            /// Reads a stored element: the type attribute goes through the other constructor, and
            /// missing text attributes become empty strings.
            /// </summary>
            public StoreContact(XElement contact)
                : this((string)contact.Attribute("type"))
            {
                Id = (int)contact.Attribute("id");
                DisplayName = (string)contact.Attribute("display") ?? string.Empty;
                FirstName = (string)contact.Attribute("first") ?? string.Empty;
                LastName = (string)contact.Attribute("last") ?? string.Empty;
                EmailAddress = (string)contact.Attribute("email") ?? string.Empty;
                foreach (XElement recipient in contact.Elements("recipient"))
                {
                    addRecipient((string)recipient.Attribute("name"), (string)recipient.Attribute("address"));
                }
            }

            public int Id { get; set; }
            public string ContactType { get; private set; }
            public string DisplayName { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string EmailAddress { get; set; }
            public ArrayList Recipients { get; private set; }

            public void addRecipient(string name, string address)
            {
                Recipients.Add(new WgsRecipient { Name = name, Address = address });
            }

            public void removeAllRecipients()
            {
                Recipients.Clear();
            }

            public XElement ToXml()
            {
                return new XElement("contact", new XAttribute("id", Id), new XAttribute("type", ContactType),
                    new XAttribute("first", FirstName), new XAttribute("last", LastName), new XAttribute("display", DisplayName),
                    new XAttribute("email", EmailAddress),
                    Recipients.Cast<WgsRecipient>().Select(r => new XElement("recipient", new XAttribute("name", r.Name), new XAttribute("address", r.Address))));
            }
        }
    }
}
