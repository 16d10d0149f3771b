/*
 * Offers as skins the subfolders of the component's layouts folder that contain at least one .css
 * file, and stores the chosen folder name in the web part's Skin property. The list posts back on
 * change and stores the choice at once; ApplyChanges stores it again. CreateChildControls fills
 * the list before it selects the stored skin, or "Standard" when none is stored.
 */
using System;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web;
using Microsoft.SharePoint.Utilities;
using System.IO;

namespace LanveLio.WebParts
{
    /// <summary>
    /// Tool part for selecting installed skins.
    /// </summary>
    class SkinSelectorToolpart: ToolPart
    {
        private DropDownList _ddlSkin;

        public SkinSelectorToolpart()
        {
            Title = "Skin";
            _ddlSkin = new DropDownList();
            _ddlSkin.Width = Unit.Percentage(100);
            // Posting back on each pick lets the handler store the skin before Apply is pressed.
            _ddlSkin.AutoPostBack = true;
            _ddlSkin.SelectedIndexChanged += new EventHandler(_ddlSkin_SelectedIndexChanged);
        }

        private void _ddlSkin_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChangePassword changePasswordWebPart = (ChangePassword)ParentToolPane.SelectedWebPart;           

            changePasswordWebPart.Skin = _ddlSkin.SelectedValue;
        }

        private void AddSelectableSkins()
        {
            // The relative folder is appended with no separator, so this relies on the returned
            // setup path ending in one.
            string path = SPUtility.GetGenericSetupPath("");

            if (Directory.Exists(path + @"TEMPLATE\LAYOUTS\LanveLioChangePassword"))
            {

                DirectoryInfo di = new DirectoryInfo(path + @"TEMPLATE\LAYOUTS\LanveLioChangePassword");

                foreach (DirectoryInfo folders in di.GetDirectories())
                {
                    // Only the folder's top level is searched, so a folder whose .css files all
                    // lie in subfolders is not offered.
                    FileInfo[] files = folders.GetFiles("*.css", SearchOption.TopDirectoryOnly);

                    if (files.Length > 0)
                    {
                        // The folder name is both the item text and its value, so Skin stores just
                        // the name.
                        _ddlSkin.Items.Add(new ListItem(folders.Name));
                    }
                }
            }
        }

        #region event handlers

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // The items must exist before SelectedValue is set. A stored skin whose folder no
            // longer has a .css file is not listed, so it is treated like none.
            AddSelectableSkins();
            Controls.Add(_ddlSkin);
            ChangePassword changePasswordWebPart = (ChangePassword)ParentToolPane.SelectedWebPart;

            if (!string.IsNullOrEmpty(changePasswordWebPart.Skin) && _ddlSkin.Items.FindByValue(changePasswordWebPart.Skin) != null)
            {
                _ddlSkin.SelectedValue = changePasswordWebPart.Skin;
            }
            else
            {
                // If there is no "Standard" folder, nothing is selected explicitly and the
                // drop-down falls back to its first item.
                foreach (ListItem item in _ddlSkin.Items)
                {
                    if (item.Text.Equals("Standard"))
                    {
                        item.Selected = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the changes of the tool part properties.
        /// </summary>
        public override void ApplyChanges()
        {
            try
            {
                ChangePassword changePasswordWebPart = (ChangePassword)ParentToolPane.SelectedWebPart;

                changePasswordWebPart.Skin = _ddlSkin.SelectedValue;               
            }
            catch (Exception ex)
            {
                // A failure is written straight into the page response.
                Context.Response.Write(ex.Message);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        protected override void RenderToolPart(HtmlTextWriter output)
        {
            output.Write("<table width='100%' style='margin-top:5px;'>"+
                                    "<tr>" +
                                        "<td width='37%'>" +
                                            "Skin:" +
                                        "</td>" +
                                        "<td>");
            _ddlSkin.RenderControl(output);
            output.Write( "</td>" +
                                    "</tr>" +
                                "</table>");
        }

        #endregion
    }
}
