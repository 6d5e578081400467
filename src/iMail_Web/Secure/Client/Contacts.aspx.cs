namespace Priveren.Web.Client
{
    using System;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Priveren.Web.Common;
    using Priveren.Web.Mail;
    using Priveren.Web.Resources;

    /// <summary>
    /// The contacts page, where ContactGroup returns: the contacts and groups of the folder ?cf= (else
    /// Session["folderId"]), each group a link to ContactGroup.aspx?id=, and a link to a new group. The folder
    /// is kept in Session["folderId"], where ContactGroup reads and saves its group.
    /// </summary>
    [Localize(ResourceBaseName = "Priveren.Web.Resources.Strings", Mode = LocalizeAttribute.LocalizeMode.GetString)]
    public class Contacts : Page, IRequiresSessionState
    {
        protected Label lblHeader;
        protected DropDownList lstFolder;
        protected HyperLink lnkNewGroup;
        protected Repeater rptContacts;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["User"] == null)
            {
                Response.Redirect("Login.aspx");
            }
            int folderId = Convert.ToInt32(Request["cf"] ?? Session["folderId"]);
            Session["folderId"] = folderId;
            IContactSource contactSource = (IContactSource)Session["contactSource"];

            lblHeader.Text = ResourceText.GetString("Contacts");
            lnkNewGroup.Text = ResourceText.GetString("NewContactGroupLink");

            // the folders as ContactGroup lists them; the public contacts are folder 0
            foreach (IContactFolder folder in contactSource.getFolders())
            {
                string name = folder.Name.ToLower().Trim() == "contacts" ? ResourceText.GetString("Contacts") : folder.Name;
                lstFolder.Items.Add(new ListItem(folder.Shared && !string.IsNullOrEmpty(folder.Owner) ? name + " (" + folder.Owner + ")" : name, folder.Id.ToString()));
            }
            if (contactSource.publicContactsExist())
            {
                lstFolder.Items.Add(new ListItem(ResourceText.GetString("PublicContactsText"), "0"));
            }
            lstFolder.SelectedIndex = lstFolder.Items.IndexOf(lstFolder.Items.FindByValue(folderId.ToString()));
            lstFolder.Attributes.Add("onchange", "location = 'Contacts.aspx?cf=' + this.value");

            rptContacts.DataSource = new ContactList { ContactSource = contactSource }.GetContacts(folderId, 0, 0);
            rptContacts.DataBind();

            BrandSettings.BrandPage(this);
        }

        /// <summary>
        /// The contact's name; a group's name links to the group.
        /// </summary>
        protected string NameCell(ContactInfo contact)
        {
            return contact.contacttype == "G" ? "<a href=\"ContactGroup.aspx?id=" + contact.id + "\">" + contact.displayname + "</a>" : contact.displayname;
        }
    }
}
