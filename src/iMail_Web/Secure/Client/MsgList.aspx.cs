/*
 * Serves the webmail message-list screen: it works out the current folder, shows that folder's
 * messages in a grid, and emits the client script that the toolbar, search bar and grid call into.
 * On a normal request, Page_Load resolves the folder from the query string or session and stores
 * it in Session["folder"], registers the script blocks, loads the folder's messages and binds
 * them, then enables or disables toolbar links by row count. Session state links the methods:
 * "User", a lazily created and cached "mailSource", "folder", "SecToken", search criteria and
 * display preferences. Grid callback requests return early from Page_Load and are served by the
 * grid event handlers at the end. A search postback rebinds the grid to search results after
 * Page_Load has bound the folder.
 */
namespace Priveren.Web.Client {
    #region

    using System;
    using System.Data;
    using System.Globalization;
    using System.Text;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using CuteEditor;
    using IMailAPI_NET;
    using Priveren.Web.Common;
    using Priveren.Web.Mail;
    using Priveren.Web.Resources;
    using ComponentArt.Web.UI;
    
    #endregion

    /// <summary>
    /// This is the Message List screen of WebMail users.
    /// </summary>
    [LocalizeAttribute(ResourceBaseName = "Priveren.Web.Resources.Strings", Mode = LocalizeAttribute.LocalizeMode.GetString)]
    public class MsgList : Page, IRequiresSessionState {
        /// <summary>
        /// Controls declared in the page markup; ASP.NET binds each protected field to the element
        /// with the same ID, so renaming a field also means renaming that element.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnCurrentPage;
        protected System.Web.UI.WebControls.Label lblPage;
        protected System.Web.UI.WebControls.Label lblOf;
        protected System.Web.UI.WebControls.Literal litRefresh;
        protected System.Web.UI.WebControls.Label lblHeader;
        /// <summary>
        /// Toolbar links; EnableDisableButtons sets their Enabled state and AssignButtonAttributes
        /// then picks their onclick script from it.
        /// </summary>
        protected ImageLinkButton lnkEmptyFolder;
        protected ImageLinkButton lnkCompose;
        protected ImageLinkButton lnkDelete;
        protected ImageLinkButton lnkReply;
        protected ImageLinkButton lnkReplyAll;
        protected ImageLinkButton lnkForward;
        protected ImageLinkButton lnkMoveMsg;
        protected ImageLinkButton lnkCheckMail;
        protected System.Web.UI.WebControls.Label lblSearchForetext;
        protected System.Web.UI.WebControls.TextBox txtSearchKey;
        protected ImageLinkButton lnkGo;
        protected System.Web.UI.WebControls.Label lblMoveMsgText;
        /// <summary>
        /// Holds every folder except the current one, and its selected value is read directly by
        /// the generated move and copy script.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList drpMoveToFolder;
        protected System.Web.UI.WebControls.Button btnMoveMsgMove;
        protected System.Web.UI.WebControls.Button btnMoveMsgCopy;
        protected System.Web.UI.WebControls.Button btnMoveMsgCancel;
        /// <summary>
        /// Advanced search user control; its SearchBtnClicked event is wired in
        /// InitializeComponent.
        /// </summary>
        protected Search1 ucSearch;
        protected System.Web.UI.HtmlControls.HtmlSelect ddPages;
        protected ComponentArt.Web.UI.Menu grdCM;
        protected ComponentArt.Web.UI.ClientTemplate LoadingFeedbackTemplate;
        protected ComponentArt.Web.UI.ClientTemplate SliderTemplate_Client;
        /// <summary>
        /// Message grid; Page_Load sets its running mode, column visibility and headings before
        /// binding it.
        /// </summary>
        protected ComponentArt.Web.UI.Grid grdMsgList;
        /// <summary>
        /// Set to "1" only for Safari or AppleWebKit browsers, so that client script can tell them
        /// apart.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnIsSafari;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnFrameSize;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnPageNum;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnSortCol;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnSortDir;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnDelete;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnViewedItems;
        /// <summary>
        /// Unread and total message counts, both rewritten on every non-callback load from the
        /// bound data set.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnUnreadCount;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnTotalCount;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnItemsPerPage;
        /// <summary>
        /// Set to "yes" only when the delete link is disabled.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnKeyPressAction;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnMoveStatus;
        /// <summary>
        /// Posted back by the client to remember how the search area is displayed; an empty value
        /// is treated as "none" when the scripts are registered.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnSearchStatus;
        
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        
        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e) {

                    // A request without a signed-in user is sent to logout.aspx, and
                    // Server.Transfer ends the current request, so none of the code below runs for
                    // it.
                    if (this.Session.Count == 0 || this.Session["User"] == null) {
                            this.Server.Transfer("logout.aspx");
                    }

                    // a grid callback needs no page setup, return to prevent loading again for every other action
                    if (this.Request["Cart_grdMsgList_Callback"] != null) {
                            // Grid callbacks are answered by the grid's NeedDataSource,
                            // NeedRebind, PageIndexChanged and SortCommand handlers, so the full
                            // page setup below is skipped for them.
                            return;
                    }

                    // Read only after the callback check, because callbacks never need the user
                    // object here.
                    var _user = (UserData)this.Session["User"];

                    // Turns off caching in the browser and proxies, so returning to the page loads
                    // the list from the server again instead of showing a stale copy.
                    this.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    this.Response.AddHeader("Pragma", "no-cache");
                    this.Response.Expires = -1;

                    // Must run before anything that reads Session["folder"], because it writes the
                    // resolved folder there; GetMessageDataSet, the script builders and
                    // EnableDisableButtons all read that key.
                    var sFolder = this.SetFolderValue();
                    // The decoded name is only used for the header and button texts; the raw
                    // sFolder is still used to match dropdown values.
                    var folderName = Utility.DecodeModBase64Text(sFolder);
                    this.SetFolderNamePageHeader(folderName);

                    // Startup scripts are registered on every request, postbacks included, because
                    // they are not carried across postbacks.
                    this.RegisterJavascriptForThisPage(_user.Name);

                    this.LocalizePage();

                    // Button texts and the move-to-folder list are built only on the first
                    // request, so postbacks do not add the folders to the dropdown again.
                    if (!this.Page.IsPostBack) {
                            try {
                                    this.SetButtonText(folderName);
                                    this.PopulateFolderDropdown(sFolder);
                            }
                            catch (Exception ex) {
                                    // Any failure while building texts or the dropdown is rethrown
                                    // as a CustomException that carries the full text of the
                                    // original exception.
                                    throw new CustomException(ex.ToString());
                            }
                    }

                    // util function - for header/style branding on page.
                    BrandSettings.BrandPage(this);

                    // Reset Search in Progress indicator.
                    this.Session["SearchInProgress"] = null;

                    // GetMessageDataSet returns null whenever loading failed, and the page then
                    // stops here, leaving the grid unbound and the buttons as the markup declares
                    // them.
                    var msgListDataSet = this.GetMessageDataSet();
                    if (msgListDataSet == null) {
                            return;
                    }
                    if (!this.Page.IsPostBack) {
                            // Clears any sort left on the default view on first load, so messages
                            // appear in the order the data set gives them.
                            msgListDataSet.Tables[0].DefaultView.Sort = "";
                    }

                    // The total count drives the empty-list footer, the callback threshold and the
                    // enabling of the toolbar buttons below.
                    var itemCount = msgListDataSet.Tables[0].Rows.Count;
                    this.hdnTotalCount.Value = itemCount.ToString();
                    // A row counts as unread when its Unread column is not empty; for example rows
                    // with Unread values "x", "" and "y" give "2".
                    this.hdnUnreadCount.Value = msgListDataSet.Tables[0].Select("Unread <> ''").Length.ToString();
                    string clientScript;

                    // With no messages the grid's paging footer is hidden through a startup
                    // script, because the footer is a client-rendered element.
                    if (itemCount == 0) {
                            clientScript = "<script type=\"text/javascript\">document.getElementById('grdMsgList_footer').style.visibility = 'hidden';</script>";
                            this.Page.RegisterStartupScript("ClientSideHidePagingScript", clientScript);
                    }

                    // Folders with more rows than the CallbackThreshold setting (default 500)
                    // switch the grid to callback mode with a loading panel and no slider popup.
                    // For example 600 rows use callbacks, while exactly 500 stay in client mode
                    // with the slider template. A setting that is not numeric makes
                    // Convert.ToInt32 throw.
                    if (itemCount > Convert.ToInt32(AppSettings.GetSetting("CallbackThreshold", "500"))) { // show pretty loading graphic if a lot of messages.
                            grdMsgList.RunningMode = GridRunningMode.Callback;
                            grdMsgList.LoadingPanelClientTemplateId = "LoadingFeedbackTemplate";
                            grdMsgList.LoadingPanelPosition = GridRelativePosition.MiddleCenter;
                            grdMsgList.SliderPopupClientTemplateId = null;
                    }
                    else {
                            grdMsgList.SliderPopupClientTemplateId = "SliderTemplate_Client";
                    }

                    // The browser name is upper-cased with a fixed en-US culture, so the
                    // comparison does not depend on the server's culture.
                    string browserName = this.Request.Browser.Browser;
                    browserName = browserName.ToUpper(new CultureInfo("en-US", false));

                    // For Safari and AppleWebKit the grid neither auto-adjusts its page size nor
                    // fills its container.
                    if (browserName == "SAFARI" || browserName == "APPLEWEBKIT") {
                            this.hdnIsSafari.Value = "1";
                            grdMsgList.AutoAdjustPageSize = false;
                            grdMsgList.FillContainer = false;
                    }

                    // Uses the same cache-on-first-use pattern as GetMessageDataSet; the mail
                    // source created for the user is kept in session and reused.
                    var mailSource = (IMailSource)this.Session["mailSource"];
                    if (mailSource == null) {
                            mailSource = MailSourceHelper.GetMailSource(_user);
                            this.Session["mailSource"] = mailSource;
                    }
                    var currentFolder = mailSource.GetFolder((string)this.Session["folder"]);

                    // In sent and drafts the recipient is what matters, so the To column is shown
                    // and From is hidden; the folder name is compared without regard to case.
                    if (string.Compare(currentFolder.Name, "sent", true) == 0 || string.Compare(currentFolder.Name, "drafts", true) == 0) {
                            grdMsgList.Levels[0].Columns["To"].Visible = true;
                            grdMsgList.Levels[0].Columns["From"].Visible = false;

                    }
                    // Headings are set by column position: 3 To, 4 From, 5 Subject, 6 Received, 7
                    // Size. The same order is used for the header list in
                    // ClientSideResourceStrings, so reordering the grid columns means changing
                    // both.
                    grdMsgList.Levels[0].Columns[3].HeadingText = ResourceText.GetString("MsgListTo");
                    grdMsgList.Levels[0].Columns[4].HeadingText = ResourceText.GetString("MsgListFrom");
                    grdMsgList.Levels[0].Columns[5].HeadingText = ResourceText.GetString("MsgListSubject");
                    grdMsgList.Levels[0].Columns[6].HeadingText = ResourceText.GetString("MsgListReceived");
                    grdMsgList.Levels[0].Columns[7].HeadingText = ResourceText.GetString("MsgListSize");

                    // Bound only after running mode, visibility and headings are set, so the bind
                    // uses that configuration.
                    grdMsgList.DataSource = msgListDataSet;
                    // After binding, EnableDisableButtons has to run before
                    // AssignButtonAttributes, because AssignButtonAttributes reads the Enabled
                    // flags it sets.
                    grdMsgList.DataBind();

                    // disable buttons if count == 0
                    this.EnableDisableButtons(itemCount);

                    // assign javascript to buttons
                    this.AssignButtonAttributes();
            }


