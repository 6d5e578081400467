namespace Priveren.Web.Mail
{
    using Priveren.Web.Common;

    /// <summary>
    /// Turns message addresses into contacts.
    /// </summary>
    public static class NimHelper
    {
        /// <summary>
        /// Saves an address as a new contact in a folder: first and last name split from its display name,
        /// shown as "Last, First" (the address where there is no name).
        /// </summary>
        public static void AddRecipientToContact(ref IContactSource contactSource, IAddress address, int folderId)
        {
            IContact contact = contactSource.createNewContact();
            string firstName = string.Empty;
            string lastName = string.Empty;
            Utility.SplitName(address.DisplayName, ref firstName, ref lastName);
            contact.FirstName = firstName;
            contact.LastName = lastName;
            contact.DisplayName = lastName.Length > 0 && firstName.Length > 0 ? lastName + ", " + firstName : lastName + firstName;
            if (contact.DisplayName.Length == 0)
            {
                contact.DisplayName = address.EmailAddress;
            }
            contact.EmailAddress = address.EmailAddress;
            contactSource.saveContact(contact, folderId);
        }
    }
}
