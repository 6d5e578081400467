/*
 * Signs a user in against the users file under the mail root and fills a new session for him. On
 * first display the page ends any earlier session and expires its cookie. A failed click shows a
 * message and stops. A successful one opens the user's contact store, makes a random 16-byte
 * token, clears the session, stores the user, contact source, token and a starting folder, then
 * redirects to Default.aspx.
 */
namespace Priveren.Web.Client
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Security.Cryptography;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using IMailAPI_NET;
    using Priveren.Web.Common;
    using Priveren.Web.Mail;
    using Priveren.Web.Resources;

    /// <summary>
    /// Signs a user in against the IMail users file and fills his session.
    /// </summary>
    [Localize(ResourceBaseName = "Priveren.Web.Resources.Strings", Mode = LocalizeAttribute.LocalizeMode.GetString)]
    public class Login : Page
    {
        protected TextBox txtUser;
        protected TextBox txtPassword;
        protected Label lblMessage;
        protected Button btnLogin;

        protected void Page_Load(object sender, EventArgs e)
        {
            // A postback keeps its session, so the click can fill it.
            if (!IsPostBack)
            {
                // the sign-in gets a session id of its own: a session begun before it ends here with its cookie
                Session.Abandon();
                Response.Cookies.Add(new HttpCookie("ASP.NET_SessionId", string.Empty) { Expires = DateTime.Now.AddYears(-1) });
            }
            btnLogin.Text = ResourceText.GetString("LoginButton");
            BrandSettings.BrandPage(this);
        }

        protected void btnLogin_Click(object sender, EventArgs e)
        {
            UserData user = UserData.SignIn(Path.Combine(MailSourceHelper.MailRoot, "users.txt"), txtUser.Text, txtPassword.Text);
            if (user == null)
            {
                lblMessage.Text = ResourceText.GetString("LoginFailed");
                return;
            }

            IContactSource contactSource = new StoreContactSource(MailSourceHelper.MailRoot, user.Name);
            ArrayList writeableFolders = contactSource.getWriteableFolders();
            byte[] token = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(token);
            }

            // Clear drops whatever the session held before the user was stored.
            Session.Clear();
            Session["User"] = user;
            Session["contactSource"] = contactSource;
            // BitConverter gives "AB-CD-…"; without hyphens, 16 bytes become 32 hex characters.
            Session["SecToken"] = BitConverter.ToString(token).Replace("-", string.Empty);
            // Contacts opens this folder without ?cf=; with no writeable folder it is 0, the
            // public contacts there.
            Session["folderId"] = writeableFolders.Count > 0 ? ((IContactFolder)writeableFolders[0]).Id : 0;
            Response.Redirect("Default.aspx");
        }
    }
}
