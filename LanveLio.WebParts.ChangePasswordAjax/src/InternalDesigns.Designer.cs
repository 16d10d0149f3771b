namespace LanveLio.WebParts {
    using System.Text;
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class InternalDesigns {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal InternalDesigns() {
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("LanveLio.WebParts.InternalDesigns", typeof(InternalDesigns).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string cssManageADPasswordAccount {
            get {
                return ResourceManager.GetString("cssManageADPasswordAccount", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordAccountName {
            get {
                return ResourceManager.GetString("cssManageADPasswordAccountName", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordContainer {
            get {
                return ResourceManager.GetString("cssManageADPasswordContainer", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordControlCell {
            get {
                return ResourceManager.GetString("cssManageADPasswordControlCell", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordError {
            get {
                return ResourceManager.GetString("cssManageADPasswordError", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordErrorPanel {
            get {
                return ResourceManager.GetString("cssManageADPasswordErrorPanel", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordLabelCell {
            get {
                return ResourceManager.GetString("cssManageADPasswordLabelCell", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordNewPassword {
            get {
                return ResourceManager.GetString("cssManageADPasswordNewPassword", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordNewPasswordConfirm {
            get {
                return ResourceManager.GetString("cssManageADPasswordNewPasswordConfirm", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordOldPassword {
            get {
                return ResourceManager.GetString("cssManageADPasswordOldPassword", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordSubmitButton {
            get {
                return ResourceManager.GetString("cssManageADPasswordSubmitButton", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordSuccess {
            get {
                return ResourceManager.GetString("cssManageADPasswordSuccess", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordSuccessPanel {
            get {
                return ResourceManager.GetString("cssManageADPasswordSuccessPanel", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordTable {
            get {
                return ResourceManager.GetString("cssManageADPasswordTable", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordTableRow {
            get {
                return ResourceManager.GetString("cssManageADPasswordTableRow", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordTableRowStatus {
            get {
                return ResourceManager.GetString("cssManageADPasswordTableRowStatus", resourceCulture);
            }
        }
        
        internal static string cssManageADPasswordTitle {
            get {
                return ResourceManager.GetString("cssManageADPasswordTitle", resourceCulture);
            }
        }
        
        internal static string txtCopyRightText {
            get {
                return ResourceManager.GetString("txtCopyRightText", resourceCulture);
            }
        }
    }
}
