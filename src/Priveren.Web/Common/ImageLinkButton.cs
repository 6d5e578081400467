/*
 * Renders a LinkButton whose contents begin with an image; the image URL lives in view state, and
 * the base class writes the link text after it.
 */
namespace Priveren.Web.Common
{
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// A link button that may show an image before its text.
    /// </summary>
    public class ImageLinkButton : LinkButton
    {
        public string ImageUrl
        {
            // An unset entry reads as empty, which RenderContents takes as no image.
            get { return (string)ViewState["ImageUrl"] ?? string.Empty; }
            set { ViewState["ImageUrl"] = value; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (ImageUrl.Length > 0)
            {
                writer.Write("<img src=\"{0}\" border=\"0\" alt=\"\" align=\"absmiddle\">", HttpUtility.HtmlAttributeEncode(ResolveUrl(ImageUrl)));
            }
            base.RenderContents(writer);
        }
    }
}
