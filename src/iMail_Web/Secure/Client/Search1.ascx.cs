/*
 * Collects the advanced search fields and passes clicks on its button to the page. Criteria builds
 * IMAP SEARCH keys from the From, To, Subject and Body boxes through AddKey. The attachment box is
 * read separately through HasAttachment, and ResultsLabel shows the page's result text. The page
 * handles SearchBtnClicked and reads these properties when it fires.
 */
namespace Priveren.Web.Client
{
    using System;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Priveren.Web.Resources;

    /// <summary>
    /// The advanced search form of the message list.
    /// </summary>
    public class Search1 : UserControl
    {
        protected TextBox txtFrom;
        protected TextBox txtTo;
        protected TextBox txtSubject;
        protected TextBox txtBody;
        protected CheckBox chkHasAttachment;
        protected Label lblResults;
        protected Button btnSearch;

        public event EventHandler SearchBtnClicked;

        /// <summary>
        /// The IMAP SEARCH keys of the fields that are filled, e.g. FROM "ann" SUBJECT "report".
        /// </summary>
        public string Criteria
        {
            get
            {
                StringBuilder criteria = new StringBuilder();
                AddKey(criteria, "FROM", txtFrom.Text);
                AddKey(criteria, "TO", txtTo.Text);
                AddKey(criteria, "SUBJECT", txtSubject.Text);
                AddKey(criteria, "BODY", txtBody.Text);
                return criteria.ToString();
            }
        }

        public bool HasAttachment
        {
            get { return chkHasAttachment.Checked; }
        }

        public string ResultsLabel
        {
            get { return lblResults.Text; }
            set { lblResults.Text = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            btnSearch.Text = ResourceText.GetString("SearchButton");
        }

        protected void btnSearch_Click(object sender, EventArgs e)
        {
            // With no subscriber, a click does nothing.
            if (SearchBtnClicked != null)
            {
                SearchBtnClicked(this, e);
            }
        }

        private static void AddKey(StringBuilder criteria, string key, string value)
        {
            // An empty box adds no key, and each key after the first is preceded by a space.
            if (value.Length > 0)
            {
                // Backslashes are doubled before quotes are escaped, so a"b\ becomes a\"b\\; in
                // the other order, the backslash added before the quote would be doubled too.
                criteria.AppendFormat("{0}{1} \"{2}\"", criteria.Length > 0 ? " " : string.Empty, key, value.Replace("\\", "\\\\").Replace("\"", "\\\""));
            }
        }
    }
}