        /// <summary>
        /// Sets the localized texts of the move and search controls.
        /// </summary>
        private void LocalizePage() {
                    // get correct strings for our page buttons
                    this.btnMoveMsgMove.Text = ResourceText.GetString("btnMoveMsgMove");
                    // Runs on every request, postbacks included, unlike SetButtonText, which only
                    // runs on first load.
                    this.btnMoveMsgCopy.Text = ResourceText.GetString("btnMoveMsgCopy");
                    this.btnMoveMsgCancel.Text = ResourceText.GetString("btnMoveMsgCancel");
            this.lblMoveMsgText.Text = ResourceText.GetString("lblMoveMsgText");
            this.lblSearchForetext.Text = ResourceText.GetString("lblSearchForetext");
        }

        /// <summary>
        /// Enables the disable buttons.
        /// </summary>
        /// <param name="RowCount">The row count.</param>
        private void EnableDisableButtons(int RowCount) {
            // No rows disables every action link. In drafts only Delete stays enabled. Any other
            // folder with rows enables all five links.
            if (RowCount > 0) {
                this.lnkDelete.Enabled = true;
                // Reads the folder stored by SetFolderValue, lower-cased, so "Drafts" or "DRAFTS"
                // also count as drafts.
                if (this.Session["Folder"].ToString().ToLower() != "drafts") {
                    this.lnkReply.Enabled = true;
                    this.lnkReplyAll.Enabled = true;
                    this.lnkForward.Enabled = true;
                    this.lnkMoveMsg.Enabled = true;
                } else {
                    this.lnkReply.Enabled = false;
                    this.lnkReplyAll.Enabled = false;
                    this.lnkForward.Enabled = false;
                    this.lnkMoveMsg.Enabled = false;
                }
            } else {
                this.lnkDelete.Enabled = false;
                this.lnkReply.Enabled = false;
                this.lnkReplyAll.Enabled = false;
                this.lnkForward.Enabled = false;
                this.lnkMoveMsg.Enabled = false;
            }
        }

