/*
 * Renders a password-change form inside an ASP.NET AJAX UpdatePanel and changes the current
 * Windows user's password, either through an LDAP search under a domain root built from the
 * configured FQDN or through the machine's WinNT provider. The constructor creates every control
 * up front and hooks PreRender to link a skin stylesheet. OnInit makes sure a ScriptManager
 * exists. CreateChildControls applies the texts, stores the account name in _username and lays out
 * the table, and OnPreRender styles the controls and hides the form until directory scope has an
 * FQDN. The button click checks the three boxes, calls ChangeThePassword and turns any exception
 * into a message, and the error label's text alone then decides whether the success or the error
 * panel shows.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web;
using System.DirectoryServices;
using System.Security.Principal;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Reflection;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;

namespace LanveLio.WebParts
{
    public class ChangePasswordAjax : Microsoft.SharePoint.WebPartPages.WebPart
    {
        /// <summary>
        /// Selects where the password is changed: ActiveDirectory searches under the domain root
        /// derived from Fqdn, Local goes through the WinNT provider on the web server's own machine
        /// name.
        /// </summary>
        public enum WebPartScope
        {
            ActiveDirectory,
            Local
        };

        #region private variables
        private const string ChangePasswordCssFileName = "ChangePasswordStyles.css";
        private const string ChangePasswordIncludeCssKey = "ChangePasswordStylesStandardIncludeCSS";
        /// <summary>
        /// Placeholders are {0} the MIME type, {1} the skin folder URL ending in a slash and {2}
        /// the file name; {1} and {2} are joined with nothing between them, so the folder must end
        /// in a slash.
        /// </summary>
        private const string IncludeCssFormat = "<link href=\"{1}{2}\" type=\"{0}\" rel=\"stylesheet\" ></link>";

        private UpdatePanel _updatePanel;
        private Panel _pnlChangePasswordContainer;
        private Table _formTable;
        private string _titleText;
        /// <summary>
        /// Dotted domain name that GetDomainRoot turns into a dc= path; when it is empty in
        /// directory scope, OnPreRender hides the form.
        /// </summary>
        private string _fqdn;
        private string _skin;
        /// <summary>
        /// Account name without its domain prefix, filled by GetUserData and used both in the
        /// samAccountName filter and as the bind user name.
        /// </summary>
        private string _username;

        private string _language;
        /// <summary>
        /// Stays null when Language is Custom; ResourceManager.GetString then falls back to the
        /// thread's current UI culture for the error texts.
        /// </summary>
        private CultureInfo _culture;
        private ResourceManager _resourceLanguage;

        /// <summary>
        /// These custom label texts are used only when Language is Custom; an empty value falls
        /// back to a fixed English text in ApplyCurrentLanguage.
        /// </summary>
        private string _lblLoggedInAsText;
        private string _lblOldPasswordText;
        private string _lblNewPasswordText;
        private string _lblNewPasswordConfirmText;
        private string _lblChangeButtonText;

        private string _errorMode;
        private string _customErrorMessage;

        private WebPartScope webPartScope;      
        #endregion

        #region private controls 
        private Label _lblTitleText;
        private Label _lblError;
        private Label _lblSuccess;
        private Label _lblAccount;
        private Label _lblAccountName;
        private Label _lblOldPassword;
        private Label _lblNewPassword;
        private Label _lblNewPasswordConfirm;
        private TextBox _txtOldPassword;
        private TextBox _txtNewPassword;
        private TextBox _txtNewPasswordConfirm;
        private Panel _pnlError;
        private Panel _pnlSuccess;
        private Button _btnChangePassword;

        #endregion 

        #region props
        /// <summary>
        /// Browsable(false) keeps these properties out of the generic property grid.
        /// </summary>
        [Browsable(false)]
        public string LblLoggedInAsText
        {
            get { return _lblLoggedInAsText; }
            set { this._lblLoggedInAsText = value; }
        }
        [Browsable(false)]
        public string LblOldPasswordText
        {
            get { return _lblOldPasswordText; }
            set { this._lblOldPasswordText = value; }
        }
        [Browsable(false)]
        public string LblNewPasswordText
        {
            get { return _lblNewPasswordText; }
            set { this._lblNewPasswordText = value; }
        }
        [Browsable(false)]
        public string LblNewPasswordConfirmText
        {
            get { return _lblNewPasswordConfirmText; }
            set { this._lblNewPasswordConfirmText = value; }
        }
        [Browsable(false)]
        public string LblChangeButtonText
        {
            get { return _lblChangeButtonText; }
            set { this._lblChangeButtonText = value; }
        }

        /// <summary>
        /// A second name for the same field as LblLoggedInAsText, so setting either one changes
        /// both.
        /// </summary>
        [Browsable(false)]
        public string LoggedInAsText
        {
            get { return _lblLoggedInAsText; }
            set { this._lblLoggedInAsText = value; }
        }

        /// <summary>
        /// Read by the click handler: Custom shows CustomErrorMessage for every failure when that
        /// text is non-empty, and Detailed appends the inner exception's message. Shared storage
        /// keeps one value for all users of the page.
        /// </summary>
        [Browsable(false),
        FriendlyName("Error Mode"),
       WebPartStorage(Storage.Shared),
       DefaultValue("Standard")]
        public string ErrorMode
        {
            get { return _errorMode; }
            set { this._errorMode = value; }
        }

        /// <summary>
        /// The enum's zero value is ActiveDirectory, which matches the declared default. Scope
        /// decides both whether OnPreRender requires an FQDN and which branch ChangeThePassword
        /// takes.
        /// </summary>
        [DefaultValue("ActiveDirectory"),
        Browsable(false),
        WebPartStorage(Storage.Shared),
        FriendlyName("Web Part scope")]
        public WebPartScope Scope
        {
            get
            {
                return webPartScope;
            }

            set
            {
                webPartScope = value;
            }
        }
        [WebPartStorage(Storage.Shared),
       FriendlyName("Custom Error"), Browsable(false)]
        public string CustomErrorMessage
        {
            get { return _customErrorMessage; }
            set { this._customErrorMessage = value; }
        }

         
        /// <summary>
        /// Copied into the title label in OnPreRender; that label sits outside the UpdatePanel.
        /// </summary>
        [Browsable(false),
       WebPartStorage(Storage.Shared),
       FriendlyName("Title text"),
       DefaultValue("LanveLio Change Password")]
        public string TitleText
        {
            get { return _titleText; }
            set { this._titleText = value; }
        }

        /// <summary>
        /// Must have at least two dot-separated labels, or GetDomainRoot fails with the
        /// txtErrorFqdnError text.
        /// </summary>
        [Browsable(false),
        WebPartStorage(Storage.Shared),
          FriendlyName("Full Qualified Domain Name"),
          DefaultValue("lanvelio.de")]
        public string Fqdn
        {
            get { return _fqdn; }
            set { this._fqdn = value; }
        }
        /// <summary>
        /// Matched exactly against Auto, German, French and Custom in ApplyCurrentLanguage; any
        /// other value uses the English resources.
        /// </summary>
        [Browsable(false),
       FriendlyName("Language"),
       DefaultValue("Auto")]
        public string Language
        {
            get { return _language; }
            set { this._language = value; }
        }

        /// <summary>
        /// Names the folder under /_layouts/LanveLioChangePassword/ from which the stylesheet is
        /// linked.
        /// </summary>
        [Browsable(false),
       FriendlyName("Skin"),
       DefaultValue("Standard")]
        public string Skin
        {
            get { return _skin; }
            set { this._skin = value; }
        }
        #endregion

        #region AJAX handling
        /// <summary>
        /// An UpdatePanel needs a ScriptManager on the page, so one is created only when the page
        /// has none. It is inserted first in the form so that it comes before this part's controls;
        /// a page without a form gets nothing added.
        /// </summary>
        private void EnsureScriptManager()
        {

            ScriptManager scriptManager = ScriptManager.GetCurrent(this.Page);
            if (scriptManager == null)
            {
                scriptManager = new ScriptManager();
                scriptManager.AsyncPostBackTimeout = 0;
                scriptManager.EnablePartialRendering = true;
                if (this.Page.Form != null)
                {
                    this.Page.Form.Controls.AddAt(0, scriptManager);
                }
            }

        }

        private void EnsureUpdatePanelFixups()
        {

            // This script saves the form's action and explicitly sets

            // the SuppressFormOnSubmitWrapper to true

            this.Page.ClientScript.RegisterStartupScript(typeof(ChangePasswordAjax),

                            this.ID, "_spOriginalFormAction = document.forms[0].action; _spSuppressFormOnSubmitWrapper=true;", true);


            if (this.Page.Form != null)
            {

                String onsubmitAttribute = this.Page.Form.Attributes["onsubmit"];

                // Only the exact wrapper call that returns its result is rewritten; afterwards the
                // wrapper still runs on submit, but its return value can no longer cancel the
                // submit.
                if (!String.IsNullOrEmpty(onsubmitAttribute) &&

                    (onsubmitAttribute == "return _spFormOnSubmitWrapper();"))
                {

                    this.Page.Form.Attributes["onsubmit"] = "_spFormOnSubmitWrapper();";
                }

            }

        }

        #endregion
        #region Initialize

        /// <summary>
        /// Runs early in the page life cycle, so the ScriptManager and the form fixups are in place
        /// before CreateChildControls adds the UpdatePanel.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {

            EnsureScriptManager();

            EnsureUpdatePanelFixups();

            base.OnInit(e);

        }
        /// <summary>
        /// Builds every control eagerly, so that ApplyCurrentLanguage and the click handler can set
        /// texts and visibility no matter when CreateChildControls places the controls in the tree.
        /// </summary>
        public ChangePasswordAjax()
        {
            this.ChromeType = PartChromeType.None;
            this.ExportMode = WebPartExportMode.All;
            this.Title = "LanveLio Change Password (AJAX)";
            this._updatePanel = new UpdatePanel();
            // Only subscribes the PreRender handler that links the skin stylesheet.
            ChangePassword_ClientScript();
            // Texts are read from the executing assembly under this base name; keys such as
            // txtLoggedOnAs are looked up for whichever culture is passed.
            _resourceLanguage = new ResourceManager("LanveLio.WebParts.LanguageResources.TextResources", Assembly.GetExecutingAssembly());
            _username = string.Empty;
            _formTable = new Table();
            _lblTitleText = new Label();
            _lblAccount = new Label();
            _lblAccountName = new Label();
            _lblError = new Label();
            _lblNewPasswordConfirm = new Label();
            _lblNewPassword = new Label();
            _lblOldPassword = new Label();
            _lblSuccess = new Label();
            _txtNewPassword = new TextBox();
            _txtNewPasswordConfirm = new TextBox();
            _txtOldPassword = new TextBox();
            _pnlError = new Panel();
            _pnlSuccess = new Panel();
            _btnChangePassword = new Button();
            _fqdn = string.Empty;
            _lblLoggedInAsText = string.Empty;
            _lblOldPasswordText = _lblNewPasswordText = _lblNewPasswordConfirmText = _lblChangeButtonText = string.Empty;
            _language = string.Empty;
            _errorMode = string.Empty;
            _customErrorMessage = string.Empty;

            this._pnlSuccess.Visible = false;
            this._pnlError.Visible = false;

            // The fixed ID lets the container panel name this button as DefaultButton, so pressing
            // Enter in a text box submits through it.
            this._btnChangePassword.ID = "lanvelioChangePasswordButton";
        }
        private string GetUserData()
        {
            try
            {
                string windowsUserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                int indexSubstr = windowsUserName.IndexOf(@"\") + 1;
                if (indexSubstr != -1)
                {
                    _username = windowsUserName.Substring(indexSubstr, windowsUserName.Length - indexSubstr);
                }
                return windowsUserName;
            }
            catch (Exception ex)
            {
                this._lblError.Text = ex.Message;
                this._pnlError.Visible = true;
                return string.Empty;
            }
        }
        #endregion
        #region ClientScripts

        public void ChangePassword_ClientScript()
        {
            this.PreRender += new EventHandler(ChangePassword_PreRender);
        }

        private void ChangePassword_PreRender(object sender, EventArgs e)
        {
            Type cstype = this.GetType();

            Uri currentUri = new Uri(SPControl.GetContextWeb(this.Context).Url);
            string cssFilePath = currentUri.Scheme + @"://" + currentUri.Authority +
                @"/_layouts/LanveLioChangePassword/" + this.Skin + @"/";


            ClientScriptManager cs = Page.ClientScript;
            if (!cs.IsClientScriptBlockRegistered(ChangePasswordIncludeCssKey))
            {
                string cssLink = string.Format(IncludeCssFormat, "text/css", cssFilePath, ChangePasswordCssFileName);
                cs.RegisterClientScriptBlock(cstype, ChangePasswordIncludeCssKey, cssLink);
            }
        }
        #endregion  
        #region CultureInfo

        /// <summary>
        /// Set current culture information
        /// </summary>
        public void ApplyCurrentLanguage()
        {
            // Auto takes the thread's current culture, German and French map to the neutral
            // cultures de and fr, and any other name maps to en. Custom sets no culture and writes
            // the label texts directly.
            if (_language.Equals("Auto"))
            {
                _culture = Thread.CurrentThread.CurrentCulture;
            }
            else
            {
                if (_language.Equals("German"))
                {
                    _culture = new CultureInfo("de");
                }
                else
                {
                    if (_language.Equals("French"))
                    {
                        _culture = new CultureInfo("fr");
                    }
                    else
                    {
                        if (_language.Equals("Custom"))
                        {
                            // Each custom text replaces its label only when it is non-empty;
                            // otherwise a fixed English default is used.
                            if (!LblLoggedInAsText.Equals(""))
                            {
                                _lblAccount.Text = LblLoggedInAsText;
                            }
                            else
                            {
                                _lblAccount.Text = "You are logged in as:";
                            }
                            if (!LblNewPasswordText.Equals(""))
                            {
                                _lblNewPassword.Text = LblNewPasswordText;
                            }
                            else
                            {
                                _lblNewPassword.Text = "New Password:";
                            }
                            if (!LblNewPasswordConfirmText.Equals(""))
                            {
                                _lblNewPasswordConfirm.Text = LblNewPasswordConfirmText;
                            }
                            else
                            {
                                _lblNewPasswordConfirm.Text = "Confirm new Password:";
                            }
                            if (!LblOldPasswordText.Equals(""))
                            {
                                _lblOldPassword.Text = LblOldPasswordText;
                            }
                            else
                            {
                                _lblOldPassword.Text = "Old Password:";
                            }
                            if (!LblChangeButtonText.Equals(""))
                            {
                                _btnChangePassword.Text = LblChangeButtonText;
                            }
                            else
                            {
                                _btnChangePassword.Text = "Change Password";
                            }
                            // The success text has no custom label; with no culture set it comes
                            // from the resources of the thread's UI culture, like the error texts.
                            _lblSuccess.Text = _resourceLanguage.GetString("txtChangePasswordSuccess", _culture);
                        }
                        else
                        {
                            _culture = new CultureInfo("en");
                        }

                    }
                }
            }

            // In every mode except Custom, all visible texts, including the success message, come
            // from the resources for _culture, so this step must come after the culture is chosen
            // above.
            if (_language != "Custom")
            {
                _lblAccount.Text = _resourceLanguage.GetString("txtLoggedOnAs", _culture);
                _lblNewPassword.Text = _resourceLanguage.GetString("txtNewPasswordLabel", _culture);
                _lblNewPasswordConfirm.Text = _resourceLanguage.GetString("txtConfirmNewPasswordLabel", _culture);
                _lblOldPassword.Text = _resourceLanguage.GetString("txtOldPasswordLabel", _culture);
                _lblSuccess.Text = _resourceLanguage.GetString("txtChangePasswordSuccess", _culture);
                _btnChangePassword.Text = _resourceLanguage.GetString("txtChangePasswordButtonText", _culture);
            }
        }
        #endregion
        #region Design

        /// <summary>
        /// Called from OnPreRender, after CreateChildControls has created the container panel
        /// styled here. Password mode keeps the three boxes from rendering their values back into
        /// the page after a postback.
        /// </summary>
        private void ApplyStyles()
        {
            this._formTable.CssClass = InternalDesigns.cssManageADPasswordTable;
            this._formTable.CellPadding = 3;
            this._formTable.CellSpacing = 0;


            this._pnlChangePasswordContainer.CssClass = InternalDesigns.cssManageADPasswordContainer;
            this._lblTitleText.CssClass = InternalDesigns.cssManageADPasswordTitle;
            this._pnlError.CssClass = InternalDesigns.cssManageADPasswordErrorPanel;
            this._pnlSuccess.CssClass = InternalDesigns.cssManageADPasswordSuccessPanel;
            this._lblAccount.CssClass = InternalDesigns.cssManageADPasswordAccount;
            this._lblAccountName.CssClass = InternalDesigns.cssManageADPasswordAccountName;
            this._lblError.CssClass = InternalDesigns.cssManageADPasswordError;
            this._lblSuccess.CssClass = InternalDesigns.cssManageADPasswordSuccess;
            this._btnChangePassword.CssClass = InternalDesigns.cssManageADPasswordSubmitButton;
            this._txtNewPassword.CssClass = InternalDesigns.cssManageADPasswordNewPassword;
            this._txtNewPassword.TextMode = TextBoxMode.Password;
            this._txtNewPasswordConfirm.CssClass = InternalDesigns.cssManageADPasswordNewPasswordConfirm;
            this._txtNewPasswordConfirm.TextMode = TextBoxMode.Password;
            this._txtOldPassword.CssClass = InternalDesigns.cssManageADPasswordOldPassword;
            this._txtOldPassword.TextMode = TextBoxMode.Password;
        }
        #endregion
        #region Toolpart
        /// <summary>
        /// Returns six tool parts in a fixed order: the part's own editors first, then the standard
        /// web part and custom property tool parts. If construction throws, the remaining slots
        /// stay null and the exception text goes to the error label.
        /// </summary>
        public override ToolPart[] GetToolParts()
        {

            ToolPart[] toolparts = new ToolPart[6];

            try
            {
                toolparts[0] = new ChangePasswordToolPart();
                toolparts[1] = new ChooseLanguageToolPart();
                toolparts[2] = new SkinSelectorToolpart();
                toolparts[3] = new CopyRightToolPart();
                toolparts[4] = new WebPartToolPart();
                toolparts[5] = new CustomPropertyToolPart();
            }
            catch (Exception ex)
            {
                this._lblError.Text = "Error connecting to toolpart: " + ex.Message;
                this._pnlError.Visible = false;
            }
            return toolparts;
        }
        #endregion
        #region Create Controls
        /// <summary>
        /// On a postback, locating the button for its event creates the child controls first, so
        /// the click handler finds the texts, _username and the form already in place.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _pnlChangePasswordContainer = new Panel();
            _pnlChangePasswordContainer.DefaultButton = "lanvelioChangePasswordButton";
            this.Controls.Add(_lblTitleText);
            // The title stays outside the UpdatePanel, so a partial postback redraws only the form
            // container.
            this.Controls.Add(_updatePanel);
            _updatePanel.ContentTemplateContainer.Controls.Add(_pnlChangePasswordContainer);
            this._pnlSuccess.Controls.Add(this._lblSuccess);
            this._pnlError.Controls.Add(this._lblError);
            this._btnChangePassword.Click += new EventHandler(btnChangePassword_Click);

            // Texts are applied before the form is built, and GetUserData has to run before any
            // click handling because ChangeThePassword and GetDomainRoot read _username.
            ApplyCurrentLanguage();

            _lblAccountName.Text = GetUserData();

            BuildForm();
        }
        private void BuildForm()
        {
            //User Account Row
            TableRow userAccountRow = new TableRow();
            userAccountRow.CssClass = InternalDesigns.cssManageADPasswordTableRow;

            TableCell labelUserCell = new TableCell();
            labelUserCell.CssClass = InternalDesigns.cssManageADPasswordLabelCell;
            Panel accountLabelPanel = new Panel();
            accountLabelPanel.Controls.Add(this._lblAccount);
            labelUserCell.Controls.Add(accountLabelPanel);
            userAccountRow.Cells.Add(labelUserCell);

            TableCell accountNameCell = new TableCell();
            accountNameCell.CssClass = InternalDesigns.cssManageADPasswordControlCell;
            Panel accountNamePanel = new Panel();
            accountNamePanel.Controls.Add(this._lblAccountName);
            accountNameCell.Controls.Add(accountNamePanel);
            userAccountRow.Cells.Add(accountNameCell);

            _formTable.Rows.Add(userAccountRow);

            //Old Password Row
            _formTable.Rows.Add(CreateTextBoxTableRow(this._lblOldPassword,this._txtOldPassword));

            //New Password Row
            _formTable.Rows.Add(CreateTextBoxTableRow(this._lblNewPassword, this._txtNewPassword));

            //Confirm New Password Row
            _formTable.Rows.Add(CreateTextBoxTableRow(this._lblNewPasswordConfirm, this._txtNewPasswordConfirm));

            //SubmitRow
            TableRow submitRow = new TableRow();
            submitRow.CssClass = InternalDesigns.cssManageADPasswordTableRow;
            TableCell tdSubmit = new TableCell();
            tdSubmit.Text = "&nbsp";
            submitRow.Cells.Add(tdSubmit);
            tdSubmit = new TableCell();
            tdSubmit.Controls.Add(_btnChangePassword);
            submitRow.Cells.Add(tdSubmit);
            _formTable.Rows.Add(submitRow);

            //Status msg row
            TableRow statusMsgRow = new TableRow();
            statusMsgRow.CssClass = InternalDesigns.cssManageADPasswordTableRowStatus;
            TableCell tdStatusMsg = new TableCell();
            tdStatusMsg.ColumnSpan = 2;
            // Both panels share one cell; the visibility set in the click handler means only one
            // of them renders at a time.
            tdStatusMsg.Controls.Add(this._pnlSuccess);
            tdStatusMsg.Controls.Add(this._pnlError);
            statusMsgRow.Cells.Add(tdStatusMsg);
            _formTable.Rows.Add(statusMsgRow);

            //Copy Right Row
            TableRow copyRightRow = new TableRow();
            copyRightRow.CssClass = InternalDesigns.cssManageADPasswordTableRow;
            TableCell copyRightCell = new TableCell();
            copyRightCell.ColumnSpan = 2;
            copyRightCell.Controls.Add(this.CreateCopyRightPanel());
            copyRightRow.Cells.Add(copyRightCell);
            _formTable.Rows.Add(copyRightRow);

            _pnlChangePasswordContainer.Controls.Add(_formTable);
        }
        private TableRow CreateTextBoxTableRow(Label lblControl, TextBox txtControl)///< creates a row with label and textbox
        {
            // Each control is wrapped in its own Panel inside its cell, the same layout as the
            // account row.
            TableRow baseRow = new TableRow();
            baseRow.CssClass = InternalDesigns.cssManageADPasswordTableRow;
            TableCell labelCell = new TableCell();
            labelCell.CssClass = InternalDesigns.cssManageADPasswordLabelCell;
            Panel labelPanel = new Panel();
            labelPanel.Controls.Add(lblControl);
            labelCell.Controls.Add(labelPanel);
            baseRow.Cells.Add(labelCell);

            TableCell textboxCell = new TableCell();
            textboxCell.CssClass = InternalDesigns.cssManageADPasswordControlCell;
            Panel textboxPanel = new Panel();
            textboxPanel.Controls.Add(txtControl);
            textboxCell.Controls.Add(textboxPanel);
            baseRow.Cells.Add(textboxCell);

            return baseRow;
        }
        private Panel CreateCopyRightPanel()
        {
            Panel copyRightPanel = new Panel();
            copyRightPanel.Style.Add("color", "#A1A1A1");
            copyRightPanel.Style.Add("font-size", "7pt");
            copyRightPanel.Style.Add("text-align", "center");
            Label copyRightLabel = new Label();
            copyRightLabel.Text = InternalDesigns.txtCopyRightText;
            copyRightPanel.Controls.Add(copyRightLabel);
            return copyRightPanel;
        }

        /// <summary>
        /// ViewOnly Controls wont load if there are no particular permissions
        /// </summary>
        protected void AddInitializeControl()
        {
            // DoesUserHavePermissions is true only when the user holds every one of the combined
            // flags. So only users with broad edit rights see the configuration hint, and everyone
            // else gets nothing in place of the hidden form.
            bool hasPermissionsToEditWebParts =
                Microsoft.SharePoint.SPContext.Current.Web.DoesUserHavePermissions(
                    SPBasePermissions.ViewListItems | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems |
                    SPBasePermissions.DeleteListItems | SPBasePermissions.CancelCheckout | SPBasePermissions.ManagePersonalViews |
                    SPBasePermissions.ManageLists | SPBasePermissions.Open | SPBasePermissions.ViewPages |
                    SPBasePermissions.AddAndCustomizePages | SPBasePermissions.ApplyThemeAndBorder | SPBasePermissions.ApplyStyleSheets |
                    SPBasePermissions.CreateSSCSite | SPBasePermissions.CreateGroups | SPBasePermissions.BrowseDirectories |
                    SPBasePermissions.BrowseUserInfo | SPBasePermissions.AddDelPrivateWebParts | SPBasePermissions.UpdatePersonalWebParts);
            if (!hasPermissionsToEditWebParts)
            {
                return;
            }

            // Gets the script that opens the tool pane for this part; that script, with
            // ExtensibleView replaced by Edit, is embedded as a javascript: link.
            string originalExtensibleViewToolPaneShowScript = ToolPane.GetShowExtensibleToolPaneEvent("'" + this.UniqueID + "'");

            this.Controls.Add(new LiteralControl(
                string.Format("<br />Please open the <a href=\"javascript:{0}\">" +
                "tool pane</a> to configure the web part.<br />",
                               originalExtensibleViewToolPaneShowScript.Replace("ExtensibleView", "Edit"))));
        }
        #endregion
        #region Pre_Render
        /// <summary>
        /// base.OnPreRender raises the PreRender event, so the stylesheet link from
        /// ChangePassword_PreRender is registered first. In directory scope with no FQDN the form
        /// is hidden and a tool pane hint may be added; Local scope never needs an FQDN.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            this._lblTitleText.Text = TitleText;
            ApplyStyles();
            if (this.Scope == WebPartScope.ActiveDirectory && string.IsNullOrEmpty(_fqdn))
            {
                this._pnlChangePasswordContainer.Visible = false;
                AddInitializeControl();
            }
            else
            {
                this._pnlChangePasswordContainer.Visible = true;
            }
        }
        #endregion
        #region Button ChangePassword

        /// <summary>
        /// The result is decided at the end from the error label alone: an empty text shows the
        /// success panel and anything else shows the error panel. Validation failures set the text
        /// without throwing, and a ChangeThePassword call that returns normally clears it.
        /// </summary>
        void btnChangePassword_Click(object sender, EventArgs e)
        {
            try
            {
                if (AreCheckBoxesFilled())
                {
                    if (DoPasswordsMatch())
                    {
                        ChangeThePassword();
                        _lblError.Text = string.Empty;
                    }
                    else
                    {
                        this._lblError.Text = _resourceLanguage.GetString("txtErrorPasswordsNotEqual", _culture);
                    }
                }
                else
                {
                    this._lblError.Text = _resourceLanguage.GetString("txtErrorFillForm", _culture);
                }
            }
            catch (Exception ex)
            {
                // A non-empty custom message replaces every exception text and skips the detail
                // below; the final check still shows it in the error panel.
                if (ErrorMode.Equals("Custom") && !string.IsNullOrEmpty(CustomErrorMessage))
                {
                    this._lblError.Text = CustomErrorMessage;
                }
                else
                {
                    // The policy message is built only in directory scope, when the inner
                    // exception or the one inside it carries the marker text that
                    // PasswordConstraintsAreMet looks for. Minimum length and history length are
                    // passed as the first and second format arguments, and GetDomainRoot binds
                    // again with the same old password.
                    if ((ex.InnerException != null) && (!PasswordConstraintsAreMet(ex)) && this.Scope == WebPartScope.ActiveDirectory)
                    {
                        DirectoryEntry entry = this.GetDomainRoot();
                        DomainPolicy dp = new DomainPolicy(entry);
                        this._lblError.Text = string.Format(_resourceLanguage.GetString("txtErrorPasswordConstraints", _culture), dp.MinPasswordLength, dp.PasswordHistoryLength);

                        // The age sentence is added only for at least one whole day; a minimum age
                        // of 12 hours gives Days equal to 0 and adds nothing.
                        if (dp.MinPasswordAge.Days > 0)
                        {
                            this._lblError.Text += " " + string.Format(_resourceLanguage.GetString("txtMinimumPasswordAge", _culture), dp.MinPasswordAge.Days);
                        }
                    }
                    else
                    {
                        this._lblError.Text = ex.Message;
                    }
                    this._pnlError.Visible = true;
                    this._pnlSuccess.Visible = false;

                    // Detailed mode appends the trimmed inner message in brackets after two line
                    // breaks; the Label renders the br tags as markup.
                    if (ex.InnerException != null && ErrorMode.Equals("Detailed"))
                    {
                        this._lblError.Text += "<br /><br />[" + ex.InnerException.Message.Trim() + "]";
                    }
                }
            }
            if (string.IsNullOrEmpty(this._lblError.Text))
            {
                this._pnlSuccess.Visible = true;
                this._pnlError.Visible = false;
            }
            else
            {
                this._pnlSuccess.Visible = false;
                this._pnlError.Visible = true;
            }
        }

        /// <summary>
        /// Check if the exception is caused by the constraints regarding the new password
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        bool PasswordConstraintsAreMet(Exception ex)
        {
            // Needs ex.InnerException to be non-null, which the click handler checks first.
            // Returns false when the marker text appears in the inner exception's message or one
            // level deeper, and true otherwise.
            if (ex.InnerException.Message.Contains("800708C5"))
            {
                return false;
            }
            if ((ex.InnerException.InnerException != null && ex.InnerException.InnerException.Message.Contains("800708C5")))
            {
                return false;
            }
            return true;
        }

        bool AreCheckBoxesFilled()
        {
            // Checks the three password text boxes; any empty box fails the check, and whitespace
            // counts as filled.
            if (this._txtNewPassword.Text.Length == 0 || this._txtNewPasswordConfirm.Text.Length == 0 || this._txtOldPassword.Text.Length == 0)
            {
                return false;
            }
            return true;
        }
        bool DoPasswordsMatch()
        {
            // string.Equals compares ordinally and case-sensitively, so Secret1 and secret1 do not
            // match.
            if (_txtNewPassword.Text.Equals(_txtNewPasswordConfirm.Text))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private DirectoryEntry GetDomainRoot()
        {
            try
            {

                string distinguishedName = string.Empty;
                string[] dcArray = this.Fqdn.Split('.');
                if (dcArray.Length < 2)
                {
                    throw new Exception(_resourceLanguage.GetString("txtErrorFqdnError", _culture));
                }
                for (int i = 0; i < dcArray.Length; i++)
                {
                    distinguishedName += "dc=" + dcArray[i];
                    if (i != dcArray.Length - 1)
                    {
                        distinguishedName += ",";
                    }
                }
                return new DirectoryEntry("LDAP://" + distinguishedName, _username, _txtOldPassword.Text);
            }
            catch (Exception ex)
            {
                this._lblError.Text = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Replaces backslash, asterisk, parentheses and NUL with a backslash and two hex digits,
        /// so the user name is matched literally inside the filter; a(b*) becomes a\28b\2a\29.
        /// Backslash must be escaped too, or escape sequences already in the name would be read as
        /// filter escapes.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char character in value)
            {
                switch (character)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(character); break;
                }
            }
            return escaped.ToString();
        }

        private void ChangeThePassword()
        {

            // Throws on every failure with a message meant for display; returning normally means
            // the change went through.
            if (this.Scope == WebPartScope.ActiveDirectory)
            {
                DirectoryEntry entry = GetDomainRoot();
                SearchResult searchResult;
                // With no root the searcher would search the server's own domain instead;
                // GetDomainRoot has put the reason in the error label.
                if (entry == null)
                {
                    throw new Exception(this._lblError.Text);
                }

                // The search is the first thing that contacts the directory with the user's
                // credentials, so bind failures surface here. Exceptions thrown inside the
                // COMException block are not caught by the following catch, so the two mapped
                // codes keep their own messages instead of getting the generic authentication
                // text.
                try
                {
                    DirectorySearcher directorySearcher = new DirectorySearcher(entry);
                    directorySearcher.Filter = "(samAccountName=" + EscapeLdapFilterValue(_username) + ")";
                    searchResult = directorySearcher.FindOne();
                }
                catch (System.Runtime.InteropServices.COMException comEx)
                {
                    // Two specific COM codes get their own texts and keep the original as inner
                    // exception; other COM errors propagate unchanged.
                    if (comEx.ErrorCode == -2147016662)
                    {
                        throw new Exception(_resourceLanguage.GetString("txtAuthMethUnknown", _culture), comEx);
                    }
                    else if (comEx.ErrorCode == -2147023570)
                    {
                        throw new Exception(_resourceLanguage.GetString("txtUnknownUserNameOrBadPassword", _culture), comEx);
                    }
                    else
                    {
                        throw comEx;
                    }

                }
                catch (Exception ex)
                {
                    throw new Exception(_resourceLanguage.GetString("txtErrorAuthenticationFailed", _culture), ex);
                }

                // FindOne returns null when no account matches; the exception thrown then has no
                // inner exception, so the click handler shows its text directly.
                if (searchResult != null)
                {
                    DirectoryEntry userEntry = searchResult.GetDirectoryEntry();
                    // Invoke reports a failed call as a TargetInvocationException wrapping the COM
                    // error, which is why the click handler inspects inner exceptions; this call
                    // is outside the try, so its exception reaches the handler as thrown.
                    userEntry.Invoke("ChangePassword", new object[] { this._txtOldPassword.Text, this._txtNewPassword.Text });
                    userEntry.CommitChanges();

                }
                else
                {
                    throw new Exception(_resourceLanguage.GetString("txtErrorUserNotFound", _culture));
                }
            }
            else if (this.Scope == WebPartScope.Local)
            {
                string username = Environment.MachineName + @"\" + this._username;
                string path = string.Format("WinNT://{0}/{1}, user", Environment.MachineName, this._username);

                DirectoryEntry dirEntry = new DirectoryEntry(path, username, this._txtOldPassword.Text, AuthenticationTypes.Secure);
                try
                {
                    dirEntry.Invoke("ChangePassword", new object[] { this._txtOldPassword.Text, this._txtNewPassword.Text });
                }
                catch (System.Runtime.InteropServices.COMException comEx)
                {
                    if (comEx.ErrorCode == -2147022675)//User not Found does not exist
                    {
                        throw new Exception(_resourceLanguage.GetString("txtErrorUserNotFound", _culture), comEx);
                    }
                    else
                    {
                        throw new Exception(_resourceLanguage.GetString("txtErrorAuthenticationFailed", _culture), comEx);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(_resourceLanguage.GetString("txtErrorAuthenticationFailed", _culture), ex);
                }
            }
        }


        #endregion
    }
}
