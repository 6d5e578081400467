/*
 * Writes the mail store the site reads: a users file, mbox folders per user, per-user contact
 * books and public contacts. Messages are built by Message and joined into mbox text, and Write
 * creates any folder a path needs before writing. WriteInbox is public, so a test can write the
 * INBOX again in its starting state.
 */
namespace Priveren.Web.Client.Tests;

/// <summary>
/// The IMail store the tests run over: users, mail folders in mbox format and contacts.
/// </summary>
public static class TestStore
{
    public static void Write(string root)
    {
        // Colon-separated lines whose last four fields are 0/1 flags in the order of the header
        // line.
        Write(root, "users.txt", """
            # name:password:SysAdmin:DomainAdmin:ListAdmin:ListOwner
            ann:ann-pw:0:0:0:0
            admin:admin-pw:1:0:0:0
            lisa:lisa-pw:0:0:0:1
            tom&co:tom-pw:0:0:0:0
            carl:carl-pw:0:0:0:0
            dora:dora-pw:0:0:0:0
            """);
        WriteInbox(root);
        Write(root, "ann/Sent.mbx", Message("Ann Lee <ann@example.com>", "Re: Quarterly report", "Thanks", "", "Bob Stone <bob@example.com>"));
        Write(root, "ann/Work.mbx", Message("Bob Stone <bob@example.com>", "Kickoff", "Monday"));
        Write(root, "ann/Work/Reports.mbx", Message("Bob Stone <bob@example.com>", "Week 45", "Report"));
        // An empty folder whose file name is kept in its encoded form.
        Write(root, "ann/Entw&APw-rfe.mbx", "");
        // With a threshold of 15 this gives 12 messages in Bulk and 20 in Lists, one folder on
        // each side of the threshold.
        Write(root, "ann/Bulk.mbx", Messages(SiteFixture.CallbackThreshold - 3));
        Write(root, "ann/Lists.mbx", Messages(SiteFixture.CallbackThreshold + 5));
        // Type C entries are single contacts, and type G entries are groups listing recipients.
        // The third folder is shared, has an owner and is not writeable.
        Write(root, "ann/contacts.xml", """
            <contacts>
              <folder id="1" name="Contacts" writeable="true">
                <contact id="1" type="C" first="Bob" last="Stone" display="Stone, Bob" email="bob@example.com" />
                <contact id="2" type="C" first="Carl" last="Berg" display="Berg, Carl" email="carl@example.com" />
                <contact id="3" type="G" first="" last="" display="Travel" email="">
                  <recipient name="Berg, Carl" address="carl@example.com" />
                  <recipient name="White, Dana" address="dana@example.com" />
                </contact>
                <contact id="6" type="G" first="" last="" display="Office" email="">
                  <recipient name="Stone, Bob" address="bob@example.com" />
                </contact>
              </folder>
              <folder id="2" name="Friends" writeable="true">
                <contact id="4" type="C" first="Dana" last="White" display="White, Dana" email="dana@example.com" />
                <contact id="7" type="G" first="" last="" display="Neighbours" email="">
                  <recipient name="Fox, Gil" address="gil@example.com" />
                </contact>
              </folder>
              <folder id="3" name="Sales" shared="true" owner="bob" writeable="false" />
            </contacts>
            """);
        // The second user's inbox holds one message, which the sign-in tests look for after
        // switching users.
        Write(root, "carl/INBOX.mbx", Message("Eve Adams <eve@example.com>", "Hi", "Hello Carl"));
        Write(root, "carl/contacts.xml", "<contacts><folder id=\"1\" name=\"Contacts\" writeable=\"true\" /></contacts>");
        // Public contacts sit at the store root rather than in a user's folder.
        Write(root, "public-contacts.xml", "<contacts><contact id=\"1\" type=\"C\" display=\"Help Desk\" email=\"help@example.com\" /></contacts>");
    }

    /// <summary>
    /// Writes ann's (or another user's) INBOX as it is at the start: messages 1 and 3 unread, 2 with an attachment, 4 with an encoded From.
    /// </summary>
    public static void WriteInbox(string root, string user = "ann") =>
        Write(root, user + "/INBOX.mbx",
            Message("Bob Stone <bob@example.com>", "Quarterly report", "Hi Ann,\nthe figures look good.", "Cc: Carl Berg <carl@example.com>\n")
            + Message("Carl Berg <carl@example.com>", "Photos \"best of\"", "",
                "Status: RO\nContent-Type: multipart/mixed; boundary=\"b1\"\n\n--b1\nContent-Type: text/plain\n\nThe photos are attached.\n"
                + "--b1\nContent-Type: application/pdf; name=\"trip.pdf\"\nContent-Disposition: attachment; filename=\"trip.pdf\"\n"
                + "Content-Transfer-Encoding: base64\n\nJVBERi0xLjQK\n--b1--\n")
            + Message("Shop <news@shop.example>", "Offers", "<p>Half price</p><script>alert('x')</script>", "Content-Type: text/html\n")
            + Message("=?utf-8?q?J=C3=BCrgen_M=C3=BCller?= <juergen@example.de>", "Hello", "Greetings from Berlin", "Status: RO\n"));

    /// <summary>
    /// Messages numbered 1.. whose subjects ("Subject 01", ...) sort the other way round to their order.
    /// </summary>
    public static string Messages(int count) =>
        string.Concat(Enumerable.Range(1, count).Select(i => Message("Dana White <dana@example.com>", $"Subject {count + 1 - i:00}", "Text")));

    /// <summary>
    /// Each message begins with an mbox "From " separator line followed by fixed headers. Extra
    /// headers are appended as given and must end with a newline. When they declare a MIME boundary
    /// they already hold the blank line and the parts, so the body argument is ignored. A final
    /// blank line separates this message from the next.
    /// </summary>
    public static string Message(string from, string subject, string body, string headers = "", string to = "Ann Lee <ann@example.com>") =>
        $"From sender Mon Nov  2 09:15:00 2026\nFrom: {from}\nTo: {to}\nSubject: {subject}\nDate: Mon, 2 Nov 2026 09:15:00 +0000\n{headers}"
        + (headers.Contains("boundary") ? "" : $"\n{body}\n") + "\n";

    public static void Write(string root, string path, string text)
    {
        // Creates the parent folders so nested paths such as a subfolder's mbox file can be
        // written.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, path)));
        File.WriteAllText(Path.Combine(root, path), text);
    }
}
