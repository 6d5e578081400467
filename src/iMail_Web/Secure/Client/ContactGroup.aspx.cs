using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using ComponentArt.Web.UI;
using System.Text;
using Priveren.Web.Common;
using Priveren.Web.Mail;
using Priveren.Web.Resources;
using IMailAPI_NET;

namespace Priveren.Web.Client
{
    /// <summary>
    /// This class show a contact group and allows a group to be editted.
    /// </summary>
	public class ContactGroup : System.Web.UI.Page, IRequiresSessionState
	{
        protected HtmlInputHidden NewID;
        protected System.Web.UI.WebControls.Label lblHeader;
        protected ImageLinkButton lnkSave;
        protected ImageLinkButton lnkCancel;
        protected System.Web.UI.WebControls.Label lblGroupName;
        protected System.Web.UI.WebControls.TextBox txtGroupName;
        protected System.Web.UI.WebControls.Label lblSelectContactFolder;
        protected System.Web.UI.WebControls.DropDownList lstFolder;
        protected System.Web.UI.WebControls.Label lblGroupMembers;
        protected ComponentArt.Web.UI.ClientTemplate ImgTemplate;
        protected ComponentArt.Web.UI.ClientTemplate SliderTemplate_Client;
        protected ComponentArt.Web.UI.Grid contactsGrid;
        protected ComponentArt.Web.UI.ClientTemplate ImgTemplate2;
        protected ComponentArt.Web.UI.ClientTemplate SliderTemplate_Client2;
        protected ComponentArt.Web.UI.Grid groupGrid;
        protected System.Web.UI.WebControls.HyperLink lnkNewAddress;
        protected HtmlForm Form1;
        protected System.Web.UI.WebControls.Label lblContactGroups;

        /// <summary>
        /// This method is called as the first step in processing a page.
        /// Builds the page from session state if available otherwise go to the authentication page.
        /// </summary>
        /// <param name="sender">
        /// The object requesting the method.
        /// </param>
        /// <param name="e">
        /// Arguments associated with requesting a page.
        /// </param>
        protected void Page_Load(object sender, System.EventArgs e)
		{
            // Redirect(url) ends the response, so nothing below runs without a contact source.
            if (Session["contactSource"] == null)
            {
                Response.Redirect("Login.aspx");
            }
            lnkSave.Text = ResourceText.GetString("SaveAndClose");
            lnkSave.ToolTip = ResourceText.GetString("SaveTheNewContact");
            lnkCancel.Text = ResourceText.GetString("lnkCancel");
            lnkCancel.ToolTip = ResourceText.GetString("lnkCancel");
            lblHeader.Text = ResourceText.GetString("lblContactGroups");
            lblSelectContactFolder.Text = ResourceText.GetString("lblSelectContactFolder");
            lblGroupMembers.Text = ResourceText.GetString("lblGroupMembers");
            lblGroupName.Text = ResourceText.GetString("lblGroupName");
            lnkNewAddress.Text = ResourceText.GetString("AddNewAddress");

            // The postback goes on only if BuildXML returns true; it fills the XMLContacts field
            // that lnkSave_Click reads.
            lnkSave.Attributes.Add("onclick", "return BuildXML();");
            lstFolder.Attributes.Add("onchange", "return ReloadContactList();");
            lnkNewAddress.Attributes.Add("onclick", "return Popup();");

            groupGrid.Levels[0].Columns[2].HeadingText = ResourceText.GetString("lblNameColumn");
            groupGrid.Levels[0].Columns[3].HeadingText = ResourceText.GetString("lblAddressColumn");
            contactsGrid.Levels[0].Columns[2].HeadingText = ResourceText.GetString("lblNameColumn");
            contactsGrid.Levels[0].Columns[3].HeadingText = ResourceText.GetString("lblAddressColumn");

			//-2 selects the first folder
			long lLastFolderViewed = -2;

            // The posted value is converted before PopulateContactFolderDropdown clears the items.
            // The list needs a selected item here.
            if (IsPostBack)
            {
                //grab the folder that was viewed last
                lLastFolderViewed = PopulateContactFolderDropdown(Convert.ToInt32(lstFolder.SelectedItem.Value));
            }
            else
            {
                // -2 picks the first folder and returns its id.
                lLastFolderViewed = PopulateContactFolderDropdown( lLastFolderViewed );
            }

			//Kind of a hack.  Sometimes post data is lost so I'm preventing this client page from being cached.  Not sure exactly how this
			//solves that problem but it does.
			Response.Cache.SetCacheability(HttpCacheability.NoCache); 
			Response.AddHeader("Pragma", "no-cache"); 
			Response.Expires = -1;  

			//Load the contacts grid.
			//Load the contacts group if an id has been specified in the URL
			long lGroupID = 0;
            // The id may come from the query string or the form. A non-numeric id throws.
            if (Request["id"] != null)
			{
                lGroupID = Convert.ToInt32(Request["id"]);

                IContactSource contactSource = (IContactSource)Session["contactSource"];
                // The group is looked up in Session["folderId"], not in the dropdown folder. A
                // missing session value converts to 0.
                IContact contact =  contactSource.getContact(Convert.ToInt32(lGroupID), System.Convert.ToInt32(Session["folderId"]));
			    txtGroupName.Text = contact.DisplayName;
			}
			
			// Both grids are rebuilt on every request, postbacks included.
			LoadContactsGrid(lLastFolderViewed, lGroupID);
			
			// Response.Write during Page_Load puts the script ahead of the rendered page markup.
			BuildLanguageArray();

			BrandSettings.BrandPage( this );

		}

