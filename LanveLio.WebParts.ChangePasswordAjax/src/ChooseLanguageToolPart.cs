/*
 * Lets an editor enter the five form label texts that the web part uses when its language is
 * Custom. The boxes are created in the constructor and added to the tree in CreateChildControls.
 * On each render, OnPreRender styles them. For Custom it also enables them and loads the web
 * part's current texts; for any other language it disables and greys them. ApplyChanges checks
 * each enabled box against a 20-character limit and stops at the first failure. It then writes all
 * five texts to the web part and reapplies the language when it is Custom.
 */
using System;

using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace LanveLio.WebParts
{
    class ChooseLanguageToolPart : ToolPart
    {
        TextBox _txtLoggedInAs = null;
        TextBox _txtOldPassword = null;
        TextBox _txtNewPassword = null;
        TextBox _txtNewPasswordConfirm = null;
        TextBox _txtChangePasswordButton = null;
        /// <summary>
        /// Collects ContentIsValid messages. It is cleared at the start of each ApplyChanges and
        /// rendered in red, only when non-empty.
        /// </summary>
        Label _lblError = null;



        public ChooseLanguageToolPart()
        {
            Title = "Custom form labels";
            _txtLoggedInAs = new TextBox();
            _txtOldPassword = new TextBox();
            _txtNewPassword = new TextBox();
            _txtNewPasswordConfirm = new TextBox();
            _txtChangePasswordButton = new TextBox();
            _lblError = new Label();

            _txtLoggedInAs.ToolTip = "This text will be displayed in front of the 'Logged in as' text box.";
            _txtOldPassword.ToolTip = "This text will be displayed in front of the 'Old password' text box.";
            _txtNewPassword.ToolTip = "This text will be displayed in front of the 'New password' text box.";
            _txtNewPasswordConfirm.ToolTip = "This text will be displayed in front of the 'New password confirmation' text box.";
            _txtChangePasswordButton.ToolTip = "This text will be displayed as 'Change Password' button text.";

        }

        /// <summary>
        /// A disabled, grey box is skipped by ContentIsValid, so these boxes are not length-checked
        /// while the language is not Custom.
        /// </summary>
        private void DeactivateBoxes()
        {
            _txtLoggedInAs.Enabled = false;
            _txtOldPassword.Enabled = false;
            _txtNewPassword.Enabled = false;
            _txtNewPasswordConfirm.Enabled = false;
            _txtChangePasswordButton.Enabled = false;

            _txtLoggedInAs.Style.Add("background-color", "eaeaea");
            _txtOldPassword.Style.Add("background-color", "eaeaea");
            _txtNewPassword.Style.Add("background-color", "eaeaea");
            _txtNewPasswordConfirm.Style.Add("background-color", "eaeaea");
            _txtChangePasswordButton.Style.Add("background-color", "eaeaea");

        }

        private void ActivateBoxes()
        {
            _txtLoggedInAs.Enabled = true;
            _txtOldPassword.Enabled = true;
            _txtNewPassword.Enabled = true;
            _txtNewPasswordConfirm.Enabled = true;
            _txtChangePasswordButton.Enabled = true;

            _txtLoggedInAs.Style.Add("background-color", "FFFFFF");
            _txtOldPassword.Style.Add("background-color", "FFFFFF");
            _txtNewPassword.Style.Add("background-color", "FFFFFF");
            _txtNewPasswordConfirm.Style.Add("background-color", "FFFFFF");
            _txtChangePasswordButton.Style.Add("background-color", "FFFFFF");

        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            Controls.Add(_txtLoggedInAs);
            Controls.Add(_txtOldPassword);
            Controls.Add(_txtNewPassword);
            Controls.Add(_txtNewPasswordConfirm);
            Controls.Add(_txtChangePasswordButton);
            Controls.Add(_lblError);

        }

        protected void ApplyStyles()
        {
            _txtLoggedInAs.Style.Add("border", "solid 1px #A1A1A1");
            _txtOldPassword.Style.Add("border", "solid 1px #A1A1A1");
            _txtNewPassword.Style.Add("border", "solid 1px #A1A1A1");
            _txtNewPasswordConfirm.Style.Add("border", "solid 1px #A1A1A1");
            _txtChangePasswordButton.Style.Add("border", "solid 1px #A1A1A1");
            _lblError.Style.Add("color", "#FF0000");
            

        }


        public override void ApplyChanges()
        {
            // Cleared first, so a message from an earlier Apply does not linger once the input is
            // corrected.
            _lblError.Text = String.Empty;

            // Checks run in form order, and the first box that is too long ends the method. At
            // most one message is shown, and nothing reaches the web part.
            if(!ContentIsValid(_txtLoggedInAs, "Logged in as"))
                return;

            if(!ContentIsValid(_txtOldPassword, "Old password"))
                return;

            if(!ContentIsValid(_txtNewPassword, "New password"))
                return;

            if(!ContentIsValid(_txtNewPasswordConfirm, "New password confirmation"))
                return;

            if (!ContentIsValid(_txtChangePasswordButton, "Change password button."))
                return;


            try
            {
                ChangePasswordAjax webPart = (ChangePasswordAjax)ParentToolPane.SelectedWebPart;
                // All five texts are written even when the boxes were disabled; only the length
                // checks depend on Enabled.
                webPart.LblLoggedInAsText = _txtLoggedInAs.Text;
                webPart.LblOldPasswordText = _txtOldPassword.Text;
                webPart.LblNewPasswordText = _txtNewPassword.Text;
                webPart.LblNewPasswordConfirmText = _txtNewPasswordConfirm.Text;
                webPart.LblChangeButtonText = _txtChangePasswordButton.Text;

                // Only under Custom is ApplyCurrentLanguage called here, so the new texts go
                // through it at once; under another language they are only stored.
                if(webPart.Language.Equals("Custom"))

                    webPart.ApplyCurrentLanguage();
            }

            catch (Exception ex)

            {

                // The exception message goes straight into the response output rather than into
                // _lblError.
                Context.Response.Write(ex.Message);

            }

        }

        /// <summary>
        /// Runs on every request, so the boxes are refilled from the web part and their enabled
        /// state follows its current Language, which the language list in ChangePasswordToolPart
        /// can change on postback.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ApplyStyles();
            ChangePasswordAjax webPart = (ChangePasswordAjax)ParentToolPane.SelectedWebPart;

            // Plain string equality: only the exact text Custom enables the boxes, and a null
            // Language falls to the else branch.
            if (webPart.Language == "Custom")
            {
                ActivateBoxes();
                _txtLoggedInAs.Text = webPart.LblLoggedInAsText;
                _txtNewPassword.Text = webPart.LblNewPasswordText;
                _txtNewPasswordConfirm.Text = webPart.LblNewPasswordConfirmText;
                _txtOldPassword.Text = webPart.LblOldPasswordText;
                _txtChangePasswordButton.Text = webPart.LblChangeButtonText;
            }
            else
                DeactivateBoxes();
        }

        /// <summary>
        /// The instruction line states the same 20-character limit that ContentIsValid enforces.
        /// </summary>
        protected override void RenderToolPart(HtmlTextWriter output)
        {
            output.Write("<table>");
            output.Write("<tr><td colspan='2'>");
            output.Write("Set custom values for each form label. (max. <b>20</b> characters in each box)");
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
            output.Write("</td></tr>");
            output.Write("</table>");

            if (!String.IsNullOrEmpty(_lblError.Text))
            {
                _lblError.RenderControl(output);
            }
        }

        /// <summary>
        /// Fails only for an enabled box longer than 20 characters. For example, 20 characters
        /// pass, while 21 fail and append a message naming boxName. A disabled box always passes,
        /// whatever its length.
        /// </summary>
        private bool ContentIsValid(TextBox contentBox, string boxName)
        {
            if (contentBox.Enabled && contentBox.Text.Length > 20)
            {
                _lblError.Text += "Content of box '" + boxName + "' is too long (max. 20 characters)." + Environment.NewLine;
                    return false;
            }
            return true;
        }
    }
}
