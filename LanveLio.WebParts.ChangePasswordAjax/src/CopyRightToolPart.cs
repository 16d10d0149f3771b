using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;


namespace LanveLio.WebParts
{
    class CopyRightToolPart : ToolPart
    {

        public CopyRightToolPart()
        {
            Title = "Copyright";
            // With AllowMinimize false, the block cannot be collapsed.
            AllowMinimize = false;
        }

        protected override void RenderToolPart(HtmlTextWriter output)
        {
            base.RenderToolPart(output);
            // The image control is created on each render and never added to Controls; it is only
            // rendered straight into the output.
            Image lanvelioLogo = new Image();
            // A site-relative path into the same layouts folder that the skin selector scans.
            lanvelioLogo.ImageUrl = "/_LAYOUTS/LanveLioChangePassword/lanvelio_logo.png";
            lanvelioLogo.AlternateText = "LanveLio Logo";
            lanvelioLogo.Style.Add("margin", "5px 0 5px 0");
            
            output.Write("<table cellspacing=0 cellpadding=0 width='100%'><tr><td align='center'>");
            lanvelioLogo.RenderControl(output);
            output.Write("</td></tr><tr><td style='text-align: center'>&copy; 2009 by LanveLio GmbH</td></tr>");
            output.Write("<tr><td style='text-align: center'></td></tr>");
            output.Write("<tr><td style='text-align: center'><a style='color: #1E3565;' href='http://www.lanvelio.example' target='_blank'><b>www.lanvelio.example</b></a></td></tr>");
            output.Write("</table>");

        }
    }
}
