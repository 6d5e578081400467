<%@ Page Language="C#" Inherits="Priveren.Web.Client.MsgList" %>
<%@ Import Namespace="Priveren.Web.Resources" %>
<%@ Register TagPrefix="ComponentArt" Namespace="ComponentArt.Web.UI" Assembly="ComponentArt.Web.UI" %>
<%@ Register TagPrefix="priveren" Namespace="Priveren.Web.Common" Assembly="Priveren.Web.Client" %>
<%@ Register TagPrefix="uc" TagName="Search1" Src="Search1.ascx" %>
<html>
<head runat="server"><title></title><link rel="stylesheet" href="client.css"><script src="prototype.js"></script></head>
<body>
<form id="Form1" runat="server">
  <asp:Literal id="litRefresh" runat="server" />
  <input type="hidden" id="hdnIsSafari" runat="server" />
  <input type="hidden" id="hdnKeyPressAction" runat="server" />
  <input type="hidden" id="hdnSearchStatus" runat="server" />
  <input type="hidden" id="hdnTotalCount" runat="server" />
  <input type="hidden" id="hdnUnreadCount" runat="server" />
  <asp:Label id="lblHeader" CssClass="Header" runat="server" />
  <div class="Toolbar">
    <priveren:ImageLinkButton id="lnkCompose" runat="server" />
    <priveren:ImageLinkButton id="lnkReply" runat="server" />
    <priveren:ImageLinkButton id="lnkReplyAll" runat="server" />
    <priveren:ImageLinkButton id="lnkForward" runat="server" />
    <priveren:ImageLinkButton id="lnkDelete" runat="server" />
    <priveren:ImageLinkButton id="lnkMoveMsg" runat="server" />
    <priveren:ImageLinkButton id="lnkCheckMail" runat="server" />
    <priveren:ImageLinkButton id="lnkEmptyFolder" runat="server" />
  </div>
  <div id="divMove" style="display:none">
    <asp:Label id="lblMoveMsgText" runat="server" />
    <asp:DropDownList id="drpMoveToFolder" runat="server" />
    <asp:Button id="btnMoveMsgMove" runat="server" />
    <asp:Button id="btnMoveMsgCopy" runat="server" />
    <asp:Button id="btnMoveMsgCancel" runat="server" />
  </div>
  <table class="SearchBar"><tr>
    <td><div id="divSearchHeader"><asp:Label id="lblSearchForetext" runat="server" /></div></td>
    <td><div id="divSimpleSearch1"><asp:TextBox id="txtSearchKey" runat="server" /></div></td>
    <td><div id="divSimpleSearch2"><priveren:ImageLinkButton id="lnkGo" OnClick="lnkSearch_Click" runat="server" /></div></td>
    <td><div id="divSimpleSearch3"><a href="#" onclick="return ShowAdvancedSearch()"><%= ResourceText.GetString("AdvancedSearchText") %></a></div></td>
  </tr></table>
  <uc:Search1 id="ucSearch" runat="server" />
  <ComponentArt:ClientTemplate id="LoadingFeedbackTemplate" runat="server" />
  <ComponentArt:ClientTemplate id="SliderTemplate_Client" runat="server" />
  <div id="divGrid" onclick="RowClick(event)" oncontextmenu="ShowRowMenu(event)">
    <ComponentArt:Grid id="grdMsgList" PageSize="10" runat="server" OnNeedRebind="grdMsgList_NeedRebind" OnNeedDataSource="grdMsgList_NeedDataSource"
        OnPageIndexChanged="grdMsgList_PageIndexChanged" OnSortCommand="grdMsgList_SortCommand">
      <Levels>
        <ComponentArt:GridLevel>
          <Columns>
            <ComponentArt:GridColumn DataField="SeqNo" Visible="false" />
            <ComponentArt:GridColumn DataField="Unread" HeadingText="&nbsp;" />
            <ComponentArt:GridColumn DataField="Attachment" HeadingText="&nbsp;" />
            <ComponentArt:GridColumn DataField="To" Visible="false" />
            <ComponentArt:GridColumn DataField="From" />
            <ComponentArt:GridColumn DataField="Subject" />
            <ComponentArt:GridColumn DataField="Received" />
            <ComponentArt:GridColumn DataField="Size" />
          </Columns>
        </ComponentArt:GridLevel>
      </Levels>
    </ComponentArt:Grid>
  </div>
</form>
<script src="MsgList.js"></script>
</body>
</html>
