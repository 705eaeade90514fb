<%@ Page Language="C#" AutoEventWireup="true" Inherits="ExlViewer.addTemplate" %>
<% if (!isAuth) { Response.Redirect(redirectUrl); return; } %>
<!DOCTYPE html>
<html>
<head><title>Add template</title></head>
<body>
<form id="form1" runat="server">
<h1>Add template</h1>
<p>Workbook <asp:FileUpload ID="uploadTemplate" runat="server" />
<asp:RequiredFieldValidator ID="emptyCheck" runat="server" ControlToValidate="uploadTemplate" ErrorMessage="*" EnableClientScript="false" />
<asp:RegularExpressionValidator ID="extensionCheck" runat="server" ControlToValidate="uploadTemplate" ValidationExpression=".*\.([xX][lL][sS][xXmM]?)$" ErrorMessage=".xls, .xlsx, .xlsm" EnableClientScript="false" /></p>
<p>Preview <asp:FileUpload ID="uploadPreview" runat="server" />
<asp:RegularExpressionValidator ID="imgExtCheck" runat="server" ControlToValidate="uploadPreview" ValidationExpression=".*\.([jJ][pP][gG]|[pP][nN][gG])$" ErrorMessage=".jpg, .png" EnableClientScript="false" /></p>
<p>Description <input type="text" name="templateDescription" /></p>
<p>Type <select name="templateType"><option value="0">Values</option><option value="1">Alarm</option><option value="2">Action</option><option value="3">Event</option></select></p>
<asp:Button ID="submitTemplate" runat="server" Text="Add" OnClick="submitTemplate_Click" />
<p><a href="templateList.aspx?idbw=<%: pubicIdbw %>">Templates</a></p>
</form>
</body>
</html>
