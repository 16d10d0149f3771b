/*
 * Builds the settings panel for the ChangePassword web part and keeps its controls in step with
 * the part's properties. The constructor creates the controls and fills the three lists, and
 * CreateChildControls copies the part's stored values into them. The scope, language and error
 * mode lists post back when changed and write the choice to the part straight away. ApplyChanges
 * copies every field at once, but only after checking that Custom error mode has a message.
 * RenderToolPart lays the controls out as a two-column table, and OnPreRender applies the styles
 * before each render.
 */
using System;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web;

namespace LanveLio.WebParts
{
    /// <summary>
    /// Custom tool part for the LanveLio ChangePassword webpart.
    /// Enables the user to change certain settings to adapt the webpart to his needs.
    /// </summary>
    class ChangePasswordToolPart : ToolPart
    {
        #region fields

        TextBox _txtTitleText;
        /// <summary>
        /// Holds the domain name, which can be edited only while the ActiveDirectory scope is
        /// chosen.
        /// </summary>
        TextBox _txtFQDN;
        DropDownList _ddlLanguage;
        DropDownList _ddlErrorDisplayMode;
        DropDownList _ddlWebPartScope;
        TextBox _txtCustomError;
        /// <summary>
        /// Holds either the Custom-mode validation message or an exception message from
        /// ApplyChanges.
        /// </summary>
        Label _lblError;     

        #endregion

        #region constructors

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

            // With AutoPostBack each pick posts the page at once, so the handler can store it on
            // the web part before Apply is pressed.
            _ddlLanguage.AutoPostBack = true;
            _ddlLanguage.SelectedIndexChanged += new EventHandler(_ddlLanguage_SelectedIndexChanged);
            // Items are plain strings, so each item's text is also its value, and that value is
            // what Language stores. ChooseLanguageToolPart compares the stored value with
            // "Custom", so renaming an item changes the saved setting.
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
            // The item texts are the enum names, so SelectedValue maps back to the enum by
            // comparing it with ToString(), for example "Local".
            _ddlWebPartScope.Items.Add(new ListItem(ChangePassword.WebPartScope.ActiveDirectory.ToString()));
            _ddlWebPartScope.Items.Add(new ListItem(ChangePassword.WebPartScope.Local.ToString()));
        }

        #endregion

        #region event handlers

        void _ddlWebPartScope_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedWebPart is the part being edited. The cast throws InvalidCastException if
            // this panel is shown for a web part of any other type.
            ChangePassword changePasswordWebPart = (ChangePassword)ParentToolPane.SelectedWebPart;

