/*
 * Serves one message part as a file download. The session's mail source, or one built from the
 * signed-in user, opens the folder MailboxName, the message at SequenceNumber and the part at
 * PartReference. If any of these steps finds nothing, the answer is a 404 with no body. Otherwise
 * the part's bytes are written under its content type, with an attachment disposition named
 * FileName, and the response is ended.
 */
namespace Priveren.Web.Client
{
    using System;
    using System.Net.Mime;
    using System.Web.SessionState;
    using System.Web.UI;
    using IMailAPI_NET;
    using Priveren.Web.Mail;

    /// <summary>
    /// Answers an attachment as PreviewMsg links it: MailboxName, SequenceNumber, FileName, PartReference
    /// and Encoding; its decoded content with its content type, as a download named FileName.
    /// </summary>
    public class DownLoad : Page, IRequiresSessionState
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["User"] == null)
            {
                Response.Redirect("Login.aspx");
            }

            IMailSource mailSource = (IMailSource)Session["mailSource"] ?? MailSourceHelper.GetMailSource((UserData)Session["User"]);
            IMailFolder folder = mailSource.GetFolder(Request["MailboxName"] ?? string.Empty);
            uint sequenceNumber;
            // A missing or non-numeric SequenceNumber leaves 0, and that value is passed to
            // GetMessage unchanged.
            uint.TryParse(Request["SequenceNumber"], out sequenceNumber);
            IMessage message = folder == null ? null : folder.GetMessage(sequenceNumber);
            string contentType = null;
            byte[] content = message == null ? null : message.GetPartContent(Request["PartReference"], out contentType);
            if (content == null)
            {
                Response.StatusCode = 404;
                return;
            }

            Response.ContentType = contentType;
            Response.AddHeader("Content-Disposition", new ContentDisposition("attachment") { FileName = Request["FileName"] }.ToString());
            Response.BinaryWrite(content);
            Response.End();
        }
    }
}
