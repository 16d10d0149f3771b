/*
 * Builds the configuration pane for the change-password web part: title, scope, domain name,
 * language, error mode and custom error text. The constructor creates the controls and fills the
 * three drop-down lists. CreateChildControls copies the selected web part's current values into
 * them and adds them to the tree, OnPreRender styles them, and RenderToolPart lays them out as a
 * two-column table. Each list posts back on change, and its handler writes scope, language or
 * error mode into the web part at once. ApplyChanges validates the input and then copies every
 * field. The web part is always reached through ParentToolPane.SelectedWebPart and cast to
 * ChangePasswordAjax.
 */
using System;

using System.Web.UI;
using System.Web.UI.WebControls;

using LanveLio.WebParts;
using Microsoft.SharePoint.WebPartPages;

namespace LanveLio.WebParts
{
    class ChangePasswordToolPart: ToolPart   
    {
        TextBox _txtTitleText = null;
        TextBox _txtFQDN = null;
        /// <summary>
        /// Items are the literal texts Auto, English, German, French and Custom, and the selected
        /// text is stored as the web part's Language, so any stored value must be one of these.
        /// </summary>
        DropDownList _ddlLanguage = null;
        DropDownList _ddlErrorDisplayMode = null;
        /// <summary>
        /// Holds the names of the two WebPartScope members, so SelectedValue can be compared with,
        /// and set from, Scope.ToString().
        /// </summary>
        DropDownList _ddlWebPartScope = null;
        
        /// <summary>
        /// Enabled only while the error mode is Custom; otherwise it is disabled and greyed.
        /// </summary>
        TextBox _txtCustomError = null;
        /// <summary>
        /// Shows validation and exception messages; RenderToolPart writes it only when its text is
        /// non-empty.
        /// </summary>
        Label _lblError = null;

        public ChangePasswordToolPart()
        {
            Title = "Change password configuration";
            _lblError = new Label();
            _txtTitleText = new TextBox();
            _txtFQDN = new TextBox();
            _ddlLanguage = new DropDownList();
            _ddlErrorDisplayMode = new DropDownList();
            _txtCustomError = new TextBox();
            _ddlWebPartScope = new DropDownList();

            // AutoPostBack posts the page on each change, so the handler below pushes the language
            // to the web part before Apply is pressed.
            _ddlLanguage.AutoPostBack = true;
            _ddlLanguage.SelectedIndexChanged +=new EventHandler(_ddlLanguage_SelectedIndexChanged);
            _ddlLanguage.Items.Add("Auto");
            _ddlLanguage.Items.Add("English");
            _ddlLanguage.Items.Add("German");
            _ddlLanguage.Items.Add("French");
            _ddlLanguage.Items.Add("Custom");

            _ddlErrorDisplayMode.AutoPostBack = true;
            _ddlErrorDisplayMode.SelectedIndexChanged += new EventHandler(_ddlErrorDisplayMode_SelectedIndexChanged);
            _ddlErrorDisplayMode.Items.Add("Standard");
            _ddlErrorDisplayMode.Items.Add("Detailed");
            _ddlErrorDisplayMode.Items.Add("Custom");

            _ddlWebPartScope.AutoPostBack = true;
            _ddlWebPartScope.SelectedIndexChanged += new EventHandler(_ddlWebPartScope_SelectedIndexChanged);
            // A ListItem built from one string uses it as both text and value, e.g.
            // "ActiveDirectory", which is what the handler and CreateChildControls compare
            // against.
            _ddlWebPartScope.Items.Add(new ListItem(ChangePasswordAjax.WebPartScope.ActiveDirectory.ToString()));
            _ddlWebPartScope.Items.Add(new ListItem(ChangePasswordAjax.WebPartScope.Local.ToString()));
        }

        private void _ddlWebPartScope_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the FQDN box depends on scope: ActiveDirectory enables it on white and Local
            // disables it on grey; a value matching neither changes nothing.
            ChangePasswordAjax webPart = (ChangePasswordAjax)ParentToolPane.SelectedWebPart;
            
