/*
 * Checks what MsgList.aspx renders for the ann account: rows by data key, column headings, values
 * written into its script, disabled controls, and paging and sorting. The Bulk and Lists folders
 * show the grid's two modes. In CartGrid's third argument the page writes false for Bulk, which
 * posts back, and true for Lists, which is answered by a callback returning the grid alone.
 * Headings collects the link text of each sortable column header.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Priveren.Web.Client.Tests;

[Collection("Site")]
public class MessageListTests(SiteFixture site)
{
    [Fact]
    public void InboxListsItsMessagesWithColumnsHeaderAndButtons()
    {
        TestStore.WriteInbox(site.Store);
        var browser = site.SignedIn("ann", "ann-pw");
        // Column widths come from cookies named with the user name as prefix. The second cookie
        // holds a value that is not a number, and the page must write 0 for it.
        browser.Cookies.Add(site.BaseAddress, new System.Net.Cookie("ann_SubjectWidthPct", "40"));
        browser.Cookies.Add(site.BaseAddress, new System.Net.Cookie("ann_SizeWidthPct", "wide"));

        browser.Get("MsgList.aspx");

        Assert.Equal([1, 2, 3, 4], browser.Rows("grdMsgList"));
        Assert.Contains("sSubjectWidthPct = 40;", browser.Html);
        Assert.Contains("sSizeWidthPct = 0;", browser.Html);
        // The first three headings are empty or a non-breaking space. To is listed but hidden in
        // the inbox, as the next assert shows.
        Assert.Equal(["", "\u00a0", "\u00a0", "To", "From", "Subject", "Received", "Size"], Headings(browser));
        Assert.Contains("<th style=\"display:none\"><a href=\"javascript:CartGrid(&#39;grdMsgList&#39;,&#39;grdMsgList&#39;,false,&#39;sort:To ASC&#39;)\">To", browser.Html);
        // Row 1 has the hidden number, the unread dot and an empty attachment cell, then the
        // hidden To cell and From and Subject as display names.
        Assert.Contains("<td style=\"display:none\">1</td><td>&#9679;</td><td></td><td style=\"display:none\">Ann Lee</td><td>Bob Stone</td><td>Quarterly report</td>", browser.Html);
        // A message with an attachment has an entity in that cell instead of an empty one.
        Assert.Contains("<td>&#128206;</td><td style=\"display:none\">Ann Lee</td><td>Carl Berg</td>", browser.Html);
        Assert.Equal("Inbox", browser.Text("lblHeader"));
        Assert.Equal("Compose", browser.Text("lnkCompose"));
        Assert.Contains("id=\"lnkEmptyFolder\" title=\"Delete all messages in Inbox\"", browser.Html);
        Assert.Equal("Empty Inbox", browser.Text("lnkEmptyFolder"));
        Assert.Contains("onclick=\"return ReplyClick()\"", browser.Html);
        Assert.Contains("var sCurrentFolder='INBOX';", browser.Html);
        // The action links carry a 32-hex-digit token, the same one MessageActionTests reads.
        Assert.Matches("action=deleteselected&sectoken=[0-9A-F]{32}&id=", browser.Html);
        // The refresh timer is written with a delay of 60000 ms, which is 60 seconds.
        Assert.Contains("setTimeout(\"UpdateUnreadCounts();AutoRefresh();\",'60000');", browser.Html);
        // With rows present, no script hides the pager footer; the empty-folder test below checks
        // the opposite.
        Assert.DoesNotContain("style.visibility = 'hidden'", browser.Html);
    }

    [Fact]
    public void SentShowsToInsteadOfFrom()
    {
        var browser = site.SignedIn("ann", "ann-pw");

        browser.Get("MsgList.aspx?folder=Sent");

        Assert.Equal("Sent Items", browser.Text("lblHeader"));
        // In Sent the To column is shown and From is hidden, the reverse of the inbox.
        Assert.Contains("<th><a href=\"javascript:CartGrid(&#39;grdMsgList&#39;,&#39;grdMsgList&#39;,false,&#39;sort:To ASC&#39;)\">To", browser.Html);
        Assert.Contains("<th style=\"display:none\"><a href=\"javascript:CartGrid(&#39;grdMsgList&#39;,&#39;grdMsgList&#39;,false,&#39;sort:From ASC&#39;)\">From", browser.Html);
        Assert.Contains("<td>Bob Stone</td><td style=\"display:none\">Ann Lee</td>", browser.Html);
    }

    [Fact]
    public void MoveToListHoldsEveryFolderAndSubfolderButTheCurrentOne()
    {
        var browser = site.SignedIn("ann", "ann-pw");

        browser.Get("MsgList.aspx?folder=Work");

        // The match is limited to the move-to list, so options of other selects do not count.
        var options = Regex.Matches(Regex.Match(browser.Html, "<select name=\"drpMoveToFolder\".*?</select>", RegexOptions.Singleline).Value, "<option value=\"([^\"]*)\">([^<]*)")
            .Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value);
        // Work, the current folder, is missing, while its subfolder is listed by its last path
        // part. The modified UTF-7 name is kept encoded as the value and shown decoded as the
        // text.
        Assert.Equal(["INBOX=Inbox", "Bulk=Bulk", "Entw&amp;APw-rfe=Entw&#252;rfe", "Lists=Lists", "Sent=Sent Items", "Work/Reports=Reports"], options);
    }

    [Fact]
    public void EmptyFolderWithModifiedUtf7NameIsDecodedWithButtonsDisabledAndPagerHidden()
    {
        var browser = site.SignedIn("ann", "ann-pw");

        // Escaping keeps the & in the folder name from splitting the query.
        browser.Get("MsgList.aspx?folder=" + Uri.EscapeDataString("Entw&APw-rfe"));

        Assert.Equal("Entwürfe", browser.Text("lblHeader"));
        Assert.Equal("Empty Entwürfe", browser.Text("lnkEmptyFolder"));
        Assert.Empty(browser.Rows("grdMsgList"));
        // With no rows the action links render disabled, and Delete's click returns false.
        Assert.Contains("id=\"lnkDelete\" title=\"Delete the selected messages\" class=\"aspNetDisabled\" onclick=\"return false\"", browser.Html);
        Assert.Contains("id=\"lnkReply\" title=\"Reply to the sender\" class=\"aspNetDisabled\"", browser.Html);
        // An empty folder gets a script line that hides the pager footer.
        Assert.Contains("document.getElementById('grdMsgList_footer').style.visibility = 'hidden';", browser.Html);
    }

    [Fact]
    public void UnknownFolderShowsThePageWithoutGrid()
    {
        var browser = site.SignedIn("ann", "ann-pw");

        browser.Get("MsgList.aspx?folder=Nowhere");

        // An unknown folder name is still shown as the header, but the grid is left out.
        Assert.Equal("Nowhere", browser.Text("lblHeader"));
        Assert.DoesNotContain("id=\"grdMsgList\"", browser.Html);
    }

    [Fact]
    public void WithoutSessionTheListGoesToTheLoginPage()
    {
        var browser = site.NewBrowser();

        browser.Get("MsgList.aspx");

        Assert.Equal("/Login.aspx", browser.Url);
    }

    [Fact]
    public void ClientModePagesAndSortsByPostingBack()
    {
        var browser = site.SignedIn("ann", "ann-pw");
        browser.Get("MsgList.aspx?folder=Bulk");
        // Bulk shows 10 rows on a page. page:1 gives keys 11 and 12, so pages count from 0.
        Assert.Equal(Enumerable.Range(1, 10), browser.Rows("grdMsgList"));
        Assert.Contains("CartGrid(&#39;grdMsgList&#39;,&#39;grdMsgList&#39;,false,&#39;page:1&#39;)", browser.Html);

        browser.PostBack(new() { ["__EVENTTARGET"] = "grdMsgList", ["__EVENTARGUMENT"] = "page:1" });
        Assert.Equal([11, 12], browser.Rows("grdMsgList"));

        browser.PostBack(new() { ["__EVENTTARGET"] = "grdMsgList", ["__EVENTARGUMENT"] = "sort:Subject ASC" });
        // After the sort the page holds keys 2 then 1, and the Subject header link switches to
        // DESC for the next click.
        Assert.Equal([2, 1], browser.Rows("grdMsgList"));
        Assert.Contains("sort:Subject DESC", browser.Html);
    }

    [Fact]
    public void CallbackModeAnswersWithTheGridAlone()
    {
        var browser = site.SignedIn("ann", "ann-pw");
        browser.Get("MsgList.aspx?folder=Lists");
        Assert.Contains("CartGrid(&#39;grdMsgList&#39;,&#39;grdMsgList&#39;,true,&#39;page:1&#39;)", browser.Html);

        // A GET with the callback and state parameters answers with the grid's div alone, not the
        // whole page.
        browser.Get("MsgList.aspx?folder=Lists&Cart_grdMsgList_Callback=page:1&Cart_grdMsgList_State=0:");
        Assert.StartsWith("<div id=\"grdMsgList\" class=\"\" data-page=\"1\" data-sort=\"\">", browser.Html);
        Assert.EndsWith("</div></div>", browser.Html);
        Assert.Equal(Enumerable.Range(11, 10), browser.Rows("grdMsgList"));

        browser.Get("MsgList.aspx?folder=Lists&Cart_grdMsgList_Callback=" + Uri.EscapeDataString("sort:Subject ASC") + "&Cart_grdMsgList_State=0:");
        // Sorting this page by subject ascending lists keys 20 down to 11 and records the sort in
        // data-sort.
        Assert.Equal(Enumerable.Range(11, 10).Reverse(), browser.Rows("grdMsgList"));
        Assert.Contains("data-sort=\"Subject ASC\"", browser.Html);
        Assert.Contains("CartGrid(&#39;grdMsgList&#39;,&#39;grdMsgList&#39;,true,&#39;sort:Subject DESC&#39;)", browser.Html);
    }

    /// <summary>
    /// Only headers whose text sits inside a link match, so each sortable column gives one entry.
    /// </summary>
    private static List<string> Headings(Browser browser) =>
        Regex.Matches(browser.Html, "<th[^>]*><a[^>]*>([^<]*)</a></th>").Select(m => m.Groups[1].Value).ToList();
}
