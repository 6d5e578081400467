/*
 * Tests the inbox search by posting form fields back to the message list page and checking the
 * grid rows, the result label and the generated script. Each test first calls Inbox, which signs
 * in through the shared SiteFixture and opens the INBOX list. The messages searched are the four
 * that TestStore.WriteInbox writes.
 */
using Xunit;

namespace Priveren.Web.Client.Tests;

[Collection("Site")]
public class SearchTests(SiteFixture site)
{
    [Fact]
    public void SimpleSearchFindsAWordOfTheBodyAndCountsTheResults()
    {
        var browser = Inbox();

        // The key is upper case while the matching body reads "the figures look good", so this
        // also shows the simple search ignores case.
        browser.PostBack(new() { ["__EVENTTARGET"] = "lnkGo", ["txtSearchKey"] = "FIGURES" });
        Assert.Equal([1], browser.Rows("grdMsgList"));
        Assert.Equal("Total results found: 1", browser.Text("ucSearch_lblResults"));
        // A search leaves a file in the signed-in user's folder of the store.
        Assert.True(File.Exists(Path.Combine(site.Store, "ann", "~~~Priveren_Search_File~~~.xml")));

        browser.PostBack(new() { ["__EVENTTARGET"] = "lnkGo", ["txtSearchKey"] = "nowhere to be found" });
        Assert.Empty(browser.Rows("grdMsgList"));
        Assert.Equal("Total results found: 0", browser.Text("ucSearch_lblResults"));
        // With no results the page hides the grid footer by script.
        Assert.Contains("document.getElementById('grdMsgList_footer').style.visibility = 'hidden';", browser.Html);
    }

    [Fact]
    public void EmptySearchKeyListsAllMessages()
    {
        var browser = Inbox();

        browser.PostBack(new() { ["__EVENTTARGET"] = "lnkGo", ["txtSearchKey"] = "" });

        Assert.Equal([1, 2, 3, 4], browser.Rows("grdMsgList"));
        Assert.Equal("Total results found: 4", browser.Text("ucSearch_lblResults"));
    }

    [Fact]
    public void AdvancedSearchMatchesAllItsFieldsAndStaysOpen()
    {
        var browser = Inbox();

        // Setting hdnSearchStatus to "block" keeps the advanced panel open, as the script
        // assertion below confirms. Message 2 matches both the sender and the quoted phrase.
        browser.PostBack(new() { ["hdnSearchStatus"] = "block", ["ucSearch$btnSearch"] = "Search", ["ucSearch$txtFrom"] = "carl", ["ucSearch$txtSubject"] = "\"best of\"" });
        Assert.Equal([2], browser.Rows("grdMsgList"));
        Assert.Equal("Total results found: 1", browser.Text("ucSearch_lblResults"));
        Assert.Contains("document.getElementById('divSearch').style.display = 'block';", browser.Html);

        // Message 1 has "report" in its subject but a different sender, so this shows every filled
        // field must match.
        browser.PostBack(new() { ["hdnSearchStatus"] = "block", ["ucSearch$btnSearch"] = "Search", ["ucSearch$txtFrom"] = "carl", ["ucSearch$txtSubject"] = "report" });
        Assert.Empty(browser.Rows("grdMsgList"));
    }

    [Fact]
    public void AdvancedSearchKeepsOnlyMessagesWithAttachments()
    {
        var browser = Inbox();

        // Only message 2 carries a part with an attachment disposition.
        browser.PostBack(new() { ["hdnSearchStatus"] = "block", ["ucSearch$btnSearch"] = "Search", ["ucSearch$chkHasAttachment"] = "on" });

        Assert.Equal([2], browser.Rows("grdMsgList"));
        Assert.Equal("Total results found: 1", browser.Text("ucSearch_lblResults"));
    }

    private Browser Inbox()
    {
        var browser = site.SignedIn("ann", "ann-pw");
        browser.Get("MsgList.aspx?folder=INBOX");
        return browser;
    }
}
