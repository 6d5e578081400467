/*
 * Renders a read-only preview of one mail message and lets the user save the sender as a contact.
 * LoadPreviewPane is the entry point: it clears every field, finds the folder and message through
 * the session's "mailSource", fills the labels through DisplayMessage, builds the contact-folder
 * choice, and clears a column of the matching row in the session's "MessageList" DataSet. When
 * there is no message, a placeholder panel with one of two texts is shown instead. Client-side
 * show/hide is driven by script blocks written into litJScript, plus a hidden field that carries
 * the envelope's display state across postbacks.
 */
namespace Priveren.Web.Client
{
	using System;
	using System.Data;
	using System.Text;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections;

	using Priveren.Web.Common;
	using Priveren.Web.Resources;
	using Priveren.Web.Mail;

	using CuteEditor;

	[LocalizeAttribute(Mode = Priveren.Web.Resources.LocalizeAttribute.LocalizeMode.Named,
		ResourceBaseName = "Priveren.Web.Resources.Strings")]
	public class PreviewMsg : System.Web.UI.UserControl
	{
		/// <summary>
		/// Returns the HTML-encoded subject set by DisplayMessage, or an empty string after
		/// ClearAllFields when no message was displayed.
		/// </summary>
		public string MessageSubject
		{
			get
			{
				return this.lblSubject.Text;
			}
		}

		/// <summary>
		/// These two fields identify the message being shown. GetFormattedAttachment reads both to
		/// build download links, so they must be set before DisplayMessage runs.
		/// </summary>
		protected string m_sMailboxName = "INBOX";
		protected uint m_nSequenceNumber;

		/// <summary>
		/// Holds "block" or "none". The client script writes it by element id, and
		/// RegisterJavascriptForThisPage reads it on the next request to restore the envelope's
		/// visibility.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hdnEnvelopeStatus;
		protected CuteEditor.Editor txtMessage;
		protected System.Web.UI.WebControls.Label lblMainHeaderData;
		protected System.Web.UI.WebControls.Label lblHeaderDateTime;
		protected System.Web.UI.WebControls.Label lblPrint1;
		protected System.Web.UI.WebControls.Label lblShowHideEnvText;
		protected System.Web.UI.WebControls.Label lblShowHeader;
		protected System.Web.UI.WebControls.Label lblHeader;
		protected System.Web.UI.WebControls.Label lblPrint2;
		protected System.Web.UI.WebControls.Label lblHideEnvelope;
		protected System.Web.UI.WebControls.Label lblFromLabel;
		protected System.Web.UI.WebControls.Label lblFrom;
		protected System.Web.UI.WebControls.LinkButton lnkAddContact;
		protected System.Web.UI.WebControls.LinkButton lnkShowFolderSelection;
		protected System.Web.UI.WebControls.Label lblContactMessage;
		protected System.Web.UI.WebControls.Label lblSaveContact;
		protected System.Web.UI.WebControls.DropDownList drpContactFolders;
		protected System.Web.UI.WebControls.Button btnSave;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Label lblToLabel;
		protected System.Web.UI.WebControls.Label lblTo;
		protected System.Web.UI.WebControls.Label lblCcLabel;
		protected System.Web.UI.WebControls.Label lblCc;
		protected System.Web.UI.WebControls.Label lblDateLabel;
		protected System.Web.UI.WebControls.Label lblDate;
		protected System.Web.UI.WebControls.Label lblSubjectLabel;
		protected System.Web.UI.WebControls.Label lblSubject;
		protected System.Web.UI.WebControls.Label lblAttachments;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.Literal litJScript;
		protected System.Web.UI.WebControls.Panel pnlMessage;
		protected System.Web.UI.WebControls.Label lblNothingToPreview;
		protected System.Web.UI.WebControls.Panel pnlNothingToPreview;

