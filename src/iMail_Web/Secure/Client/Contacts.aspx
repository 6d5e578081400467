<%@ Page Language="C#" Inherits="Priveren.Web.Client.Contacts" %>
<%@ Import Namespace="Priveren.Web.Mail" %>
<%@ Import Namespace="Priveren.Web.Resources" %>
<html>
<head runat="server"><title></title><link rel="stylesheet" href="client.css"></head>
<body>
<form id="Form1" runat="server">
  <asp:Label id="lblHeader" CssClass="Header" runat="server" />
  <div class="Toolbar">
    <asp:DropDownList id="lstFolder" runat="server" />
    <asp:HyperLink id="lnkNewGroup" NavigateUrl="ContactGroup.aspx" runat="server" />
  </div>
  <asp:Repeater id="rptContacts" runat="server">
    <HeaderTemplate><table id="tblContacts" class="GridTable"><tr><th><%# ResourceText.GetString("lblNameColumn") %></th><th><%# ResourceText.GetString("lblAddressColumn") %></th></tr></HeaderTemplate>
    <ItemTemplate><tr><td><%# NameCell((ContactInfo)Container.DataItem) %></td><td><%# ((ContactInfo)Container.DataItem).emailaddress %></td></tr></ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
  </asp:Repeater>
</form>
</body>
</html>
