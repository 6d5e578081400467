// Stand-in for the commercial CuteEditor HTML editor: only the members the iMail Web client sets.
// It keeps the HTML it is given, with its <script> elements dropped, and draws no editor.
namespace CuteEditor
{
    using System.Text.RegularExpressions;
    using System.Web.UI.WebControls;

    public enum TabType { Edit }

    public enum AutoConfigure { None }

    public class Editor : WebControl
    {
        private static readonly Regex ScriptElement = new Regex(@"<script\b[^>]*>.*?</script\s*>|<script\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// The editor's HTML; script elements are dropped when it is set.
        /// </summary>
        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value == null ? null : ScriptElement.Replace(value, string.Empty); }
        }

        /// <summary>
        /// These are only stored, and nothing here acts on them, unlike the library's editor.
        /// </summary>
        public TabType ActiveTab { get; set; }
        public bool ReadOnly { get; set; }
        public bool EnableContextMenu { get; set; }
        public AutoConfigure AutoConfigure { get; set; }
        public bool ShowBottomBar { get; set; }
    }
}