		/// <summary>
		/// Resets every data label so text from a previously previewed message cannot show through.
		/// Clearing lblAttachments and litJScript matters most, because later code appends to both
		/// with += and would otherwise pile up links and scripts.
		/// </summary>
		private void ClearAllFields()
		{
			lblMainHeaderData.Text = string.Empty;
			lblHeaderDateTime.Text = string.Empty;
			lblHeader.Text = string.Empty;
			lblFrom.Text = string.Empty;
			lblTo.Text = string.Empty;
			lblCc.Text = string.Empty;
			lblDate.Text = string.Empty;
			lblSubject.Text = string.Empty;

			lblAttachments.Text = string.Empty;
			txtMessage.Text = string.Empty;
			lblMessage.Text = string.Empty;
			lblNothingToPreview.Text = string.Empty;
			lblContactMessage.Text = string.Empty;
			this.litJScript.Text = string.Empty;
			
		}

		/// <summary>
		/// Filters the first table of the session's "MessageList" DataSet to the row with this
		/// sequence number. For example, iSeqNbr 42 gives the filter "SeqNo = 42". Any exception,
		/// such as a missing session entry or table, is swallowed so the preview still renders.
		/// </summary>
		private void UpdateReadFlagInDS(uint iSeqNbr, string sFolder)
		{
			try
			{
				DataSet dsTempMsgList = (DataSet)HttpContext.Current.Session["MessageList"];
				DataView dvTempMsgListView = new DataView(dsTempMsgList.Tables[0]);

				dvTempMsgListView.AllowEdit = true;
				StringBuilder sbt = new StringBuilder("");
				sbt.Append("SeqNo = ");
				sbt.Append(iSeqNbr.ToString());
				dvTempMsgListView.RowFilter = sbt.ToString() ;

				
				// Only an exact single match is edited; zero or several matching rows leave the
				// DataSet unchanged.
				if( dvTempMsgListView.Count == 1 )
				{

					dvTempMsgListView[0].BeginEdit();
					// The column is addressed by position, so reordering the table's columns would
					// change which field gets cleared.
					dvTempMsgListView[0][1] = "";
					dvTempMsgListView[0].EndEdit();
				}
			}
			catch 
			{
				// DO NOTHING!
			}
	
		}

