/*
 * Starts the example site as its own process through its run.sh script, passing a port and the
 * path of a temporary accounts file in the environment. It takes the site's URL from the first
 * line the script prints, then polls a page until that page answers with a success status. xUnit's
 * collection fixture shares this one host among all test classes in the "host" collection, and
 * HostTests resets the accounts copy and the stored part settings before each test. Browser drives
 * the pages over HTTP. It keeps the last response in Page and builds each post from that page's
 * fields, so calls on one Browser act in order, like clicks in one browser tab.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace LanveLio.WebParts.Tests
{
    /// <summary>
    /// Starts the example host with the README's command, on a port of its own, with the directory
    /// stand-in reading a copy of the example's accounts file.
    /// </summary>
    public sealed class ExampleHost : IDisposable
    {
        public static readonly string Root = FindRoot();
        public static readonly string Site = Path.Combine(Root, "example");
        /// <summary>
        /// A temporary file is created with the host, Reset overwrites it with the example's
        /// accounts, the site reads and writes it, and Dispose deletes it.
        /// </summary>
        public readonly string DirectoryFile = Path.GetTempFileName();
        public readonly string Url;
        private readonly Process _process;

        public ExampleHost()
        {
            Reset();
            // Next gives 20000 to 29999, and doubling gives an even port from 40000 to 59998;
            // 25000, for example, becomes 50000.
            int port = new Random().Next(20000, 30000) * 2;
            ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(Site, "run.sh")) { RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["PORT"] = port.ToString();
            start.Environment["DIRECTORY_STANDIN_FILE"] = DirectoryFile;
            _process = Process.Start(start);
            // Standard error is read and thrown away, so a full pipe cannot stall the child
            // process.
            _process.ErrorDataReceived += delegate { };
            _process.BeginErrorReadLine();
            // Only the text before the first space of the first output line is kept, and Browser
            // appends page names to it directly.
            Url = _process.StandardOutput.ReadLine().Split(' ')[0];
            // Polls once a second; after 120 failed checks, about two minutes, the assertion
            // throws and the fixture fails.
            for (int attempt = 0; !Started(); attempt++)
            {
                Assert.True(attempt < 120, "the example host did not start");
                Thread.Sleep(1000);
            }
        }

        private bool Started()
        {
            try
            {
                // Send turns an unsuccessful status into text that starts with "HTTP ", so any
                // other reply counts as started, while a refused connection throws and counts as
                // not yet.
                return !new Browser(this, "ChangePassword.aspx").Page.StartsWith("HTTP ");
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }

        /// <summary>
        /// Fresh accounts, and the parts' settings as the page defines them.
        /// </summary>
        public void Reset()
        {
            File.Copy(Path.Combine(Site, "App_Data", "directory.xml"), DirectoryFile, true);
            File.Delete(Path.Combine(Site, "App_Data", "webparts.xml"));
        }

        public string Directory => File.ReadAllText(DirectoryFile);

        public void Dispose()
        {
            // Asks the host to stop with SIGTERM, gives it 20 seconds, then kills it together with
            // its child processes.
            Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
            if (!_process.WaitForExit(20000))
                _process.Kill(true);
            File.Delete(DirectoryFile);
        }

        private static string FindRoot()
        {
            // Walks up from the test binaries' folder until one holds example/run.sh; if none
            // does, GetDirectoryName yields null at the root and Path.Combine throws.
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "example", "run.sh")))
                folder = Path.GetDirectoryName(folder);
            return folder;
        }
    }

    /// <summary>
    /// Every class in this collection shares one ExampleHost, which is disposed after the last of
    /// them, and xUnit does not run these classes in parallel.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<ExampleHost>
    {
    }

    [Collection("host")]
    public abstract class HostTests
    {
        protected readonly ExampleHost Host;

        /// <summary>
        /// xUnit builds a new test class object for each test, so this Reset runs before every
        /// test.
        /// </summary>
        protected HostTests(ExampleHost host)
        {
            Host = host;
            host.Reset();
        }
    }

    /// <summary>
    /// Posts a page's form as a browser does: every enabled field with its value, the pressed
    /// button, or the list whose change posts back.
    /// </summary>
    public sealed class Browser
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly string _url;
        private readonly string _language;

        public Browser(ExampleHost host, string page, string language = "en-US")
        {
            _url = host.Url + page;
            _language = language;
            Page = Send(new HttpRequestMessage(HttpMethod.Get, _url));
        }

        public string Page { get; private set; }

        /// <summary>
        /// The error or success text of the form.
        /// </summary>
        public string Status => Regex.Match(Page, "<span class=\"cssManageADPassword(?:Error|Success)\">(.*?)</span>").Groups[1].Value;

        public static string Get(string url) => Send(new HttpRequestMessage(HttpMethod.Get, url), "en-US");

        /// <summary>
        /// Fields come from the current Page: each named input that is neither disabled nor a
        /// submit button, with its value or an empty string, and each enabled list with its
        /// selected option, else its first, else null. Given values override them. __EVENTTARGET
        /// names a control that posts back by itself, while a pressed button is sent under its own
        /// name.
        /// </summary>
        public string Post(IDictionary<string, string> values, string button = null, string target = "", bool async = false)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Page, "<input ([^>]*)>"))
            {
                string attributes = input.Groups[1].Value;
                Match name = Regex.Match(attributes, "name=\"([^\"]*)\"");
                if (name.Success && !attributes.Contains("disabled=") && !attributes.Contains("type=\"submit\""))
                    fields[name.Groups[1].Value] = WebUtility.HtmlDecode(Regex.Match(attributes, "value=\"([^\"]*)\"").Groups[1].Value);
            }
            foreach (Match select in Regex.Matches(Page, "<select name=\"([^\"]*)\"([^>]*)>(.*?)</select>", RegexOptions.Singleline))
                if (!select.Groups[2].Value.Contains("disabled="))
                    fields[select.Groups[1].Value] = Regex.Matches(select.Groups[3].Value, "<option (selected=\"selected\" )?value=\"([^\"]*)\"")
                        .OrderBy(option => option.Groups[1].Success ? 0 : 1).Select(option => WebUtility.HtmlDecode(option.Groups[2].Value)).FirstOrDefault();
            foreach (KeyValuePair<string, string> value in values)
                fields[value.Key] = value.Value;
            fields["__EVENTTARGET"] = target;
            if (button != null)
                fields[button] = "submit";
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, _url) { Content = new FormUrlEncodedContent(fields) };
            if (async)
                request.Headers.Add("X-MicrosoftAjax", "Delta=true");
            return Page = Send(request);
        }

        /// <summary>
        /// The name of the tool pane's box or list behind a label, such as "FQDN".
        /// </summary>
        public string Field(string label) => Regex.Match(FieldTag(label), "name=\"([^\"]*)\"").Groups[1].Value;

        /// <summary>
        /// Finds a cell holding exactly the label, optionally followed by a colon and a space,
        /// whose next cell starts with a box or a list; an unknown label gives an empty string, and
        /// Field then gives an empty name.
        /// </summary>
        public string FieldTag(string label) =>
            Regex.Match(Page, "<td[^>]*>" + Regex.Escape(label) + ":? ?</td><td>(<input[^>]*>|<select[^>]*>)").Groups[1].Value;

        public string Apply(params (string Label, string Value)[] settings) =>
            Post(settings.ToDictionary(setting => Field(setting.Label), setting => setting.Value), "ToolPane$Apply");

        /// <summary>
        /// Picks an item in a tool pane list, which posts back at once.
        /// </summary>
        public string Pick(string label, string value)
        {
            // Sending the list's own name as __EVENTTARGET, with no button, imitates the automatic
            // postback of a list whose selection changed.
            string name = Field(label);
            return Post(new Dictionary<string, string> { [name] = value }, target: name);
        }

        public string ChangePassword(string oldPassword, string newPassword, string confirmation = null)
        {
            // The first three password boxes in page order are taken as old, new and confirmation;
            // a page with fewer than three makes the indexing throw.
            string[] boxes = Regex.Matches(Page, "<input type=\"password\" name=\"([^\"]*)\"").Select(box => box.Groups[1].Value).ToArray();
            return Post(new Dictionary<string, string> { [boxes[0]] = oldPassword, [boxes[1]] = newPassword, [boxes[2]] = confirmation ?? newPassword },
                "Part$lanvelioChangePasswordButton");
        }

        private string Send(HttpRequestMessage request) => Send(request, _language);

        private static string Send(HttpRequestMessage request, string language)
        {
            request.Headers.Add("Accept-Language", language);
            HttpResponseMessage response = Client.Send(request);
            string body = response.Content.ReadAsStringAsync().Result;
            // Error statuses come back as text so tests can assert on them, while transport
            // failures still throw HttpRequestException, which Started and HintTurns catch.
            return response.IsSuccessStatusCode ? body : "HTTP " + (int)response.StatusCode + " " + body;
        }
    }
}