        /// <summary>
        /// Fills the folder drop down list and selects the specified folder.
        /// </summary>
        /// <param name="lFolderID">
        /// The folder to select.
        /// </param>
        /// <returns>
        /// The selected folder.
        /// </returns>
		private long PopulateContactFolderDropdown( long lFolderID )
		{
            // The list is rebuilt on every request, so the selection is set again below.
            lstFolder.Items.Clear();

			//Build the drop down menu and display the folders relevant to only this user.
            IContactSource contactSource = (IContactSource)Session["contactSource"];
			if( contactSource != null )
			{
                string folderToUse = string.Empty;

                ArrayList folders = contactSource.getFolders();
                for (int i = 0; i < folders.Count; i++)
                {
                    IContactFolder info = (IContactFolder)folders[i];
                    if (info != null)
                    {
                        folderToUse = info.Name;
                        // The name is trimmed and compared ignoring case.
                        if (folderToUse.ToLower().Trim() == "contacts")
                        {  //if the folder is called Contacts, we need to localize
                            folderToUse = ResourceText.GetString("Contacts");
                        }

                        StringBuilder sFolderBuilder = new StringBuilder(folderToUse);
                        if (info.Shared && info.Owner != null && info.Owner.Length > 0)
                        {   //this is a shared folder so append the owner to the text
                            // For example, "Team (owner)".
                            sFolderBuilder.AppendFormat(" ({0})", info.Owner);
                        }
                        // The value is the folder id that a postback reads back.
                        lstFolder.Items.Add(new ListItem(sFolderBuilder.ToString(), info.Id.ToString()));

                        // Once lFolderID is set to the first folder, later folders can only match
                        // by id. An id found in no folder is returned unchanged, with no item
                        // chosen here.
                        if (lFolderID == -2)
                        {   //first iteration
                            lFolderID = info.Id;
                            lstFolder.SelectedIndex = 0;
                        }
                        else if (lFolderID == info.Id)
                        {   //if this is the last folder viewed, we need to set the viewed index
                            lstFolder.SelectedIndex = lstFolder.Items.Count - 1;
                        }
                    }
                }

                if (contactSource.publicContactsExist())
                {
                    // Public contacts always come last, with the value -1.
                    lstFolder.Items.Add(new ListItem(ResourceText.GetString("PublicContactsText"), "-1"));
                    if (lFolderID == -1)
                    {   //if this is the last folder viewed, we need to set the viewed index
                        lstFolder.SelectedIndex = lstFolder.Items.Count - 1;
                    }
                }

            }

            // Without a contact source or any folder, -2 comes back.
            return lFolderID;
		}

