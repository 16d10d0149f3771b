/*
 * Stand-in for the SharePoint host (not SharePoint itself): the site, the current user's
 * permissions and the setup path, answered from the example site's web.config.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Configuration;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPBasePermissions : long
    {
        ViewListItems = 1L << 0,
        AddListItems = 1L << 1,
        EditListItems = 1L << 2,
        DeleteListItems = 1L << 3,
        CancelCheckout = 1L << 4,
        ManagePersonalViews = 1L << 5,
        ManageLists = 1L << 6,
        Open = 1L << 7,
        ViewPages = 1L << 8,
        AddAndCustomizePages = 1L << 9,
        ApplyThemeAndBorder = 1L << 10,
        ApplyStyleSheets = 1L << 11,
        CreateSSCSite = 1L << 12,
        CreateGroups = 1L << 13,
        BrowseDirectories = 1L << 14,
        BrowseUserInfo = 1L << 15,
        AddDelPrivateWebParts = 1L << 16,
        UpdatePersonalWebParts = 1L << 17
    }

    /// <summary>
    /// The site the current request belongs to.
    /// </summary>
    public class SPWeb
    {
        private readonly HttpContext _context;

        internal SPWeb(HttpContext context)
        {
            _context = context;
        }

        public string Url
        {
            get { return _context.Request.Url.GetLeftPart(UriPartial.Authority) + _context.Request.ApplicationPath; }
        }

        /// <summary>
        /// True when the current user holds every requested permission.
        /// </summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return (StandInSettings.UserPermissions & permissionMask) == permissionMask;
        }
    }

    public class SPContext
    {
        public static SPContext Current
        {
            get { return new SPContext(); }
        }

        public SPWeb Web
        {
            get { return new SPWeb(HttpContext.Current); }
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The stand-in's own settings, read from the site's appSettings.
    /// </summary>
    public static class StandInSettings
    {
        /// <summary>
        /// "SharePoint.UserPermissions": SPBasePermissions names separated by commas; all when unset.
        /// </summary>
        public static SPBasePermissions UserPermissions
        {
            get
            {
                string value = WebConfigurationManager.AppSettings["SharePoint.UserPermissions"];
                if (value == null)
                    return (SPBasePermissions)(-1L);
                return value.Trim().Length == 0 ? 0 : (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), value);
            }
        }

        /// <summary>
        /// "SharePoint.WebPartStorage": the file that keeps the parts' settings, relative to the site's folder.
        /// </summary>
        public static string WebPartStorageFile
        {
            get { return Path.Combine(HttpRuntime.AppDomainAppPath, WebConfigurationManager.AppSettings["SharePoint.WebPartStorage"]); }
        }

        /// <summary>
        /// "SharePoint.SetupPath": the setup root, relative to the site's folder.
        /// </summary>
        public static string SetupPath
        {
            get
            {
                string path = Path.GetFullPath(Path.Combine(HttpRuntime.AppDomainAppPath, WebConfigurationManager.AppSettings["SharePoint.SetupPath"]));
                return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
            }
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        public static string GetGenericSetupPath(string subDirectory)
        {
            return StandInSettings.SetupPath + subDirectory;
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public class SPControl
    {
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return new SPWeb(context);
        }
    }
}
