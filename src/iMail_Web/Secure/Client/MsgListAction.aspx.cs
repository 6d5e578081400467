/*
 * Runs one bulk message action that the message list posts, and marks the answer as not cacheable.
 * A signed-out session, or a sectoken that differs from Session["SecToken"], gets a 403 and
 * nothing more. Otherwise the mail source is reused or created and kept in the session, the folder
 * is opened, and id is parsed into sequence numbers for the action. Each request that passes the
 * check clears the cached message list, so the next list view reads the store again.
 */
namespace Priveren.Web.Client
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using IMailAPI_NET;
    using Priveren.Web.Mail;

    /// <summary>
    /// The message actions that the message list's CallActionPage posts: action, sectoken, id (the selected
    /// sequence numbers, comma-separated), folder and destfolder. Only for a signed-in user with the session's SecToken.
    /// </summary>
    public class MsgListAction : Page, IRequiresSessionState
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Session["User"] == null || Request["sectoken"] != (string)Session["SecToken"])
            {
                Response.StatusCode = 403;
                return;
            }

            IMailSource mailSource = (IMailSource)Session["mailSource"] ?? MailSourceHelper.GetMailSource((UserData)Session["User"]);
            Session["mailSource"] = mailSource;
            IMailFolder folder = mailSource.GetFolder(Request["folder"] ?? string.Empty);
            // Empty entries are dropped, so "3,,7," gives {3, 7} and a missing id gives an empty
            // array.
            uint[] ids = (Request["id"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToArray();
            // An action that matches no case does nothing, but the list is still cleared below.
            switch (Request["action"])
            {
                case "moveselected":
                    folder.MoveMessages(ids, mailSource.GetFolder(Request["destfolder"]));
                    break;
                case "copyselected":
                    folder.CopyMessages(ids, mailSource.GetFolder(Request["destfolder"]));
                    break;
                case "deleteselected":
                    folder.DeleteMessages(ids);
                    break;
                case "markunread":
                    folder.MarkUnread(ids);
                    break;
                case "deleteall":
                    folder.DeleteAllMessages();
                    break;
                case "getmessagecounts":
                    int total, unread;
                    folder.GetMessageCounts(out total, out unread);
                    Response.Write(total + "," + unread);
                    break;
            }

            // the list is read again from the store
            Session["MessageList"] = null;
        }
    }
}