            // A value that matches neither enum name leaves both Scope and the FQDN box unchanged.
            if (_ddlWebPartScope.SelectedValue.Equals(ChangePassword.WebPartScope.ActiveDirectory.ToString()))
            {
                changePasswordWebPart.Scope = ChangePassword.WebPartScope.ActiveDirectory;

                _txtFQDN.Enabled = true;
                _txtFQDN.Style.Add("background-color", "FFFFFF");
            }
            else if (_ddlWebPartScope.SelectedValue.Equals(ChangePassword.WebPartScope.Local.ToString()))
            {
                changePasswordWebPart.Scope = ChangePassword.WebPartScope.Local;

                // For Local scope the box is disabled and greyed out, yet ApplyChanges still
                // copies its text to Fqdn.
                _txtFQDN.Enabled = false;
                _txtFQDN.Style.Add("background-color", "EAEAEA");
            }
        }

        void _ddlLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChangePassword changePasswordWebPart = (ChangePassword)ParentToolPane.SelectedWebPart;

            // Stores the language and applies it at once, before Apply is pressed.
            // ChooseLanguageToolPart reads this value in its OnPreRender to enable or disable its
            // boxes.
            changePasswordWebPart.Language = _ddlLanguage.SelectedValue;
            changePasswordWebPart.ApplyCurrentLanguage();
        }

        void _ddlErrorDisplayMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChangePassword changePasswordWebPart = (ChangePassword)ParentToolPane.SelectedWebPart;
            changePasswordWebPart.ErrorMode = _ddlErrorDisplayMode.SelectedValue;
            
            // Clears an earlier "custom message required" error so it does not stay on screen
            // after the mode changes.
            _lblError.Text = string.Empty;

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

        #endregion

        #region methods
       
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            ChangePassword changePasswordWebPart = (ChangePassword)ParentToolPane.SelectedWebPart;

            _txtTitleText.Text = changePasswordWebPart.TitleText;
            _txtFQDN.Text = changePasswordWebPart.Fqdn;

            // An empty Language selects item 0, "Auto". A stored value that is not one of the five
            // items makes the SelectedValue setter throw ArgumentOutOfRangeException.
            if (!string.IsNullOrEmpty(changePasswordWebPart.Language))
            {
                _ddlLanguage.SelectedValue = changePasswordWebPart.Language;
            }
            else
            {
                _ddlLanguage.SelectedIndex = 0;
            }

            _ddlWebPartScope.SelectedValue = changePasswordWebPart.Scope.ToString();
            // Sets the domain box state for the loaded scope, as the change handler does.
            if (changePasswordWebPart.Scope == ChangePassword.WebPartScope.Local)
            {
                _txtFQDN.Enabled = false;
                _txtFQDN.Style.Add("background-color", "EAEAEA");
            }
            _txtCustomError.Text = changePasswordWebPart.CustomErrorMessage;

            if (!string.IsNullOrEmpty(changePasswordWebPart.ErrorMode))
            {
                _ddlErrorDisplayMode.SelectedValue = changePasswordWebPart.ErrorMode;

            }
            else
            {
                _ddlErrorDisplayMode.SelectedIndex = 0;
            }

            // Sets the message box state for the loaded mode, because the change handler runs only
            // when a new mode is picked.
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

            // Adding the controls to the tree lets them load posted values and raise change
            // events. The layout comes from RenderToolPart, not from this order.
            Controls.Add(_lblError);
            Controls.Add(_txtTitleText);
            Controls.Add(_txtFQDN);
            Controls.Add(_ddlLanguage);
            Controls.Add(_ddlErrorDisplayMode);
            Controls.Add(_txtCustomError);
            Controls.Add(_ddlWebPartScope);
        }

        /// <summary>
        /// Applies the changes of the tool part properties.
        /// </summary>
        public override void ApplyChanges()
        {
            // Custom mode with an empty message copies nothing and only sets the error text. The
            // mode itself may already be stored by the change handler.
            if (_ddlErrorDisplayMode.SelectedValue.Equals("Custom") && 
                string.IsNullOrEmpty(_txtCustomError.Text))              
            {
                _lblError.Text = "A custom error message must be specified if error mode is 'Custom'";
            }

            else
            {
                // An exception from a property setter or from ApplyCurrentLanguage is caught, and
                // its message is shown below the table.
                try
                {
                    ChangePassword changePasswordWebPart = (ChangePassword)ParentToolPane.SelectedWebPart;

                    changePasswordWebPart.TitleText = _txtTitleText.Text;
                    changePasswordWebPart.Fqdn = _txtFQDN.Text;
                    changePasswordWebPart.ErrorMode = _ddlErrorDisplayMode.SelectedValue;
                    changePasswordWebPart.CustomErrorMessage = _txtCustomError.Text;
                    changePasswordWebPart.Language = _ddlLanguage.SelectedValue;

                    if (_ddlWebPartScope.SelectedValue.Equals(ChangePassword.WebPartScope.ActiveDirectory.ToString()))
                    {
                        changePasswordWebPart.Scope = ChangePassword.WebPartScope.ActiveDirectory;
                    }
                    else if (_ddlWebPartScope.SelectedValue.Equals(ChangePassword.WebPartScope.Local.ToString()))
                    {
                        changePasswordWebPart.Scope = ChangePassword.WebPartScope.Local;
                    }

                    changePasswordWebPart.ApplyCurrentLanguage();
                }
                catch (Exception ex)
                {
                    _lblError.Text = ex.Message;
                }
            }
        }

        /// <summary>
        /// Applies CSS styles to the tool part.
        /// </summary>
        private void ApplyStyles()
        {
            // Runs from OnPreRender, so these styles are set again on every request, postbacks
            // included.
            _txtTitleText.Style.Add("border", "solid 1px #A1A1A1");
            _txtFQDN.Style.Add("border", "solid 1px #A1A1A1");
            _txtCustomError.Style.Add("border", "solid 1px #A1A1A1");
            _ddlErrorDisplayMode.Width = Unit.Percentage(100);
            _ddlLanguage.Width = Unit.Percentage(100);
            _ddlWebPartScope.Width = Unit.Percentage(100);
            _lblError.Style.Add("margin-left", "5px");
        }

        /// <summary>
        /// Renders the tool part.
        /// </summary>
        protected override void RenderToolPart(HtmlTextWriter output)
        {
            output.Write("<table>" +
                "<tr>" +
                    "<td>Title: </td>" +
                    "<td>");

            _txtTitleText.RenderControl(output);

            output.Write("</td></tr>" +
                "<tr>" +
                    "<td>Scope: </td>" +
                    "<td>");

            _ddlWebPartScope.RenderControl(output);

            output.Write("</td></tr><tr><td>FQDN:</td><td>");

            _txtFQDN.RenderControl(output);

            output.Write("</td></tr>" +
                "<tr>" +
                    "<td>Language: </td>" +
                    "<td>");

            _ddlLanguage.RenderControl(output);

            output.Write("</td></tr>" +
                "<tr>" +
                    "<td>Error Mode: </td>" +
                    "<td>");

            _ddlErrorDisplayMode.RenderControl(output);

            output.Write("</td></tr>" +
                "<tr>" +
                    "<td>Custom error: </td>" +
                    "<td>");

            _txtCustomError.RenderControl(output);
            
            output.Write("</td></tr>" +
                "</table>");

            // The label is written only when it holds a message, so normally no error markup
            // appears.
            if (!string.IsNullOrEmpty(_lblError.Text))
            {
                _lblError.RenderControl(output);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            ApplyStyles();
        }

        #endregion


    }
}
