/*
 * Offers a drop-down of skins for the change-password web part and stores the choice in its Skin
 * property. CreateChildControls fills the list from skin folders on the server, then preselects
 * the web part's saved skin or, failing that, one named Standard. A change posts back and sets
 * Skin at once, and ApplyChanges sets it again from the same selection.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

namespace LanveLio.WebParts
{
    internal class SkinSelectorToolpart : ToolPart
    {
        DropDownList _ddlSkin;
        public SkinSelectorToolpart()
        {
            // Title for the tool part and configure the skin picker
            this.Title = "Skin";
            _ddlSkin = new DropDownList();
            _ddlSkin.Width = Unit.Percentage(100);
            _ddlSkin.AutoPostBack = true;
            _ddlSkin.SelectedIndexChanged += new EventHandler(_ddlSkin_SelectedIndexChanged);
        }
        void _ddlSkin_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChangePasswordAjax _webPart = (ChangePasswordAjax)ParentToolPane.SelectedWebPart;
            _webPart.Skin = _ddlSkin.SelectedValue;
        }
        private void AddSelectableSkins()
        {
            // Skins will be derived from physical storage location in Layouts folder 
            // at the SharePoint server farm
            string path = SPUtility.GetGenericSetupPath("");
            // The relative folder is appended by plain concatenation, so this relies on the setup
            // path ending in a separator.
            if (System.IO.Directory.Exists(path + @"TEMPLATE\LAYOUTS\LanveLioChangePassword"))
            {
                System.IO.DirectoryInfo _skins = new System.IO.DirectoryInfo(path + @"TEMPLATE\LAYOUTS\LanveLioChangePassword");
                foreach (System.IO.DirectoryInfo skin in _skins.GetDirectories())
                {
                    // A subfolder counts as a skin only if it holds at least one .css file
                    // directly inside. For example, Standard\style.css lists Standard, while a
                    // folder holding only images is skipped. A missing skins folder leaves the
                    // list empty.
                    System.IO.FileInfo[] files = skin.GetFiles("*.css", System.IO.SearchOption.TopDirectoryOnly);
                    if (files.Length > 0)
                    {
                        _ddlSkin.Items.Add(new ListItem(skin.Name));
                    }
                }
            }
        }
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            AddSelectableSkins();
            this.Controls.Add(_ddlSkin);
            ChangePasswordAjax _webPart = (ChangePasswordAjax)ParentToolPane.SelectedWebPart;
            // The saved skin is used only if it is non-empty and still in the list. Otherwise
            // Standard is selected if it is listed, and if it is not, the list keeps its default
            // of the first item.
            if (!string.IsNullOrEmpty(_webPart.Skin) && _ddlSkin.Items.FindByValue(_webPart.Skin) != null)
                _ddlSkin.SelectedValue = _webPart.Skin;
            else
                foreach (ListItem _listItem in _ddlSkin.Items)
                {
                    if (_listItem.Text.Equals("Standard"))
                    {
                        _listItem.Selected = true;
                        break;
                    }
                }
        }
        public override void ApplyChanges()
        {
            // Set the skin within the source web part to the selected value.
            try
            {
                ChangePasswordAjax _webPart = (ChangePasswordAjax)ParentToolPane.SelectedWebPart;
                // With an empty list, SelectedValue is an empty string, so Skin becomes empty.
                _webPart.Skin = _ddlSkin.SelectedValue;
            }
            catch (Exception ex)
            {
                // Errors go into the response output rather than into a label.
                Context.Response.Write(ex.Message);
            }
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }
        protected override void RenderToolPart(HtmlTextWriter output)
        {
            // Render the child controls (picker and label) via HTML
            output.Write("<table width='100%' style='margin-top:5px;'>");
            output.Write("<tr>");
            output.Write("<td width='37%'>Skin:</td>");
            output.Write("<td>");
            _ddlSkin.RenderControl(output);
            output.Write("</td>");
            output.Write("</tr>");
            output.Write("</table>");
        }
    }
}
