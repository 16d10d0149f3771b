/*
 * Changes a directory user's password using that user's own credentials. GetDomainRoot turns a
 * dotted domain name into an LDAP path and binds to it with the user name and old password.
 * ChangePassword then searches below that entry for the account name, which is escaped first, and
 * invokes the password change on the result.
 */
using System;
using System.Text;
using System.DirectoryServices;

namespace LanveLio.WebParts.Logic
{
    class ActiveDirectoryManager
    {
        #region methods

        /// <summary>
        /// Gets the main entry of the given Active Directory domain.
        /// </summary>
        public static DirectoryEntry GetDomainRoot(string fqdn, string username, string oldPassword)
        {
            string ldapString = "LDAP://";
            string[] dcArray = fqdn.Split('.');

            // A name without a dot, such as "intranet", raises FqdnException before any bind is
            // attempted.
            if (dcArray.Length < 2)
                throw new FqdnException();
            for (int i = 0; i < dcArray.Length; i++)
            {
                ldapString += "dc=" + dcArray[i];
                if (i != dcArray.Length - 1)
                    ldapString += ",";
            }

            return new DirectoryEntry(ldapString, username, oldPassword);
        }

        /// <summary>
        /// Sets the password for the specified user to the specified new value.
        /// </summary>
        public static void ChangePassword(DirectoryEntry domainEntry, string username, string oldPassword, string newPassword)
        {
            DirectorySearcher ds = new DirectorySearcher(domainEntry);
            ds.Filter = "(samAccountName=" + EscapeFilterValue(username) + ")";

            // FindOne returns null when no account matches, and that case becomes
            // UserNotFoundException.
            SearchResult searchResult = ds.FindOne();

            if (searchResult == null)
            {
                throw new UserNotFoundException();
            }
            else
            {
                DirectoryEntry usr = searchResult.GetDirectoryEntry();

                // Invoke calls the directory object's ChangePassword method with the old password
                // first and then the new one.
                usr.Invoke("ChangePassword", new object[] { oldPassword, newPassword });

                usr.CommitChanges();
            }
        }

        /// <summary>
        /// Escapes the special characters of a value used in an LDAP search filter.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            StringBuilder escaped = new StringBuilder();
            // Each filter character in the switch becomes a backslash plus its two-digit hex code,
            // in a single pass so nothing is escaped twice. For example, "a*(b)" becomes
            // a\2a\28b\29.
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(c); break;
                }
            }

            return escaped.ToString();
        }

        #endregion
    }
}
