using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using Priveren.Web.Resources;
using Priveren.Web.Common;
using Priveren.Web.Mail;
using IMailAPI_NET;

namespace Priveren.Web.Client
{
    /// <summary>
    /// This page simply outputs the toolbar user control to the client.
    /// </summary>
	[Localize(ResourceBaseName = "Priveren.Web.Resources.Strings", Mode=LocalizeAttribute.LocalizeMode.LocLocalize)]
    public class Toolbar1 : System.Web.UI.Page, IRequiresSessionState
	{
        protected Toolbar ucToolbar;
        protected HtmlForm Form1;

        /// <summary>
        /// This method is called as the first step in processing a page.
        /// Set a flag to prevent browser caching and request authentication.
        /// </summary>
        /// <param name="sender">
        /// The object requesting the method.
        /// </param>
        /// <param name="e">
        /// Arguments associated with requesting a page.
        /// </param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			//Kind of a hack.  Sometimes post data is lost so I'm preventing this client page from being cached.  Not sure exactly how this
			//solves that problem but it does.
			Response.Cache.SetCacheability(HttpCacheability.NoCache); 
			Response.AddHeader("Pragma", "no-cache"); 
			Response.Expires = -1;  

            // With no signed-in user in the session, the request goes to the login page and no
            // toolbar name is set.
            if (Session["User"] != null)
            {
                IMailSource mailSource = null;
                UserData userInfo = (UserData)Session["User"];
                if (userInfo != null)
                {
                    // The mail source is kept in the session, so it is looked up once and reused
                    // by later requests.
                    mailSource = (IMailSource)Session["mailSource"];
                    if (mailSource == null)
                    {
                        // get the mail source
                        mailSource = MailSourceHelper.GetMailSource(userInfo);
                        Session["mailSource"] = mailSource;
                    }
                }
                // This is null when the session holds no user data or the lookup gave none; the
                // name then comes from the request's identity.
                if (mailSource != null)
                {
                    // Admin flags are tested first, so a user who is both an admin and a list
                    // owner gets the WebAdmin link.
                    if ((mailSource.User.SysAdmin) || (mailSource.User.DomainAdmin) || (mailSource.User.ListAdmin))
                    {   //sys admin, domain admin and list admin see the same windows authentication sign in.  However they should see a different admin nav link
                        // The name is HTML-encoded because LoggedInUser is written into the page
                        // as markup.
                        string sLoggedInName = string.Format("{0} | <a href='javascript:void(0)' onclick=\"window.open('AdminNav.aspx')\">{1}</a>", HttpUtility.HtmlEncode(mailSource.User.Name), Priveren.Web.Resources.ResourceText.GetString("WebAdmin"));
                        ucToolbar.LoggedInUser = sLoggedInName;
                    }
                    else if (mailSource.User.ListOwner)
                    {
                        string sLoggedInName = string.Format("{0} | <a href='javascript:void(0)' onclick=\"window.open('AdminNav.aspx')\">{1}</a>", HttpUtility.HtmlEncode(mailSource.User.Name), Priveren.Web.Resources.ResourceText.GetString("ListAdmin"));
                        ucToolbar.LoggedInUser = sLoggedInName;
                    }
                    else
                    {   //domain user
                        ucToolbar.LoggedInUser = HttpUtility.HtmlEncode(mailSource.User.Name);
                    }
                }
                else
                {
                    System.Security.Principal.IPrincipal prin = System.Web.HttpContext.Current.User;
                    ucToolbar.LoggedInUser = HttpUtility.HtmlEncode(prin.Identity.Name);
                }

            }
            else
            {
                // Server.Transfer ends the current response, so the branding below is not applied
                // on this path.
                Server.Transfer( "Login.aspx" );
            }

            Priveren.Web.Common.BrandSettings.BrandPage(this);

		}

        #region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
        #endregion
    }
}
