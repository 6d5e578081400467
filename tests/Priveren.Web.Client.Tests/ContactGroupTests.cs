/*
 * Exercises the contact-group page as the ann account. Each test signs in, opens a page and posts
 * the group back as the page's script would, as an XML member list in the hidden field
 * XMLContacts. Save and Member build that XML with URL-escaped values. Results are read back from
 * ann's contacts.xml: Folder finds a folder element by id, and Recipients finds the group contact
 * by its display name. Grid rows are compared by their data keys. The single-letter member types
 * C, N, R and G are the values the page's hidden columns carry.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Priveren.Web.Client.Tests;

[Collection("Site")]
public class ContactGroupTests(SiteFixture site)
{
    [Fact]
    public void NewGroupOfTwoContactsAndANewAddressIsSaved()
    {
        var browser = Page("ContactGroup.aspx");
        // The contacts grid of the first folder lists keys 1, 2, 3 and 6, and a new group starts
        // with no members.
        Assert.Equal([1, 2, 3, 6], browser.Rows("contactsGrid"));
        Assert.Empty(browser.Rows("groupGrid"));

        // Id 0 asks for a new group. The two members of type C carry their contact ids. The third
        // has contact id 0, type N and folder 0, and is only a name and an address.
        Save(browser, "0", "Hikers", Member("Stone, Bob", "bob@example.com", 1, "C"), Member("Berg, Carl", "carl@example.com", 2, "C"), Member("Yan Ortiz", "yan@example.com", 0, "N", 0));

        Assert.Equal("/Contacts.aspx", browser.Url);
        var folder = Folder(1);
        // Recipients keep the posted order. The name Yan Ortiz is stored as Ortiz, Yan, and the
        // contact saved for the new address gets first and last names split from it.
        Assert.Equal(["Stone, Bob <bob@example.com>", "Berg, Carl <carl@example.com>", "Ortiz, Yan <yan@example.com>"], Recipients(folder, "Hikers"));
        var contact = folder.Elements("contact").Single(c => (string)c.Attribute("email") == "yan@example.com");
        Assert.Equal(["C", "Yan", "Ortiz", "Ortiz, Yan"], new[] { "type", "first", "last", "display" }.Select(a => (string)contact.Attribute(a)));
    }

    [Fact]
    public void GroupGivenByIdIsEditedAndAnAddedGroupExpandsToItsRecipients()
    {
        // For group 3, the members' data keys are both 0. Carl's row carries R in its hidden type
        // column.
        var browser = Page("ContactGroup.aspx?id=3");
        Assert.Contains("value=\"Travel\" name=\"txtGroupName\"", browser.Html);
        Assert.Equal([0, 0], browser.Rows("groupGrid"));
        Assert.Contains("<td>Berg, Carl</td><td>carl@example.com</td><td style=\"display:none\">R</td>", browser.Html);

        // Renames group 3 and adds the group Office as a member of type G with no address. The
        // stored recipients end with Bob, so a group member is expanded into its addresses, and no
        // contact keeps the old name Travel.
        Save(browser, "3", "Travel 2026", Member("Berg, Carl", "carl@example.com", 0, "R"), Member("Office", "", 6, "G"));

        Assert.Equal(["Berg, Carl <carl@example.com>", "Stone, Bob <bob@example.com>"], Recipients(Folder(1), "Travel 2026"));
        Assert.DoesNotContain(Folder(1).Elements("contact"), c => (string)c.Attribute("display") == "Travel");
    }

    [Fact]
    public void FolderListNamesSharedFoldersWithTheirOwnerAndThePublicContacts()
    {
        var browser = Page("ContactGroup.aspx");

        // Turns each option into value=text. The optional selected attribute in the pattern lets
        // the selected option match too.
        var options = Regex.Matches(browser.Html, "<option (?:selected=\"selected\" )?value=\"([^\"]*)\">([^<]*)").Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value);
        // A shared folder shows its owner in parentheses. Public contacts have value -1 on this
        // page, whereas the Contacts page gives them 0.
        Assert.Equal(["1=Contacts", "2=Friends", "3=Sales (bob)", "-1=Public contacts"], options);
        // The page also writes its label strings into a script array.
        Assert.Contains("var aLocalStrings = [['lblGroupName', 'Group name']", browser.Html);
    }

    [Fact]
    public void ChangingTheFolderListsItsContacts()
    {
        var browser = Page("ContactGroup.aspx");

        // Posting lstFolder as the event target reloads the contacts grid for the chosen folder.
        // Folder 2 holds contact 4 but not contact 1.
        browser.PostBack(new() { ["__EVENTTARGET"] = "lstFolder", ["lstFolder"] = "2" });
        Assert.Contains(4, browser.Rows("contactsGrid"));
        Assert.DoesNotContain(1, browser.Rows("contactsGrid"));
        Assert.Contains("<option selected=\"selected\" value=\"2\">Friends</option>", browser.Html);

        browser.PostBack(new() { ["__EVENTTARGET"] = "lstFolder", ["lstFolder"] = "-1" });
        // The public folder has one contact, whose hidden cells give type C and folder 0.
        Assert.Equal([1], browser.Rows("contactsGrid"));
        Assert.Contains("<td>Help Desk</td><td>help@example.com</td><td style=\"display:none\">C</td><td style=\"display:none\">0</td>", browser.Html);
    }

    [Fact]
    public void CancelGoesToTheContactsWithoutSaving()
    {
        var browser = Page("ContactGroup.aspx");
        // The file text is kept so the last assert can prove Cancel wrote nothing.
        string before = File.ReadAllText(ContactsFile);

        browser.PostBack(new() { ["__EVENTTARGET"] = "lnkCancel", ["txtGroupName"] = "Never" });

        Assert.Equal("/Contacts.aspx", browser.Url);
        Assert.Equal(before, File.ReadAllText(ContactsFile));
    }

    [Fact]
    public void GroupSavedIntoASharedFolderShowsWhyAndSavesNothing()
    {
        // The folder chosen through cf on the Contacts page decides where the group is saved, not
        // the lstFolder 1 that Save posts. Here that is shared folder 3, which refuses the group.
        var browser = Page("Contacts.aspx?cf=3");
        browser.Get("ContactGroup.aspx");
        string before = File.ReadAllText(ContactsFile);

        Save(browser, "0", "Sales team", Member("Stone, Bob", "bob@example.com", 1, "C"));

        // On failure the page stays on ContactGroup.aspx and shows the reason, and contacts.xml
        // stays byte for byte the same.
        Assert.Equal("/ContactGroup.aspx", browser.Url);
        Assert.Contains("This contact folder can't take new contacts.", browser.Html);
        Assert.Equal(before, File.ReadAllText(ContactsFile));
    }

    [Fact]
    public void ContactsPageOfTheToolbarListsTheFoldersContactsAndGroups()
    {
        var browser = site.SignedIn("ann", "ann-pw");
        browser.Get("Toolbar1.aspx");

        // Follows the Contacts link found on the toolbar page, so the query that link carries is
        // part of the test.
        browser.Get(Regex.Match(browser.Html, "href=\"(Contacts.aspx[^\"]*)\"").Groups[1].Value);

        Assert.Contains("<tr><td>Stone, Bob</td><td>bob@example.com</td></tr>", browser.Html);
        // A group row links to the group page by its id and lists its recipients' addresses.
        Assert.Contains("<tr><td><a href=\"ContactGroup.aspx?id=6\">Office</a></td><td>bob@example.com</td></tr>", browser.Html);
        Assert.DoesNotContain("White, Dana", browser.Html);
        var options = Regex.Matches(browser.Html, "<option (?:selected=\"selected\" )?value=\"([^\"]*)\">([^<]*)").Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value);
        // On this page public contacts have value 0, and folder 1 is the one selected.
        Assert.Equal(["1=Contacts", "2=Friends", "3=Sales (bob)", "0=Public contacts"], options);
        Assert.Contains("<option selected=\"selected\" value=\"1\">", browser.Html);
        Assert.Contains("href=\"ContactGroup.aspx\">New contact group</a>", browser.Html);
    }

    [Fact]
    public void GroupSavedFromASecondFolderIsListedOnTheContactsPageItReturnsTo()
    {
        var browser = Page("Contacts.aspx?cf=2");
        browser.Get("ContactGroup.aspx");

        // Dana is a contact of folder 2. The group must land in folder 2, the folder the Contacts
        // page was showing.
        Save(browser, "0", "Book club", Member("White, Dana", "dana@example.com", 4, "C", 2));

        Assert.Equal("/Contacts.aspx", browser.Url);
        // The new group's id is generated, so only its digits are matched.
        Assert.Matches("<a href=\"ContactGroup.aspx\\?id=\\d+\">Book club</a></td><td>dana@example.com</td>", browser.Html);
        Assert.Equal(["White, Dana <dana@example.com>"], Recipients(Folder(2), "Book club"));
    }

    [Fact]
    public void GroupOpenedFromItsLinkInASecondFolderShowsItsMembers()
    {
        var browser = Page("Contacts.aspx?cf=2");

        // The group is opened through its own link, so its id is never assumed.
        browser.Get(Regex.Match(browser.Html, "href=\"(ContactGroup.aspx\\?id=\\d+)\">Neighbours<").Groups[1].Value);

        Assert.Contains("value=\"Neighbours\" name=\"txtGroupName\"", browser.Html);
        Assert.Contains("<td>Fox, Gil</td><td>gil@example.com</td><td style=\"display:none\">R</td>", browser.Html);
    }

    private string ContactsFile => Path.Combine(site.Store, "ann", "contacts.xml");

    private Browser Page(string path)
    {
        var browser = site.SignedIn("ann", "ann-pw");
        browser.Get(path);
        return browser;
    }

    /// <summary>
    /// Posts the group as the page's BuildXML writes it: URL-encoded values in the hidden field XMLContacts.
    /// </summary>
    private static void Save(Browser browser, string id, string name, params string[] members) =>
        browser.PostBack(new()
        {
            ["__EVENTTARGET"] = "lnkSave",
            ["txtGroupName"] = name,
            ["lstFolder"] = "1",
            ["XMLContacts"] = $"<groups><group id=\"{id}\" name=\"{Uri.EscapeDataString(name)}\">{string.Concat(members)}</group></groups>"
        });

    /// <summary>
    /// Name and email are URL-escaped just like the group name in Save, so the comma and spaces in
    /// a name survive. The folder defaults to 1.
    /// </summary>
    private static string Member(string name, string email, int id, string type, int folder = 1) =>
        $"<contact><name>{Uri.EscapeDataString(name)}</name><email>{Uri.EscapeDataString(email)}</email><contactId>{id}</contactId>"
        + $"<contactType>{type}</contactType><folderId>{folder}</folderId></contact>";

    /// <summary>
    /// Single fails the test when no folder, or more than one, has that id.
    /// </summary>
    private XElement Folder(int id) =>
        XDocument.Load(ContactsFile).Root.Elements("folder").Single(f => (int)f.Attribute("id") == id);

    /// <summary>
    /// The group is the contact whose display equals the group name. Its recipient elements give
    /// name &lt;address&gt; strings in stored order.
    /// </summary>
    private static List<string> Recipients(XElement folder, string group) =>
        folder.Elements("contact").Single(c => (string)c.Attribute("display") == group).Elements("recipient")
            .Select(r => $"{r.Attribute("name").Value} <{r.Attribute("address").Value}>").ToList();
}