		/// <summary>
		/// Chooses the add-contact UI from the number of writeable folders. None hides every
		/// contact control. One shows the direct link and puts that folder into the hidden dropdown
		/// so btn_AddContactClick can read its value. Several show the selection link and fill the
		/// dropdown. Without a "contactSource" in session, visibility is left as the markup set it.
		/// </summary>
		private void LoadContactFolders()
		{
			string sFolderDisplayName = String.Empty;
			IContactSource contactSrc = (IContactSource) Session["contactSource"];
			if (contactSrc != null)
			{
				StringBuilder sMailboxHtml = new StringBuilder("");

				//get all the contact folders
				ArrayList folders = contactSrc.getWriteableFolders();
				if (folders.Count<1)
				{
					// if no folders, say so and don't really let the user do anything
					this.lnkAddContact.Visible = false;
					this.lnkShowFolderSelection.Visible = false;
					this.drpContactFolders.Visible = false;
					return;
				}
				if (folders.Count == 1)
				{
					IContactFolder folder = (IContactFolder) folders[0];
					sFolderDisplayName = folder.Name;
					// The comparison ignores case and surrounding spaces, so " Contacts " also
					// gets the localized name.
					if(sFolderDisplayName.ToLower().Trim() == "contacts")
					{
						sFolderDisplayName = ResourceText.GetString("Contacts");
					}
					if (folder != null)
						drpContactFolders.Items.Add(new ListItem(sFolderDisplayName, folder.Id.ToString()));
					this.lnkAddContact.Visible = true;
					this.drpContactFolders.Visible = false;
					this.lnkShowFolderSelection.Visible = false;
				}
				else if(folders.Count >1)
				{
					// iterate and write out each folder
					this.lnkShowFolderSelection.Visible = true;
					this.lnkAddContact.Visible = false;
					// Returning false from the onclick handlers stops the postback, so showing,
					// hiding and saving are handled by the client functions.
					this.lnkShowFolderSelection.Attributes.Add("onclick","ShowHideSaveContactDiv();return false;");
					this.btnSave.Attributes.Add("onclick","SaveContact();return false;");
					this.btnCancel.Attributes.Add("onclick","ShowHideSaveContactDiv();return false;");
					for (int i = 0; i < folders.Count; i++)
					{
						IContactFolder folder = (IContactFolder) folders[i];
						if (folder != null)
						{
							sFolderDisplayName = folder.Name;
							if(sFolderDisplayName.ToLower().Trim() == "contacts")
							{
								sFolderDisplayName = ResourceText.GetString("Contacts");
							}
							StringBuilder folderOptionText = new StringBuilder(sFolderDisplayName);
							// Shared folders with a non-empty owner show that owner, e.g. folder
							// "Sales" owned by "ops" appears as "Sales (ops)".
							if (folder.Shared && folder.Owner != null && folder.Owner.Length > 0)
							{
								folderOptionText.AppendFormat(" ({0})", folder.Owner);
							}
							// The item value is the folder Id as a string; btn_AddContactClick
							// turns it back into an int with Convert.ToInt32.
							this.drpContactFolders.Items.Add(new ListItem(folderOptionText.ToString(), folder.Id.ToString()));
						}
					}
				}
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Sets the localized texts of the static labels before InitializeComponent and base.OnInit
		/// run.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			this.lblPrint1.Text = ResourceText.GetString("lblPrint1");
			this.lblPrint2.Text = ResourceText.GetString("lblPrint2");
			this.lblShowHideEnvText.Text = ResourceText.GetString("lblShowHideEnvText");
			this.lblFromLabel.Text = ResourceText.GetString("lblFromLabel");
			this.lblCcLabel.Text = ResourceText.GetString("lblCcLabel");
			this.lblToLabel.Text = ResourceText.GetString("lblToLabel");
			this.lblSubjectLabel.Text = ResourceText.GetString("lblSubjectLabel");
			this.lblDateLabel.Text = ResourceText.GetString("lblDateLabel");
			this.lblShowHeader.Text = ResourceText.GetString("lblShowHeader");
			this.lblHideEnvelope.Text = ResourceText.GetString("lblHideEnvelope");
			this.lnkAddContact.Text = ResourceText.GetString("lnkAddContact");
			
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		
		#endregion

		/// <summary>
		/// Handles the add-contact postback. The member fields do not survive between requests, so
		/// the message is found again from the "seqnum" request value and the session's "Folder".
		/// uint.Parse throws when seqnum is missing or not numeric.
		/// </summary>
		protected void btn_AddContactClick(object sender, System.EventArgs e)
		{
			IMailSource mailSrc = (IMailSource) Session["mailSource"];
			IMailFolder folder = null;
			IMessage message = null;
			string sMsgRowNbr = Request["seqnum"];
			this.m_sMailboxName = Session["Folder"].ToString();
			this.m_nSequenceNumber = uint.Parse(sMsgRowNbr);

			if (mailSrc != null)
			{
				folder = mailSrc.GetFolder(this.m_sMailboxName);
				if (folder != null)
				{
					message = folder.GetMessage(this.m_nSequenceNumber);
				}
			}
			// An unresolved source, folder or message shows the placeholder text and adds nothing.
			if (message == null)
			{
				this.ShowNoPreview();
				return;
			}
			IAddress senderAdr= message.From;
			IContactSource contactSrc = (IContactSource) Session["contactSource"];

			try
			{
				// With a single folder the dropdown is hidden but still holds that one item, so
				// SelectedValue is its Id. Any exception is shown as the label text with the error
				// CSS class.
				NimHelper.AddRecipientToContact(ref contactSrc, senderAdr, Convert.ToInt32(this.drpContactFolders.SelectedValue));

				this.lblContactMessage.Text = ResourceText.GetString("lblSuccess");
				this.lblContactMessage.CssClass = "ContactAddSuccessMsg";
			}
			catch(Exception exp)
			{
				this.lblContactMessage.Text = exp.Message ;
				this.lblContactMessage.CssClass = "ContactAddErrorMsg";
			}

		}

		/// <summary>
		/// The value "nothing" (any case) means no message is selected. An empty folder or sequence
		/// number shows the placeholder, and uint.Parse throws on negative or non-numeric input. If
		/// the message cannot be resolved, DisplayMessage returns early, but the labels, the
		/// contact folders and the DataSet row are still processed.
		/// </summary>
		public void LoadPreviewPane(string Folder, string SequenceNumber)
		{
			this.ClearAllFields();
			if (SequenceNumber.ToLower() == "nothing")
			{
				ShowNothingSelectedPreview();
				return;
			}
			if ((Folder != string.Empty) && (SequenceNumber != string.Empty))
			{
				this.m_nSequenceNumber = uint.Parse(SequenceNumber);
				this.m_sMailboxName = Folder;
				// A sequence number of zero is treated as no message.
				if (this.m_nSequenceNumber > 0)
				{
					this.RegisterJavascriptForThisPage();

					IMailSource mailSrc = (IMailSource) Session["mailSource"];
					IMailFolder folder = null;
					IMessage message = null;

					if (mailSrc != null)
					{
						folder = mailSrc.GetFolder(this.m_sMailboxName);
						if (folder != null)
						{
							message = folder.GetMessage(this.m_nSequenceNumber);
						}
					}
					
					this.DisplayMessage(message);
					//For localization message labels
					this.lnkShowFolderSelection.Text = ResourceText.GetString("lnkAddContact"); 
					this.lblSaveContact.Text = ResourceText.GetString("lblSaveRecipViewMsg");
					this.btnSave.Text = ResourceText.GetString("lnkSave"); 
					this.btnCancel.Text = ResourceText.GetString("lnkCancel"); 
					this.LoadContactFolders();
					this.UpdateReadFlagInDS(this.m_nSequenceNumber, this.m_sMailboxName);
				}
				else
				{
					this.ShowNoPreview();
				}
			}
			else
			{
				this.ShowNoPreview();
			}
		}

		/// <summary>
		/// Differs from ShowNoPreview only in the resource key of the text. Browsers not reported
		/// as "IE" get a panel height of 100%. Upper-casing with the en-US culture keeps the
		/// comparison independent of the current culture.
		/// </summary>
		private void ShowNothingSelectedPreview()
		{
			this.pnlMessage.Visible = false;
			this.pnlNothingToPreview.Visible = true;
			if (!Request.Browser.Browser.Equals(null)) 
			{
				String sBrowserIdentity = Request.Browser.Browser;
				sBrowserIdentity = sBrowserIdentity.ToUpper(new System.Globalization.CultureInfo("en-US", false));
				if (sBrowserIdentity != "IE") 
				{
					this.pnlNothingToPreview.Height = Unit.Percentage(100.0);
				}
			}
			this.lblNothingToPreview.Text = ResourceText.GetString("NothingSelectedPreview");
		}
		/// <summary>
		/// Shown when a folder or sequence number is missing, the number is zero, or the message
		/// could not be loaded for adding a contact.
		/// </summary>
		private void ShowNoPreview()
		{
			this.pnlMessage.Visible = false;
			this.pnlNothingToPreview.Visible = true;
			if (!Request.Browser.Browser.Equals(null)) 
			{
				String sBrowserIdentity = Request.Browser.Browser;
				sBrowserIdentity = sBrowserIdentity.ToUpper(new System.Globalization.CultureInfo("en-US", false));
				if (sBrowserIdentity != "IE") 
				{
					this.pnlNothingToPreview.Height = Unit.Percentage(100.0);
				}
			}
			this.lblNothingToPreview.Text = ResourceText.GetString("NothingToPreview");
		}

		/// <summary>
		/// Builds litJScript in three parts: the showHideHeaderDiv function, a statement setting
		/// divEnvelope, and a statement setting divOneLineHeader to the opposite state. An empty
		/// hidden field, as on first load, defaults to "block".
		/// </summary>
		private void RegisterJavascriptForThisPage()
		{
			//Register the Showhide function and get the toggle values
			this.litJScript.Text = this.ShowHideHeaderDiv();

			if(this.hdnEnvelopeStatus.Value == "")
			{
				this.hdnEnvelopeStatus.Value = "block";
				this.litJScript.Text += this.SetTagDisplayStatus("divEnvelope", "block");
			}
			else
			{
				this.litJScript.Text += this.SetTagDisplayStatus("divEnvelope", this.hdnEnvelopeStatus.Value);
			}
			// A hidden-field value other than "none" or "block" emits no statement for
			// divOneLineHeader.
			switch(this.hdnEnvelopeStatus.Value)
			{
				case "none":
				{
					this.litJScript.Text += this.SetTagDisplayStatus("divOneLineHeader", "block");
					break;  
				}
				case "block":
				{
					this.litJScript.Text += this.SetTagDisplayStatus("divOneLineHeader", "none");
					
					break;
				}
			}
		}

		/// <summary>
		/// Returns a script block that sets an element's style.display. For example,
		/// ("divEnvelope", "none") yields document.getElementById("divEnvelope").style.display =
		/// "none";. The status, which can come from the posted hidden field, passes through
		/// Utility.HandleJavascriptReservedChars; the tag name is inserted as given.
		/// </summary>
		private string SetTagDisplayStatus(string sTagName, string sStatus)
		{
			StringBuilder sbJSCode = new StringBuilder("");

			sbJSCode.Append("<script language=\"javascript\">");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.AppendFormat("document.getElementById(\"{0}\").style.display = \"{1}\";",sTagName,Utility.HandleJavascriptReservedChars(sStatus) );
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"</script>");
			sbJSCode.Append(Environment.NewLine);

			return sbJSCode.ToString();
		}

		/// <summary>
		/// Emits showHideHeaderDiv, which flips divHeader between "none" and "block" and swaps the
		/// hrefHeader link text to the matching localized text. Any other display value leaves both
		/// elements untouched.
		/// </summary>
		private string ShowHideHeaderDiv()
		{
			string hideHeaderDivText = ResourceText.GetString("HideHeaderText");
			string showHeaderDivText = ResourceText.GetString("ShowHeaderText");

			StringBuilder sbJSCode = new StringBuilder("");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append("<script language=\"javascript\">");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append("function showHideHeaderDiv()");
			sbJSCode.Append(@"{");
			sbJSCode.Append(@"	if((document.getElementById('divHeader') !=null) && (document.getElementById('divHeader')!= 'undefined'))");
			sbJSCode.Append(@"	{");
			sbJSCode.Append(@"		if(document.getElementById('divHeader').style.display == 'none')");
			sbJSCode.Append(@"		{");
			sbJSCode.Append(@"			document.getElementById('divHeader').style.display = 'block';");
			sbJSCode.AppendFormat(@"			document.getElementById('hrefHeader').innerHTML = ""{0}"";",hideHeaderDivText);
			sbJSCode.Append(@"		}");
			sbJSCode.Append(@"		else if(document.getElementById('divHeader').style.display == 'block')");
			sbJSCode.Append(@"		{");
			sbJSCode.Append(@"			document.getElementById('divHeader').style.display = 'none';");
			sbJSCode.AppendFormat(@"			document.getElementById('hrefHeader').innerHTML = ""{0}"";",showHeaderDivText);
			sbJSCode.Append(@"		}");
			sbJSCode.Append(@"	}");
			sbJSCode.Append(@"}");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append("</script>");
			sbJSCode.Append(Environment.NewLine);

			return sbJSCode.ToString();
		}
		/// <summary>
		/// Emits showHideEnvelopeDiv, which shows either divEnvelope or divOneLineHeader, never
		/// both. It also records the new state in the hidden field by the client id
		/// "ucPreviewMsg_hdnEnvelopeStatus", which only matches when the control is placed with the
		/// id ucPreviewMsg.
		/// </summary>
		private string ShowHideEnvelopeDiv()
		{
			
			string hideHeaderDivText = ResourceText.GetString("HideHeaderText");
			string showHeaderDivText = ResourceText.GetString("ShowHeaderText");

			StringBuilder sbJSCode = new StringBuilder("");
			sbJSCode.Append("<script language=\"javascript\">");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append("<script type=\"text/javascript\">");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append("function showHideEnvelopeDiv()");
			sbJSCode.Append(Environment.NewLine);

			sbJSCode.Append(@"		  {");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"			  if((document.getElementById(""divEnvelope"") !=null) && (document.getElementById(""divEnvelope"")!= ""undefined""))");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"			  {");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"				  if(document.getElementById(""divEnvelope"").style.display == ""none"") ");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"				  {");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"					  document.getElementById(""divEnvelope"").style.display = ""block"";");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"					  document.getElementById(""divOneLineHeader"").style.display = ""none"";");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"					  document.getElementById(""ucPreviewMsg_hdnEnvelopeStatus"").value = ""block"";");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"				  }");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"				  else if(document.getElementById(""divEnvelope"").style.display == ""block"") ");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"				  {");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"					  document.getElementById(""divEnvelope"").style.display = ""none"";");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"					  document.getElementById(""divOneLineHeader"").style.display = ""block"";");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"					  document.getElementById(""ucPreviewMsg_hdnEnvelopeStatus"").value = ""none"";");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"				  }");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"			  }");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"		  }");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append("</script>");
			sbJSCode.Append(Environment.NewLine);

			return sbJSCode.ToString();
		}
		
		/// <summary>
		/// Emits showHideCCDiv, which hides the Cc label and value divs when the rendered lblCc
		/// content is empty and shows them otherwise. It finds the label by the id
		/// "ucPreviewMsg_lblCc".
		/// </summary>
		private string ShowHideCCDiv()
		{
			string hideHeaderDivText = ResourceText.GetString("HideHeaderText");
			string showHeaderDivText = ResourceText.GetString("ShowHeaderText");

			StringBuilder sbJSCode = new StringBuilder("");
			sbJSCode.Append("<script language=\"javascript\">");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append("function showHideCCDiv()");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append("{");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"	if((document.getElementById(""ucPreviewMsg_lblCc"") !=null) && (document.getElementById(""ucPreviewMsg_lblCc"")!= ""undefined""))");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"	{");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"		if(document.getElementById(""ucPreviewMsg_lblCc"").innerHTML == """")");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"		{");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"			document.getElementById(""divCCLable"").style.display = ""none"";");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"			document.getElementById(""divlblCC"").style.display = ""none"";");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"		}");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"		else");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"		{");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"			document.getElementById(""divCCLable"").style.display = ""block"";");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"			document.getElementById(""divlblCC"").style.display = ""block"";");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"		}");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append(@"	}");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append("}");
			sbJSCode.Append(Environment.NewLine);
			sbJSCode.Append("</script>");
			sbJSCode.Append(Environment.NewLine);
			return sbJSCode.ToString();
		}

		/// <summary>
		/// A null message returns before any panel is switched, leaving whatever visibility was
		/// already set. Otherwise the message panel replaces the placeholder, and the header is
		/// HTML-encoded before Utility.GetHTMLString formats it.
		/// </summary>
		private void DisplayMessage(IMessage message)
		{
			if (message == null)
			{
				return;
			}
			this.pnlMessage.Visible = true;
			this.pnlNothingToPreview.Visible = false;

			string header = message.Header;
			string htmlEncodedHeader = System.Web.HttpUtility.HtmlEncode(header);
			lblHeader.Text = Utility.GetHTMLString(htmlEncodedHeader);

			// From is run through Utility.DecodeText before encoding; the To and Cc addresses
			// below are encoded without that step.
			lblFrom.Text = System.Web.HttpUtility.HtmlEncode(Utility.DecodeText(GetFormattedAddress(message.From)));			
			
			for (int i = 0; i < message.To.Count; i++)
			{
				if (lblTo.Text.Length != 0)
					lblTo.Text += ", ";

				string toAddress = GetFormattedAddress((IAddress) message.To[i]);
				lblTo.Text += System.Web.HttpUtility.HtmlEncode(toAddress);
			}

			for (int i = 0; i < message.Cc.Count; i++)
			{
				if (lblCc.Text.Length != 0)
					lblCc.Text += ", ";

				string ccAddress = GetFormattedAddress((IAddress) message.Cc[i]);
				lblCc.Text += System.Web.HttpUtility.HtmlEncode(ccAddress);

			}

			// "F" is the full date and long time pattern of the current culture.
			this.lblDate.Text = System.Web.HttpUtility.HtmlEncode(message.Date.ToString("F"));			
			this.lblSubject.Text = System.Web.HttpUtility.HtmlEncode(message.Subject);

			// Display From - Subject, Date and Time values in Main header
			string sDataToDisplayInMainHeader = "<strong>" + lblFrom.Text + " - " + lblSubject.Text + "</strong>";
			this.lblMainHeaderData.Text = sDataToDisplayInMainHeader;


			//Display Date - Time in Main Header
			this.lblHeaderDateTime.Text = lblDate.Text;

			// Configures the editor as a read-only view with no context menu or bottom bar.
			this.txtMessage.ActiveTab = CuteEditor.TabType.Edit;
			this.txtMessage.ReadOnly = true;
			this.txtMessage.EnableContextMenu = false;
			this.txtMessage.AutoConfigure= CuteEditor.AutoConfigure.None;
			this.txtMessage.ShowBottomBar = false;
			
			// The setting defaults to "true" and is compared without regard to case. When it is
			// true, the body is assigned to the editor and read back from it into lblMessage;
			// otherwise the raw body goes straight into the label.
			if (Priveren.Web.Mail.AppSettings.GetSetting("FilterScriptsFromEmail", "true").ToLower() == "true")
			{
				this.txtMessage.Text = message.Body;
				this.lblMessage.Text = this.txtMessage.Text;
			}
			else
			{
				this.lblMessage.Text = message.Body;
			}

			// Links are appended in attachment order, which relies on ClearAllFields having
			// emptied lblAttachments first.
			for (int i = 0; i < message.Attachments.Count; i++)
			{
				String attachmentHTML = GetFormattedAttachment((IAttachment) message.Attachments[i]);
				this.lblAttachments.Text += attachmentHTML;
			}
		}

		/// <summary>
		/// Prefers the display name when it is non-empty, falls back to the email address, and
		/// returns an empty string for a null address.
		/// </summary>
		protected string GetFormattedAddress(IAddress address)
		{
			if (address != null)
			{
				if (address.DisplayName.Length != 0)
					return address.DisplayName;

				return address.EmailAddress;
			}
			return string.Empty;
		}

		/// <summary>
		/// The icon is chosen from the text after the last dot: "a.tar.gz" gives "gz". A name with
		/// no dot gives LastIndexOf -1, plus 1 is 0, so the whole name is passed, e.g. "README".
		/// For Netscape, spaces become underscores in both the link and the shown name.
		/// </summary>
		protected string GetFormattedAttachment(IAttachment attachment)
		{
			if (attachment != null)
			{
				string attachmentFilename  =  Utility.DecodeText(attachment.FileName);
				string sImageUrl = (new FileIconHandler()).GetFileIconImageUrl(attachmentFilename.Substring(attachmentFilename.LastIndexOf(".") + 1));

				if (Request.Browser.Browser == "Netscape")
				{
					attachmentFilename = attachmentFilename.Replace(" ", "_");
				}

				// Builds a DownLoad.aspx link carrying mailbox, sequence number, file name, part
				// reference and encoding. Mailbox and file name are URL-encoded and the visible
				// name is HTML-encoded; part reference and encoding are inserted as given.
				return "<a href=\"DownLoad.aspx?" 
					+ "MailboxName=" + Server.UrlEncode(this.m_sMailboxName) + "&SequenceNumber=" + this.m_nSequenceNumber 
					+ "&FileName=" + Server.UrlEncode(attachmentFilename) + "&PartReference=" + attachment.PartReference 
					+ "&Encoding="+ attachment.Encoding + "\">" +"<IMG SRC="+sImageUrl + " BORDER=0 align=\"absmiddle\">"+ Server.HtmlEncode(attachmentFilename) + "</a>";
			}
			return string.Empty;
		}
		
	}
}
