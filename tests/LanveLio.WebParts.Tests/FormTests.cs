using System;
using System.IO;
using Xunit;

namespace LanveLio.WebParts.Tests
{
    /// <summary>
    /// The form, its unconfigured state and the password change in both scopes.
    /// </summary>
    public class FormTests : HostTests
    {
        public FormTests(ExampleHost host) : base(host)
        {
        }

        [Theory]
        [InlineData("ChangePassword.aspx")]
        [InlineData("ChangePasswordAjax.aspx")]
        public void OpeningThePageShowsTheForm(string page)
        {
            string form = new Browser(Host, page).Page;

            Assert.Contains("<span class=\"cssManageADPasswordTitle\">LanveLio Change Password</span>", form);
            // The shown user is expected to be the account that runs the tests, which is also the
            // account that started the host.
            Assert.Matches("Logged in as:</span>\\s*</div></td><td[^>]*><div>\\s*<span[^>]*>" + Environment.UserName + "</span>", form);
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(form, "<input type=\"password\"").Count);
            Assert.Contains("value=\"Change Password\"", form);
            Assert.Contains("&copy; 2009 by LanveLio GmbH", form);
            // The stylesheet link is built from the site URL and the Standard skin, and the file
            // is fetched to show that the site serves it.
            Assert.Contains("<link href=\"" + Host.Url + "_layouts/LanveLioChangePassword/Standard/ChangePasswordStyles.css\"", form);
            Assert.Contains(".cssManageADPasswordTable {", Browser.Get(Host.Url + "_layouts/LanveLioChangePassword/Standard/ChangePasswordStyles.css"));
        }

        [Theory]
        [InlineData("ChangePassword.aspx")]
        [InlineData("ChangePasswordAjax.aspx")]
        public void WithoutFqdnTheFormIsHiddenAndOnlyEditorsSeeTheHint(string page)
        {
            string webConfig = Path.Combine(ExampleHost.Site, "web.config");
            string settings = File.ReadAllText(webConfig);
            Browser browser = new Browser(Host, page);

            // An empty FQDN hides the form; fresh Browsers read the stored setting rather than the
            // reply to the Apply post.
            browser.Apply(("FQDN", ""));
            Assert.DoesNotContain("cssManageADPasswordTable", new Browser(Host, page).Page);
            Assert.Contains("Please open the <a href=\"javascript:document.getElementById('MSOTlPn').scrollIntoView()\">tool pane</a>", new Browser(Host, page).Page);
            try
            {
                // The site restarts with the new web.config; a bounded wait for it.
                File.WriteAllText(webConfig, settings.Replace("</appSettings>", "<add key=\"SharePoint.UserPermissions\" value=\"ViewListItems, Open, ViewPages\" /></appSettings>"));
                // With the key set, UserPermissions parses to just these three flags, so a check
                // for any editing flag such as EditListItems fails; without the key it returns
                // every bit.
                Assert.True(HintTurns(page, false), "the hint stayed for a user without edit permissions");
                Assert.DoesNotContain("cssManageADPasswordTable", new Browser(Host, page).Page);
            }
            finally
            {
                // Restoring the file in finally gives later tests full permissions again, even
                // when an assertion above has failed.
                File.WriteAllText(webConfig, settings);
            }
            // The restored web.config restarts the site again, so the hint's return is waited for
            // as well.
            Assert.True(HintTurns(page, true), "the hint did not come back for an editor");
        }

        private bool HintTurns(string page, bool shown)
        {
            // Makes up to 60 tries half a second apart, about 30 seconds in all; the sleep runs
            // after each unmatched try, the last one included.
            for (int attempt = 0; attempt < 60; attempt++, System.Threading.Thread.Sleep(500))
            {
                try
                {
                    if (new Browser(Host, page).Page.Contains("tool pane</a>") == shown)
                        return true;
                }
                catch (System.Net.Http.HttpRequestException)
                {
                    // A request cut off by the restart.
                }
            }
            return false;
        }

        [Theory]
        [InlineData("ChangePassword.aspx")]
        [InlineData("ChangePasswordAjax.aspx")]
        public void ChangesThePasswordInTheDirectory(string page)
        {
            Browser browser = new Browser(Host, page);

            // The starting password is the one in the example's accounts file, which Reset copied.
            browser.ChangePassword("Start#2026", "Fresh#2027");

            Assert.Equal("Your password was successfully changed.", browser.Status);
            Assert.Contains("samAccountName=\"root\" password=\"Fresh#2027\"", Host.Directory);
        }

