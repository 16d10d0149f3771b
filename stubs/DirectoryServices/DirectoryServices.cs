/*
 * Stand-in for System.DirectoryServices (not Active Directory itself): it plays the directory's
 * domains and the machine's local accounts from one XML file, named by the environment variable
 * DIRECTORY_STANDIN_FILE or else by the appSetting "DirectoryStandIn.File" (relative to the
 * application's folder). It binds, searches and changes passwords there, and fails with the
 * error codes that ADSI gives.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace System.DirectoryServices
{
    [Flags]
    public enum AuthenticationTypes
    {
        None = 0,
        Secure = 1
    }

    public class DirectoryEntry
    {
        private static readonly object FileLock = new object();
        private readonly string _path;
        private readonly string _username;
        private readonly string _password;
        /// <summary>
        /// The account this entry stands for; null for a domain root.
        /// </summary>
        private readonly string _accountName;

        public DirectoryEntry(string path, string username, string password)
            : this(path, username, password, null)
        {
        }

        /// <summary>
        /// The stub ignores authenticationType; the real DirectoryEntry uses it to choose how it
        /// binds.
        /// </summary>
        public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType)
            : this(path, username, password, null)
        {
        }

        internal DirectoryEntry(string path, string username, string password, string accountName)
        {
            _path = path;
            _username = username;
            _password = password;
            Match winNt = Regex.Match(path, @"^WinNT://[^/]+/([^,]+), *user$", RegexOptions.IgnoreCase);
            _accountName = winNt.Success ? winNt.Groups[1].Value : accountName;
        }

        private bool IsLocal
        {
            get { return _path.StartsWith("WinNT://", StringComparison.OrdinalIgnoreCase); }
        }

        public PropertyCollection Properties
        {
            get { return new PropertyCollection(Bind(Load())); }
        }

        public object Invoke(string methodName, params object[] args)
        {
            // Only ChangePassword is accepted in this stub; the real Invoke passes any method name
            // on to the underlying ADSI object.
            if (methodName != "ChangePassword")
                throw new NotSupportedException(methodName);
            lock (FileLock)
            {
                XDocument file = Load();
                XElement account = Bind(file);
                XElement domain = account.Parent;
                string oldPassword = (string)args[0], newPassword = (string)args[1];
                if ((string)account.Attribute("password") != oldPassword)
                    throw new TargetInvocationException(new COMException("The specified network password is not correct.", unchecked((int)0x80070056)));
                if (!IsLocal && !MeetsPolicy(domain, account, newPassword))
                    throw new TargetInvocationException(new COMException("The password does not meet the password policy requirements. Check the minimum password length, password complexity and password history requirements. (Exception from HRESULT: 0x800708C5)", unchecked((int)0x800708C5)));
                account.AddFirst(new XElement("recent", oldPassword));
                if (!IsLocal)
                    account.Elements("recent").Skip((int)domain.Attribute("pwdHistoryLength")).Remove();
                account.SetAttributeValue("password", newPassword);
                account.SetAttributeValue("lastChanged", DateTime.UtcNow);
                file.Save(FilePath);
            }
            return null;
        }

        public void CommitChanges()
        {
            // Invoke("ChangePassword") takes effect at once, as in the directory; nothing is cached.
        }

        private static bool MeetsPolicy(XElement domain, XElement account, string newPassword)
        {
            IEnumerable<string> history = new[] { (string)account.Attribute("password") }
                .Concat(account.Elements("recent").Select(recent => recent.Value))
                .Take((int)domain.Attribute("pwdHistoryLength"));
            TimeSpan minimumAge = TimeSpan.FromTicks(-(long)domain.Attribute("minPwdAge"));
            DateTime lastChanged = ((DateTime?)account.Attribute("lastChanged") ?? DateTime.MinValue).ToUniversalTime();
            return newPassword.Length >= (int)domain.Attribute("minPwdLength") && !history.Contains(newPassword)
                && DateTime.UtcNow - lastChanged >= minimumAge;
        }

        internal static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("DIRECTORY_STANDIN_FILE");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DirectoryStandIn.File"]);
                return path;
            }
        }

        internal static XDocument Load()
        {
            lock (FileLock)
                return XDocument.Load(FilePath);
        }

        /// <summary>
        /// Checks this entry's credentials and returns its account element, or for a domain root
        /// the domain element.
        /// </summary>
        internal XElement Bind(XDocument file)
        {
            XElement container;
            string user = _username;
            if (IsLocal)
            {
                container = file.Root.Element("local");
                user = user.Substring(user.IndexOf('\\') + 1);
                if (FindAccount(container, _accountName) == null)
                    throw new COMException("The user name could not be found.", unchecked((int)0x800708AD));
            }
            else
            {
                string domainName = string.Join(".", Regex.Matches(_path, @"dc=([^,]+)", RegexOptions.IgnoreCase)
                    .Cast<Match>().Select(match => match.Groups[1].Value));
                container = file.Root.Elements("domain")
                    .FirstOrDefault(domain => string.Equals((string)domain.Attribute("name"), domainName, StringComparison.OrdinalIgnoreCase));
                if (container == null)
                    throw new COMException("The server is not operational.", unchecked((int)0x8007203A));
            }
            XElement login = FindAccount(container, user);
            if (login == null || (string)login.Attribute("password") != _password)
                throw new COMException("Logon failure: unknown user name or bad password.", unchecked((int)0x8007052E));
            return _accountName == null ? container : FindAccount(container, _accountName);
        }

        internal static XElement FindAccount(XElement container, string name)
        {
            return container.Elements("account").FirstOrDefault(account => string.Equals(AccountName(account), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A domain account's samAccountName, or a local account's name.
        /// </summary>
        internal static string AccountName(XElement account)
        {
            return (string)account.Attribute("samAccountName") ?? (string)account.Attribute("name");
        }

        internal DirectoryEntry ForAccount(string accountName)
        {
            return new DirectoryEntry(_path, _username, _password, accountName);
        }
    }

    public class PropertyCollection
    {
        private readonly XElement _entry;

        internal PropertyCollection(XElement entry)
        {
            _entry = entry;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get { return new PropertyValueCollection(_entry.Attribute(propertyName), propertyName == "minPwdAge"); }
        }
    }

    public class PropertyValueCollection
    {
        private readonly XAttribute _attribute;
        private readonly bool _largeInteger;

        internal PropertyValueCollection(XAttribute attribute, bool largeInteger)
        {
            _attribute = attribute;
            _largeInteger = largeInteger;
        }

        /// <summary>
        /// Integers as int; large-integer attributes as an object with HighPart and LowPart, as
        /// ADSI gives them.
        /// </summary>
        public object Value
        {
            get
            {
                if (_attribute == null)
                    return null;
                // Every property other than minPwdAge is read as an int in this stub, so a text
                // attribute such as samAccountName throws FormatException here. The real
                // collection returns values in their schema type.
                return _largeInteger ? new LargeInteger((long)_attribute) : (object)(int)_attribute;
            }
        }
    }

    internal class LargeInteger
    {
        private readonly long _value;

        internal LargeInteger(long value)
        {
            _value = value;
        }

        public int HighPart
        {
            get { return (int)(_value >> 32); }
        }

        public int LowPart
        {
            get { return unchecked((int)_value); }
        }
    }

    public class DirectorySearcher
    {
        private readonly DirectoryEntry _searchRoot;

        public DirectorySearcher(DirectoryEntry searchRoot)
        {
            _searchRoot = searchRoot;
        }

        /// <summary>
        /// Starts as null in this stub, so FindOne without a filter throws; the real
        /// DirectorySearcher starts with (objectClass=*).
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Understands the filter (samAccountName=value), with \hh escapes in the value.
        /// </summary>
        public SearchResult FindOne()
        {
            if (_searchRoot == null)
                throw new COMException("The specified domain either does not exist or could not be contacted.", unchecked((int)0x8007054B));
            XElement domain = _searchRoot.Bind(DirectoryEntry.Load());
            // The stub rejects any other filter, even valid LDAP, with ArgumentException; the real
            // searcher evaluates full LDAP filter syntax.
            Match filter = Regex.Match(Filter, @"^\(samAccountName=(.*)\)$", RegexOptions.IgnoreCase);
            if (!filter.Success)
                throw new ArgumentException("The (" + Filter + ") search filter is invalid.");
            string name = Regex.Replace(filter.Groups[1].Value, @"\\([0-9a-fA-F]{2})",
                match => ((char)Convert.ToInt32(match.Groups[1].Value, 16)).ToString());
            XElement account = DirectoryEntry.FindAccount(domain, name);
            return account == null ? null : new SearchResult(_searchRoot.ForAccount(DirectoryEntry.AccountName(account)));
        }
    }

    public class SearchResult
    {
        private readonly DirectoryEntry _entry;

        internal SearchResult(DirectoryEntry entry)
        {
            _entry = entry;
        }

        public DirectoryEntry GetDirectoryEntry()
        {
            return _entry;
        }
    }
}