            if (_ddlWebPartScope.SelectedValue.Equals(ChangePasswordAjax.WebPartScope.ActiveDirectory.ToString()))
            {
                webPart.Scope = ChangePasswordAjax.WebPartScope.ActiveDirectory;
                _txtFQDN.Enabled = true;
                _txtFQDN.Style.Add("background-color", "FFFFFF");
            }
            else if (_ddlWebPartScope.SelectedValue.Equals(ChangePasswordAjax.WebPartScope.Local.ToString()))
            {
                webPart.Scope = ChangePasswordAjax.WebPartScope.Local;
                _txtFQDN.Enabled = false;
                _txtFQDN.Style.Add("background-color", "EAEAEA");
            }
        }

        private void _ddlLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChangePasswordAjax webPart = (ChangePasswordAjax)ParentToolPane.SelectedWebPart;
            webPart.Language = _ddlLanguage.SelectedValue;
            // Called after Language is set, so it works from the newly chosen value.
            webPart.ApplyCurrentLanguage();
        }

        private void _ddlErrorDisplayMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChangePasswordAjax webPart = (ChangePasswordAjax)ParentToolPane.SelectedWebPart;
            webPart.ErrorMode = _ddlErrorDisplayMode.SelectedValue;
            // Clears a message left by a failed Apply, such as the missing custom error text,
            // because changing the mode may resolve it.
            _lblError.Text = String.Empty;

            if (_ddlErrorDisplayMode.SelectedValue.Equals("Custom"))
            {
                _txtCustomError.Enabled = true;
                _txtCustomError.Style.Add("background-color", "FFFFFF");
            }
            else
            {
                _txtCustomError.Enabled = false;
                _txtCustomError.Style.Add("background-color", "EAEAEA");
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            ChangePasswordAjax webPart = (ChangePasswordAjax)ParentToolPane.SelectedWebPart;
            _txtTitleText.Text = webPart.TitleText;
            _txtFQDN.Text = webPart.Fqdn;
            
            // An empty stored language selects the first item, Auto. A non-empty one must match an
            // item text exactly, or the SelectedValue setter throws ArgumentOutOfRangeException.
            if(!String.IsNullOrEmpty(webPart.Language))
                _ddlLanguage.SelectedValue = webPart.Language;
            else
                _ddlLanguage.SelectedIndex = 0;

            _ddlWebPartScope.SelectedValue = webPart.Scope.ToString();
            // Only Local disables the FQDN box here; for ActiveDirectory the box keeps its default
            // enabled state, which matches what the scope handler produces.
            if (webPart.Scope == ChangePasswordAjax.WebPartScope.Local)
            {
                _txtFQDN.Enabled = false;
                _txtFQDN.Style.Add("background-color", "EAEAEA");
            }
            _txtCustomError.Text = webPart.CustomErrorMessage;

            // Same rule as for Language: empty selects Standard, and anything else must be
            // Standard, Detailed or Custom.
            if (!String.IsNullOrEmpty(webPart.ErrorMode))
                _ddlErrorDisplayMode.SelectedValue = webPart.ErrorMode;
            else
                _ddlErrorDisplayMode.SelectedIndex = 0;

            // Repeats the error-mode handler's enabling, so the pane opens in the right state
            // without a postback.
            if (_ddlErrorDisplayMode.SelectedValue.Equals("Custom"))
            {
                _txtCustomError.Enabled = true;
                _txtCustomError.Style.Add("background-color", "FFFFFF");
            }
            else
            {
                _txtCustomError.Enabled = false;
                _txtCustomError.Style.Add("background-color", "EAEAEA");
            }

            // The controls must be in the tree to keep view state and to receive posted values and
            // change events. Their order here does not affect the layout, which RenderToolPart
            // sets.
            Controls.Add(_lblError);
            Controls.Add(_txtTitleText);
            Controls.Add(_txtFQDN);
            Controls.Add(_ddlLanguage);
            Controls.Add(_ddlErrorDisplayMode);
            Controls.Add(_txtCustomError);
            Controls.Add(_ddlWebPartScope);
        }


        public override void ApplyChanges()
        {
            // Mode Custom with a blank box sets the message and returns before anything is
            // written, leaving TitleText and the other fields unchanged. Scope, language and mode
            // may already have been set by the change handlers.
            if (_ddlErrorDisplayMode.SelectedValue.Equals("Custom") && String.IsNullOrEmpty(_txtCustomError.Text))
            {
                _lblError.Text = "A custom error message must be specified if error mode is 'Custom'";
                return;
            }

            try
            {
                ChangePasswordAjax webPart = (ChangePasswordAjax)ParentToolPane.SelectedWebPart;
                webPart.TitleText = _txtTitleText.Text;
                webPart.Fqdn = _txtFQDN.Text;
                webPart.ErrorMode = _ddlErrorDisplayMode.SelectedValue;
                webPart.CustomErrorMessage = _txtCustomError.Text;
                webPart.Language = _ddlLanguage.SelectedValue;

                // Maps the list text back to the enum member; an unmatched value keeps the current
                // scope.
                if (_ddlWebPartScope.SelectedValue.Equals(ChangePasswordAjax.WebPartScope.ActiveDirectory.ToString()))
                    webPart.Scope = ChangePasswordAjax.WebPartScope.ActiveDirectory;
                else if (_ddlWebPartScope.SelectedValue.Equals(ChangePasswordAjax.WebPartScope.Local.ToString()))
                    webPart.Scope = ChangePasswordAjax.WebPartScope.Local;

                
                // Called after every property is set, so it sees the new values.
                webPart.ApplyCurrentLanguage();
            }

            catch (Exception ex)

            {

                // An exception from the setters or from ApplyCurrentLanguage is shown in the pane
                // instead of propagating.
                _lblError.Text = ex.Message;

            }

        }

        /// <summary>
        /// Called from OnPreRender, so the border, width and margin settings are in place for every
        /// render, postbacks included.
        /// </summary>
        private void ApplyStyles()
        {
            _txtTitleText.Style.Add("border", "solid 1px #A1A1A1");
            _txtFQDN.Style.Add("border", "solid 1px #A1A1A1");
            _txtCustomError.Style.Add("border", "solid 1px #A1A1A1");
            _ddlErrorDisplayMode.Width = Unit.Percentage(100);
            _ddlLanguage.Width = Unit.Percentage(100);
            _ddlWebPartScope.Width = Unit.Percentage(100);
            _lblError.Style.Add("margin-left", "5px");
        }

        /// <summary>
        /// Writes the label column itself and renders each control into the second column in
        /// display order, independent of the order in Controls.
        /// </summary>
        protected override void RenderToolPart(HtmlTextWriter output)
        {
            output.Write("<table>");
            output.Write("<tr><td>Title: </td><td>");
            _txtTitleText.RenderControl(output);
            output.Write("</td></tr>");
            output.Write("<tr><td>Scope: </td><td>");
            _ddlWebPartScope.RenderControl(output);
            output.Write("</td></tr>");
            output.Write("<tr><td>FQDN:</td><td>");
            _txtFQDN.RenderControl(output);
            output.Write("</td></tr>");
            output.Write("<tr><td>Language: </td><td>");
            _ddlLanguage.RenderControl(output);
            output.Write("</td></tr>");
            output.Write("<tr><td>Error Mode: </td><td>");
            _ddlErrorDisplayMode.RenderControl(output);
            output.Write("</td></tr>");
            output.Write("<tr><td>Custom error: </td><td>");
            _txtCustomError.RenderControl(output);
            output.Write("</td></tr>");
            output.Write("</table>");

            if (!String.IsNullOrEmpty(_lblError.Text))
            {
                _lblError.RenderControl(output);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ApplyStyles();
        }

    }
}
