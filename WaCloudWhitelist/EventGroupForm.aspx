<%@ Page Language="C#" AutoEventWireup="true" Inherits="WaCloudWhitelist.EventGroupForm" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Event group</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Event group: <%: ProjInfo.ProjName %> / <%: ProjInfo.ScadaName %> (<%: TBName %>)</h1>
        <p>Trigger tags<br /><asp:ListBox ID="TriggerTags" runat="server" SelectionMode="Multiple" Rows="8" /></p>
        <p>Send tags<br /><asp:ListBox ID="SendTags" runat="server" SelectionMode="Multiple" Rows="8" /></p>
        <p>Name <input type="text" id="EventName" runat="server" maxlength="32" />
            <asp:CustomValidator ID="EventNameDuplicateValidate" runat="server" ControlToValidate="EventName" OnServerValidate="EventName_DuplicateValidate"
                EnableClientScript="false" Display="Dynamic" ErrorMessage="This name is used by another event group." /></p>
        <p>Description <input type="text" id="Description" runat="server" maxlength="64" /></p>
        <p>Type <asp:DropDownList ID="EventType" runat="server" AppendDataBoundItems="true"><asp:ListItem Value="" Text="(type)" /></asp:DropDownList></p>
        <p><asp:Button ID="FormSubmit" runat="server" Text="Save" OnClick="FormSubmit_Click" />
            <a href="EventGroup.aspx?pid=<%= ProjInfo.ProjID %>&amp;nid=<%= ProjInfo.ScadaID %>&amp;tb=<%= tbtype %>">Back</a></p>
    </form>
</body>
</html>
