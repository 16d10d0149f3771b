/*
 * Adds a credits panel to the tool pane: a centred logo image above a notice line and a link,
 * written directly as a raw HTML table after the base rendering.
 */
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls;

namespace LanveLio.WebParts
{
    class CopyRightToolPart : ToolPart
    {
        public CopyRightToolPart()
        {
            this.Title = "Copyright";
            // With minimising disabled, the panel always shows expanded in the tool pane.
            this.AllowMinimize = false;
        }

        protected override void RenderToolPart(HtmlTextWriter output)
        {
            base.RenderToolPart(output);

            Image _img = new Image();
            // The server-root layouts folder, whatever folder the page is in.
            _img.ImageUrl = "/_LAYOUTS/LanveLioChangePassword/lanvelio_logo.png";
            _img.AlternateText = "LanveLio Logo";
            _img.Style.Add("margin", "5px 0 5px 0");

            output.Write("<table cellspacing=0 cellpadding=0 width='100%'><tr><td align='center'>");
            _img.RenderControl(output);
            output.Write("</td></tr>" + 
                            "<tr><td style='text-align: center'>&copy; 2009 by LanveLio GmbH</td></tr>");
            output.Write("<tr><td style='text-align: center'></td></tr>");
            output.Write("<tr><td style='text-align: center'><a style='color: #1E3565;' href='http://www.lanvelio.example' target='_blank'><b>www.lanvelio.example</b></a></td></tr>");
            output.Write("</table>");

        }
    }
}
