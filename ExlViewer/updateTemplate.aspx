<%@ Page Language="C#" AutoEventWireup="true" Inherits="ExlViewer.updateTemplate" %>
<% if (!isAuth) { Response.Redirect(redirectUrl); return; } %>
<!DOCTYPE html>
<html>
<head><title>Replace template</title></head>
<body>
<form id="form1" runat="server">
<h1>Replace template</h1>
<pre id="jsRptTempalte"><%: jsRptTempalte %></pre>
<p>Workbook <asp:FileUpload ID="updateTemplateFile" runat="server" />
<asp:RegularExpressionValidator ID="extensionCheck" runat="server" ControlToValidate="updateTemplateFile" ValidationExpression=".*\.([xX][lL][sS][xX]?)$" ErrorMessage=".xls, .xlsx" EnableClientScript="false" /></p>
<p>Preview <asp:FileUpload ID="uploadImage" runat="server" />
<asp:RegularExpressionValidator ID="imgExtCheck" runat="server" ControlToValidate="uploadImage" ValidationExpression=".*\.([jJ][pP][gG]|[pP][nN][gG])$" ErrorMessage=".jpg, .png" EnableClientScript="false" /></p>
<p>Description <input type="text" name="templateDescription" id="templateDescription" /></p>
<p>Type <select name="templateType" id="templateType"><option value="0">Values</option><option value="1">Alarm</option><option value="2">Action</option><option value="3">Event</option></select></p>
<asp:Button ID="updateSubmit" runat="server" Text="Save" OnClick="updateSubmit_Click" />
<p><a href="templateList.aspx?idbw=<%: pubicIdbw %>">Templates</a></p>
</form>
<script>
var t = <%= jsRptTempalte %>;
document.getElementById("templateDescription").value = t.description || "";
document.getElementById("templateType").value = t.type;
</script>
</body>
</html>
