using System;

namespace LanveLio.WebParts
{
    /// <summary>
    /// All offered password policies are within this property set.
    /// </summary>
    [Flags()]
    public enum PasswordPolicy
    {
        DOMAIN_PASSWORD_COMPLEX = 0x1,
        DOMAIN_PASSWORD_NO_ANON_CHANGE = 0x2,
        DOMAIN_PASSWORD_NO_CLEAR_CHANGE = 0x4,
        DOMAIN_LOCKOUT_ADMINS = 0x8,
        DOMAIN_PASSWORD_STORE_CLEARTEXT = 0x10,
        DOMAIN_REFUSE_PASSWORD_CHANGE = 0x20

    }
}