        /// <summary>
        /// Loads the specified folder and group
        /// </summary>
        /// <param name="lFolderID">
        /// The folder to load.
        /// </param>
        /// <param name="lGroupID">
        /// The group to load.
        /// </param>
		private void LoadContactsGrid(long lFolderID, long lGroupID)
		{
            // GetContacts is passed 0 for the public contacts.
            if (lFolderID == -1)
            {   //Public contacts is -1 so force it to be 0
                lFolderID = 0;
            }

            long lMax = 0;

			//Build the two datasets (one for the contacts and one for the contacts in the contact group selected) binding the contacts to the grid.
			//We need a data set to bind in the grid.
			DataSet dsContacts = new DataSet();
			DataSet dsGroupContacts = new DataSet(); 
			DataTable dtContacts = new DataTable();
			DataTable dtGroupContacts = new DataTable();
			dsContacts.Tables.Add(dtContacts);
			dsGroupContacts.Tables.Add(dtGroupContacts);

			dsContacts.Tables[0].Columns.Add( "ContactID", System.Type.GetType("System.String"));
            dsContacts.Tables[0].Columns.Add("ImgType", System.Type.GetType("System.String"));
            dsContacts.Tables[0].Columns.Add("DisplayName", System.Type.GetType("System.String"));
            dsContacts.Tables[0].Columns.Add("EmailAddress", System.Type.GetType("System.String"));
            dsContacts.Tables[0].Columns.Add("ContactType", System.Type.GetType("System.String"));
            dsContacts.Tables[0].Columns.Add("FolderID", System.Type.GetType("System.String"));
			dsGroupContacts.Tables[0].Columns.Add("ContactID", System.Type.GetType("System.String"));
            dsGroupContacts.Tables[0].Columns.Add("ImgType", System.Type.GetType("System.String"));
            dsGroupContacts.Tables[0].Columns.Add("DisplayName", System.Type.GetType("System.String"));
            dsGroupContacts.Tables[0].Columns.Add("EmailAddress", System.Type.GetType("System.String"));
            dsGroupContacts.Tables[0].Columns.Add("ContactType", System.Type.GetType("System.String"));
            dsGroupContacts.Tables[0].Columns.Add("FolderID", System.Type.GetType("System.String"));

			//set up contact list object in order to use standard contact list functionality
			ContactList cl = new ContactList();
            cl.HTMLEncode = false;  //no need to HTML encode for use with XML as that would cause invalid characters (i.e. < -> &lt;).  It will be XML encoded before hand
            cl.CreateGroupAddressString = false;    //For GAB, we do not want to create the email string that is normally created by default.  
            cl.ContactSource = (IContactSource)Session["contactSource"];

			//build datasets and bind
			//get the contacts for the specified contact folder
			ArrayList contacts = cl.GetContacts(lFolderID, lGroupID, lMax);

			for( int i=0; i < contacts.Count; i++ )
			{
				DataRow _newRow = null;
				ContactInfo ci = (ContactInfo)contacts[i];

				//if the group id is specified, we need to make sure that each contact item here is not already in the current contact group.  If the contact
				//already exists in the contact group, we will put it in the contact group that exists on the client and not this one.
				if (lGroupID == 0 || ci.contacttype == "G" || ci.contacttype == "C")
				{
					// With no group id every row goes to the contacts grid. With a group id, only
					// types G and C do, and the rest go to the group grid.
					_newRow = dsContacts.Tables[0].NewRow();
				}
				else
				{
					_newRow = dsGroupContacts.Tables[0].NewRow();
				}

				_newRow[0] = ci.id;
                _newRow[1] = "";  //Obsolete value.
                // XML-encoded here because ContactList was told not to HTML-encode.
                _newRow[2] = Utility.XMLEncode( ci.displayname );
                _newRow[3] = Utility.XMLEncode( ci.emailaddress );
				_newRow[4] = ci.contacttype;
				_newRow[5] = ci.folderid;

				// Must stay the same test as above, since a row can only be added to the table
				// that created it.
				if (lGroupID == 0 || ci.contacttype == "G" || ci.contacttype == "C")
				{
					dsContacts.Tables[0].Rows.Add(_newRow);
				}
				else
				{
					dsGroupContacts.Tables[0].Rows.Add(_newRow);
				}

			}

			contactsGrid.DataSource = dsContacts;
			contactsGrid.DataBind();
			groupGrid.DataSource = dsGroupContacts;
			groupGrid.DataBind();

		}

