/*
 * Renders a SharePoint page form that lets the signed-in Windows user change their own password,
 * either in a directory domain reached through the configured domain name or in the local
 * machine's account store. The constructor creates every control and hooks a pre-render handler
 * that links the skin's style sheet. CreateChildControls then sets the language texts, reads the
 * current user and builds the table. On postback the button handler validates the fields, calls
 * ChangeThePassword and turns any thrown exception into a message. OnPreRender sets the title and
 * CSS classes, and hides the form when directory scope has no domain name.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.DirectoryServices;
using System.Security.Principal;
using System.ComponentModel;
using LanveLio.WebParts.Logic;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Reflection;

namespace LanveLio.WebParts
{
    #region class ChangePassword
    public class ChangePassword : WebPart
    {

        #region private vars
        private const string ChangePasswordCssFileName = "ChangePasswordStyles.css";
        private const string ChangePasswordIncludeCssKey = "ChangePasswordStylesStandardIncludeCSS";
        /// <summary>
        /// Placeholders: {0} is the MIME type, {1} the skin folder URL ending in a slash and {2}
        /// the file name, so the href is simply folder plus file name.
        /// </summary>
        private const string IncludeCssFormat = "<link href=\"{1}{2}\" type=\"{0}\" rel=\"stylesheet\" ></link>";

        /// <summary>
        /// Created in CreateChildControls rather than in the constructor, so it is null until then;
        /// ApplyStyles and OnPreRender both dereference it.
        /// </summary>
        private Panel _pnlChangeUserNameContainer;
        private Table _formTable;
        private string _titleText;
        private string _fqdn;
        private string _skin;
        /// <summary>
        /// Short user name without the domain prefix, filled by GetUserData and later used both to
        /// bind to the directory and to build the local account path.
        /// </summary>
        private string _username;
        private string _language;
        /// <summary>
        /// Set by ApplyCurrentLanguage but left unassigned in Custom mode; a null culture makes
        /// ResourceManager.GetString fall back to the thread's current UI culture.
        /// </summary>
        private CultureInfo _culture;
        private ResourceManager _resourceLanguage;
        private string _lblLoggedInAsText;
        private string _lblOldPasswordText;
        private string _lblNewPasswordText;
        private string _lblNewPasswordConfirmText;
        private string _lblChangeButtonText;
        private string _errorMode;
        private string _customErrorMessage;

        /// <summary>
        /// Never set in the constructor, so it starts as ActiveDirectory, the enum's first member.
        /// </summary>
        private WebPartScope webPartScope;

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

        public enum WebPartScope
        {
            ActiveDirectory,
            Local
        }
        #endregion

        #region Properties
        [Browsable(false)]
        public string LblLoggedInAsText
        {
            get
            {
                return _lblLoggedInAsText;
            }
            set
            {
                _lblLoggedInAsText = value;
            }
        }

        [Browsable(false)]
        public string LblOldPasswordText
        {
            get
            {
                return _lblOldPasswordText;
            }
            set
            {
                _lblOldPasswordText = value;
            }
        }

        [Browsable(false)]
        public string LblNewPasswordText
        {
            get
            {
                return _lblNewPasswordText;
            }
            set
            {
                _lblNewPasswordText = value;
            }
        }

        [Browsable(false)]
        public string LblNewPasswordConfirmText
        {
            get
            {
                return _lblNewPasswordConfirmText;
            }
            set
            {
                _lblNewPasswordConfirmText = value;
            }
        }

        [Browsable(false)]
        public string LblChangeButtonText
        {
            get
            {
                return _lblChangeButtonText;
            }
            set
            {
                _lblChangeButtonText = value;
            }
        }

        /// <summary>
        /// Shares the backing field with LblLoggedInAsText, so setting either property changes
        /// both.
        /// </summary>
        [Browsable(false)]
        public string LoggedInAsText
        {
            get
            {
                return _lblLoggedInAsText;
            }
            set
            {
                _lblLoggedInAsText = value;
            }
        }

        /// <summary>
        /// The click handler compares against "Custom", which shows CustomErrorMessage when it is
        /// non-empty, and "Detailed", which appends the inner exception's message; any other value
        /// gives the standard handling.
        /// </summary>
        [Browsable(false),WebPartStorage(Storage.Shared),FriendlyName("Error Mode"), DefaultValue("Standard")]
        public string ErrorMode
        {
            get
            {
                return _errorMode;
            }
            set
            {
                _errorMode = value;
            }
        }

        [WebPartStorage(Storage.Shared), FriendlyName("Web Part scope"), 
        Browsable(false),DefaultValue("ActiveDirectory")]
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

        [WebPartStorage(Storage.Shared),FriendlyName("Custom Error"), Browsable(false)]
        public string CustomErrorMessage
        {
            get
            {
                return _customErrorMessage;
            }
            set
            {
                _customErrorMessage = value;
            }
        }

        [WebPartStorage(Storage.Shared),DefaultValue("LanveLio Change Password"), FriendlyName("Title text"), Browsable(false)]
        public string TitleText
        {
            get
            {
                return _titleText;
            }
            set
            {
                _titleText = value;
            }
        }

        /// <summary>
        /// Emptied in the constructor; while it stays empty under directory scope, OnPreRender
        /// hides the form and shows the configuration hint instead.
        /// </summary>
        [DefaultValue("lanvelio.example"), Browsable(false),WebPartStorage(Storage.Shared), FriendlyName("Full Qualified Domain Name")]
        public string Fqdn
        {
            get
            {
                return _fqdn;
            }
            set
            {
                _fqdn = value;
            }
        }

        /// <summary>
        /// ApplyCurrentLanguage recognises "Auto", "German", "French" and "Custom" with
        /// case-sensitive matches; any other value, including the constructor's empty string,
        /// selects English.
        /// </summary>
        [DefaultValue("Auto"), Browsable(false),FriendlyName("Language")]
        public string Language
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
            }
        }

        /// <summary>
        /// Names a folder under the layouts path; the pre-render handler links the style sheet from
        /// that folder.
        /// </summary>
        [Browsable(false), FriendlyName("Skin"), DefaultValue("Standard")]
        public string Skin 
        {
            get
            {
                return _skin;
            }
            set
            {
                _skin = value;
            }
        }
        #endregion

        #region constructor
        /// <summary>
        /// All child controls are created here rather than in CreateChildControls, so
        /// ApplyCurrentLanguage, the click handler and the properties can reach them at any point
        /// in the page life cycle.
        /// </summary>
        public ChangePassword()
        {
            this.ChromeType = System.Web.UI.WebControls.WebParts.PartChromeType.None;
            this.ExportMode = System.Web.UI.WebControls.WebParts.WebPartExportMode.All;
            this.Title = "LanveLio Change Password";
            // Attaches the style sheet handler once per instance, before any page event runs.
            this.ChangePassword_ClientScript();


            // Holds the localised label, success and error texts; every later lookup passes
            // _culture explicitly.
            this._resourceLanguage = new ResourceManager("LanveLio.WebParts.LanguageResources.TextResources", Assembly.GetExecutingAssembly());

            this._username = string.Empty;
            this._formTable = new Table();
            this._lblTitleText = new Label();

            this._lblAccount = new Label();
            this._lblAccountName = new Label();

            this._lblError = new Label();
            this._lblNewPasswordConfirm = new Label();
            this._lblNewPassword = new Label();
            this._lblOldPassword = new Label();
            this._lblSuccess = new Label();
            this._txtNewPassword = new TextBox();
            this._txtNewPasswordConfirm = new TextBox();
            this._txtOldPassword = new TextBox();
            this._pnlError = new Panel();
            this._pnlSuccess = new Panel();
            this._btnChangePassword = new Button();

            this._fqdn = string.Empty;
            this._lblLoggedInAsText = string.Empty;
            this._lblOldPasswordText = this._lblNewPasswordText = this._lblNewPasswordConfirmText = this._lblChangeButtonText = string.Empty;
            this._language = string.Empty;
            this._errorMode = string.Empty;
            this._customErrorMessage = string.Empty;

            // Both status panels stay hidden until a button click or a GetUserData failure makes
            // one of them visible.
            this._pnlSuccess.Visible = false;
            this._pnlError.Visible = false;

            // The fixed ID matches the DefaultButton set on the container, so pressing Enter in
            // any text box submits through this button.
            this._btnChangePassword.ID = "lanvelioChangePasswordButton";

        }
        #endregion

        #region private functions
        private string GetUserData()
        {

            try
            {
                string _windowsUserName = WindowsIdentity.GetCurrent().Name;
                //Zerlegen des Usernamens in Teile: vor "\\" geht der Domänenname und hinter "\\" der Username
                int _position = _windowsUserName.IndexOf(@"\") + 1;
                if (_position != -1)
                {
                    _username = _windowsUserName.Substring(_position, _windowsUserName.Length - _position);
                }
                return _windowsUserName;
            }
            catch (Exception _ex)
            {
                // On failure the message goes to the error panel, and the caller puts an empty
                // name into the account label.
                this._lblError.Text = _ex.Message;
                this._pnlError.Visible = true;
                return string.Empty;
            }
        } 
        #endregion

        #region SharePoint functions
        /// <summary>
        /// Registers the pre-render handler that includes the style sheet of the selected skin
        /// </summary>
        public void ChangePassword_ClientScript()
        {
            // Public and called from the constructor; calling it again would attach the handler
            // twice, but the registration check below still emits the link only once.
            this.PreRender += new EventHandler(ChangePassword_PreRender);
        }
        /// <summary>
        /// Evet handler for the pre-render event
        /// </summary>
        private void ChangePassword_PreRender(object sender, EventArgs e)
        {
            //Allgemeine Referenzvariablen
            Type _type = this.GetType();

            // Only the scheme and authority of the current web's URL are kept, so the style sheet
            // always comes from the server-root layouts path, whatever sub-site the page is in.
            Uri _uri = new Uri(SPControl.GetContextWeb(Context).Url);
            
            string _url = _uri.Scheme + "://" + _uri.Authority + "/_layouts/LanveLioChangePassword/" + Skin + "/";
            ClientScriptManager _clientScript = this.Page.ClientScript;

            // The fixed key makes the link appear once per page, even when several instances of
            // the part share it.
            if (!_clientScript.IsClientScriptBlockRegistered(ChangePasswordIncludeCssKey))
            {
                string _cssLink = String.Format(IncludeCssFormat, "text/css", _url, ChangePasswordCssFileName);
                _clientScript.RegisterClientScriptBlock(_type, ChangePasswordIncludeCssKey, _cssLink);
            }
        } 
        #endregion

        #region helper functions
        /// <summary>
        /// Sets the label and button texts. Auto, German, French and any other value pick a culture
        /// and then read every text from the resource set. Custom instead takes each text from its
        /// property, using a built-in English default whenever that property is an empty string.
        /// </summary>
        public void ApplyCurrentLanguage()
        {
            const string _NEW_PW = "New Password:";
            const string _NEW_PW_CONF = "Confirm new Password:";
            const string _OLD_PW = "Old Password:";
            const string _CHPW_BTN_TXT = "Change Password";
            const string _IS_LOGGED_IN_TXT = "You are logged in as:";

            // Auto uses the thread's formatting culture (CurrentCulture), not its UI culture.
            if (_language.Equals("Auto"))
            {
                _culture = Thread.CurrentThread.CurrentCulture;
            }
            else if (_language.Equals("German"))
            {
                _culture = new CultureInfo("de");
            }
            else if (_language.Equals("French"))
            {
                _culture = new CultureInfo("fr");
            }
            else if (_language.Equals("Custom"))
            {
                //Set textes from corresponding toolpart
                if (!LblLoggedInAsText.Equals(""))
                    _lblAccount.Text = LblLoggedInAsText;
                else
                    _lblAccount.Text = _IS_LOGGED_IN_TXT;

                if (!LblNewPasswordText.Equals(""))
                    _lblNewPassword.Text = LblNewPasswordText;
                else
                    _lblNewPassword.Text = _NEW_PW;

                if (!LblNewPasswordConfirmText.Equals(""))
                    _lblNewPasswordConfirm.Text = LblNewPasswordConfirmText;
                else
                    _lblNewPasswordConfirm.Text = _NEW_PW_CONF;

                if (!LblOldPasswordText.Equals(""))
                    _lblOldPassword.Text = LblOldPasswordText;
                else
                    _lblOldPassword.Text = _OLD_PW;

                if (!LblChangeButtonText.Equals(""))
                    _btnChangePassword.Text = LblChangeButtonText;
                else
                    _btnChangePassword.Text = _CHPW_BTN_TXT;

                // The success text has no custom label; with no culture set it comes from the
                // resources of the thread's UI culture, like the error texts.
                _lblSuccess.Text = _resourceLanguage.GetString("txtChangePasswordSuccess", _culture);
            }
            else
            {
                _culture = new CultureInfo("en");
            }

            //get the correct texts
            if (_language != "Custom")
            {
                // Only the non-Custom modes reach this block, which overwrites all the texts and
                // also sets the success message.
                _lblAccount.Text = _resourceLanguage.GetString("txtLoggedOnAs", _culture);
                _lblNewPassword.Text = _resourceLanguage.GetString("txtNewPasswordLabel", _culture);
                _lblNewPasswordConfirm.Text = _resourceLanguage.GetString("txtConfirmNewPasswordLabel", _culture);
                _lblOldPassword.Text = _resourceLanguage.GetString("txtOldPasswordLabel", _culture);
                _lblSuccess.Text = _resourceLanguage.GetString("txtChangePasswordSuccess", _culture);
                _btnChangePassword.Text = _resourceLanguage.GetString("txtChangePasswordButtonText", _culture);
            }
        }

        /// <summary>
        /// Assigns the class names read from the embedded resource set. It also switches the three
        /// text boxes to password mode, so typed characters are masked and their values are not
        /// rendered back into the page after a postback.
        /// </summary>
        private void ApplyStyles()
        {
            // Runs from OnPreRender, by which point CreateChildControls has created the container
            // it styles.
            this._formTable.CssClass = InternalDesigns.cssManageADPasswordTable;
            this._formTable.CellPadding = 2;
            this._formTable.CellSpacing = 0;
            this._pnlChangeUserNameContainer.CssClass = InternalDesigns.cssManageADPasswordContainer;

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

        #region overrides
        /// <summary>
        /// Returns the six tool parts shown while the part is edited, in this order: the part's own
        /// settings, language, skin, credits, then the standard web part part and the custom
        /// property part.
        /// </summary>
        public override ToolPart[] GetToolParts()
        {
            ToolPart[] _toolparts = new ToolPart[6];
            try 
            { 
                _toolparts[0] = new ChangePasswordToolPart();
                _toolparts[1] = new ChooseLanguageToolPart();
                _toolparts[2] = new SkinSelectorToolpart();
                _toolparts[3] = new CopyRightToolPart();
                _toolparts[4] = new WebPartToolPart();
                _toolparts[5] = new CustomPropertyToolPart();

            }
            catch (Exception ex)
            {
                this._lblError.Text = "Error connecting to toolpart: " + ex.Message;
                this._pnlError.Visible = false; 
            }
            return _toolparts;
        }

        /// <summary>
        /// The order matters: texts and _culture are set before the form is built, and _username is
        /// filled before any click can use it to bind.
        /// </summary>
        protected override void CreateChildControls()
        {
                base.CreateChildControls();


                // A new container is made on every call, and the table is added to it only in
                // BuildForm.
                this._pnlChangeUserNameContainer = new Panel();
                _pnlChangeUserNameContainer.DefaultButton = "lanvelioChangePasswordButton";
                this.Controls.Add(this._lblTitleText);

                //Initialisieren der Panels die die Steuerung für Success- und Fehlermeldungen übernehmen
                this._pnlSuccess.Controls.Add(this._lblSuccess);
                this._pnlError.Controls.Add(this._lblError);

                // The handler must be attached during control creation, before the postback event
                // is raised, or clicks would not reach btnChangePassword_Click.
                this._btnChangePassword.Click += new EventHandler(btnChangePassword_Click);

                //Mit Hilfe dieser Methode wird die gewünschte Sprache übernommen
                this.ApplyCurrentLanguage();

                //Mit Hilfe dieser Methode wird der aktuelle Domänennamce des Windows Nutzers in das entsprechende Feld geschrieben
                _lblAccountName.Text = this.GetUserData(); 

                //Mit Hilfe dieser Methode wird die Web Part-Oberfläche gebildet
                this.BuildForm();
        }

        /// <summary>
        /// Builds a two-column table with an account row, the old, new and confirm password rows, a
        /// button row with an empty first cell, a status row that spans both columns and holds the
        /// success and error panels, and a credits row. The table goes into the container, which is
        /// added after the title label.
        /// </summary>
        private void BuildForm()
        {
            TableRow _row = new TableRow();
            _row.CssClass = InternalDesigns.cssManageADPasswordTableRow;
            TableCell _cell = new TableCell();
            _cell.CssClass = InternalDesigns.cssManageADPasswordLabelCell;
            Panel _panelLabel = new Panel();
            _panelLabel.Controls.Add(this._lblAccount);
            _cell.Controls.Add(_panelLabel);
            _row.Cells.Add(_cell);

            _cell = new TableCell();
            _cell.CssClass = InternalDesigns.cssManageADPasswordControlCell;
            Panel _panelControl = new Panel();
            _panelControl.Controls.Add(this._lblAccountName);
            _cell.Controls.Add(_panelControl);
            _row.Cells.Add(_cell);

            this._formTable.Rows.Add(_row);

            this._formTable.Rows.Add(this.CreateTextBoxTableRow(this._lblOldPassword, this._txtOldPassword));

            this._formTable.Rows.Add(this.CreateTextBoxTableRow(this._lblNewPassword, this._txtNewPassword));

            this._formTable.Rows.Add(this.CreateTextBoxTableRow(this._lblNewPasswordConfirm, this._txtNewPasswordConfirm));

            _row = new TableRow();
            _row.CssClass = InternalDesigns.cssManageADPasswordTableRow;

            _cell = new TableCell();
            // Filler so the first column keeps its width and the button lines up under the text
            // boxes.
            _cell.Text = "&nbsp";
            _row.Cells.Add(_cell);

            _cell = new TableCell();
            _cell.Controls.Add(this._btnChangePassword);
            _row.Cells.Add(_cell);

            this._formTable.Rows.Add(_row);

            _row = new TableRow();
            _row.CssClass = InternalDesigns.cssManageADPasswordTableRowStatus;

            _cell = new TableCell();
            // Spanning both columns lets the status messages use the full table width.
            _cell.ColumnSpan = 2;
            _cell.Controls.Add(this._pnlSuccess);
            _cell.Controls.Add(this._pnlError);
            _row.Cells.Add(_cell);

            this._formTable.Rows.Add(_row);

            _row = new TableRow();
            _row.CssClass = InternalDesigns.cssManageADPasswordTableRow;
            _cell = new TableCell();
            _cell.ColumnSpan = 2;
            _cell.Style.Add("padding", "0px");
            _cell.Controls.Add(CreateCopyRightPanel());
            _row.Cells.Add(_cell);


            this._formTable.Rows.Add(_row);

            this._pnlChangeUserNameContainer.Controls.Add(this._formTable);

            this.Controls.Add(this._pnlChangeUserNameContainer);
        }

        /// <summary>
        /// Each cell wraps its control in its own panel, giving these rows the same markup as the
        /// account row.
        /// </summary>
        TableRow CreateTextBoxTableRow(Label lblControl, TextBox txtControl)
        {
            TableRow _row = new TableRow();
            _row.CssClass = InternalDesigns.cssManageADPasswordTableRow;

            TableCell _cell = new TableCell();
            _cell.CssClass = InternalDesigns.cssManageADPasswordLabelCell;
            Panel _panelLabel = new Panel();
            _panelLabel.Controls.Add(lblControl);
            _cell.Controls.Add(_panelLabel);
            _row.Cells.Add(_cell);

            TableCell _cell2 = new TableCell();
            _cell2.CssClass = InternalDesigns.cssManageADPasswordControlCell;
            Panel _panelControl = new Panel();
            _panelControl.Controls.Add(txtControl);
            _cell2.Controls.Add(_panelControl);
            _row.Cells.Add(_cell2);

            return _row;
        }

        /// <summary>
        /// Uses fixed inline styles rather than a skin class; its text comes from the embedded
        /// resource set.
        /// </summary>
        Panel CreateCopyRightPanel()
        {
            Panel _panel = new Panel();
            _panel.Style.Add("color", "#A1A1A1");
            _panel.Style.Add("font-size", "7pt");
            _panel.Style.Add("text-align", "center");

            Label _lbl = new Label();
            _lbl.Text = InternalDesigns.txtCopyRightText;
            _panel.Controls.Add(_lbl);

            return _panel;
        }

        /// <summary>
        /// Appends a hint linking to the tool pane, but only for users who hold every permission in
        /// the combined mask, because DoesUserHavePermissions requires all the requested bits.
        /// </summary>
        protected void AddInitializeControl()
        {
            // If the enduser doesn't have permission return without rendering extra content.
            bool _permission = SPContext.Current.Web.DoesUserHavePermissions(
                SPBasePermissions.ViewListItems | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems |
                SPBasePermissions.DeleteListItems | SPBasePermissions.CancelCheckout | SPBasePermissions.ManagePersonalViews |
                SPBasePermissions.ManageLists | SPBasePermissions.Open | SPBasePermissions.ViewPages |
                SPBasePermissions.AddAndCustomizePages | SPBasePermissions.ApplyThemeAndBorder | SPBasePermissions.ApplyStyleSheets |
                SPBasePermissions.CreateSSCSite | SPBasePermissions.CreateGroups | SPBasePermissions.BrowseDirectories |
                SPBasePermissions.BrowseUserInfo | SPBasePermissions.AddDelPrivateWebParts | SPBasePermissions.UpdatePersonalWebParts);
            // Users without those rights see only the hidden form and no hint.
            if (!_permission)
                return;

            // Create the initialize web part link to be used on the WebPart Error message.
            string _script = ToolPane.GetShowExtensibleToolPaneEvent(string.Format("'{0}'", this.UniqueID));

            // Add the initialzie message Literal control with the link html.
            Controls.Add(new LiteralControl(string.Format("<br />Please open the <a href=\"javascript:{0}\">tool pane</a> to configure the web part.<br />", _script.Replace("ExtensibleView", "Edit"))));
        }
        #endregion
        #region eventhandlers
        /// <summary>
        /// base.OnPreRender raises the PreRender event, so the style sheet handler runs before the
        /// title and styles are set here. ASP.NET creates the child controls before this override
        /// runs.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            
            base.OnPreRender(e);

            //Setzen des Überschriftentextes
            this._lblTitleText.Text = this.TitleText;

            //Abarbeiten der CSS-Expressions und Auslagern in globale CSS-Konstanten
            this.ApplyStyles();

            //Ausblenden des Web Part-Containers wenn Scope = ActiveDirectory, aber kein FQDN übergeben wurde
            if (this.Scope == WebPartScope.ActiveDirectory && string.IsNullOrEmpty(this._fqdn))
            {
                // The form is hidden rather than removed, and the hint is added as a sibling
                // outside the container.
                _pnlChangeUserNameContainer.Visible = false;
                this.AddInitializeControl();
                return;
            }
            else
            {
                _pnlChangeUserNameContainer.Visible = true;
            }

        }

        /// <summary>
        /// Example: an empty old password gives txtErrorFillForm. New "a1" with confirm "a2" gives
        /// txtErrorPasswordsNotEqual. Matching values call ChangeThePassword, and anything it
        /// throws becomes the error text.
        /// </summary>
        private void btnChangePassword_Click(object sender, EventArgs e)
        {
            try
            {
                if (AreCheckBoxesFilled())
                {
                    if (DoPasswordsMatch())
                    {
                        ChangeThePassword();
                        // Cleared after a successful change, so no text written earlier makes the
                        // final check choose the error panel.
                        this._lblError.Text = string.Empty;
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
            catch (Exception exc)
            {
                // A custom message replaces everything, including the Detailed suffix, because
                // that code sits in the other branch.
                if (this.ErrorMode.Equals("Custom") && !string.IsNullOrEmpty(this.CustomErrorMessage))
                    this._lblError.Text = this.CustomErrorMessage;
                else
                {
                    // InnerException is tested first because PasswordConstraintsAreMet reads it
                    // without a null check. Only directory scope gets the policy text, since
                    // DomainPolicy is built from the domain root.
                    if (exc.InnerException != null && !PasswordConstraintsAreMet(exc) && this.Scope == WebPartScope.ActiveDirectory)
                    {
                        DirectoryEntry _domainRoot = GetDomainRoot();
                        DomainPolicy _policy = new DomainPolicy(_domainRoot);
                        // The resource format receives the minimum length as {0} and the history
                        // length as {1}.
                        this._lblError.Text = string.Format(_resourceLanguage.GetString("txtErrorPasswordConstraints", _culture), _policy.MinPasswordLength,
                                              _policy.PasswordHistoryLength);
                        // The minimum age is added only when it spans at least one whole day: 1
                        // day 12 hours gives Days 1, while 12 hours alone gives 0 and no extra
                        // sentence.
                        if(_policy.MinPasswordAge.Days > 0)
                            this._lblError.Text += " " + string.Format(_resourceLanguage.GetString("txtMinimumPasswordAge", _culture), _policy.MinPasswordAge.Days);
                    }
                    else
                        this._lblError.Text = exc.Message;

                    this._pnlError.Visible = true;
                    this._pnlSuccess.Visible = false;
                    // The inner message is trimmed, put in brackets and placed after two HTML line
                    // breaks, which the label renders as markup.
                    if (exc.InnerException != null && this.ErrorMode.Equals("Detailed"))
                        this._lblError.Text += "<br /><br />[" + exc.InnerException.Message.Trim() + "]";
                }
            }

            // Panel visibility depends only on whether the label is empty, so this overrides the
            // settings made in the catch block.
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
        /// Returns false when the inner exception, or the one beneath it, has the given code text
        /// in its message, and true otherwise. Callers must make sure InnerException is not null.
        /// </summary>
        private bool PasswordConstraintsAreMet(Exception ex)
        {
            if (ex.InnerException.Message.Contains("800708C5") ||
                (ex.InnerException.InnerException != null &&
                ex.InnerException.InnerException.Message.Contains("800708C5")))
            {
                return false;
            }
            else
                return true;
        }
        #endregion
        #region logic functions
        private bool AreCheckBoxesFilled()
        {
            // Only zero length counts as empty; a value of spaces passes.
            if(this._txtNewPassword.Text.Length == 0 ||
                this._txtNewPasswordConfirm.Text.Length == 0 ||
                this._txtOldPassword.Text.Length == 0)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Binds to the domain named by Fqdn using the short user name and the typed old password.
        /// It returns null on any failure: COM errors pass silently, while FqdnException and other
        /// errors leave a message in the error label.
        /// </summary>
        private DirectoryEntry GetDomainRoot()
        {
            DirectoryEntry _entry = null;
            try
            {
               _entry = ActiveDirectoryManager.GetDomainRoot(this.Fqdn, this._username, this._txtOldPassword.Text);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
            catch (FqdnException)
            {
                this._lblError.Text = _resourceLanguage.GetString("txtErrorFqdnError", _culture);
            }
            catch (Exception _ex)
            {
                this._lblError.Text = _ex.Message;
            }

            return _entry;
        }

        private bool DoPasswordsMatch()
        {
            // string.Equals compares ordinally, so letter case and trailing spaces must match
            // exactly.
            if (this._txtNewPassword.Text.Equals(this._txtNewPasswordConfirm.Text))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Changes the password for the configured scope and signals failure only by throwing. Most
        /// failures are wrapped in a new Exception that has a localised message and the original as
        /// its inner exception, and the click handler's policy and Detailed logic read that inner
        /// exception.
        /// </summary>
        private void ChangeThePassword()
        {
            if (this.Scope == WebPartScope.ActiveDirectory)
            {
                DirectoryEntry _domainRoot = GetDomainRoot();
                // With no root the searcher would search the server's own domain instead;
                // GetDomainRoot has put the reason in the error label.
                if (_domainRoot == null)
                    throw new Exception(this._lblError.Text);
                try
                {
                    ActiveDirectoryManager.ChangePassword(_domainRoot, this._username, this._txtOldPassword.Text, this._txtNewPassword.Text);
                }
                catch (System.Runtime.InteropServices.COMException _comExc)
                {
                    // Two COM error codes get their own localised messages. Any other COMException
                    // is rethrown unchanged, because sibling catch clauses do not catch it, so the
                    // click handler sees no inner exception and shows the raw message.
                    if (_comExc.ErrorCode == -2147016662)
                        throw new Exception(_resourceLanguage.GetString("txtAuthMethUnknown", _culture), _comExc);
                    else if (_comExc.ErrorCode == -2147023570)
                        throw new Exception(_resourceLanguage.GetString("txtUnknownUserNameOrBadPassword", _culture), _comExc);
                    else
                        throw _comExc;
                }
                catch (UserNotFoundException _usrNotFound)
                {
                    throw new Exception(_resourceLanguage.GetString("txtErrorUserNotFound", _culture), _usrNotFound);
                }
                catch (Exception _ex)
                {
                    // Any other failure becomes the generic authentication-failed text.
                    throw new Exception(_resourceLanguage.GetString("txtErrorAuthenticationFailed", _culture), _ex);
                }
            }
            else if (this.Scope == WebPartScope.Local)
            {
                //Erstellen der Konstanten, die im LDAP String verwendet werden
                string _machineUserName = Environment.MachineName + @"\" + this._username;
                string _path = string.Format("WinNT://{0}/{1}, user", Environment.MachineName, this._username);
                // Binds with the account's own name and old password using secure authentication.
                DirectoryEntry _userEntry = new DirectoryEntry(_path, _machineUserName, this._txtOldPassword.Text, AuthenticationTypes.Secure);

                try
                {
                    // Calls the ADSI ChangePassword method on the local user object with the old
                    // and new passwords.
                    _userEntry.Invoke("ChangePassword", this._txtOldPassword.Text, this._txtNewPassword.Text);
                }
                catch (System.Runtime.InteropServices.COMException _comExc)
                {
                    // One COM code maps to the user-not-found text, and every other COM error maps
                    // to authentication failed.
                    if (_comExc.ErrorCode == -2147022675) //argument no valid
                        throw new Exception(_resourceLanguage.GetString("txtErrorUserNotFound", _culture), _comExc);
                    else
                        throw new Exception(_resourceLanguage.GetString("txtErrorAuthenticationFailed", _culture), _comExc);
                }
                catch (Exception _ex)
                {
                    // Non-COM failures are wrapped the same way, with the original as the inner
                    // exception.
                    throw new Exception(_resourceLanguage.GetString("txtErrorAuthenticationFailed", _culture), _ex);
                }
                

            }
        } 
        #endregion

}
    #endregion
}
