<%@ Control Language="C#" Inherits="Priveren.Web.Client.Search1" %>
<%@ Import Namespace="Priveren.Web.Resources" %>
<div id="divSearch" style="display:none"><table class="Search">
  <tr><td><%= ResourceText.GetString("SearchFrom") %></td><td><asp:TextBox id="txtFrom" runat="server" /></td>
      <td><%= ResourceText.GetString("SearchTo") %></td><td><asp:TextBox id="txtTo" runat="server" /></td></tr>
  <tr><td><%= ResourceText.GetString("SearchSubject") %></td><td><asp:TextBox id="txtSubject" runat="server" /></td>
      <td><%= ResourceText.GetString("SearchBody") %></td><td><asp:TextBox id="txtBody" runat="server" /></td></tr>
  <tr><td></td><td colspan="3"><asp:CheckBox id="chkHasAttachment" runat="server" /> <%= ResourceText.GetString("SearchAttachment") %>
      <asp:Button id="btnSearch" OnClick="btnSearch_Click" runat="server" /></td></tr>
</table></div>
<asp:Label id="lblResults" CssClass="SearchResults" runat="server" />
