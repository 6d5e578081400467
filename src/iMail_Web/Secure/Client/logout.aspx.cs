namespace Priveren.Web.Client
{
    using System;
    using System.Web.UI;

    /// <summary>
    /// Ends the user's session and goes back to the sign-in page.
    /// </summary>
    public class Logout : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Session.Abandon();
            Response.Redirect("Login.aspx");
        }
    }
}
