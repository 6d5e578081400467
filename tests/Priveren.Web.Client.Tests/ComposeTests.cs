/*
 * Drives the compose page through Browser as dora: each test opens the message list and then
 * Compose.aspx with an action query, and posts the form back through Send. Results are checked in
 * two places: the HTML the site answers, and dora's .mbx folder files under the fixture's store,
 * which FolderText and Subjects read. Every test shares one SiteFixture through the Site
 * collection, and xUnit does not run tests of one collection in parallel.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Priveren.Web.Client.Tests;

/// <summary>
/// The compose page as the message list opens it: new messages, replies, forwards and drafts, sent by dora.
/// </summary>
[Collection("Site")]
public class ComposeTests(SiteFixture site)
{
    [Fact]
    public void SentMessageLandsInTheRecipientsInboxAndTheSendersSent()
    {
        var browser = Compose("");

        // The To field mixes a display-name form and a bare address, and the body holds a newline
        // and non-ASCII letters. The next assert shows that a successful send ends, after
        // redirects, on the message list.
        Send(browser, "Lisa <lisa@example.com>, bob@example.com", "Tea at five", "Grüße, Dora\nFrom now on at five.");

        Assert.Equal("/MsgList.aspx", browser.Url);
        Assert.Contains("Tea at five", Subjects("Sent"));
        var lisa = site.SignedIn("lisa", "lisa-pw");
        lisa.Get("MsgList.aspx");
        // The regex pins down the whole unread row: the hidden number cell, the unread dot entity,
        // an empty attachment cell, the hidden To cell and then From and Subject. In the hidden To
        // cell the first recipient appears by display name only. Group 1 is the row's data key,
        // which becomes the seqnum of the preview.
        var row = Regex.Match(lisa.Html, "data-key=\"(\\d+)\"><td style=\"display:none\">\\d+</td><td>&#9679;</td><td></td><td style=\"display:none\">Lisa, bob@example.com</td><td>dora@example.com</td><td>Tea at five</td>");
        Assert.True(row.Success);
        lisa.Get("Preview.aspx?seqnum=" + row.Groups[1].Value);
        // The newline of the sent body must come back as <br>. HtmlDecode lets the assert ignore
        // how the page encodes the umlaut.
        Assert.Contains("Grüße, Dora<br>From now on at five.", WebUtility.HtmlDecode(lisa.Html));
    }

    [Fact]
    public void ReplyAndReplyAllAreFilledFromTheMessage()
    {
        TestStore.Write(site.Store, "dora/INBOX.mbx", TestStore.Message("Bob Stone <bob@example.com>", "Re: Plans", "Hi Dora,\nsee you.",
            "Cc: Carl Berg <carl@example.com>, DORA@example.com\n", "Dora <dora@example.com>, Eve <eve@example.com>"));

        var browser = Compose("?action=reply&seqnum=1");

        // The sender comes back with his name quoted, and the subject keeps a single Re: rather
        // than gaining a second one.
        Assert.Equal("\"Bob Stone\" <bob@example.com>", Field(browser, "txtTo"));
        Assert.Equal("Re: Plans", Field(browser, "txtSubject"));
        Assert.Contains("> Hi Dora,\n> see you.", Field(browser, "txtBody"));
        browser.Get("Compose.aspx?action=replyall&seqnum=1");
        // Reply-all keeps the sender first, then the other To and Cc addresses in that order. It
        // leaves out dora's own address in both of the spellings the message holds, so the match
        // on it ignores case.
        Assert.Equal("\"Bob Stone\" <bob@example.com>, \"Eve\" <eve@example.com>, \"Carl Berg\" <carl@example.com>", Field(browser, "txtTo"));
    }

    [Fact]
    public void ForwardCarriesTheAttachmentToTheRecipient()
    {
        TestStore.WriteInbox(site.Store, "dora");
        // The asserts below show that message 2 of the inbox written by WriteInbox has the subject
        // Photos "best of" and a trip.pdf attachment.
        var browser = Compose("?action=forward&seqnum=2");
        Assert.Equal("Fw: Photos \"best of\"", Field(browser, "txtSubject"));
        Assert.Equal("trip.pdf", browser.Text("lblAttachments"));
        Assert.Contains("From: \"Carl Berg\" <carl@example.com>\n", Field(browser, "txtBody"));

        // Only text fields are posted, so the attachment that reaches carl can only come from the
        // server side of the forward.
        Send(browser, "carl@example.com", Field(browser, "txtSubject"), Field(browser, "txtBody"));

        var carl = site.SignedIn("carl", "carl-pw");
        carl.Get("MsgList.aspx");
        // The last data key of carl's list is taken as the message just forwarded.
        carl.Get("Preview.aspx?seqnum=" + carl.Rows("grdMsgList").Last());
        Assert.Contains("The photos are attached.", carl.Html);
        carl.Get(WebUtility.HtmlDecode(Regex.Match(carl.Html, "href=\"(DownLoad.aspx[^\"]*)").Groups[1].Value));
        Assert.Equal("%PDF-1.4\n"u8.ToArray(), carl.Body);
    }

    [Fact]
    public void EditedDraftIsReplacedWhenSavedAndLeavesDraftsWhenSent()
    {
        // The existing draft holds number 1, so the draft saved next is listed as number 2.
        TestStore.Write(site.Store, "dora/Drafts.mbx", TestStore.Message("dora@example.com", "Old draft", "Keep me"));
        var browser = Compose("");
        Send(browser, "bob@example.com", "Plan", "first version", "btnSaveDraft");
        browser.Get("MsgList.aspx?folder=Drafts");
        Assert.Equal([1, 2], browser.Rows("grdMsgList"));

        // Opening draft 2 must fill all three fields. Saving it again must replace that draft
        // rather than add a third, which the Subjects check of Drafts then shows.
        browser.Get("Compose.aspx?action=draft&seqnum=2");
        Assert.Equal(["bob@example.com", "Plan", "first version"], new[] { "txtTo", "txtSubject", "txtBody" }.Select(id => Field(browser, id)));
        Send(browser, "bob@example.com", "Plan", "second version", "btnSaveDraft");
        Assert.Equal(["Old draft", "Plan"], Subjects("Drafts"));
        browser.Get("Compose.aspx?action=draft&seqnum=2");
        // Sending an opened draft must remove it from Drafts and put its latest body into Sent.
        Send(browser, "bob@example.com", "Plan", Field(browser, "txtBody"));

        Assert.Equal(["Old draft"], Subjects("Drafts"));
        Assert.Contains("Plan", Subjects("Sent"));
        Assert.Contains("second version", FolderText("Sent"));
    }

    [Fact]
    public void NoRecipientOrAnAddressThatDoesNotParseSendsNothing()
    {
        var browser = Compose("");

        // A To of only blanks counts as no recipient. In the second post a bare name is not an
        // address, and it must stop the whole send even though the other address parses.
        Send(browser, " ", "Nothing to send", "text");
        Assert.Equal("Enter at least one recipient.", browser.Text("lblMessage"));
        Send(browser, "bob, carl@example.com", "Nothing to send", "text");
        Assert.StartsWith("An address is not valid.", browser.Text("lblMessage"));

        Assert.DoesNotContain("Nothing to send", Subjects("Sent"));
        // A browser without a session asking for the compose page ends up on the login page.
        var stranger = site.NewBrowser();
        stranger.Get("Compose.aspx");
        Assert.Equal("/Login.aspx", stranger.Url);
    }

    /// <summary>
    /// Signs dora in, opens her INBOX (the session's folder) and then the compose page with that query.
    /// </summary>
    private Browser Compose(string query)
    {
        var browser = site.SignedIn("dora", "dora-pw");
        browser.Get("MsgList.aspx?folder=INBOX");
        browser.Get("Compose.aspx" + query);
        return browser;
    }

    /// <summary>
    /// Web Forms tells which button was clicked by its name being present in the post, so any value
    /// works. Passing btnSaveDraft as the button saves a draft instead of sending.
    /// </summary>
    private static void Send(Browser browser, string to, string subject, string body, string button = "btnSend") =>
        browser.PostBack(new() { ["txtTo"] = to, ["txtCc"] = "", ["txtSubject"] = subject, ["txtBody"] = body, [button] = "x" });

    /// <summary>
    /// The value of a text box or the text of a text area.
    /// </summary>
    private static string Field(Browser browser, string id)
    {
        // The pattern matches either a text input, whose value attribute, when present, sits just
        // before name, or a textarea found by id, skipping one leading line break. One of the two
        // groups is always empty, so joining them gives the field.
        var field = Regex.Match(browser.Html, $"<input type=\"text\" (?:value=\"([^\"]*)\" )?name=\"{id}\"|id=\"{id}\">\\r?\\n?([^<]*)</textarea>");
        return WebUtility.HtmlDecode(field.Groups[1].Value + field.Groups[2].Value).Replace("\r\n", "\n");
    }

    /// <summary>
    /// The text of one of dora's folder files; empty where there is none yet.
    /// </summary>
    private string FolderText(string folder) =>
        File.Exists(Path.Combine(site.Store, "dora", folder + ".mbx")) ? File.ReadAllText(Path.Combine(site.Store, "dora", folder + ".mbx")) : "";

    /// <summary>
    /// Returns every Subject header line of the folder file in file order. A folder with no file
    /// yet gives an empty list through FolderText.
    /// </summary>
    private List<string> Subjects(string folder) =>
        Regex.Matches(FolderText(folder), "^Subject: (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
}
