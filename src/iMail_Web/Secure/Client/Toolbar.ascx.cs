namespace Priveren.Web.Client
{
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// The toolbar: the signed-in user and the links to the mailbox, the contacts and sign out.
    /// </summary>
    public class Toolbar : UserControl
    {
        protected Literal litLoggedInUser;

        /// <summary>
        /// The signed-in user as HTML; it may hold a link.
        /// </summary>
        public string LoggedInUser
        {
            get { return litLoggedInUser.Text; }
            set { litLoggedInUser.Text = value; }
        }
    }
}
