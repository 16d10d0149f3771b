<%@ Page Language="C#" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Assembly Name="LanveLio.WebParts.ChangePassword" %>
<script runat="server">
    // As SharePoint does, the part is added once the page's controls are initialised, with the
    // settings that a web part definition file gives it; the stand-in then restores the stored ones.
    void Page_Init(object sender, EventArgs e)
    {
        LanveLio.WebParts.ChangePassword part = new LanveLio.WebParts.ChangePassword();
        part.ID = "Part";
        part.TitleText = "LanveLio Change Password";
        part.Fqdn = "lanvelio.example";
        part.Skin = "Standard";
        Zone.Controls.Add(part);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>ChangePassword web part</title></head>
<body>
  <form runat="server">
    <asp:PlaceHolder ID="Zone" runat="server" />
    <SharePoint:ToolPane ID="ToolPane" runat="server" WebPartID="Part" />
  </form>
</body>
</html>
