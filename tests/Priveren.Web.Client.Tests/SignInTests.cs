/*
 * Tests sign in, sign out and the toolbar against the running site. Each test gets a browser from
 * SiteFixture, often already signed in, and checks the landing URL, the frames or page markup and
 * the session cookie. A page that shows the password field stands for being sent back to the login
 * page.
 */
using Xunit;

namespace Priveren.Web.Client.Tests;

[Collection("Site")]
public class SignInTests(SiteFixture site)
{
    [Fact]
    public void RightPasswordOpensTheFramesetWithASession()
    {
        var browser = site.SignedIn("ann", "ann-pw");

        Assert.Equal("/Default.aspx", browser.Url);
        Assert.Contains("src=\"Toolbar1.aspx\"", browser.Html);
        Assert.Contains("src=\"MsgList.aspx\"", browser.Html);
        Assert.Contains("name=\"preview\"", browser.Html);
        browser.Get("Toolbar1.aspx");
        Assert.Contains("<span class=\"LoggedInUser\">ann</span>", browser.Html);
    }

    [Fact]
    public void WrongOrEmptyNameOrPasswordShowsTheMessageAndNoSession()
    {
        // Each pair gets a fresh browser. The cases cover a wrong password, an unknown user and an
        // empty password or user name.
        foreach (var (user, password) in new[] { ("ann", "wrong"), ("nobody", "ann-pw"), ("ann", ""), ("", "ann-pw") })
        {
            var browser = site.SignedIn(user, password);

            Assert.Equal("/Login.aspx", browser.Url);
            Assert.Equal("The user name or password is wrong.", browser.Text("lblMessage"));
            // Toolbar1 showing the login form proves no session was kept.
            browser.Get("Toolbar1.aspx");
            Assert.Contains("id=\"txtPassword\"", browser.Html);
        }
    }

    [Fact]
    public void SigningInAsAnotherUserShowsHisListAndName()
    {
        var browser = site.SignedIn("ann", "ann-pw");
        browser.Get("MsgList.aspx");
        string annSession = SessionId(browser);

        // Signing in again on the same browser must replace the session cookie, and the list must
        // change to the second user's inbox with its single message.
        browser.SignIn("carl", "carl-pw");

        Assert.NotEqual(annSession, SessionId(browser));
        browser.Get("MsgList.aspx");
        Assert.Contains("<td>Eve Adams</td><td>Hi</td>", browser.Html);
        Assert.DoesNotContain("Quarterly report", browser.Html);
        browser.Get("Toolbar1.aspx");
        Assert.Contains("<span class=\"LoggedInUser\">carl</span>", browser.Html);
    }

    /// <summary>
    /// Reads the session cookie the site set for the base address.
    /// </summary>
    private string SessionId(Browser browser) => browser.Cookies.GetCookies(site.BaseAddress)["ASP.NET_SessionId"].Value;

    [Fact]
    public void SignOutEndsTheSession()
    {
        var browser = site.SignedIn("ann", "ann-pw");

        browser.Get("logout.aspx");

        Assert.Equal("/Login.aspx", browser.Url);
        browser.Get("MsgList.aspx");
        Assert.Contains("id=\"txtPassword\"", browser.Html);
    }

    [Fact]
    public void ToolbarShowsAPlainUserHtmlEncodedWithoutAdminLink()
    {
        // The ampersand in this user name checks that the toolbar HTML-encodes the name.
        var browser = site.SignedIn("tom&co", "tom-pw");

        browser.Get("Toolbar1.aspx");

        Assert.Contains("<span class=\"LoggedInUser\">tom&amp;co</span>", browser.Html);
        Assert.DoesNotContain("AdminNav.aspx", browser.Html);
        Assert.Contains("href=\"logout.aspx\"", browser.Html);
    }

    [Fact]
    public void ToolbarGivesAdminsTheWebAdminAndListOwnersTheListAdminLink()
    {
        // In users.txt "admin" has the SysAdmin flag and "lisa" the ListOwner flag, which give the
        // WebAdmin and ListAdmin links.
        var admin = site.SignedIn("admin", "admin-pw");
        var owner = site.SignedIn("lisa", "lisa-pw");

        admin.Get("Toolbar1.aspx");
        owner.Get("Toolbar1.aspx");

        Assert.Contains("admin | <a href='javascript:void(0)' onclick=\"window.open('AdminNav.aspx')\">WebAdmin</a>", admin.Html);
        Assert.Contains("lisa | <a href='javascript:void(0)' onclick=\"window.open('AdminNav.aspx')\">ListAdmin</a>", owner.Html);
    }

    [Fact]
    public void ToolbarWithoutSessionShowsTheLoginPage()
    {
        // A new browser has no cookies, so nothing is signed in.
        var browser = site.NewBrowser();

        browser.Get("Toolbar1.aspx");

        Assert.Contains("id=\"txtPassword\"", browser.Html);
        Assert.DoesNotContain("ucToolbar", browser.Html);
    }
}
