// Stand-in for the commercial ComponentArt.Web.UI library: the Grid members the iMail Web client uses,
// with ClientTemplate and Menu as plain declared controls. Not the maker's code. The grid renders a
// plain table of the current page of its data, sorted, with headings that sort and a footer of page
// links. In Client mode those post back; in Callback mode they ask the page again with
// Cart_<ClientID>_Callback and the grid answers with its own HTML only, whose rows, sort links and page
// links take the place of the old ones under the headings the page gave.
namespace ComponentArt.Web.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public enum GridRunningMode { Client, Callback }

    public enum GridRelativePosition { MiddleCenter }

    public class GridPageIndexChangedEventArgs : EventArgs
    {
        public int NewIndex { get; set; }
    }

    public class GridSortCommandEventArgs : EventArgs
    {
        public string SortExpression { get; set; }
    }

    public delegate void GridPageIndexChangedEventHandler(object sender, GridPageIndexChangedEventArgs e);

    public delegate void GridSortCommandEventHandler(object sender, GridSortCommandEventArgs e);

    public class GridColumn
    {
        public GridColumn()
        {
            Visible = true;
        }

        public string DataField { get; set; }
        public string HeadingText { get; set; }
        public bool Visible { get; set; }
    }

    public class GridColumnCollection : List<GridColumn>
    {
        public GridColumn this[string dataField]
        {
            get { return Find(c => string.Compare(c.DataField, dataField, StringComparison.OrdinalIgnoreCase) == 0); }
        }
    }

    [ParseChildren(true)]
    public class GridLevel
    {
        private readonly GridColumnCollection columns = new GridColumnCollection();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridColumnCollection Columns
        {
            get { return columns; }
        }
    }

    public class GridLevelCollection : List<GridLevel>
    {
    }

    /// <summary>
    /// A client template: declared in markup, nothing is drawn of it.
    /// </summary>
    public class ClientTemplate : Control
    {
        /// <summary>
        /// This stub draws nothing here. The library sends a client template's content to the
        /// browser for its client-side grid.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
        }
    }

    /// <summary>
    /// A context menu: declared in markup, nothing is drawn of it.
    /// </summary>
    public class Menu : ClientTemplate
    {
    }

    [ParseChildren(true)]
    [PersistChildren(false)]
    public class Grid : WebControl, IPostBackEventHandler
    {
        private const string ClientScript = @"function CartGrid(id, uid, callback, arg) {
  if (!callback) { __doPostBack(uid, arg); return; }
  var el = document.getElementById(id), x = new XMLHttpRequest();
  x.open('GET', location.pathname + location.search + (location.search ? '&' : '?') + 'Cart_' + id + '_Callback=' + encodeURIComponent(arg)
    + '&Cart_' + id + '_State=' + encodeURIComponent(el.getAttribute('data-page') + ':' + el.getAttribute('data-sort')));
  x.onload = function () {
    var box = document.createElement('div'), headings = el.querySelectorAll('th a');
    box.innerHTML = x.responseText;
    box.firstChild.querySelectorAll('th a').forEach(function (a, i) { a.innerHTML = headings[i].innerHTML; });
    el.parentNode.replaceChild(box.firstChild, el);
  };
  x.send();
}";

        private readonly GridLevelCollection levels = new GridLevelCollection();
        private DataTable data;

        public Grid()
        {
            PageSize = 20;
        }

        public event EventHandler NeedRebind;
        public event EventHandler NeedDataSource;
        public event GridPageIndexChangedEventHandler PageIndexChanged;
        public event GridSortCommandEventHandler SortCommand;

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridLevelCollection Levels
        {
            get { return levels; }
        }

        public object DataSource { get; set; }
        public int PageSize { get; set; }
        public GridRunningMode RunningMode { get; set; }
        /// <summary>
        /// These settings are only stored in this stub and change nothing it draws. The library's
        /// grid uses them for its loading panel, slider popup and page sizing.
        /// </summary>
        public string LoadingPanelClientTemplateId { get; set; }
        public GridRelativePosition LoadingPanelPosition { get; set; }
        public string SliderPopupClientTemplateId { get; set; }
        public bool AutoAdjustPageSize { get; set; }
        public bool FillContainer { get; set; }

        public int CurrentPageIndex
        {
            get { return (int?)ViewState["Page"] ?? 0; }
            set { ViewState["Page"] = value; }
        }

        /// <summary>
        /// The sort expression: a data field, then ASC or DESC.
        /// </summary>
        public string Sort
        {
            get { return (string)ViewState["Sort"] ?? string.Empty; }
            set { ViewState["Sort"] = value; }
        }

        public override void DataBind()
        {
            DataSet dataSet = DataSource as DataSet;
            DataView view = DataSource as DataView;
            data = dataSet != null ? dataSet.Tables[0] : view != null ? view.Table : DataSource as DataTable;
        }

        /// <summary>
        /// Rows are selected by the page's own script, and a page drawn anew starts with none: nothing to clear here.
        /// </summary>
        public void UnSelectAll()
        {
        }

        /// <summary>
        /// Takes "sort:expression" from a heading or "page:index" from the footer.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            string[] command = eventArgument.Split(new[] { ':' }, 2);
            if (command[0] == "sort" && SortCommand != null)
            {
                SortCommand(this, new GridSortCommandEventArgs { SortExpression = command[1] });
            }
            else if (command[0] == "page" && PageIndexChanged != null)
            {
                PageIndexChanged(this, new GridPageIndexChangedEventArgs { NewIndex = int.Parse(command[1]) });
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string callback = Page.Request["Cart_" + ClientID + "_Callback"];
            if (callback == null)
            {
                return;
            }
            RunningMode = GridRunningMode.Callback;
            string[] state = (Page.Request["Cart_" + ClientID + "_State"] ?? "0:").Split(new[] { ':' }, 2);
            CurrentPageIndex = int.Parse(state[0]);
            Sort = state.Length > 1 ? state[1] : string.Empty;
            if (NeedDataSource != null)
            {
                NeedDataSource(this, EventArgs.Empty);
            }
            RaisePostBackEvent(callback);
            if (NeedRebind != null)
            {
                NeedRebind(this, EventArgs.Empty);
            }
            StringWriter html = new StringWriter();
            RenderControl(new HtmlTextWriter(html));
            Page.Response.Clear();
            Page.Response.Write(html.ToString());
            Page.Response.End();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.GetPostBackEventReference(this, string.Empty);
            Page.ClientScript.RegisterClientScriptBlock(typeof(Grid), "CartGrid", ClientScript, true);
        }

        /// <summary>
        /// Draws the current page of the bound data; a grid that was never bound draws nothing.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (data == null)
            {
                return;
            }
            List<GridColumn> columns = levels.Count > 0 ? levels[0].Columns : new List<GridColumn>();
            DataView view = new DataView(data) { Sort = Sort };
            int pageSize = PageSize > 0 ? PageSize : Math.Max(view.Count, 1);
            int pageCount = Math.Max(1, (view.Count + pageSize - 1) / pageSize);
            int page = Math.Max(0, Math.Min(CurrentPageIndex, pageCount - 1));

            writer.Write("<div id=\"{0}\" class=\"{1}\" data-page=\"{2}\" data-sort=\"{3}\"><table class=\"GridTable\"><tr class=\"GridHeader\">",
                ClientID, CssClass, page, HttpUtility.HtmlAttributeEncode(Sort));
            foreach (GridColumn column in columns)
            {
                string expression = column.DataField + (Sort == column.DataField + " ASC" ? " DESC" : " ASC");
                writer.Write("<th{0}><a href=\"{1}\">{2}</a></th>", Hidden(column), Link("sort:" + expression), column.HeadingText);
            }
            writer.Write("</tr>");
            for (int i = page * pageSize; i < Math.Min(view.Count, (page + 1) * pageSize); i++)
            {
                writer.Write("<tr class=\"GridRow\" data-key=\"{0}\">", HttpUtility.HtmlAttributeEncode(Convert.ToString(view[i][0])));
                foreach (GridColumn column in columns)
                {
                    writer.Write("<td{0}>{1}</td>", Hidden(column), view[i][column.DataField]);
                }
                writer.Write("</tr>");
            }
            writer.Write("</table><div id=\"{0}_footer\" class=\"GridFooter\">{1} / {2}:", ClientID, page + 1, pageCount);
            for (int i = 0; i < pageCount; i++)
            {
                writer.Write(i == page ? " <b>{1}</b>" : " <a href=\"{0}\">{1}</a>", Link("page:" + i), i + 1);
            }
            writer.Write("</div></div>");
        }

        private static string Hidden(GridColumn column)
        {
            return column.Visible ? string.Empty : " style=\"display:none\"";
        }

        private string Link(string argument)
        {
            return HttpUtility.HtmlAttributeEncode(string.Format("javascript:CartGrid('{0}','{1}',{2},'{3}')",
                ClientID, UniqueID, RunningMode == GridRunningMode.Callback ? "true" : "false", argument.Replace("'", "\\'")));
        }
    }
}
