/*
 * Opens inbox messages in Preview.aspx and checks the envelope labels, the rendered body,
 * attachment links and downloads, the read state, and adding the sender to contacts. Inbox signs
 * in and visits the INBOX list before any preview. The contact tests post back the preview
 * control's own fields and read the result through Contacts. Tests that change a store file write
 * it themselves, and FailedSaveShowsTheErrorMessage puts contacts.xml back in a finally block, so
 * later tests in the Site collection find it as before.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Priveren.Web.Client.Tests;

[Collection("Site")]
public class PreviewTests(SiteFixture site)
{
    [Fact]
    public void PlainMessageShowsItsEnvelopeHeaderAndBody()
    {
        var browser = Inbox("ann", "ann-pw");

        browser.Get("Preview.aspx?seqnum=1");

        // The labels show display names only; the header block below carries the full addresses,
        // HTML-encoded.
        Assert.Equal("Bob Stone", browser.Text("ucPreviewMsg_lblFrom"));
        Assert.Equal("Ann Lee", browser.Text("ucPreviewMsg_lblTo"));
        Assert.Equal("Carl Berg", browser.Text("ucPreviewMsg_lblCc"));
        Assert.Equal("Monday, 02 November 2026 09:15:00", browser.Text("ucPreviewMsg_lblDate"));
        Assert.Equal("Quarterly report", browser.Text("ucPreviewMsg_lblSubject"));
        Assert.Contains("From: Bob Stone &lt;bob@example.com&gt;<br>To: Ann Lee", browser.Html);
        Assert.Contains(">Hi Ann,<br>the figures look good.", browser.Html);
        Assert.Contains("<strong>Bob Stone - Quarterly report</strong>", browser.Html);
        // The one-line header is hidden by a script line that the page writes.
        Assert.Contains("document.getElementById(\"divOneLineHeader\").style.display = \"none\";", browser.Html);

        browser.Get("Preview.aspx?seqnum=4");
        // Message 4's sender has a non-ASCII name, which must come out as plain letters.
        Assert.Equal("Jürgen Müller", browser.Text("ucPreviewMsg_lblFrom"));
    }

    [Fact]
    public void HtmlMessageIsShownWithoutItsScript()
    {
        var browser = Inbox("ann", "ann-pw");

        browser.Get("Preview.aspx?seqnum=3");

        Assert.Contains("<p>Half price</p>", browser.Html);
        Assert.DoesNotContain("alert('x')", browser.Html);
    }

    [Fact]
    public void AttachmentIsLinkedWithItsIcon()
    {
        var browser = Inbox("ann", "ann-pw");

        browser.Get("Preview.aspx?seqnum=2");

        // The link carries the folder, sequence number, file name, MIME part number and transfer
        // encoding, with an icon image before the name. The next request checks that the icon is
        // served.
        Assert.Contains("<a href=\"DownLoad.aspx?MailboxName=INBOX&SequenceNumber=2&FileName=trip.pdf&PartReference=2&Encoding=Base64\">"
            + "<IMG SRC=images/fileicons/blank.gif BORDER=0 align=\"absmiddle\">trip.pdf</a>", browser.Html);
        browser.Get("images/fileicons/blank.gif");
        Assert.Equal(System.Net.HttpStatusCode.OK, browser.Status);
    }

    [Fact]
    public void AttachmentLinkDownloadsTheDecodedPart()
    {
        var browser = Inbox("ann", "ann-pw");
        browser.Get("Preview.aspx?seqnum=2");

        // HtmlDecode turns any &amp; in the attribute back into & before the request.
        browser.Get(System.Net.WebUtility.HtmlDecode(Regex.Match(browser.Html, "href=\"(DownLoad.aspx[^\"]*)").Groups[1].Value));

        Assert.Equal("%PDF-1.4\n"u8.ToArray(), browser.Body);
        Assert.Equal("application/pdf", browser.Headers.ContentType.MediaType);
        // The part comes back base64-decoded, typed as a PDF, and offered as an attachment under
        // its file name.
        Assert.Equal("attachment; filename=trip.pdf", browser.Headers.ContentDisposition.ToString());
    }

    [Fact]
    public void AttachmentInAFolderNamedWithAnAmpersandIsShownEncodedAndDownloads()
    {
        // The user name, the folder file name and the attachment name all contain &. The asserts
        // below check how that & is written in HTML and in URLs.
        TestStore.Write(site.Store, "tom&co/R&-D.mbx", TestStore.Message("Bob Stone <bob@example.com>", "Minutes", "", "Content-Type: multipart/mixed; boundary=\"b1\"\n\n--b1\n"
            + "Content-Type: text/plain; name=\"Q&A.txt\"\nContent-Disposition: attachment; filename=\"Q&A.txt\"\n\nAnswers\n--b1--\n"));
        var browser = site.SignedIn("tom&co", "tom-pw");
        browser.Get("MsgList.aspx?folder=" + Uri.EscapeDataString("R&-D"));
        // The store's folder name R&-D is shown as R&D, HTML-encoded, in the header and in the
        // empty-folder link.
        Assert.Contains("id=\"lblHeader\" class=\"Header\">R&amp;D</span>", browser.Html);
        Assert.Contains(">Empty R&amp;D</a>", browser.Html);

        browser.Get("Preview.aspx?seqnum=1");
        // Inside the download link the raw folder name and the file name are percent-encoded, with
        // %26 for &, and not HTML-encoded.
        Assert.Contains("MailboxName=R%26-D&SequenceNumber=1&FileName=Q%26A.txt", browser.Html);
        Assert.Contains(">Q&amp;A.txt</a>", browser.Html);

        browser.Get(System.Net.WebUtility.HtmlDecode(Regex.Match(browser.Html, "href=\"(DownLoad.aspx[^\"]*)").Groups[1].Value));
        // The text part downloads as its plain content.
        Assert.Equal("Answers", browser.Html.Trim());
    }

    [Fact]
    public void DownloadOfAPartThatIsNotThereIsNotFound()
    {
        var browser = Inbox("ann", "ann-pw");

        // Message 2 holds its attachment as part 2, so asking for part 3 must answer 404.
        browser.Get("DownLoad.aspx?MailboxName=INBOX&SequenceNumber=2&FileName=trip.pdf&PartReference=3&Encoding=Base64");

        Assert.Equal(System.Net.HttpStatusCode.NotFound, browser.Status);
    }

    [Fact]
    public void NothingSelectedShowsTheNothingSelectedText()
    {
        var browser = Inbox("ann", "ann-pw");

        // A seqnum that is not a number shows the nothing-selected text and leaves the message
        // panel out.
        browser.Get("Preview.aspx?seqnum=nothing");

        Assert.Equal("No message is selected.", browser.Text("ucPreviewMsg_lblNothingToPreview"));
        Assert.DoesNotContain("ucPreviewMsg_pnlMessage", browser.Html);
    }

    [Fact]
    public void PreviewedMessageTurnsReadInTheList()
    {
        TestStore.WriteInbox(site.Store);
        var browser = Inbox("ann", "ann-pw");
        // Row 1 starts with the unread dot.
        Assert.Contains("<td style=\"display:none\">1</td><td>&#9679;</td>", browser.Html);

        browser.Get("Preview.aspx?seqnum=1");
        browser.Get("MsgList.aspx?folder=INBOX");

        // Only the previewed row loses the dot; row 3 stays unread.
        Assert.Contains("<td style=\"display:none\">1</td><td></td>", browser.Html);
        Assert.Contains("<td style=\"display:none\">3</td><td>&#9679;</td>", browser.Html);
    }

    [Fact]
    public void SenderIsAddedWithALinkWhereThereIsOneWriteableFolder()
    {
        var browser = Inbox("carl", "carl-pw");
        browser.Get("Preview.aspx?seqnum=1");
        // With one writeable folder the link adds the sender at once, and no folder choice is
        // offered.
        Assert.Contains("id=\"ucPreviewMsg_lnkAddContact\"", browser.Html);
        Assert.DoesNotContain("ucPreviewMsg_lnkShowFolderSelection", browser.Html);

        browser.PostBack(new() { ["__EVENTTARGET"] = "ucPreviewMsg$lnkAddContact" });

        Assert.Equal("The sender has been added to your contacts.", browser.Text("ucPreviewMsg_lblContactMessage"));
        Assert.Contains("class=\"ContactAddSuccessMsg\"", browser.Html);
        // Single requires exactly one contact in the whole file, so the new contact must be carl's
        // only one, with id 1.
        var contact = Contacts("carl").Descendants("contact").Single();
        // The sender's name is split into first and last, and display is written as Last, First.
        Assert.Equal(["1", "Eve", "Adams", "Adams, Eve", "eve@example.com"],
            new[] { "id", "first", "last", "display", "email" }.Select(a => (string)contact.Attribute(a)));
    }

    [Fact]
    public void SenderIsSavedInTheChosenFolderWhereThereAreSeveral()
    {
        var browser = Inbox("ann", "ann-pw");
        browser.Get("Preview.aspx?seqnum=4");
        Assert.Contains("<option value=\"1\">Contacts</option>", browser.Html);
        Assert.Contains("<option value=\"2\">Friends</option>", browser.Html);
        // The choice offers Contacts and Friends; the shared Sales folder is not offered.
        Assert.DoesNotContain("Sales", browser.Html);

        // The choice is posted under the drop-down's full control name inside the preview control.
        browser.PostBack(new() { ["__EVENTTARGET"] = "ucPreviewMsg$btnSave", ["ucPreviewMsg$drpContactFolders"] = "2" });

        Assert.Equal("The sender has been added to your contacts.", browser.Text("ucPreviewMsg_lblContactMessage"));
        var friends = Contacts("ann").Root.Elements("folder").Single(f => (string)f.Attribute("id") == "2");
        Assert.Contains(friends.Elements("contact"), c => (string)c.Attribute("email") == "juergen@example.de" && (string)c.Attribute("display") == "Müller, Jürgen");
    }

    [Fact]
    public void FailedSaveShowsTheErrorMessage()
    {
        var browser = Inbox("ann", "ann-pw");
        browser.Get("Preview.aspx?seqnum=1");
        string file = Path.Combine(site.Store, "ann", "contacts.xml");
        string contacts = File.ReadAllText(file);
        try
        {
            // Friends is made read-only in the file so the save fails with the message. The
            // finally block restores the file text even when an assert fails.
            File.WriteAllText(file, contacts.Replace("name=\"Friends\" writeable=\"true\"", "name=\"Friends\" writeable=\"false\""));

            browser.PostBack(new() { ["__EVENTTARGET"] = "ucPreviewMsg$btnSave", ["ucPreviewMsg$drpContactFolders"] = "2" });

            Assert.Equal("This contact folder can't take new contacts.", browser.Text("ucPreviewMsg_lblContactMessage"));
            Assert.Contains("class=\"ContactAddErrorMsg\"", browser.Html);
        }
        finally
        {
            File.WriteAllText(file, contacts);
        }
    }

    [Fact]
    public void AddingTheSenderOfAMessageThatIsGoneShowsThereIsNothingToPreview()
    {
        // Gives tom&co a single empty writeable folder and a one-message inbox. The inbox is
        // emptied after the preview has opened.
        TestStore.Write(site.Store, "tom&co/contacts.xml", "<contacts><folder id=\"1\" name=\"Contacts\" writeable=\"true\" /></contacts>");
        TestStore.Write(site.Store, "tom&co/INBOX.mbx", TestStore.Message("Eve Adams <eve@example.com>", "Hi", "Text"));
        var browser = Inbox("tom&co", "tom-pw");
        browser.Get("Preview.aspx?seqnum=1");
        TestStore.Write(site.Store, "tom&co/INBOX.mbx", "");

        // The postback refers to a message that is no longer in the file. The page must show that
        // there is nothing to preview and add no contact.
        browser.PostBack(new() { ["__EVENTTARGET"] = "ucPreviewMsg$lnkAddContact" });

        Assert.Equal("There is nothing to preview.", browser.Text("ucPreviewMsg_lblNothingToPreview"));
        Assert.DoesNotContain("<contact ", File.ReadAllText(Path.Combine(site.Store, "tom&co", "contacts.xml")));
    }

    private Browser Inbox(string user, string password)
    {
        var browser = site.SignedIn(user, password);
        browser.Get("MsgList.aspx?folder=INBOX");
        return browser;
    }

    /// <summary>
    /// Loads the given user's whole contacts.xml from the store.
    /// </summary>
    private XDocument Contacts(string user) => XDocument.Load(Path.Combine(site.Store, user, "contacts.xml"));
}
