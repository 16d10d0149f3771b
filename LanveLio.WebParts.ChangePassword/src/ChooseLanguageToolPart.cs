/*
 * Lets an administrator enter custom texts for the password form's labels and button. The boxes
 * are used only when the web part's Language is "Custom", which is chosen in
 * ChangePasswordToolPart's language list. OnPreRender reads that value on every request: for
 * Custom it enables the boxes and fills them with the stored texts, and otherwise it greys them
 * out. ApplyChanges checks each enabled box against the 20-character limit through ContentIsValid.
 * It copies the texts to the web part only if all boxes pass, then reapplies the language when it
 * is Custom.
 */
using System;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web;

namespace LanveLio.WebParts
{
    /// <summary>
    /// Tool part for entering custom form label text.
    /// </summary>
    class ChooseLanguageToolPart : ToolPart
    {
        #region fields
     
        TextBox _txtLoggedInAs;
        TextBox _txtOldPassword;
        TextBox _txtNewPassword;
        TextBox _txtNewPasswordConfirm;
        TextBox _txtChangePasswordButton;
        /// <summary>
        /// Collects the too-long messages from ContentIsValid and is rendered below the table only
        /// when it is not empty.
        /// </summary>
        Label _lblError;

        #endregion

        #region constructors

        public ChooseLanguageToolPart()
        {
            // The heading shown for this panel in the tool pane.
            Title = "Custom form labels";

            _txtLoggedInAs = new TextBox();
            _txtOldPassword = new TextBox();
            _txtNewPassword = new TextBox();
            _txtNewPasswordConfirm = new TextBox();
            _txtChangePasswordButton = new TextBox();
            _lblError = new Label();

            // Each tooltip tells the administrator which form label the box replaces.
            _txtLoggedInAs.ToolTip = "This text will be displayed in front of the 'Logged in as' text box.";
            _txtOldPassword.ToolTip = "This text will be displayed in front of the 'Old password' text box.";
            _txtNewPassword.ToolTip = "This text will be displayed in front of the 'New password' text box.";
            _txtNewPasswordConfirm.ToolTip = "This text will be displayed in front of the 'New password confirmation' text box.";
            _txtChangePasswordButton.ToolTip = "This text will be displayed as 'Change Password' button text.";         
        }

        #endregion

        #region methods

        /// <summary>
        /// Deactivates every container field on this tool part.
        /// </summary>
        private void DeactivateBoxes()
        {
            // Disabled boxes always pass ContentIsValid, so when the language is not Custom
            // nothing in them is checked.
            _txtLoggedInAs.Enabled = false;
            _txtOldPassword.Enabled = false;
            _txtNewPassword.Enabled = false;
            _txtNewPasswordConfirm.Enabled = false;
            _txtChangePasswordButton.Enabled = false;

            // A grey background marks the boxes as not in use.
            _txtLoggedInAs.Style.Add("background-color", "eaeaea");
            _txtOldPassword.Style.Add("background-color", "eaeaea");
            _txtNewPassword.Style.Add("background-color", "eaeaea");
            _txtNewPasswordConfirm.Style.Add("background-color", "eaeaea");
            _txtChangePasswordButton.Style.Add("background-color", "eaeaea");
        }

        /// <summary>
        /// Activates every container field on this tool part.
        /// </summary>
        private void ActivateBoxes()
        {
            _txtLoggedInAs.Enabled = true;
            _txtOldPassword.Enabled = true;
            _txtNewPassword.Enabled = true;
            _txtNewPasswordConfirm.Enabled = true;
            _txtChangePasswordButton.Enabled = true;

            // A white background marks the boxes as editable.
            _txtLoggedInAs.Style.Add("background-color", "FFFFFF");
            _txtOldPassword.Style.Add("background-color", "FFFFFF");
            _txtNewPassword.Style.Add("background-color", "FFFFFF");
            _txtNewPasswordConfirm.Style.Add("background-color", "FFFFFF");
            _txtChangePasswordButton.Style.Add("background-color", "FFFFFF");
        }

        #endregion

        #region event handlers

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The boxes must be in the control tree so their posted text is loaded before
            // ApplyChanges reads it.
            Controls.Add(_txtLoggedInAs);
            Controls.Add(_txtOldPassword);
            Controls.Add(_txtNewPassword);
            Controls.Add(_txtNewPasswordConfirm);
            Controls.Add(_txtChangePasswordButton);
            Controls.Add(_lblError);

        }

        /// <summary>
        /// Applies CSS styles to the tool part's components.
        /// </summary>
        protected void ApplyStyles()
        {
            _txtLoggedInAs.Style.Add("border", "solid 1px #A1A1A1");
            _txtOldPassword.Style.Add("border", "solid 1px #A1A1A1");
            _txtNewPassword.Style.Add("border", "solid 1px #A1A1A1");
            _txtNewPasswordConfirm.Style.Add("border", "solid 1px #A1A1A1");
            _txtChangePasswordButton.Style.Add("border", "solid 1px #A1A1A1");
            // Red text makes the validation message stand out below the table.
            _lblError.Style.Add("color", "#FF0000");
        }

