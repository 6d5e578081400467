/*
 * Builds one throwaway copy of the site for the test collection: it finds the repository root,
 * copies the web root, writes the test store, points web.config at it and starts the server
 * script. The constructor waits until Login.aspx answers, tests then get browsers through
 * NewBrowser or SignedIn, and Dispose stops the process tree and deletes the temporary folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace Priveren.Web.Client.Tests;

/// <summary>
/// Copies the built web root and a mail store into a temporary folder and serves them with the
/// README's run-site.sh (fastcgi-mono-server4 behind nginx) on a free loopback port.
/// </summary>
public sealed class SiteFixture : IDisposable
{
    /// <summary>
    /// Written into web.config and also used by TestStore to size two folders, one below and one
    /// above this value.
    /// </summary>
    public const int CallbackThreshold = 15;
    private readonly Process site;
    private readonly string temp = Directory.CreateTempSubdirectory("imail-web-").FullName;

    public SiteFixture()
    {
        string repo = AppContext.BaseDirectory;
        // Walks up from the test binaries until a folder holding run-site.sh is found.
        while (!File.Exists(Path.Combine(repo, "run-site.sh")))
        {
            repo = Path.GetDirectoryName(repo);
        }
        string webRoot = Path.Combine(temp, "web");
        Copy(Path.Combine(repo, "src/iMail_Web/Secure/Client"), webRoot);
        Store = Path.Combine(temp, "store");
        TestStore.Write(Store);
        string config = File.ReadAllText(Path.Combine(webRoot, "web.config"));
        foreach (var (key, value) in new[] { ("MailRoot", Store), ("CallbackThreshold", CallbackThreshold.ToString()), ("AutoRefresh", "60") })
        {
            // Replaces the value of each matching appSettings key. A key missing from web.config
            // is left unset.
            config = Regex.Replace(config, $"key=\"{key}\" value=\"[^\"]*\"", $"key=\"{key}\" value=\"{value}\"");
        }
        File.WriteAllText(Path.Combine(webRoot, "web.config"), config);

        // Port 0 makes the system pick a free port; the listener is stopped so the server can bind
        // it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseAddress = new Uri($"http://127.0.0.1:{port}/");
        site = Process.Start(new ProcessStartInfo("bash", [Path.Combine(repo, "run-site.sh"), port.ToString(), webRoot])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        });
        using var http = new HttpClient();
        // Polls every 500 ms. The exception filter swallows failures only during the first two
        // minutes, after which the error leaves the constructor and the fixture fails.
        for (var started = Stopwatch.StartNew(); ; Thread.Sleep(500))
        {
            try
            {
                http.GetAsync(new Uri(BaseAddress, "Login.aspx")).Result.EnsureSuccessStatusCode();
                break;
            }
            catch (Exception) when (started.Elapsed < TimeSpan.FromMinutes(2))
            {
            }
        }
    }

    public Uri BaseAddress { get; }

    public string Store { get; }

    public Browser NewBrowser() => new(BaseAddress);

    public Browser SignedIn(string user, string password)
    {
        var browser = NewBrowser();
        browser.SignIn(user, password);
        return browser;
    }

    public void Dispose()
    {
        // The script starts further processes, so the whole tree is killed before the folder is
        // deleted.
        site.Kill(entireProcessTree: true);
        site.WaitForExit();
        Directory.Delete(temp, true);
    }

    private static void Copy(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            // Keeps each file's path relative to the source root, creating folders as needed.
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }
}

/// <summary>
/// Test classes marked with the "Site" collection share one SiteFixture instance.
/// </summary>
[CollectionDefinition("Site")]
public class SiteCollection : ICollectionFixture<SiteFixture>
{
}
