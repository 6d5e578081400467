using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;

namespace Priveren.Web.Client.Tests;

/// <summary>
/// A user's browser: keeps the session cookie, follows redirects and posts Web Forms back with their hidden fields.
/// </summary>
public sealed class Browser(Uri baseAddress, CookieContainer cookies)
{
    /// <summary>
    /// Each browser made this way gets its own cookie jar, so two browsers hold two separate
    /// sessions.
    /// </summary>
    public Browser(Uri baseAddress) : this(baseAddress, new CookieContainer()) { }

    /// <summary>
    /// The handler shares the container behind Cookies, so a cookie added there goes out with the
    /// next request. HttpClientHandler follows redirects by default, which is why Url ends up as
    /// the final page.
    /// </summary>
    private readonly HttpClient http = new(new HttpClientHandler { CookieContainer = cookies }) { BaseAddress = baseAddress };

    /// <summary>The cookies that the browser sends.</summary>
    public CookieContainer Cookies { get; } = cookies;

    /// <summary>The address of the last page, after redirects.</summary>
    public string Url { get; private set; }

    public HttpStatusCode Status { get; private set; }

    /// <summary>The bytes and the content headers of the last answer.</summary>
    public byte[] Body { get; private set; }

    public HttpContentHeaders Headers { get; private set; }

    /// <summary>The HTML of the last page.</summary>
    public string Html { get; private set; }

    public string Get(string path) => Send(new HttpRequestMessage(HttpMethod.Get, path));

    /// <summary>
    /// Posts the last page's form back to it, with its hidden fields and the given fields.
    /// </summary>
    public string PostBack(Dictionary<string, string> fields)
    {
        var form = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(Html, "<input[^>]*type=\"hidden\"[^>]*>"))
        {
            form[Attribute(input.Value, "name")] = WebUtility.HtmlDecode(Attribute(input.Value, "value") ?? "");
        }
        // Given fields are copied after the hidden ones, so they win on a shared name such as
        // __EVENTTARGET.
        foreach (var field in fields)
        {
            form[field.Key] = field.Value;
        }
        // Only the first form on the page is posted. Its action is HTML-decoded so that an &amp;
        // in it reaches the server as &.
        return Post(WebUtility.HtmlDecode(Attribute(Regex.Match(Html, "<form[^>]*>").Value, "action")), form);
    }

    public string Post(string path, Dictionary<string, string> fields) =>
        Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = new FormUrlEncodedContent(fields) });

    public void SignIn(string user, string password)
    {
        // The login page is fetched first so that PostBack has its form and hidden fields.
        Get("Login.aspx");
        PostBack(new() { ["txtUser"] = user, ["txtPassword"] = password, ["btnLogin"] = "Sign in" });
    }

    /// <summary>
    /// The text of the element with the given id.
    /// </summary>
    public string Text(string id) => WebUtility.HtmlDecode(Regex.Match(Html, $"id=\"{id}\"[^>]*>(.*?)</", RegexOptions.Singleline).Groups[1].Value);

    /// <summary>
    /// The data keys (SeqNo or contact id) of the rows that a grid shows, in order.
    /// </summary>
    public List<int> Rows(string grid) =>
        Regex.Matches(Regex.Match(Html, $"<div id=\"{grid}\".*?</table>", RegexOptions.Singleline).Value, "data-key=\"(\\d+)\"")
            .Select(m => int.Parse(m.Groups[1].Value)).ToList();

    private string Send(HttpRequestMessage request)
    {
        using var response = http.Send(request);
        // AbsolutePath drops the host and the query, so tests compare against paths like
        // "/Login.aspx".
        Url = response.RequestMessage.RequestUri.AbsolutePath;
        Status = response.StatusCode;
        Body = response.Content.ReadAsByteArrayAsync().Result;
        Headers = response.Content.Headers;
        // The body is always read as UTF-8, whatever charset the answer names.
        return Html = Encoding.UTF8.GetString(Body);
    }

    /// <summary>
    /// Only double-quoted attributes are found. Returns null when the attribute is absent, which
    /// PostBack posts as an empty value.
    /// </summary>
    private static string Attribute(string tag, string name) =>
        Regex.Match(tag, $"\\b{name}=\"([^\"]*)\"") is { Success: true } m ? m.Groups[1].Value : null;
}