        /// <summary>
        /// Applies the changes of the tool part properties.
        /// </summary>
        public override void ApplyChanges()
        {
            // Cleared first because ContentIsValid appends with +=, and messages from an earlier
            // attempt would otherwise pile up.
            _lblError.Text = string.Empty;

            // The && chain stops at the first failing box, so only one message is reported per
            // attempt. For example, with 25 characters in the old password box, the later boxes
            // are not checked.
            if (ContentIsValid(_txtLoggedInAs, "Logged in as") &&
                ContentIsValid(_txtOldPassword, "Old password") &&
                ContentIsValid(_txtNewPassword, "New password") &&
                ContentIsValid(_txtNewPasswordConfirm, "New password confirmation") &&
                ContentIsValid(_txtChangePasswordButton, "Change password button."))
            {
                try
                {
                    ChangePassword changePasswordWebPart = (ChangePassword)ParentToolPane.SelectedWebPart;

                    changePasswordWebPart.LblLoggedInAsText = _txtLoggedInAs.Text;
                    changePasswordWebPart.LblOldPasswordText = _txtOldPassword.Text;
                    changePasswordWebPart.LblNewPasswordText = _txtNewPassword.Text;
                    changePasswordWebPart.LblNewPasswordConfirmText = _txtNewPasswordConfirm.Text;
                    changePasswordWebPart.LblChangeButtonText = _txtChangePasswordButton.Text;

                    // If Language is null, Equals throws here, and the catch below writes the
                    // message.
                    if (changePasswordWebPart.Language.Equals("Custom"))
                    {
                        // The language is reapplied only in Custom mode; for any other language
                        // the texts are stored but not applied.
                        changePasswordWebPart.ApplyCurrentLanguage();
                    }

                }
                catch (Exception ex)
                {
                    // The exception message is written straight into the page response rather than
                    // into the error label.
                    Context.Response.Write(ex.Message);
                }
            }

        }

        /// <summary>
        /// Applies the styles and enables the boxes with the current labels if the language is 'Custom'.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ApplyStyles();

            ChangePassword changePasswordWebPart = (ChangePassword)ParentToolPane.SelectedWebPart;

            // The == operator treats a null Language as not Custom, so the boxes are disabled
            // instead of an exception being thrown.
            if (changePasswordWebPart.Language == "Custom")
            {
                ActivateBoxes();

                // This runs on every render, so the boxes always show the texts stored on the web
                // part. Text that failed validation is replaced by the stored value.
                _txtLoggedInAs.Text = changePasswordWebPart.LblLoggedInAsText;
                _txtNewPassword.Text = changePasswordWebPart.LblNewPasswordText;
                _txtNewPasswordConfirm.Text = changePasswordWebPart.LblNewPasswordConfirmText;
                _txtOldPassword.Text = changePasswordWebPart.LblOldPasswordText;
                _txtChangePasswordButton.Text = changePasswordWebPart.LblChangeButtonText;
            }
            else
            {
                // The boxes keep their current text but are greyed out and cannot be edited.
                DeactivateBoxes();
            }
        }

        /// <summary>
        /// Renders the tool part.
        /// </summary>
        protected override void RenderToolPart(HtmlTextWriter output)
        {
            output.Write("<table><tr><td colspan='2'>");
            // The limit of 20 stated here matches the length test in ContentIsValid.
            output.Write("Set custom values for each form label (max. <b>20</b> characters in each box).");
            output.Write("</td></tr><tr><td>");
            output.Write("Logged in as:");
            output.Write("</td><td>");

            _txtLoggedInAs.RenderControl(output);

            output.Write("</td></tr><tr><td>");
            output.Write("Old Password:");
            output.Write("</td><td>");

            _txtOldPassword.RenderControl(output);

            output.Write("</td></tr><tr><td>");
            output.Write("New Password:");
            output.Write("</td><td>");
          
            _txtNewPassword.RenderControl(output);

            output.Write("</td></tr><tr><td>");
            output.Write("New password confirmation:");
            output.Write("</td><td>");
           
            _txtNewPasswordConfirm.RenderControl(output);

            output.Write("</td></tr><tr><td>");
            output.Write("Button Text:");
            output.Write("</td><td>");
                      
            _txtChangePasswordButton.RenderControl(output);

            output.Write("</td></tr></table>");

            // No error markup is written unless ApplyChanges left a message.
            if (!string.IsNullOrEmpty(_lblError.Text))
            {
                _lblError.RenderControl(output);
            }
        }

        /// <summary>
        /// A disabled box always passes. An enabled box fails when its text is longer than 20
        /// characters and appends a message naming the box, so 20 characters pass and 21 fail.
        /// </summary>
        private bool ContentIsValid(TextBox contentBox, string boxName)
        {
            if (contentBox.Enabled)
            {
                if (contentBox.Text.Length > 20)
                {
                    _lblError.Text += "Content of box '" + boxName + "' is too long (max. 20 characters)." + Environment.NewLine;
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        #endregion
    }
}
