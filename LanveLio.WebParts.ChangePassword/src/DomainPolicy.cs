/*
 * Reads the password policy of a directory domain from its root entry: the minimum length, the
 * history length and the minimum age, which the directory keeps as a negative large-integer
 * interval in 100-nanosecond units.
 */
using System;
using System.DirectoryServices;
using System.Reflection;

namespace LanveLio.WebParts
{
    class DomainPolicy
    {
        private int _minPasswordLength;
        private int _passwordHistoryLength;
        private TimeSpan _minPasswordAge;

        public DomainPolicy(DirectoryEntry domainRoot)
        {
            _minPasswordLength = Convert.ToInt32(domainRoot.Properties["minPwdLength"].Value);
            _passwordHistoryLength = Convert.ToInt32(domainRoot.Properties["pwdHistoryLength"].Value);

            // ADSI hands large integers over as an object with a high and a low 32-bit half.
            object largeInteger = domainRoot.Properties["minPwdAge"].Value;
            int highPart = (int)largeInteger.GetType().InvokeMember("HighPart", BindingFlags.GetProperty, null, largeInteger, null);
            int lowPart = (int)largeInteger.GetType().InvokeMember("LowPart", BindingFlags.GetProperty, null, largeInteger, null);
            _minPasswordAge = TimeSpan.FromTicks(-(((long)highPart << 32) | (uint)lowPart));
        }

        public int MinPasswordLength
        {
            get
            {
                return _minPasswordLength;
            }
        }

        public int PasswordHistoryLength
        {
            get
            {
                return _passwordHistoryLength;
            }
        }

        public TimeSpan MinPasswordAge
        {
            get
            {
                return _minPasswordAge;
            }
        }
    }
}
