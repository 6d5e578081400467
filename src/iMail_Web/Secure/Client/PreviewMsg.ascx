<%@ Control Language="C#" Inherits="Priveren.Web.Client.PreviewMsg" %>
<%@ Register TagPrefix="CE" Namespace="CuteEditor" Assembly="CuteEditor" %>
<input type="hidden" id="hdnEnvelopeStatus" runat="server" />
<asp:Panel id="pnlMessage" runat="server">
  <div id="divOneLineHeader" style="display:none">
    <asp:Label id="lblMainHeaderData" runat="server" /> <asp:Label id="lblHeaderDateTime" runat="server" />
    <a href="#" onclick="showHideEnvelopeDiv();return false;"><asp:Label id="lblShowHideEnvText" runat="server" /></a>
    <a href="#" onclick="window.print();return false;"><asp:Label id="lblPrint1" runat="server" /></a>
  </div>
  <div id="divEnvelope">
    <a id="hrefHeader" href="#" onclick="showHideHeaderDiv();return false;"><asp:Label id="lblShowHeader" runat="server" /></a>
    | <a href="#" onclick="window.print();return false;"><asp:Label id="lblPrint2" runat="server" /></a>
    | <a href="#" onclick="showHideEnvelopeDiv();return false;"><asp:Label id="lblHideEnvelope" runat="server" /></a>
    <div id="divHeader" style="display:none"><asp:Label id="lblHeader" runat="server" /></div>
    <table class="Envelope">
      <tr><td><asp:Label id="lblFromLabel" runat="server" /></td><td><asp:Label id="lblFrom" runat="server" />
        <asp:LinkButton id="lnkAddContact" OnClick="btn_AddContactClick" runat="server" />
        <asp:LinkButton id="lnkShowFolderSelection" runat="server" />
        <asp:Label id="lblContactMessage" runat="server" />
        <div id="divSaveContact" style="display:none">
          <asp:Label id="lblSaveContact" runat="server" /> <asp:DropDownList id="drpContactFolders" runat="server" />
          <asp:Button id="btnSave" OnClick="btn_AddContactClick" runat="server" /> <asp:Button id="btnCancel" runat="server" />
        </div></td></tr>
      <tr><td><asp:Label id="lblToLabel" runat="server" /></td><td><asp:Label id="lblTo" runat="server" /></td></tr>
      <tr><td><asp:Label id="lblCcLabel" runat="server" /></td><td><asp:Label id="lblCc" runat="server" /></td></tr>
      <tr><td><asp:Label id="lblDateLabel" runat="server" /></td><td><asp:Label id="lblDate" runat="server" /></td></tr>
      <tr><td><asp:Label id="lblSubjectLabel" runat="server" /></td><td><asp:Label id="lblSubject" runat="server" /></td></tr>
    </table>
    <asp:Label id="lblAttachments" CssClass="Attachments" runat="server" />
  </div>
  <CE:Editor id="txtMessage" Visible="false" runat="server" />
  <div class="MessageBody"><asp:Label id="lblMessage" runat="server" /></div>
</asp:Panel>
<asp:Panel id="pnlNothingToPreview" Visible="false" runat="server"><asp:Label id="lblNothingToPreview" runat="server" /></asp:Panel>
<script type="text/javascript">
function ShowHideSaveContactDiv() {
  var div = document.getElementById('divSaveContact');
  div.style.display = div.style.display == 'none' ? 'block' : 'none';
}
function SaveContact() {
  <%= Page.ClientScript.GetPostBackEventReference(btnSave, "") %>;
}
function showHideEnvelopeDiv() {
  var show = document.getElementById('divEnvelope').style.display == 'none' ? 'block' : 'none';
  document.getElementById('divEnvelope').style.display = show;
  document.getElementById('divOneLineHeader').style.display = show == 'block' ? 'none' : 'block';
  document.getElementById('<%= hdnEnvelopeStatus.ClientID %>').value = show;
}
</script>
<asp:Literal id="litJScript" runat="server" />
