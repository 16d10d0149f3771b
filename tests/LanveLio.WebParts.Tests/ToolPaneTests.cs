using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace LanveLio.WebParts.Tests
{
    /// <summary>
    /// The tool pane's settings, language, labels, skin and copyright, and the AJAX part's partial
    /// update.
    /// </summary>
    public class ToolPaneTests : HostTests
    {
        public ToolPaneTests(ExampleHost host) : base(host)
        {
        }

        /// <summary>
        /// Each match fills only one of the two groups, either a label span closing its cell or the
        /// value of the change button, so joining both gives its text. Take(5) keeps the account
        /// label, the three password labels and the button text, as in "Logged in as:|Old
        /// password:|New password:|New password confirmation:|Change Password".
        /// </summary>
        private static string Labels(string page) =>
            string.Join("|", Regex.Matches(page, "<span(?: class=\"cssManageADPasswordAccount\")?>([^<]+)</span>\\s*</div></td>|value=\"([^\"]*)\" id=\"Part_lanvelioChangePasswordButton\"")
                .Take(5).Select(label => label.Groups[1].Value + label.Groups[2].Value));

        [Theory]
        [InlineData("ChangePassword.aspx")]
        [InlineData("ChangePasswordAjax.aspx")]
        public void TextsFollowTheLanguage(string page)
        {
            Browser browser = new Browser(Host, page);

            // The reply to the Pick already shows the custom default texts, so the browser's own
            // Page is checked.
            browser.Pick("Language", "Custom");
            Assert.Equal("You are logged in as:|Old Password:|New Password:|Confirm new Password:|Change Password", Labels(browser.Page));
            // A second Browser checks that the form still changes the password with the custom
            // texts in place.
            Browser custom = new Browser(Host, page);
            custom.ChangePassword("Start#2026", "Fresh#2027");
            Assert.Equal("Your password was successfully changed.", custom.Status);
            browser.Pick("Language", "German");
            Assert.Equal("Angemeldet als:|Altes Kennwort:|Neues Kennwort:|Neues Kennwort bestätigen:|Kennwort ändern", Labels(new Browser(Host, page).Page));
            browser.Pick("Language", "French");
            Assert.StartsWith("Connecté en tant que :|Ancien mot de passe :", Labels(new Browser(Host, page).Page));
            browser.Pick("Language", "English");
            Assert.Equal("Logged in as:|Old password:|New password:|New password confirmation:|Change Password", Labels(new Browser(Host, page).Page));
            // Auto follows each request's Accept-Language header, so the last three checks use
            // their own Browsers with de-DE, fr-FR and en-GB.
            browser.Pick("Language", "Auto");
            Assert.StartsWith("Angemeldet als:", Labels(new Browser(Host, page, "de-DE").Page));
            Assert.StartsWith("Connecté en tant que :", Labels(new Browser(Host, page, "fr-FR").Page));
            Assert.StartsWith("Logged in as:", Labels(new Browser(Host, page, "en-GB").Page));
        }

        [Theory]
        [InlineData("ChangePassword.aspx")]
        [InlineData("ChangePasswordAjax.aspx")]
        public void SettingsToolPart(string page)
        {
            Browser browser = new Browser(Host, page);
            Assert.Contains("<legend>Change password configuration</legend>", browser.Page);
            // The custom error box starts disabled. Picking Local disables FQDN, and picking
            // Custom enables the error box, each through a postback.
            Assert.Contains("disabled=", browser.FieldTag("Custom error"));

            browser.Pick("Scope", "Local");
            Assert.Contains("disabled=", browser.FieldTag("FQDN"));
            browser.Pick("Error Mode", "Custom");
            Assert.DoesNotContain("disabled=", browser.FieldTag("Custom error"));
            browser.Apply(("Title", "Passwords"));
            // Applying Custom without a message is refused with a validation text, and the next
            // Apply sends both values.
            Assert.Contains("A custom error message must be specified if error mode is 'Custom'", browser.Page);
            browser.Apply(("Title", "Passwords"), ("Custom error", "Ask the desk."));

            Browser next = new Browser(Host, page);
            Assert.Contains("<span class=\"cssManageADPasswordTitle\">Passwords</span>", next.Page);
            Assert.Contains("value=\"Ask the desk.\"", next.FieldTag("Custom error"));
            // The Local scope picked earlier was stored as well.
            Assert.Contains("<option selected=\"selected\" value=\"Local\">", next.Page);
        }

        [Theory]
        [InlineData("ChangePassword.aspx")]
        [InlineData("ChangePasswordAjax.aspx")]
        public void CustomLabelsToolPart(string page)
        {
            Browser browser = new Browser(Host, page);
            Assert.Contains("<legend>Custom form labels</legend>", browser.Page);
            // The label boxes stay disabled until the language is Custom.
            Assert.Contains("disabled=", browser.FieldTag("Old Password"));

            browser.Pick("Language", "Custom");
            browser.Apply(("Logged in as", "Account:"), ("Old Password", "Current:"), ("Button Text", "Go"));
            Assert.Equal("Account:|Current:|New Password:|Confirm new Password:|Go", Labels(new Browser(Host, page).Page));
            // "A label of 21 letters" has 21 characters, one over the limit of 20, so the Apply is
            // refused and the labels stay as they were.
            browser.Apply(("Old Password", "A label of 21 letters"));
            Assert.Contains("Content of box 'Old password' is too long (max. 20 characters).", browser.Page);
            Assert.Equal("Account:|Current:|New Password:|Confirm new Password:|Go", Labels(new Browser(Host, page).Page));
        }

        [Theory]
        [InlineData("ChangePassword.aspx")]
        [InlineData("ChangePasswordAjax.aspx")]
        public void SkinToolPartListsAndStoresSkins(string page)
        {
            // Skins are folders under TEMPLATE/LAYOUTS in the repository root. Alpha holds an
            // empty stylesheet and NoStyles holds none, and only Alpha is expected in the list.
            string skins = Path.Combine(ExampleHost.Root, "TEMPLATE", "LAYOUTS", "LanveLioChangePassword");
            Directory.CreateDirectory(Path.Combine(skins, "Alpha"));
            Directory.CreateDirectory(Path.Combine(skins, "NoStyles"));
            File.WriteAllText(Path.Combine(skins, "Alpha", "ChangePasswordStyles.css"), "");
            try
            {
                Browser browser = new Browser(Host, page);
                string list = Regex.Match(browser.Page, "Skin:</td><td>(<select.*?</select>)", RegexOptions.Singleline).Groups[1].Value;
                Assert.Contains("<option selected=\"selected\" value=\"Standard\">", list);
                Assert.Contains("value=\"Alpha\"", list);
                Assert.DoesNotContain("NoStyles", list);

                browser.Pick("Skin", "Alpha");
                Browser next = new Browser(Host, page);
                Assert.Contains("<option selected=\"selected\" value=\"Alpha\">", next.Page);
                // The stylesheet link follows the stored skin.
                Assert.Contains("_layouts/LanveLioChangePassword/Alpha/ChangePasswordStyles.css\"", next.Page);
            }
            finally
            {
                Directory.Delete(Path.Combine(skins, "Alpha"), true);
                // NoStyles is empty, so a non-recursive delete is enough.
                Directory.Delete(Path.Combine(skins, "NoStyles"));
            }
        }

        [Theory]
        [InlineData("ChangePassword.aspx")]
        [InlineData("ChangePasswordAjax.aspx")]
        public void CopyrightToolPart(string page)
        {
            string pane = new Browser(Host, page).Page;

            Assert.Contains("<legend>Copyright</legend>", pane);
            Assert.Contains("<img src=\"/_LAYOUTS/LanveLioChangePassword/lanvelio_logo.png\" alt=\"LanveLio Logo\"", pane);
            Assert.Contains("&copy; 2009 by LanveLio GmbH</td>", pane);
            Assert.Contains("<a style='color: #1E3565;' href='http://www.lanvelio.example' target='_blank'>", pane);
            // The reply is read as text. Bytes two to four of a PNG signature are the letters PNG,
            // and the first byte decodes to a single character, so Substring(1, 3) reads them.
            Assert.Equal("PNG", Browser.Get(Host.Url + "_LAYOUTS/LanveLioChangePassword/lanvelio_logo.png").Substring(1, 3));
        }

        [Fact]
        public void TheAjaxPartUpdatesByAnAsynchronousPostback()
        {
            Browser browser = new Browser(Host, "ChangePasswordAjax.aspx");
            // The ScriptManager's field name and the update panel's ID are read from the page's
            // startup script; the panel ID is captured without its leading t.
            Match manager = Regex.Match(browser.Page, "PageRequestManager._initialize\\('([^']*)'");
            Match panel = Regex.Match(browser.Page, "_updateControls\\(\\['t([^']*)'\\]");
            string[] boxes = Regex.Matches(browser.Page, "<input type=\"password\" name=\"([^\"]*)\"").Select(box => box.Groups[1].Value).ToArray();

            // Setting the manager field to "panel|button", together with __ASYNCPOST and the
            // X-MicrosoftAjax header, asks ASP.NET AJAX for a delta reply instead of a full page.
            string delta = browser.Post(new Dictionary<string, string>
            {
                [manager.Groups[1].Value] = panel.Groups[1].Value + "|Part$lanvelioChangePasswordButton",
                ["__ASYNCPOST"] = "true",
                [boxes[0]] = "Start#2026",
                [boxes[1]] = "Fresh#2027",
                [boxes[2]] = "Fresh#2027"
            }, "Part$lanvelioChangePasswordButton", async: true);

            // A delta is a run of length|type|id|content blocks. The first block must update a
            // panel whose ID starts with Part_, and no full page markup may appear.
            Assert.Matches("^\\d+\\|updatePanel\\|Part_", delta);
            Assert.Contains("Your password was successfully changed.", delta);
            Assert.DoesNotContain("<html", delta);
        }
    }
}
