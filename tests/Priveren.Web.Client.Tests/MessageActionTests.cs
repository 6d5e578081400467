/*
 * Posts message actions to MsgListAction.aspx as the list page's script does, then checks dora's
 * inbox file and the list. Inbox writes the inbox with a given number of messages, signs in and
 * stores the page's 32-hex-digit sectoken in token. Act sends that token with every action, so
 * Inbox must run first in each test. As the asserts show, the numbers in id are positions in the
 * folder file, and the list renumbers after a change.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Priveren.Web.Client.Tests;

/// <summary>
/// The message actions as the list's CallActionPage posts them to MsgListAction.aspx.
/// </summary>
[Collection("Site")]
public class MessageActionTests(SiteFixture site)
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test has its own token.
    /// </summary>
    private string token;

    [Fact]
    public void DeleteSelectedRemovesTheMessagesFromTheStoreAndTheList()
    {
        var browser = Inbox(4);

        // With four messages, 1 and 3 are the first and third in the file, which leaves Subject 03
        // and Subject 01, listed as 1 and 2.
        Act(browser, "deleteselected", "1,3");

        Assert.Equal(["Subject 03", "Subject 01"], Subjects("INBOX"));
        browser.Get("MsgList.aspx");
        Assert.Equal([1, 2], browser.Rows("grdMsgList"));
    }

    [Fact]
    public void MoveAndCopyToASubfolder()
    {
        TestStore.Write(site.Store, "dora/Work.mbx", "");
        TestStore.Write(site.Store, "dora/Work/Reports.mbx", TestStore.Messages(1));
        var browser = Inbox(3);

        // The destination is a path with a slash, under a Work folder written empty just before.
        // Copy uses position 2 of the inbox as it stands after the move.
        Act(browser, "moveselected", "1", "Work/Reports");
        Act(browser, "copyselected", "2", "Work/Reports");

        Assert.Equal(["Subject 02", "Subject 01"], Subjects("INBOX"));
        // Moving 1 takes Subject 03; copying 2 then takes Subject 01. Both are added after the one
        // message the subfolder already held.
        Assert.Equal(["Subject 01", "Subject 03", "Subject 01"], Subjects("Work/Reports"));
        browser.Get("MsgList.aspx?folder=Work/Reports");
        Assert.Equal([1, 2, 3], browser.Rows("grdMsgList"));
    }

    [Fact]
    public void PreviewedMessageStaysReadUntilMarkedUnread()
    {
        var browser = Inbox(2);
        browser.Get("Preview.aspx?seqnum=1");
        // Previewing stores a Status: R header in the message in the file, and markunread must
        // remove it again.
        Assert.Contains("Status: R\n", File.ReadAllText(FolderFile("INBOX")));

        Act(browser, "markunread", "1");

        Assert.DoesNotContain("Status:", File.ReadAllText(FolderFile("INBOX")));
        browser.Get("MsgList.aspx");
        Assert.Contains("<td style=\"display:none\">1</td><td>&#9679;</td>", browser.Html);
    }

    [Fact]
    public void DeleteAllEmptiesTheFolder()
    {
        var browser = Inbox(3);

        Act(browser, "deleteall", "");

        // deleteall leaves the file in place but empty.
        Assert.Equal("", File.ReadAllText(FolderFile("INBOX")));
        browser.Get("MsgList.aspx");
        Assert.Empty(browser.Rows("grdMsgList"));
    }

    [Fact]
    public void ClearMessagesReadsTheListAgainFromTheStore()
    {
        var browser = Inbox(2);
        // The message is appended behind the site's back. The list still shows two rows, so it is
        // answered from what the session holds until clearmessages.
        File.AppendAllText(FolderFile("INBOX"), TestStore.Messages(1));
        browser.Get("MsgList.aspx");
        Assert.Equal([1, 2], browser.Rows("grdMsgList"));

        Act(browser, "clearmessages", "");

        browser.Get("MsgList.aspx");
        Assert.Equal([1, 2, 3], browser.Rows("grdMsgList"));
    }

    [Fact]
    public void CountsAnswerTotalAndUnreadAsThePageHoldsThem()
    {
        var browser = Inbox(3);
        browser.Get("Preview.aspx?seqnum=2");
        browser.Get("MsgList.aspx");

        // After one of three messages has been previewed, the hidden counts are 3 and 2.
        // getmessagecounts answers the same pair as total,unread.
        Assert.Contains("id=\"hdnTotalCount\" type=\"hidden\" value=\"3\"", browser.Html);
        Assert.Contains("id=\"hdnUnreadCount\" type=\"hidden\" value=\"2\"", browser.Html);
        Assert.Equal("3,2", Act(browser, "getmessagecounts", ""));
    }

    [Fact]
    public void WithoutTheSessionsTokenNothingChanges()
    {
        var browser = Inbox(2);
        string before = File.ReadAllText(FolderFile("INBOX"));

        // A wrong token and a post with no session must both get 403 and leave the file as it was.
        browser.Post("MsgListAction.aspx", new() { ["action"] = "deleteall", ["sectoken"] = "0123", ["folder"] = "INBOX" });
        Assert.Equal(HttpStatusCode.Forbidden, browser.Status);
        var stranger = site.NewBrowser();
        stranger.Post("MsgListAction.aspx", new() { ["action"] = "deleteall", ["folder"] = "INBOX" });
        Assert.Equal(HttpStatusCode.Forbidden, stranger.Status);

        Assert.Equal(before, File.ReadAllText(FolderFile("INBOX")));
    }

    /// <summary>
    /// Writes dora's INBOX with that many messages, signs her in and opens the list.
    /// </summary>
    private Browser Inbox(int messages)
    {
        TestStore.Write(site.Store, "dora/INBOX.mbx", TestStore.Messages(messages));
        var browser = site.SignedIn("dora", "dora-pw");
        browser.Get("MsgList.aspx?folder=INBOX");
        // The token is taken from the action links; Groups[1] is empty when none matches.
        token = Regex.Match(browser.Html, "sectoken=([0-9A-F]{32})").Groups[1].Value;
        return browser;
    }

    /// <summary>
    /// Posts an action with the page's sectoken, as CallActionPage does, and returns the answer.
    /// </summary>
    private string Act(Browser browser, string action, string ids, string destination = "")
    {
        // Each action posts the same five fields. The id list is comma-separated and empty for
        // whole-folder actions.
        string answer = browser.Post("MsgListAction.aspx", new()
        {
            ["action"] = action, ["sectoken"] = token, ["id"] = ids, ["folder"] = "INBOX", ["destfolder"] = destination
        });
        // Checking the status here makes an action that the site refuses fail at once, rather than
        // in a later assert.
        Assert.Equal(HttpStatusCode.OK, browser.Status);
        return answer;
    }

    private string FolderFile(string folder) => Path.Combine(site.Store, "dora", folder + ".mbx");

    private List<string> Subjects(string folder) =>
        Regex.Matches(File.ReadAllText(FolderFile(folder)), "^Subject: (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
}