        [Theory]
        [InlineData("ChangePassword.aspx")]
        [InlineData("ChangePasswordAjax.aspx")]
        public void ReportsEachFailure(string page)
        {
            const string Policy = "Your new password must be at least 8 characters long and must differ from your last 2 passwords.";
            Browser browser = new Browser(Host, page);

            // The failures come in this order: an empty field, a mismatched confirmation, a wrong
            // old password, then the policy. Each post starts from the page the previous one
            // returned.
            browser.ChangePassword("", "Fresh#2027");
            Assert.Equal("Please fill in all fields.", browser.Status);
            browser.ChangePassword("Start#2026", "Fresh#2027", "Fresh#2028");
            Assert.Equal("New passwords don't match.", browser.Status);
            browser.ChangePassword("Wrong#2026", "Fresh#2027");
            Assert.Equal("Unknown user name or bad password.", browser.Status);
            browser.ChangePassword("Start#2026", "short");
            Assert.Equal(Policy + " You can change your password only 1 day(s) after the last change.", browser.Status);
            browser.ChangePassword("Start#2026", "Older#2025");
            Assert.Equal(Policy + " You can change your password only 1 day(s) after the last change.", browser.Status);
            // minPwdAge counts 100-nanosecond intervals as a negative number, so the value goes
            // from 864000000000, one day, to 432000000000, twelve hours. The day clause then drops
            // out of the message.
            File.WriteAllText(Host.DirectoryFile, Host.Directory.Replace("minPwdAge=\"-864000000000\"", "minPwdAge=\"-432000000000\""));
            browser.ChangePassword("Start#2026", "short");
            Assert.Equal(Policy, browser.Status);

            // A name without a dot is rejected as not valid, while a well-formed name that no
            // server answers gives the directory's error.
            browser.Apply(("FQDN", "intranet"));
            browser.ChangePassword("Start#2026", "Fresh#2027");
            Assert.Equal("Fully qualified domain name not valid.", browser.Status);
            browser.Apply(("FQDN", "unknown.example"));
            browser.ChangePassword("Start#2026", "Fresh#2027");
            Assert.Equal("The server is not operational.", browser.Status);
            // None of the failed attempts changed the stored password.
            Assert.Contains("password=\"Start#2026\"", Host.Directory);
        }

        [Theory]
        [InlineData("ChangePassword.aspx")]
        [InlineData("ChangePasswordAjax.aspx")]
        public void ChangesTheLocalAccountPassword(string page)
        {
            Browser browser = new Browser(Host, page);
            browser.Apply(("Scope", "Local"));

            browser.ChangePassword("Start#2026", "Fresh#2027");
            // In local scope the directory password fails, because the local account keeps its own
            // password in the same file.
            Assert.Equal("Authentication failed.", browser.Status);
            string accounts = Host.Directory;
            // Renaming root's account element makes the lookup find no user; the saved text is
            // written back before the successful change.
            File.WriteAllText(Host.DirectoryFile, accounts.Replace("<account name=\"root\"", "<account name=\"guest\""));
            browser.ChangePassword("Local#2026", "Fresh#2027");
            Assert.Equal("User not found.", browser.Status);
            File.WriteAllText(Host.DirectoryFile, accounts);
            browser.ChangePassword("Local#2026", "Fresh#2027");

            Assert.Equal("Your password was successfully changed.", browser.Status);
            Assert.Contains("name=\"root\" password=\"Fresh#2027\"", Host.Directory);
        }

        [Theory]
        [InlineData("ChangePassword.aspx", "Exception has been thrown by the target of an invocation.")]
        [InlineData("ChangePasswordAjax.aspx", "The password does not meet the password policy requirements. Check the minimum password length, password complexity and password history requirements. (Exception from HRESULT: 0x800708C5)")]
        public void ErrorModes(string page, string policyDetail)
        {
            // The two pages show different detail for the same policy failure: the plain page
            // gives the message of a reflection wrapper, and the AJAX page gives that of the
            // policy error itself.
            Browser browser = new Browser(Host, page);

            browser.Apply(("Error Mode", "Detailed"));
            browser.ChangePassword("Wrong#2026", "Fresh#2027");
            Assert.Equal("Unknown user name or bad password.<br /><br />[Logon failure: unknown user name or bad password.]", browser.Status);
            browser.ChangePassword("Start#2026", "short");
            Assert.EndsWith("after the last change.<br /><br />[" + policyDetail + "]", browser.Status);

            // One Apply posts both boxes, and the custom text then replaces every failure message.
            browser.Apply(("Error Mode", "Custom"), ("Custom error", "Please call the help desk."));
            browser.ChangePassword("Wrong#2026", "Fresh#2027");
            Assert.Equal("Please call the help desk.", browser.Status);
            browser.ChangePassword("Start#2026", "short");
            Assert.Equal("Please call the help desk.", browser.Status);
        }
    }
}
