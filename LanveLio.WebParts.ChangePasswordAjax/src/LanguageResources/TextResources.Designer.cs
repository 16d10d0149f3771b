namespace LanveLio.WebParts.LanguageResources {
    using System.Text;
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class TextResources {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TextResources() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("LanveLio.WebParts.LanguageResources.TextResources", typeof(TextResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string txtAuthMethUnknown {
            get {
                return ResourceManager.GetString("txtAuthMethUnknown", resourceCulture);
            }
        }
        
        internal static string txtChangePasswordButtonText {
            get {
                return ResourceManager.GetString("txtChangePasswordButtonText", resourceCulture);
            }
        }
        
        internal static string txtChangePasswordSuccess {
            get {
                return ResourceManager.GetString("txtChangePasswordSuccess", resourceCulture);
            }
        }
        
        internal static string txtConfirmNewPasswordLabel {
            get {
                return ResourceManager.GetString("txtConfirmNewPasswordLabel", resourceCulture);
            }
        }
        
        internal static string txtErrorAuthenticationFailed {
            get {
                return ResourceManager.GetString("txtErrorAuthenticationFailed", resourceCulture);
            }
        }
        
        internal static string txtErrorFillForm {
            get {
                return ResourceManager.GetString("txtErrorFillForm", resourceCulture);
            }
        }
        
        internal static string txtErrorFqdnError {
            get {
                return ResourceManager.GetString("txtErrorFqdnError", resourceCulture);
            }
        }
        
        internal static string txtErrorPasswordChangeFailed {
            get {
                return ResourceManager.GetString("txtErrorPasswordChangeFailed", resourceCulture);
            }
        }
        
        internal static string txtErrorPasswordConstraints {
            get {
                return ResourceManager.GetString("txtErrorPasswordConstraints", resourceCulture);
            }
        }
        
        internal static string txtErrorPasswordRequirementsNotMet {
            get {
                return ResourceManager.GetString("txtErrorPasswordRequirementsNotMet", resourceCulture);
            }
        }
        
        internal static string txtErrorPasswordsNotEqual {
            get {
                return ResourceManager.GetString("txtErrorPasswordsNotEqual", resourceCulture);
            }
        }
        
        internal static string txtErrorSettingsNotSet {
            get {
                return ResourceManager.GetString("txtErrorSettingsNotSet", resourceCulture);
            }
        }
        
        internal static string txtErrorUserNotFound {
            get {
                return ResourceManager.GetString("txtErrorUserNotFound", resourceCulture);
            }
        }
        
        internal static string txtLoggedOnAs {
            get {
                return ResourceManager.GetString("txtLoggedOnAs", resourceCulture);
            }
        }
        
        internal static string txtMinimumPasswordAge {
            get {
                return ResourceManager.GetString("txtMinimumPasswordAge", resourceCulture);
            }
        }
        
        internal static string txtNewPasswordLabel {
            get {
                return ResourceManager.GetString("txtNewPasswordLabel", resourceCulture);
            }
        }
        
        internal static string txtOldPasswordLabel {
            get {
                return ResourceManager.GetString("txtOldPasswordLabel", resourceCulture);
            }
        }
        
        internal static string txtUnknownUserNameOrBadPassword {
            get {
                return ResourceManager.GetString("txtUnknownUserNameOrBadPassword", resourceCulture);
            }
        }
    }
}
