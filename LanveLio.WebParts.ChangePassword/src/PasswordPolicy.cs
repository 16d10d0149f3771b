/*
 * Defines PasswordPolicy, a set of domain password policy flags, each a distinct power of two.
 * Because of that they combine with bitwise OR and can be tested with bitwise AND; for example,
 * complex passwords (0x1) together with reversible storage (0x10) give 0x11.
 */
namespace LanveLio.WebParts
{
    using System;

    # region enum

    /// <summary>
    /// The Flags attribute makes ToString list the names of every set bit, so 0x11 prints as
    /// "DOMAIN_PASSWORD_COMPLEX, DOMAIN_PASSWORD_STORE_CLEARTEXT".
    /// </summary>
    [Flags()]
    public enum PasswordPolicy
    {
        /// <summary>
        /// If this flag is set, passwords must meet the complexity requirements of the domain.
        /// </summary>
        DOMAIN_PASSWORD_COMPLEX = 0x00000001,

        /// <summary>
        /// If this flag is set, connections to the server do not support null sessions.
        /// This policy is read-only. To modify it, update the
        /// RestrictAnonymous registry value (HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\LSA\RestrictAnonymous).
        /// </summary>
        DOMAIN_PASSWORD_NO_ANON_CHANGE = 0x00000002,

        /// <summary>
        /// If this flag is set, the domain controller does not store password
        /// changes locally and does not log them as changes that are to be
        /// replicated to other domain controllers.
        /// </summary>
        DOMAIN_PASSWORD_NO_CLEAR_CHANGE = 0x00000004,

        /// <summary>
        /// If this flag is set, the domain controller shall use domain credentials
        /// (instead of local machine credentials) to lock an account.
        /// Machine local accounts that are locked must be unlocked using the
        /// credentials of a domain account with administrator permissions.
        /// </summary>
        DOMAIN_LOCKOUT_ADMINS = 0x00000008,

        /// <summary>
        /// If this flag is set, the domain controller stores passwords using
        /// reversible encryption.
        /// </summary>
        DOMAIN_PASSWORD_STORE_CLEARTEXT = 0x00000010,

        /// <summary>
        /// If this flag is set, a password change via SAMR must conform to the
        /// password policy of the domain controller.
        /// </summary>
        DOMAIN_REFUSE_PASSWORD_CHANGE = 0x00000020
    }

    # endregion
}
