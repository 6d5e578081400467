/*
 * Page_Load resolves the user, the session's mail source and folder, and the message named by
 * seqnum, then on first load fills the fields for the action. A button click builds a MimeMessage
 * through NewMessage, which parses the address fields and appends the attachments chosen by
 * Attachments from the original; sending also needs at least one To or Cc address. Done then
 * removes an edited draft, drops the cached list and redirects. The fields folder, sequenceNumber
 * and original are set again on every request by Page_Load and are read by the handlers that run
 * after it.
 */
namespace Priveren.Web.Client
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using IMailAPI_NET;
    using MimeKit;
    using Priveren.Web.Common;
    using Priveren.Web.Mail;
    using Priveren.Web.Resources;

    /// <summary>
    /// Writes a message and sends it or keeps it in Drafts: a new one, or for ?action= reply, replyall, forward or
    /// draft one filled from the message ?seqnum= of the session's folder. A forward's or a draft's attachments go along.
    /// </summary>
    [Localize(ResourceBaseName = "Priveren.Web.Resources.Strings", Mode = LocalizeAttribute.LocalizeMode.GetString)]
    public class Compose : Page, IRequiresSessionState
    {
        protected TextBox txtTo;
        protected TextBox txtCc;
        protected TextBox txtSubject;
        protected TextBox txtBody;
        protected Label lblAttachments;
        protected Label lblMessage;
        protected Button btnSend;
        protected Button btnSaveDraft;

        private IMailSource mailSource;
        private IMailFolder folder;
        private uint sequenceNumber;
        /// <summary>
        /// The message loaded for seqnum; null for a new message, a missing folder or an unparsable
        /// number.
        /// </summary>
        private IMessage original;
        /// <summary>
        /// Built as name@MailDomain; it is the From of every message and the address left out of
        /// reply-all.
        /// </summary>
        private string userAddress;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Response.Redirect ends the response here, so the rest runs only for a logged-in
            // session.
            if (Session["User"] == null)
            {
                Response.Redirect("Login.aspx");
            }
            UserData user = (UserData)Session["User"];
            // The mail source is kept in the session, so one is created per session and reused by
            // later requests.
            mailSource = (IMailSource)Session["mailSource"] ?? MailSourceHelper.GetMailSource(user);
            Session["mailSource"] = mailSource;
            userAddress = user.Name + "@" + AppSettings.GetSetting("MailDomain");
            folder = mailSource.GetFolder(Convert.ToString(Session["folder"]));
            // A missing or non-numeric seqnum leaves original null, so the page composes a new
            // message.
            if (folder != null && uint.TryParse(Request["seqnum"], out sequenceNumber))
            {
                // GetMessage marks the original read in the store, on postbacks as well as on
                // first load.
                original = folder.GetMessage(sequenceNumber);
            }

            btnSend.Text = ResourceText.GetString("btnSend");
            btnSaveDraft.Text = ResourceText.GetString("btnSaveDraft");
            // Set on every request, so the names also show after a postback; a Label writes its
            // text as HTML, hence the encoding.
            lblAttachments.Text = HttpUtility.HtmlEncode(string.Join(", ", Attachments().Cast<IAttachment>().Select(a => a.FileName)));
            // Filling only on first load keeps the user's edits on postback, when the text boxes
            // hold the posted values.
            if (!IsPostBack && original != null)
            {
                Fill(Request["action"]);
            }
            BrandSettings.BrandPage(this);
        }

        protected void btnSend_Click(object sender, EventArgs e)
        {
            MimeMessage message = NewMessage();
            // NewMessage returns null after showing its own error; a message with no To or Cc is
            // refused here, while a draft may be saved without recipients.
            if (message != null && message.To.Count + message.Cc.Count == 0)
            {
                lblMessage.Text = ResourceText.GetString("errRecipientRequired");
            }
            else if (message != null)
            {
                mailSource.SendMessage(message);
                Done();
            }
        }

        protected void btnSaveDraft_Click(object sender, EventArgs e)
        {
            MimeMessage message = NewMessage();
            if (message != null)
            {
                mailSource.SaveDraft(message);
                Done();
            }
        }

        /// <summary>
        /// Fills the fields from the message answered, forwarded or edited as a draft.
        /// </summary>
        private void Fill(string action)
        {
            // Plain text of the original: each <br> becomes a newline, other tags are stripped,
            // entities decoded and trailing whitespace trimmed; "Hi<br><b>Bob</b> &amp; co" gives
            // "Hi", a newline, then "Bob & co".
            string text = HttpUtility.HtmlDecode(Regex.Replace(original.Body.Replace("<br>", "\n"), "<[^>]*>", string.Empty)).TrimEnd();
            // Recipients of the original other than the user, compared case-insensitively; used
            // only by replyall.
            IEnumerable<IAddress> others = original.To.Cast<IAddress>().Concat(original.Cc.Cast<IAddress>())
                .Where(a => string.Compare(a.EmailAddress, userAddress, true) != 0);
            switch (action)
            {
                case "reply":
                case "replyall":
                    // Reply goes to the sender alone; replyall adds the others.
                    txtTo.Text = Addresses(new[] { original.From }.Concat(action == "replyall" ? others : new IAddress[0]));
                    txtSubject.Text = Prefixed("Re: ", original.Subject);
                    // Multiline ^ puts "> " before every line, empty ones included; the two
                    // newlines leave room above the quote.
                    txtBody.Text = "\n\n" + Regex.Replace(text, "^", "> ", RegexOptions.Multiline);
                    break;
                case "forward":
                    txtSubject.Text = Prefixed("Fw: ", original.Subject);
                    txtBody.Text = "\n\n" + ResourceText.GetString("OriginalMessage")
                        + "\n" + ResourceText.GetString("lblFromLabel") + " " + Addresses(new[] { original.From })
                        + "\n" + ResourceText.GetString("lblDateLabel") + " " + original.Date.ToString("F")
                        + "\n" + ResourceText.GetString("lblToLabel") + " " + Addresses(original.To.Cast<IAddress>())
                        + "\n" + ResourceText.GetString("lblSubjectLabel") + " " + original.Subject + "\n\n" + text;
                    break;
                // A draft is reloaded as it stood; it is the only action that fills Cc, and
                // forward leaves To empty.
                case "draft":
                    txtTo.Text = Addresses(original.To.Cast<IAddress>());
                    txtCc.Text = Addresses(original.Cc.Cast<IAddress>());
                    txtSubject.Text = original.Subject;
                    txtBody.Text = text;
                    break;
            }
        }

        private static string Addresses(IEnumerable<IAddress> addresses)
        {
            // Null addresses, such as a missing From, are skipped; MimeKit writes each one in
            // name-and-address form, which ParseAddresses can read back.
            return string.Join(", ", addresses.Where(a => a != null).Select(a => new MailboxAddress(a.DisplayName, a.EmailAddress).ToString()));
        }

        /// <summary>
        /// The subject with "Re: " or "Fw: " before it, not twice.
        /// </summary>
        private static string Prefixed(string prefix, string subject)
        {
            // Compares with the trimmed prefix, ignoring case, so "RE:Hello" stays as it is while
            // "Hello" becomes "Re: Hello".
            return subject.StartsWith(prefix.Trim(), StringComparison.OrdinalIgnoreCase) ? subject : prefix + subject;
        }

        /// <summary>
        /// The attachments that go along: a forwarded message's or an edited draft's.
        /// </summary>
        private ArrayList Attachments()
        {
            // Decided anew from the request's action and the original, so nothing about
            // attachments is kept between requests.
            return original != null && (Request["action"] == "forward" || Request["action"] == "draft") ? original.Attachments : new ArrayList();
        }

        /// <summary>
        /// The message of the fields, from the user, as UTF-8 text with the attachments that go along; null, with a
        /// message on the page, where an address doesn't parse.
        /// </summary>
        private MimeMessage NewMessage()
        {
            InternetAddressList to = ParseAddresses(txtTo.Text);
            InternetAddressList cc = ParseAddresses(txtCc.Text);
            // Either field failing stops the build; empty fields give empty lists and pass.
            if (to == null || cc == null)
            {
                lblMessage.Text = ResourceText.GetString("errInvalidAddress");
                return null;
            }

            MimeMessage message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(userAddress));
            message.To.AddRange(to);
            message.Cc.AddRange(cc);
            message.Subject = txtSubject.Text;
            message.Date = DateTimeOffset.Now;
            TextPart text = new TextPart("plain");
            text.SetText("utf-8", txtBody.Text);
            Multipart mixed = new Multipart("mixed") { text };
            foreach (IAttachment attachment in Attachments())
            {
                string contentType;
                // Each attachment is fetched decoded from the original and encoded again as Base64
                // under its file name.
                byte[] content = original.GetPartContent(attachment.PartReference, out contentType);
                mixed.Add(new MimePart(contentType)
                {
                    Content = new MimeContent(new MemoryStream(content)),
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                    ContentTransferEncoding = ContentEncoding.Base64,
                    FileName = attachment.FileName
                });
            }
            // Without attachments, the body is the text part alone rather than a one-part
            // multipart.
            message.Body = mixed.Count > 1 ? mixed : (MimeEntity)text;
            return message;
        }

        /// <summary>
        /// The comma-separated addresses of a field; null where one doesn't parse or has no domain.
        /// </summary>
        private static InternetAddressList ParseAddresses(string addresses)
        {
            InternetAddressList list;
            // Whitespace alone gives an empty list; a mailbox without a domain, such as "bob",
            // makes the whole field null.
            return string.IsNullOrWhiteSpace(addresses) ? new InternetAddressList()
                : InternetAddressList.TryParse(addresses, out list) && list.Mailboxes.All(m => m.Domain.Length > 0) ? list : null;
        }

        /// <summary>
        /// Takes an edited draft out of Drafts, now that it is sent or saved anew, and goes back to the list, read again from the store.
        /// </summary>
        private void Done()
        {
            // Runs only after a send or save has returned, so a send that throws keeps the draft.
            if (Request["action"] == "draft" && original != null)
            {
                folder.DeleteMessages(new[] { sequenceNumber });
            }
            Session["MessageList"] = null;
            Response.Redirect("MsgList.aspx");
        }
    }
}
