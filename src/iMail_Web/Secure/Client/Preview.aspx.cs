/*
 * Shows one message in the preview frame. A signed-out request is handed to Login.aspx on the
 * server, and a session without a mail source gets one built from the user. On first load only,
 * not on postback, PreviewMsg loads the message ?seqnum= from Session["folder"].
 */
namespace Priveren.Web.Client
{
    using System;
    using System.Web.SessionState;
    using System.Web.UI;
    using IMailAPI_NET;
    using Priveren.Web.Mail;

    /// <summary>
    /// The preview frame: shows the message ?seqnum= of the session's folder in the PreviewMsg control.
    /// </summary>
    public class Preview : Page, IRequiresSessionState
    {
        protected PreviewMsg ucPreviewMsg;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["User"] == null)
            {
                Server.Transfer("Login.aspx");
            }
            if (Session["mailSource"] == null)
            {
                Session["mailSource"] = MailSourceHelper.GetMailSource((UserData)Session["User"]);
            }
            if (!IsPostBack)
            {
                // Without seqnum, the string "nothing" is passed on in its place.
                ucPreviewMsg.LoadPreviewPane(Convert.ToString(Session["folder"]), Request["seqnum"] ?? "nothing");
            }
        }
    }
}