        /// <summary>
        /// Builds a javascript array for use on the client.
        /// </summary>
		private void BuildLanguageArray()
		{
			StringBuilder sb = new StringBuilder("");
			sb.Append("<script language=\"javascript\">");
			sb.Append(Environment.NewLine);
			// The // hides the CDATA marker from the script engine, while an XHTML parser reads
			// the script as character data.
			sb.Append("//<![CDATA[");
			sb.Append(Environment.NewLine);
			sb.Append("var aLocalStrings = [");
			// Each text sits in a single-quoted JavaScript string, hence the escaping of reserved
			// characters.
			sb.AppendFormat("['lblGroupName', '{0}']", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblGroupName")));
			sb.AppendFormat(",['btnAddEmail', '{0}']", Utility.HandleJavascriptReservedChars(ResourceText.GetString("AddNewAddress")));
			sb.AppendFormat(",['errSelectContacts', '{0}']", Utility.HandleJavascriptReservedChars(ResourceText.GetString("errSelectContacts")));
			sb.AppendFormat(",['errAddressRequired', '{0}']", Utility.HandleJavascriptReservedChars(ResourceText.GetString("errAddressRequired")));
			sb.AppendFormat(",['errGroupNameRequired', '{0}']", Utility.HandleJavascriptReservedChars(ResourceText.GetString("errGroupNameRequired")));
			sb.AppendFormat(",['errEmailAddressExistsInGroup', '{0}']", Utility.HandleJavascriptReservedChars(ResourceText.GetString("errEmailAddressExistsInGroup")));
			sb.AppendFormat(",['errSomeAlreadyExistInGroup', '{0}']", Utility.HandleJavascriptReservedChars(ResourceText.GetString("errSomeAlreadyExistInGroup")));
			sb.AppendFormat(",['lblAddNewAddress', '{0}']", Utility.HandleJavascriptReservedChars(ResourceText.GetString("AddNewAddress")));
			sb.Append("];");
			sb.Append(Environment.NewLine);
			sb.AppendFormat("var sPage='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblPage")));
			sb.Append(Environment.NewLine);
			sb.AppendFormat("var sOf='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblOf")));
			sb.Append(Environment.NewLine);
			sb.AppendFormat("var sItems='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblItems")));
			sb.Append(Environment.NewLine);
			sb.AppendFormat("var sAddNewAddress='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("AddNewAddress")));
			sb.Append(Environment.NewLine);
			sb.AppendFormat("var sAddName='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblName")));
			sb.Append(Environment.NewLine);
			sb.AppendFormat("var sAddEmail='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblEmail")));
			sb.Append(Environment.NewLine);
			sb.AppendFormat("var sCreateContact='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblCreateContact")));
			sb.Append(Environment.NewLine);
			sb.AppendFormat("var sLoading='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("LoadingMessage")));
			sb.Append(Environment.NewLine);
			sb.AppendFormat("var sSave='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lnkSave")));
			sb.Append(Environment.NewLine);
			sb.AppendFormat("var sCancel='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lnkCancel")));
			sb.Append(Environment.NewLine);
			sb.Append("//]]>");
			sb.Append(Environment.NewLine);
			sb.Append("</script>");
			Response.Write(sb.ToString());
		}


        /// <summary>
        /// Saves the newly created group contact from the posted XML.
        /// </summary>
        /// <param name="sender">
        /// The object requesting the method.
        /// </param>
        /// <param name="e">
        /// Arguments associated with requesting a page.
        /// </param>
        protected void lnkSave_Click(object sender, System.EventArgs e)
		{
			try
			{
				// A missing or malformed post throws, and the catch below writes it out.
				string sXMLContacts = Request.Params["XMLContacts"];
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				// With no resolver, external DTDs and entities named in the post are not loaded.
				doc.XmlResolver = null;
				doc.LoadXml(sXMLContacts);

					IContactSource contactSource = (IContactSource)Session["contactSource"];


					//For each <group> node, load the existing group by its id or create a new one, then add each
					//posted contact as a recipient and save the group.
					foreach( XmlNode node in doc.GetElementsByTagName("group") )
					{
                        // Groups and new contacts are saved to the session folder, not to the
                        // dropdown folder.
                        int folderID = Convert.ToInt32(Session["folderId"]);
						long lGroupID = 0;
						// A missing id, or 0, creates a new group.
						if(node.Attributes.GetNamedItem("id") != null)
						{
                            lGroupID = Convert.ToInt32(node.Attributes.GetNamedItem("id").Value);
						}
                        IContact group = null;
					
						//
						//create a new object to store the data in
						//
						if( lGroupID > 0 )
						{
                            group = contactSource.getContact((int)lGroupID, folderID);
							//remove the group recipients before adding them all back in
							group.removeAllRecipients();
						}
						else
						{
                            group = contactSource.createNewGroup();
						}

						if(node.Attributes.GetNamedItem("name")!=null)
						{
							// Without a name attribute, an existing group keeps its name.
							group.DisplayName = HttpUtility.UrlDecode(node.Attributes.GetNamedItem("name").Value);
						}

                        XmlNodeList contacts = node.ChildNodes;
						foreach(XmlNode contact in contacts)
						{
							string sDisplayName = string.Empty;
							string sEmailAddress = string.Empty;
							string sContactType = string.Empty;
							int iContactId = 0;
							int iFolderId = 0;
							
							// Unknown child elements are ignored; missing ones leave the defaults
							// "" and 0.
							XmlNodeList contactItems = contact.ChildNodes;
							foreach(XmlNode contactItem in contactItems)
							{
								switch(contactItem.Name)
								{
									case "name":
										// URL-decoded first, then HTML-decoded.
										sDisplayName = HttpUtility.UrlDecode(contactItem.InnerText);
                                        sDisplayName = HttpUtility.HtmlDecode(sDisplayName);//Decode HTML, i.e. &#61761; -> 3d4d
										break;
									case "email":
										sEmailAddress = HttpUtility.UrlDecode(contactItem.InnerText);
                                        sEmailAddress = HttpUtility.HtmlDecode(sEmailAddress);//Decode HTML, i.e. &#61761; -> 3d4d
                                        sEmailAddress = Utility.EncodeWord(sEmailAddress, "utf-8");
                                        sEmailAddress = Utility.RefineEmailAddress(sEmailAddress);
										break;
									case "contactId":
										iContactId =  Convert.ToInt32(contactItem.InnerText);
										break;
									case "contactType":
										sContactType = contactItem.InnerText;
										break;
									case "folderId":
										iFolderId =  Convert.ToInt32(contactItem.InnerText);
										break;
								}

							}

							//a group adds its own recipients, a new address is added with a formatted display name
							if(string.Compare(sContactType, "G", true) == 0)
							{
                                IContact g = contactSource.getContact(iContactId, iFolderId);
								// A member group that is not found adds no recipients.
								if( g != null )
								{
                                    ArrayList recipients = g.Recipients;
                                    foreach (WgsRecipient recipient in recipients)
                                    {
                                        group.addRecipient(recipient.Name, recipient.Address);
                                    }
                                }
							}
                            else if (string.Compare(sContactType, "N", true) == 0)
                            {
                                // Only type N gets the formatted name. Other types, such as C, are
                                // added as posted.
                                group.addRecipient(FormatDisplayName(sDisplayName), sEmailAddress);
                            }
                            else
                            {
                                group.addRecipient(sDisplayName, sEmailAddress);
                            }

						
							//a new address is also saved as a new contact
							if (string.Compare(sContactType, "N", true) == 0)
							{
                                IContact contactContact = contactSource.createNewContact();
                                string LastName = string.Empty;
                                string FirstName = string.Empty;

                                Utility.SplitName(sDisplayName, ref FirstName, ref LastName);

                                contactContact.LastName = LastName;
                                contactContact.FirstName = FirstName;

                                // Only the local LastName takes the address, for the display name;
                                // the contact's LastName stays empty.
                                if (contactContact.LastName.Length == 0 && contactContact.FirstName.Length == 0)
                                {
                                    LastName = sEmailAddress;
                                }

                                // This gives "Last, First", just "First", or the address when the
                                // name splits into nothing.
                                StringBuilder sDisplayNameBuilder = new StringBuilder(LastName);
                                if (FirstName.Length > 0)
                                {
                                    if (sDisplayNameBuilder.Length > 0)
                                    {
                                        sDisplayNameBuilder.Append(", ");
                                    }

                                    sDisplayNameBuilder.Append(FirstName);
                                }
                                contactContact.DisplayName = sDisplayNameBuilder.ToString();

                                contactContact.EmailAddress = sEmailAddress;

                                contactSource.saveContact(contactContact, folderID);
							}
						}
					
						// The group is saved after all its members, and after any new contacts.
						contactSource.saveContact(group, folderID);
					}

			}

			catch(Exception ex)
			{
				// Groups and contacts saved before the failure stay saved, and no redirect
				// happens.
				Response.Write(ex);
				return;
			}

            Response.Redirect("Contacts.aspx?cf=" + Session["folderId"]);
		}


        /// <summary>
        /// Format a display name computed from a user inputted address
        /// e.g. if the user enteres the following <LastName, FirstName> 
        /// only "FirstName LastName" will be displayed
        /// </summary>
        /// <param name="sName">
        /// The name being displayed.
        /// </param>
        /// <returns>
        /// The formatted display name.
        /// </returns>
        private String FormatDisplayName(String sName)
        {
            // An empty name gives "", skipping SplitName.
            if (sName == String.Empty)
            {
                return "";
            }

            string sFirstName = string.Empty;
            string sLastName = string.Empty;
            // The outputs are passed in the reverse of the order used in lnkSave_Click, so the
            // text built here (third output, ", ", second output) comes out in the same order as
            // the contact's DisplayName there.
            Utility.SplitName(sName, ref sLastName, ref sFirstName);

            StringBuilder sDisplayNameBuilder = new StringBuilder(sFirstName);
            if (sLastName.Length > 0)
            {
                if (sDisplayNameBuilder.Length > 0)
                {
                    sDisplayNameBuilder.Append(", ");
                }

                sDisplayNameBuilder.Append(sLastName);
            }            

            return sDisplayNameBuilder.ToString();
        }


        /// <summary>
        /// Event associated with clicking the cancel link.
        /// </summary>
        protected void lnkCancel_Click(object sender, System.EventArgs e)
		{
            Response.Redirect("Contacts.aspx?cf=" + Session["folderId"]);		
		}

        #region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
        #endregion
    }
}