        /// <summary>
        /// Gets the message dataset.
        /// </summary>
        /// <returns>Returns a DataSet that represents the messages of the selected IMAIL folder and user.</returns>
        private DataSet GetMessageDataSet() {
            // Any exception while resolving the user, mail source or folder is swallowed and
            // turned into a null return, which each caller checks before use.
            try {
                var _user = (UserData)this.Session["User"];

                // Creates the mail source only when the session has none, then caches it, so later
                // requests and callbacks reuse one instance per session.
                var mailSource = (IMailSource)this.Session["mailSource"];
                if (mailSource == null) {
                    mailSource = MailSourceHelper.GetMailSource(_user);
                    this.Session["mailSource"] = mailSource;
                }
                var currentFolder = mailSource.GetFolder((string)this.Session["folder"]);

                // The folder path passed to the loader is the user name, a slash and the session
                // folder, for example "user1/INBOX".
                var IMailUserFolderPath = _user.Name + "/" + this.Session["folder"];

                return currentFolder.GetMessagesAsDataSet(IMailUserFolderPath);
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Determines what direction the grid should be sorted.
        /// </summary>
        /// <returns>Returns the sortExpression parameter that indicates what direction the Grid control should sort data.</returns>
        private string DetermineSortDirection() {
            // Any sortdir value other than "asc" (any case) gives "DESC", and a missing value
            // gives an empty string. For example "ASC" gives "", "desc" gives "DESC" and "xyz"
            // also gives "DESC".
            if (this.Request["sortdir"] != null && string.Compare(this.Request["sortdir"], "asc", true) != 0) {
                return "DESC";
            }
            return "";
        }

        /// <summary>
        /// OnInit Override
        /// </summary>
        /// <param name="e"></param>
        override protected void OnInit(EventArgs e) {
                    // CODEGEN: This call is required by the ASP.NET Web Form Designer.
                    this.InitializeComponent();
                    // Event wiring in InitializeComponent happens before base.OnInit raises the
                    // page's Init event.
                    base.OnInit(e);
            }

        /// <summary>
        /// InitializeComponent Override
        /// </summary>
        private void InitializeComponent() {
                this.ucSearch.SearchBtnClicked += new EventHandler(this.ucSearch_SearchBtnClicked);
            }

        /// <summary>
        /// Sets the ToolTip and Content Text for the buttons.
        /// </summary>
        /// <param name="sFolder">The folder.</param>
        private void SetButtonText(string sFolder) {

                    // Receives the decoded folder name; in drafts the compose link becomes an
                    // edit-draft link, with matching text and tooltip.
                    if (string.Compare(sFolder, "drafts", true) == 0) {
                            this.lnkCompose.Text = ResourceText.GetString("EditDraft");
                            this.lnkCompose.ToolTip = ResourceText.GetString("EditDraft");
                    } else {
                            this.lnkCompose.Text = ResourceText.GetString("lnkCompose");
                            this.lnkCompose.ToolTip = ResourceText.GetString("ttCompse");
                    }

                    this.lnkDelete.Text = ResourceText.GetString("lnkDelete");
                    this.lnkDelete.ToolTip = ResourceText.GetString("ttDelete");

                    this.lnkReply.Text = ResourceText.GetString("lnkReply");
                    this.lnkReply.ToolTip = ResourceText.GetString("ttReply");

                    this.lnkReplyAll.Text = ResourceText.GetString("lnkReplyAll");
                    this.lnkReplyAll.ToolTip = ResourceText.GetString("ttReplyAll");

                    this.lnkForward.Text = ResourceText.GetString("lnkForward");
                    this.lnkForward.ToolTip = ResourceText.GetString("ttForward");

                    this.lnkMoveMsg.Text = ResourceText.GetString("lnkMoveMsg");
                    this.lnkMoveMsg.ToolTip = ResourceText.GetString("ttMoveCopy");

                    this.lnkCheckMail.Text = ResourceText.GetString("lnkCheckMail");
                    this.lnkCheckMail.ToolTip = ResourceText.GetString("ttCheckMail");

                    this.lnkGo.Text = ResourceText.GetString("lnkGo");
                    this.lnkGo.ToolTip = ResourceText.GetString("lnkGo");

                    // The folder path is split on '/' and only its last segment names the folder;
                    // for example "Work/Projects" gives endIndex 1 and uses "Projects".
                    string[] split = sFolder.Split('/');
                    int endIndex = split.GetUpperBound(0);

                    // The resource text is used as a format string once its xxtokenxx placeholder
                    // becomes {0}. If the looked-up text contains "Missing", no substitution is
                    // done and the text is shown as it is.
                    var emptyFolderLinkText = ResourceText.GetString("EmptyFolderLinkText");
                    if (emptyFolderLinkText.IndexOf("Missing") == -1) {
                            //handle case where 0 != index #
                            emptyFolderLinkText = emptyFolderLinkText.Replace("xxtokenxx", "{0}");
                            // A top-level folder whose name is inbox, sent, drafts or deleted (any
                            // case) is shown by its localized special-folder name; nested folders
                            // always use their raw last segment.
                            if (endIndex == 0) {
                                    var folderName = split[endIndex];
                                    if (string.Compare(folderName, "inbox", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(folderName, "sent", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(folderName, "drafts", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(folderName, "deleted", StringComparison.OrdinalIgnoreCase) == 0) {
                                            folderName = ResourceText.GetSpecialFolderName(folderName);
                                    }

                                    // Names over 30 characters are cut to their first 30
                                    // characters plus "...", so a 40-character name shows 33
                                    // characters in the link text.
                                    if (folderName.Length > 30) {
                                            folderName = folderName.Substring(0, 30) + "...";
                                    }
                                    emptyFolderLinkText = string.Format(emptyFolderLinkText, folderName);
                            }
                            else {
                                    var folderName = split[endIndex];
                                    if (folderName.Length > 30) {
                                            folderName = folderName.Substring(0, 30) + "...";
                                    }
                                    emptyFolderLinkText = string.Format(emptyFolderLinkText, folderName);
                            }
                    }
                    // The finished link text is HTML-encoded, so folder names containing markup
                    // characters are shown literally.
                    this.lnkEmptyFolder.Text = this.Server.HtmlEncode(emptyFolderLinkText);

                    // The tooltip is built the same way from its own resource string but without
                    // the 30-character cut and without HTML encoding.
                    emptyFolderLinkText = ResourceText.GetString("EmptyFolderLinkTT");

                    if (emptyFolderLinkText.IndexOf("Missing") == -1) {
                            //handle case where 0 != index #
                            emptyFolderLinkText = emptyFolderLinkText.Replace("xxtokenxx", "{0}");
                            if (endIndex == 0) {
                                    var folderName = split[endIndex];
                                    if (string.Compare(folderName, "inbox", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(folderName, "sent", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(folderName, "drafts", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(folderName, "deleted", StringComparison.OrdinalIgnoreCase) == 0) {
                                            folderName = ResourceText.GetSpecialFolderName(folderName);
                                    }
                                    emptyFolderLinkText = string.Format(emptyFolderLinkText, folderName);
                            }
                            else {
                                    emptyFolderLinkText = string.Format(emptyFolderLinkText, split[endIndex]);
                            }
                    }
                    // The variable now holds the tooltip text, not the link text assigned above.
                    this.lnkEmptyFolder.ToolTip = emptyFolderLinkText;
        }

        /// <summary>
        /// Sets the folder name page header.
        /// </summary>
        /// <param name="sFolder">The folder.</param>
        private void SetFolderNamePageHeader(string sFolder) {
            // Names shorter than 30 characters go through the special-folder lookup, so "inbox"
            // can be shown by its localized name.
            if (sFolder.Length < 30) {
                this.lblHeader.Text = ResourceText.GetSpecialFolderName(sFolder);

            } else {
                // Long nested paths keep the first, parent and last segments. For example
                // "Archive/Customers/Region/North" (30 characters, 4 segments) becomes
                // "Archive/.../Region/North", and sFolder becomes ".../North" as a shorter
                // fallback.
                string[] split = sFolder.Split('/');
                int endIndex = split.Length - 1;

                if (endIndex > 0) {
                    this.lblHeader.Text = split[0] + "/.../" + split[endIndex - 1] + "/" + split[endIndex];
                    sFolder = ".../" + split[endIndex];
                }
                else
                    this.lblHeader.Text = sFolder;

                // If the shortened header is still over 30 characters, the fallback (".../leaf" or
                // the whole name) is used instead, cut to 30 characters plus "..." when needed.
                if (this.lblHeader.Text.Length > 30) {
                    if (sFolder.Length > 30)
                        this.lblHeader.Text = sFolder.Substring(0, 30) + "...";
                    else
                        this.lblHeader.Text = sFolder;
                }
            }
            // Encoding happens after every cut, so a cut never splits an HTML entity.
            this.lblHeader.Text = this.Server.HtmlEncode(this.lblHeader.Text);
        }

        /// <summary>
        /// Sets and handles special chars of the selected folder from the querystring
        /// </summary>
        /// <returns>Returns a string representation of the selected Folder.</returns>
        private string SetFolderValue() {
                    // The folder comes from the query string first, then from the session, and is
                    // "INBOX" when neither has one.
                    var folder = string.Empty;

                    if (this.Request.QueryString["folder"] != null) {
                            folder = this.Request.QueryString["folder"];
                            // Removes the "email/" node from the query-string value and then
                            // HTML-decodes it.
                            folder = this.Server.HtmlDecode(Utility.RemoveEmailNode(folder, "email/")); // split off email node...
                    }
                    else if (this.Session["folder"] != null) {
                            folder = this.Session["folder"].ToString();
                    }
                    else {
                        folder = "INBOX";
                    }

                    // Turns any &amp; or &#38; still in the value into a plain ampersand, so the
                    // name matches the folder's real name.
                    if (folder.IndexOf("&amp;") != -1) {
                        folder = folder.Replace("&amp;", "&");
                    }

                    if (folder.IndexOf("&#38;") != -1) {
                        folder = folder.Replace("&#38;", "&");
                    }

                    // Saved on every request so that the rest of this page, the grid callbacks and
                    // the generated script all see the same current folder.
                    this.Session["folder"] = folder;
                    return folder;
        }

        /// <summary>
        /// Takes in strings from resource class and inserts them into client-side script block
        /// </summary>
        /// <returns>a string representing the client script block.</returns>
        private string ClientSideResourceStrings() {
                    // sHeaders is a comma-joined list of column headings in grid order: SeqNum,
                    // two blank headings (&nbsp;), then the localized To, From, Subject, Received
                    // and Size.
                    var sHeaders = new StringBuilder();
                    var sClientSide = new StringBuilder();


                    sHeaders.Append("SeqNum");
                    sHeaders.Append(",");
                    sHeaders.Append("&nbsp;");
                    sHeaders.Append(",");
                    sHeaders.Append("&nbsp;");
                    sHeaders.Append(",");
                    sHeaders.Append(ResourceText.GetString("MsgListTo"));
                    sHeaders.Append(",");
                    sHeaders.Append(ResourceText.GetString("MsgListFrom"));
                    sHeaders.Append(",");
                    sHeaders.Append(ResourceText.GetString("MsgListSubject"));
                    sHeaders.Append(",");
                    sHeaders.Append(ResourceText.GetString("MsgListReceived"));
                    sHeaders.Append(",");
                    sHeaders.Append(ResourceText.GetString("MsgListSize"));


                    // begin script block
                    sClientSide.Append("<script>");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t <!--");
                    sClientSide.Append(Environment.NewLine);
                    // Each value is passed through HandleJavascriptReservedChars before it is
                    // placed inside single-quoted JavaScript string literals.
                    sClientSide.AppendFormat("var sHeaders='{0}';", Utility.HandleJavascriptReservedChars(sHeaders.ToString()));
                    sClientSide.Append(Environment.NewLine);
                    // sCurrentFolder becomes the folder parameter of every request built by
                    // CallActionPage.
                    sClientSide.AppendFormat("var sCurrentFolder='{0}';", Utility.HandleJavascriptReservedChars((string)this.Session["folder"]));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sSearchResultsText='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("TotalResultsFound")));
                    sClientSide.Append(Environment.NewLine);

                    #region FILL STRS ARRAY FOR CLIENT SIDE
                    //Message Grid Paging
                    sClientSide.AppendFormat("var sOf='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblOf")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sFirstPage='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("PagingFirst")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sLastPage='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("PagingLast")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sNextPage='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("PagingNext")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sPrevPage='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("PagingPrevious")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sPage='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblPage")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sMessage='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblMessage")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sItems='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("lblItems")));
                    sClientSide.Append(Environment.NewLine);

                    //Preview pane key
                    if (this.Session["show_preview_message"] != null && string.Compare(this.Session["show_preview_message"].ToString(), "false", true) == 0) {
                            sClientSide.Append("var bPreviewPaneExists=false;");
                    } else {
                            sClientSide.Append("var bPreviewPaneExists=true;");
                    }
                    sClientSide.Append(Environment.NewLine);

                    //compose in new window key.
                    if (this.Session["compose_in"] != null && this.Session["compose_in"].ToString().ToLower() == "0") {
                            sClientSide.Append("var bComposeInNewWindow=true;");
                    } else {
                            sClientSide.Append("var bComposeInNewWindow=false;");
                    }
                    sClientSide.Append(Environment.NewLine);

                    //Start pass over to client-side string resources
                    sClientSide.AppendFormat("var sDraftSelectBeforeEdit='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("DraftSelectBeforeEdit")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sMustSelectBeforeReply='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("MustSelectBeforeReply")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sMustSelectBeforeReplyAll='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("MustSelectBeforeReplyAll")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sMustSelectBeforeForward='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("MustSelectBeforeForward")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sMsgWarnDeleteAllPerm='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("msgWarnDeleteAllPerm")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sMsgWarnDeleteAllMove='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("msgWarnDeleteAllMove")));
					sClientSide.Append(Environment.NewLine);
                    // sDeleteOptions is '1' only when the delete_options setting is "1"; otherwise
                    // it is '0'.
                    if (this.Session["delete_options"] != null && this.Session["delete_options"].ToString().ToLower() == "1") {
                            sClientSide.Append("var sDeleteOptions='1';");
                    } else {
                            sClientSide.Append("var sDeleteOptions='0';");
                    }
                    sClientSide.Append(Environment.NewLine);

                    // The confirm-before-delete setting is written lower-cased into the script,
                    // and it is 'true' when the session has no value.
                    if (this.Session["confirm_before_delete"] != null) {
                            sClientSide.Append("var sConfirmBeforeDelete='" + this.Session["confirm_before_delete"].ToString().ToLower() + "';");
                    } else {
                            sClientSide.Append("var sConfirmBeforeDelete='true';");
                    }
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sSelectBeforeDelete='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("MustSelectBeforeDelete")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sDeleteConfirmation='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("DeleteConfirmation")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sSelectBeforeMove='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("MustSelectBeforeMove")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sSelectBeforeCopy='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("MustSelectBeforeCopy")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sMessagesHaveBeenMoved='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("MessagesHaveBeenMoved")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sMessagesHaveBeenCopied='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("MessagesHaveBeenCopied")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sSearchText='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("SearchText")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sAdvSearchText='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("AdvancedSearchText")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sMarkUnread='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("MarkUnread")));
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.AppendFormat("var sDeleteMsg='{0}';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("DeleteMsg")));
                    sClientSide.Append(Environment.NewLine);
                    // The localized loading text is followed by a spinner image and a 10-pixel
                    // spacer image.
                    sClientSide.AppendFormat("var sLoading='{0}<img src=images/indicator.gif border=0><img src=images/sp.gif border=0 width=10>';", Utility.HandleJavascriptReservedChars(ResourceText.GetString("LoadingMessage")));
                    sClientSide.Append(Environment.NewLine);


                    #endregion

                    // Closes the HTML comment opened at the start of the block, which keeps old
                    // browsers from showing the script as text.
                    sClientSide.Append("\t // -->");
                    sClientSide.Append(Environment.NewLine);
                    // end script block
                    sClientSide.Append("</script>");
                    sClientSide.Append(Environment.NewLine);

                    return sClientSide.ToString();
        }

        /// <summary>
        /// Assigns the JavaScript Client Actions to the buttons.
        /// </summary>
        private void AssignButtonAttributes() {
            // Compose, check-mail and empty-folder get their client handlers whether or not
            // anything else is enabled.
            this.lnkCompose.Attributes.Add("onclick", "return ComposeClick('')");
            this.lnkCheckMail.Attributes.Add("onclick", "return CheckMail();");
            this.lnkEmptyFolder.Attributes.Add("onclick", "return EmptyFolder()");

                    // While the search box has focus the page's key-press actions are turned off,
                    // and they are turned back on when it loses focus.
                    this.txtSearchKey.Attributes.Add("onfocus", "DisableKeyPressAction()");
                    this.txtSearchKey.Attributes.Add("onblur", "EnableKeyPressAction()");

                    // The move and copy buttons always run their client handlers; their Enabled
                    // state comes from PopulateFolderDropdown, not from the message count.
                    this.btnMoveMsgMove.Attributes.Add("onclick", "return MoveMsgClick()");
                    this.btnMoveMsgCopy.Attributes.Add("onclick", "return CopyMsgClick()");

                    // Uses the Enabled flags set just before by EnableDisableButtons. A disabled
                    // link gets "return false" so that clicking it does nothing, while an enabled
                    // link calls its client action.
                    if (this.lnkMoveMsg.Enabled) {
                            this.lnkMoveMsg.Attributes.Add("onclick", "return showHideMoveDiv()");
                            // The cancel button only gets its toggle handler when moving is
                            // possible.
                            this.btnMoveMsgCancel.Attributes.Add("onclick", "return showHideMoveDiv()");
                    }
                    else {
                            this.lnkMoveMsg.Attributes.Add("onclick", "return false");
                    }

                    if (this.lnkDelete.Enabled) {
                            this.lnkDelete.Attributes.Add("onclick", "return DeleteClick()");
                    }
                    else {
                            this.lnkDelete.Attributes.Add("onclick", "return false");
                            // Set only in the disabled-delete branch; the enabled branch leaves
                            // the hidden field's value as it was.
                            this.hdnKeyPressAction.Value = "yes";
                    }

                    if (!this.lnkReply.Enabled) {
                            this.lnkReply.Attributes.Add("onclick", "return false");
                    }
                    else {
                            this.lnkReply.Attributes.Add("onclick", "return ReplyClick()");
                    }

                    if (!this.lnkReplyAll.Enabled) {
                            this.lnkReplyAll.Attributes.Add("onclick", "return false");
                    }
                    else {
                            this.lnkReplyAll.Attributes.Add("onclick", "return ReplyAllClick()");
                    }

                    if (!this.lnkForward.Enabled) {
                            this.lnkForward.Attributes.Add("onclick", "return false");
                    }
                    else {
                            this.lnkForward.Attributes.Add("onclick", "return ForwardClick()");
                    }
            }

        /// <summary>
        /// Create client-side function to set the session variables for sorting, paging, and other UI related info.
        /// </summary>
        /// <returns>A string representing the function.</returns>
        private string ClientSideSetServersideValues() {
                    // The session token is copied into the generated script; a missing SecToken
                    // entry makes ToString throw a NullReferenceException.
                    var sSecToken = this.Session["SecToken"].ToString();

                    var sClientSide = new StringBuilder("");

                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("<script>");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t <!--");
                    sClientSide.Append(Environment.NewLine);

                    #region generate function
                    // The generated SetServersideValues builds a parameter string. Called without
                    // pageSize it sends the four column-width percentages; called with one it
                    // sends pageSize, plus frameHeight when that is given and the preview pane
                    // exists.
                    sClientSide.Append("function SetServersideValues(pageSize, frameHeight)");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("{");
                    sClientSide.Append(Environment.NewLine);
                    // Every generated request starts with the session token.
                    sClientSide.Append("var sParams = '&sectoken=" + sSecToken + "';");
                    sClientSide.Append(Environment.NewLine);

                    // change all widths
                    sClientSide.Append("if (pageSize == undefined)");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("{");
                    sClientSide.Append(Environment.NewLine);
                    // These width variables are globals defined by the script from
                    // ClientsideSetColumnWidths.
                    sClientSide.Append("\tsParams = sParams + '&ToFromWidthPct=' + sToFromWidthPct;");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\tsParams = sParams + '&SubjectWidthPct=' + sSubjectWidthPct;");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\tsParams = sParams + '&ReceivedWidthPct=' + sReceivedWidthPct;");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\tsParams = sParams + '&SizeWidthPct=' + sSizeWidthPct;");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("}");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("else");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("{");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\tsParams = sParams + '&pageSize=' + pageSize;");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\tif ((frameHeight != undefined) && bPreviewPaneExists)");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tsParams = sParams + '&frameHeight=' + frameHeight;");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("}");
                    sClientSide.Append(Environment.NewLine);


                    // For example SetServersideValues(25, 300) with a preview pane posts
                    // "action=setserversidevalues&sectoken=...&pageSize=25&frameHeight=300" to
                    // MsgListAction.aspx.
                    sClientSide.Append("new Ajax.Request('MsgListAction.aspx',");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\t\t\t\t\t\t\t{method:'post',");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\t\t\t\t\t\t\tparameters: 'action=setserversidevalues' + sParams});");
                    sClientSide.Append(Environment.NewLine);

                    sClientSide.Append("}");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("// -->");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("</script>");
                    #endregion

                    return sClientSide.ToString();
        }

        /// <summary>
        /// Create client-side function to call MsgListAction.aspx page
        /// </summary>
        /// <returns>A string representing the function.</returns>
        private string ClientSideCallActionPage() {
                    // The same token is built into every case of the generated dispatcher.
                    var sSecToken = this.Session["SecToken"].ToString();

                    var sClientSide = new StringBuilder("");
                    #region Function generation

                    // begin script block
                    sClientSide.Append("<script>");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t <!--");
                    sClientSide.Append(Environment.NewLine);
                    // The generated CallActionPage posts sAction to MsgListAction.aspx with the
                    // token, and with sID and the encoded current folder where the action uses
                    // them. Each case names the client function that handles a successful
                    // response.
                    sClientSide.Append("function CallActionPage(sAction, sID, sFolder)");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("{");
                    sClientSide.Append(Environment.NewLine);
                    // The value is the time in milliseconds plus a random whole number from 0 to
                    // 10000, sent as nocache.
                    sClientSide.Append("\tvar sUniqueValue = new Date().getTime() + Math.floor(Math.random()*10001);"); // keeps cached move/copy actions from interfering with other message's action
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\tswitch (sAction)");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t{");
                    sClientSide.Append(Environment.NewLine);

                    #region "MOVE"

                    // Move sends the selected ids, the source folder, and the destination from the
                    // drpMoveToFolder option selected when the request is built, then calls
                    // MoveSelectedMessages.
                    sClientSide.Append("\tcase \"moveselected\":");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tnew Ajax.Request(\"MsgListAction.aspx\", {");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tmethod: \"post\",");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tparameters: \"action=moveselected&sectoken=" + sSecToken + "&id=\" + sID + \"&folder=\" + encodeURIComponent(sCurrentFolder).split('+').join('%2B') + \"&destfolder=\" + encodeURIComponent(document.getElementById('drpMoveToFolder').options[document.getElementById('drpMoveToFolder').selectedIndex].value).split('+').join('%2B') + \"&nocache=\" + sUniqueValue,"); //encodeURIComponent around folder name handles spaces, slashes, and other special characters correctly.
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tonSuccess: MoveSelectedMessages");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\t});\t");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tbreak;");
                    sClientSide.Append(Environment.NewLine);

                    #endregion

                    #region "COPY"

                    // Copy sends the same parameters as move but with action copyselected, and its
                    // response goes to CopySelectedMessages.
                    sClientSide.Append("\tcase \"copyselected\":");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tnew Ajax.Request(\"MsgListAction.aspx\", {");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tmethod: \"post\",");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tparameters: \"action=copyselected&sectoken=" + sSecToken + "&id=\" + sID + \"&folder=\" + encodeURIComponent(sCurrentFolder).split('+').join('%2B') + \"&destfolder=\" + encodeURIComponent(document.getElementById('drpMoveToFolder').options[document.getElementById('drpMoveToFolder').selectedIndex].value).split('+').join('%2B') + \"&nocache=\" + sUniqueValue,"); //encodeURIComponent around folder name handles spaces, slashes, and other special characters correctly.
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tonSuccess: CopySelectedMessages");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\t});\t");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tbreak;");
                    sClientSide.Append(Environment.NewLine);

                    #endregion

                    #region "DELETE"

                    // Delete needs no destination, only the ids and the current folder.
                    sClientSide.Append("\tcase \"deleteselected\":");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tnew Ajax.Request(\"MsgListAction.aspx\", {");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tmethod: \"post\",");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tparameters: \"action=deleteselected&sectoken=" + sSecToken + "&id=\" + sID + \"&folder=\" + encodeURIComponent(sCurrentFolder).split('+').join('%2B') + \"&nocache=\" + sUniqueValue,"); //encodeURIComponent around folder name handles spaces, slashes, and other special characters correctly.
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tonSuccess: DeleteSelectedMessages");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\t});\t");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tbreak;");
                    sClientSide.Append(Environment.NewLine);

                    #endregion

                    #region "MARK AS UNREAD"

                    // Mark-unread sends the ids and the folder, and MarkedUnread handles the
                    // response.
                    sClientSide.Append("\tcase \"markunread\":");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tnew Ajax.Request(\"MsgListAction.aspx\", {");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tmethod: \"post\",");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tparameters: \"action=markunread&sectoken=" + sSecToken + "&id=\" + sID + \"&folder=\" + encodeURIComponent(sCurrentFolder).split('+').join('%2B') + \"&nocache=\" + sUniqueValue,"); //encodeURIComponent around folder name handles spaces, slashes, and other special characters correctly.
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tonSuccess: MarkedUnread");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\t});\t");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tbreak;");
                    sClientSide.Append(Environment.NewLine);

                    #endregion



                    #region "DELETE ALL MESSAGES"

                    // Delete-all works on the whole current folder, so it sends no id.
                    sClientSide.Append("\tcase \"deleteall\":");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tnew Ajax.Request(\"MsgListAction.aspx\", {");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tmethod: \"post\",");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tparameters: \"action=deleteall&sectoken=" + sSecToken + "&folder=\" + encodeURIComponent(sCurrentFolder).split('+').join('%2B') + \"&nocache=\" + sUniqueValue,"); //encodeURIComponent around folder name handles spaces, slashes, and other special characters correctly.
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tonSuccess: DeleteAllMessages");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\t});\t");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tbreak;");
                    sClientSide.Append(Environment.NewLine);
                    #endregion

                    #region GETTING USER UNREAD MESSAGE COUNT

                    // Requests the message counts for the current folder, and SetMessageCounts
                    // handles the response.
                    sClientSide.Append("\tcase \"getmessagecounts\":");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tnew Ajax.Request(\"MsgListAction.aspx\", {");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tmethod: \"post\",");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tparameters: \"action=getmessagecounts&sectoken=" + sSecToken + "&folder=\" + encodeURIComponent(sCurrentFolder).split('+').join('%2B') + \"&nocache=\" + sUniqueValue,"); //encodeURIComponent around folder name handles spaces, slashes, and other special characters correctly.
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tonSuccess: SetMessageCounts");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\t});\t");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tbreak;");
                    sClientSide.Append(Environment.NewLine);
                    #endregion

                    #region CLEARING CACHED MESSAGES
                    // Clear-messages sends neither id nor folder, only the token and the nocache
                    // value.
                    sClientSide.Append("\tcase \"clearmessages\":");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tnew Ajax.Request(\"MsgListAction.aspx\", {");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tmethod: \"post\",");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tparameters: \"action=clearmessages&sectoken=" + sSecToken + "&nocache=\" + sUniqueValue,");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\tonSuccess: MessagesCleared");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\t\t});\t");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\tbreak;");
                    sClientSide.Append(Environment.NewLine);
                    #endregion

                    // An unknown action name shows an alert with that name and sends nothing.
                    sClientSide.Append("\tdefault:");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t\talert('Invalid Action Type: ' + sAction);");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("\t}");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("}");
                    sClientSide.Append(Environment.NewLine);
                    sClientSide.Append("// -->");
                    sClientSide.Append(Environment.NewLine);
                    // end script block
                    sClientSide.Append("</script>");

                    #endregion
                    return sClientSide.ToString();
        }

        /// <summary>
        /// Registers the javascript for this page.
        /// </summary>
        /// <param name="sUserName">Name of the user.</param>
        private void RegisterJavascriptForThisPage(string sUserName) {
                    // Each script block has its own registration key; the page keeps only one
                    // script per key, so reusing a key here would drop a block.
                    var js = this.ClientSideResourceStrings();
                    this.Page.RegisterStartupScript("ClientSideResourceStringsScript", js);

                    // The dispatcher uses sCurrentFolder, which the resource-strings block
                    // defines.
                    js = this.ClientSideCallActionPage();
                    this.Page.RegisterStartupScript("ClientSideActionPageCall", js);

                    js = this.ClientSideSetServersideValues();
                    this.Page.RegisterStartupScript("ClientSideSetServersideValuesCall", js);

                    js = this.ClientsideSetColumnWidths(sUserName);
                    this.Page.RegisterStartupScript("ClientsideSetColumnWidths", js);

                    // The AutoRefresh function goes into the literal in the markup instead of the
                    // startup scripts, so it appears where the literal is placed.
                    this.litRefresh.Text = this.ClientsideAutoRefresh();

                    // Here we refresh the search bar
                    if (this.hdnSearchStatus.Value.Length == 0) {
                            this.hdnSearchStatus.Value = "none";
                            js = Utility.SetStyle("divSearch", "style.display", "none");
                            this.Page.RegisterStartupScript("divSearchSet", js);
                    } else {
                            js = Utility.SetStyle("divSearch", "style.display", this.hdnSearchStatus.Value);
                            this.Page.RegisterStartupScript("divSearchSet", js);
                    }

                    // "none" shows the simple search parts and the plain search header. "block"
                    // hides them and shows a styled advanced-search header. Any other value leaves
                    // both as the markup has them.
                    switch (this.hdnSearchStatus.Value) {
                            case "none":
                                    js = Utility.SetStyle("divSimpleSearch1", "style.display", "block");
                                    this.Page.RegisterStartupScript("divSimpleSearchSet1", js);
                                    js = Utility.SetStyle("divSimpleSearch2", "style.display", "block");
                                    this.Page.RegisterStartupScript("divSimpleSearchSet2", js);
                                    js = Utility.SetStyle("divSimpleSearch3", "style.display", "block");
                                    this.Page.RegisterStartupScript("divSimpleSearchSet3", js);
                                    js = Utility.SetStyle("divSearchHeader", "innerHTML", ResourceText.GetString("lblSearchForetext") + "&nbsp;");
                                    this.Page.RegisterStartupScript("SearchHeader1", js);
                                    break;
                            case "block":
                                    js = Utility.SetStyle("divSimpleSearch1", "style.display", "none");
                                    this.Page.RegisterStartupScript("divSimpleSearchSet1", js);
                                    js = Utility.SetStyle("divSimpleSearch2", "style.display", "none");
                                    this.Page.RegisterStartupScript("divSimpleSearchSet2", js);
                                    js = Utility.SetStyle("divSimpleSearch3", "style.display", "none");
                                    this.Page.RegisterStartupScript("divSimpleSearchSet3", js);
                                    js = Utility.SetStyle("divSearchHeader", "innerHTML", "<b>" + ResourceText.GetString("AdvancedSearchText") + "</b>");
                                    this.Page.RegisterStartupScript("SearchHeader1", js);
                                    js = Utility.SetStyle("divSearchHeader", "style.background", "#ffffff");
                                    this.Page.RegisterStartupScript("SearchHeader2", js);
                                    if (!this.Request.Browser.Browser.Equals(null)) {
                                            var sBrowser = this.Request.Browser.Browser;
                                            sBrowser = sBrowser.ToUpper(new CultureInfo("en-US", false));
                                            // Internet Explorer gets a 24px advanced-search header
                                            // and other browsers 20px; the padding below applies
                                            // to all.
                                            if (string.Compare(sBrowser, "IE", true) == 0) {
                                                    js = Utility.SetStyle("divSearchHeader", "style.height", "24px");
                                                    this.Page.RegisterStartupScript("SearchHeader3", js);
                                            } else {
                                                    js = Utility.SetStyle("divSearchHeader", "style.height", "20px");
                                                    this.Page.RegisterStartupScript("SearchHeader3", js);
                                            }
                                    }
                                    js = Utility.SetStyle("divSearchHeader", "style.paddingTop", "4px");
                                    this.Page.RegisterStartupScript("SearchHeader4", js);
                                    break;
                    }
        }

        /// <summary>
        /// Clientsides the set column widths.
        /// </summary>
        /// <param name="sUserName">Name of the user.</param>
        /// <returns>The Client-SideScript as a string.</returns>
        private string ClientsideSetColumnWidths(string sUserName) {
                    // An empty user name gives an empty string, so no width variables are defined
                    // for that request.
                    if (sUserName != string.Empty) {
                            var sScript = new StringBuilder("");
                            sScript.Append("<script language=\"JavaScript\">");
                            sScript.Append(Environment.NewLine);
                            sScript.Append("<!--");
                            sScript.Append(Environment.NewLine);

                            // Widths come from per-user cookies named user name plus suffix, for
                            // example "user1_ToFromWidthPct". A cookie value is written as a
                            // number only when it is numeric; otherwise the width is 0.
                            if (this.Request.Cookies[sUserName + "_ToFromWidthPct"] != null && Utility.IsNumeric(this.Request.Cookies[sUserName + "_ToFromWidthPct"].Value)) {
                                    sScript.AppendFormat("sToFromWidthPct = {0};", this.Request.Cookies[sUserName + "_ToFromWidthPct"].Value);
                            } else {
                                    sScript.Append("sToFromWidthPct = 0;");
                            }

                            sScript.Append(Environment.NewLine);
                            if (this.Request.Cookies[sUserName + "_SubjectWidthPct"] != null && Utility.IsNumeric(this.Request.Cookies[sUserName + "_SubjectWidthPct"].Value)) {
                                    sScript.AppendFormat("sSubjectWidthPct = {0};", this.Request.Cookies[sUserName + "_SubjectWidthPct"].Value);
                            } else {
                                    sScript.Append("sSubjectWidthPct = 0;");
                            }

                            sScript.Append(Environment.NewLine);
                            if (this.Request.Cookies[sUserName + "_ReceivedWidthPct"] != null && Utility.IsNumeric(this.Request.Cookies[sUserName + "_ReceivedWidthPct"].Value)) {
                                    sScript.AppendFormat("sReceivedWidthPct = {0};", this.Request.Cookies[sUserName + "_ReceivedWidthPct"].Value);
                            } else {
                                    sScript.Append("sReceivedWidthPct = 0;");
                            }

                            sScript.Append(Environment.NewLine);
                            if (this.Request.Cookies[sUserName + "_SizeWidthPct"] != null && Utility.IsNumeric(this.Request.Cookies[sUserName + "_SizeWidthPct"].Value)) {
                                    sScript.AppendFormat("sSizeWidthPct = {0};", this.Request.Cookies[sUserName + "_SizeWidthPct"].Value);
                            } else {
                                    sScript.Append("sSizeWidthPct = 0;");
                            }

                            sScript.Append(Environment.NewLine);
                            sScript.Append("//-->");
                            sScript.Append(Environment.NewLine);
                            sScript.Append("</script>");
                            sScript.Append(Environment.NewLine);

                            return sScript.ToString();
                    }
                    return "";
        }

        /// <summary>
        /// Clientsides the search results return.
        /// </summary>
        /// <returns>The Client-SideScript as a string.</returns>
        private string ClientsideSearchResultsReturn() {
                    var sScript = new StringBuilder("");
                    sScript.Append("<script language=\"JavaScript\">");
                    sScript.Append(Environment.NewLine);
                    sScript.Append("<!--");
                    sScript.Append(Environment.NewLine);
                    // Calls the client function SearchResultsReturn after 50 ms instead of
                    // straight away, so it runs once the page has loaded.
                    sScript.Append("window.setTimeout('SearchResultsReturn()', 50);");
                    sScript.Append(Environment.NewLine);
                    sScript.Append("//-->");
                    sScript.Append(Environment.NewLine);
                    sScript.Append("</script>");
                    sScript.Append(Environment.NewLine);

                    return sScript.ToString();
        }

        /// <summary>
        /// Clientsides the auto refresh.
        /// </summary>
        /// <returns>The Client-SideScript as a string.</returns>
        private string ClientsideAutoRefresh() {

                    // The AutoRefresh setting is read as seconds and turned into milliseconds; for
                    // example "30" gives "30000".
                    var autoRefreshFreq = AppSettings.GetSetting("AutoRefresh");
                    var refreshVal = "0";

                    if (Utility.IsNumeric(autoRefreshFreq)) {
                            refreshVal = Convert.ToString(Convert.ToDecimal(autoRefreshFreq) * 1000);
                    }

                    var sScript = new StringBuilder("");

                    // A numeric, nonzero interval gives an AutoRefresh that schedules
                    // UpdateUnreadCounts and then itself again. A missing, non-numeric or "0"
                    // setting gives an empty AutoRefresh, so client code can still call it.
                    if (Utility.IsNumeric(refreshVal) && refreshVal!= "0") {
                        sScript.Append("<script language=\"JavaScript\">");
                        sScript.Append(Environment.NewLine);
                        sScript.Append("function AutoRefresh()");
                        sScript.Append(Environment.NewLine);
                        sScript.Append("{");
                        sScript.Append(Environment.NewLine);

                        // Each call arms a single timer, and the cycle goes on because the timer
                        // calls AutoRefresh again.
                        sScript.Append("\t\tsetTimeout(\"UpdateUnreadCounts();AutoRefresh();\",'" + refreshVal + "');");
                        sScript.Append(Environment.NewLine);

                        sScript.Append("}");
                        sScript.Append(Environment.NewLine);
                        sScript.Append("</script>");
                        sScript.Append(Environment.NewLine);
                    }
                    else {
                            sScript.Append("<script language=\"JavaScript\">");
                            sScript.Append(Environment.NewLine);
                            sScript.Append("<!--");
                            sScript.Append(Environment.NewLine);
                            sScript.Append("function AutoRefresh()");
                            sScript.Append("{");
                            sScript.Append(Environment.NewLine);
                            sScript.Append("}");
                            sScript.Append(Environment.NewLine);
                            sScript.Append("//-->");
                            sScript.Append(Environment.NewLine);
                            sScript.Append("</script>");
                            sScript.Append(Environment.NewLine);
                    }
                    return sScript.ToString();
        }

        /// <summary>
        /// Populates the folder dropdown with all of the current user's folders.
        /// </summary>
        /// <param name="sFolder">The current folder.</param>
        private void PopulateFolderDropdown(string sFolder) {
            // Move and copy start disabled and are enabled only if at least one target folder
            // remains after the current folder is removed.
            this.btnMoveMsgMove.Enabled = false;
            this.btnMoveMsgCopy.Enabled = false;

            // Without a user the request is transferred to Login.aspx and ends there.
            if (this.Session["User"] == null) {
                this.Server.Transfer("Login.aspx");
            }

            var _user = (UserData)this.Session["User"];
            var mailSource = (IMailSource)this.Session["mailSource"];
            if (mailSource == null) {
                mailSource = MailSourceHelper.GetMailSource(_user);
                this.Session["mailSource"] = mailSource;
            }

            // Fills the list with every folder and subfolder before the current folder is removed
            // from it.
            this.PopulateMoveToFolderDropDownList(mailSource.Folders);
            // The match is on the folder's value, which is its raw name, so the undecoded sFolder
            // is passed in here.
            var item = this.drpMoveToFolder.Items.FindByValue(sFolder);
            this.drpMoveToFolder.Items.Remove(item);

            // For example, a user whose only folder is INBOX, viewing INBOX, is left with an empty
            // list and disabled move and copy buttons.
            if (this.drpMoveToFolder.Items.Count > 0) {
                    this.btnMoveMsgMove.Enabled = true;
                    this.btnMoveMsgCopy.Enabled = true;
            }
        }

        /// <summary>
        /// Recursive method that populates the drpMoveToFolder DropDownList control. It also populates any subfolders recursively.
        /// </summary>
        /// <param name="folders">An ArrayList that contains the first level of folders.</param>
        private void PopulateMoveToFolderDropDownList(System.Collections.ArrayList folders) {
            // Depth-first: each folder is added before its subfolders, so the flat list follows
            // the tree order. Each item shows the localized display name and carries the folder's
            // Name as its value.
            for (int i = 0; i < folders.Count; i++) {
                var folder = (IMailFolder)folders[i];
                this.drpMoveToFolder.Items.Add(new ListItem(ResourceText.GetSpecialFolderName(folder.DisplayName), folder.Name));

                // Recursion ends at folders with no subfolders.
                if (folder.SubFolders.Count > 0) {
                    this.PopulateMoveToFolderDropDownList(folder.SubFolders);
                }
            }
        }

        /// <summary>
        /// Uc_searches the search BTN clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public void ucSearch_SearchBtnClicked(object sender, EventArgs e) {
            // The criteria are kept in session, and LoadSearchResults reads them from there.
            var criteria = this.ucSearch.Criteria;
            this.Session["SearchCriteria"] = criteria;

            var hasAttachment = this.ucSearch.HasAttachment;

            // Clears the grid selection so no selection from the folder list carries over to the
            // result rows.
            this.grdMsgList.UnSelectAll();
            this.LoadSearchResults(hasAttachment);

            // Call JavaScript function to return to valid message.
            var js = this.ClientsideSearchResultsReturn();
            // Registered under the same key as in lnkSearch_Click; the page keeps one script per
            // key.
            this.Page.RegisterStartupScript("ClientSideSearchResultsReturnScript", js);
        }


        /// <summary>
        /// Handles the Click event of the lnkSearch control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void lnkSearch_Click(object sender, EventArgs e) {
            // Typed text is wrapped as a TEXT criterion, for example "invoice" becomes TEXT
            // "invoice". An empty box stores empty criteria.
            if (this.txtSearchKey.Text.Length > 0) {
                this.Session["SearchCriteria"] = "TEXT \"" + this.txtSearchKey.Text + "\"";
            }
            else {
                this.Session["SearchCriteria"] = string.Empty;
            }

            this.grdMsgList.UnSelectAll();
            // The quick search never filters by attachment.
            this.LoadSearchResults(false);

            // Call JavaScript function to return to valid message.
            var js = this.ClientsideSearchResultsReturn();
            this.Page.RegisterStartupScript("ClientSideSearchResultsReturnScript", js);
        }

        /// <summary>
        /// Loads the search results.
        /// </summary>
        private void LoadSearchResults(bool bHasAttachment) {
            var _user = (UserData)this.Session["User"];
            var mailSource = (IMailSource)this.Session["mailSource"];
            if (mailSource == null) {
                mailSource = MailSourceHelper.GetMailSource(_user);
                this.Session["mailSource"] = mailSource;
            }

            var currentFolder = mailSource.GetFolder((string)this.Session["folder"]);


            // The fixed results file name and the US-ASCII charset are passed to the folder search
            // together with the user, folder and criteria.
            const string searchResultsFileName = "~~~Priveren_Search_File~~~.xml";
            var charset = "US-ASCII";

            var searchCriteria = string.Empty;
            if (this.Session["SearchCriteria"] != null) {
                searchCriteria = this.Session["SearchCriteria"].ToString();
            }

            var searchFolder = string.Empty;
            if (this.Session["folder"] != null) {
                searchFolder = this.Session["folder"].ToString();
            }

            // Clears the session's MessageList entry before the search runs.
            HttpContext.Current.Session["MessageList"] = null;

            // Required for correct SearchResultsSelection if session times out.
            this.Session["SearchInProgress"] = "yes";
            // Unlike GetMessageDataSet, this call is not wrapped in a try block, so a search error
            // propagates from here.
            var msgListDataSet = currentFolder.GetSearchedMessagesAsDataSet(_user, searchFolder, charset, searchCriteria, searchResultsFileName, bHasAttachment);

            // An empty result hides the paging footer, using the same key and script as Page_Load.
            var itemCount = msgListDataSet.Tables[0].Rows.Count;
            if (itemCount == 0) {
                var clientScript = "<script type=\"text/javascript\">document.getElementById('grdMsgList_footer').style.visibility = 'hidden';</script>";
                this.Page.RegisterStartupScript("ClientSideHidePagingScript", clientScript);
            }

            // The label shows the localized total text, a space and the count, for example the
            // text followed by " 12".
            this.ucSearch.ResultsLabel = ResourceText.GetString("TotalResultsFound") + ' ' + itemCount;
            // Rebinding here replaces the folder messages that Page_Load bound earlier in the same
            // postback.
            this.grdMsgList.DataSource = msgListDataSet;
            this.grdMsgList.DataBind();
        }

        /// <summary>
        /// Rebinds whatever data source the NeedDataSource handler supplied for this callback.
        /// </summary>
        protected void grdMsgList_NeedRebind(object sender, EventArgs e) {
            this.grdMsgList.DataBind();
        }

        /// <summary>
        /// Each callback reloads the whole current folder; search results are not fetched here. If
        /// loading fails the grid gets no new data source.
        /// </summary>
        protected void grdMsgList_NeedDataSource(object sender, EventArgs e) {
            var dataSet = this.GetMessageDataSet();
            if (dataSet == null) {
                return;
            }
            // Clears the view's sort so the grid's own sort setting decides the order.
            dataSet.Tables[0].DefaultView.Sort = "";

            this.grdMsgList.DataSource = dataSet;
        }

        /// <summary>
        /// A positive page size stored in session is applied before the new page index, so paging
        /// uses the user's chosen size.
        /// </summary>
        protected void grdMsgList_PageIndexChanged(object sender, GridPageIndexChangedEventArgs e) {
            if (this.Session["PageSize"] != null && (int)this.Session["PageSize"] > 0) {
                this.grdMsgList.PageSize = (int)this.Session["pageSize"];
            }
            // Takes the page index the grid asked for.
            this.grdMsgList.CurrentPageIndex = e.NewIndex;
        }

        /// <summary>
        /// Applies the same stored page size before taking the sort expression the grid sent.
        /// </summary>
        protected void grdMsgList_SortCommand(object sender, GridSortCommandEventArgs e) {
            if (this.Session["PageSize"] != null && (int)this.Session["PageSize"] > 0) {
                this.grdMsgList.PageSize = (int)this.Session["pageSize"];
            }
            this.grdMsgList.Sort = e.SortExpression;
        }
    }
}
