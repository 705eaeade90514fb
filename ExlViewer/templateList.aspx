<%@ Page Language="C#" AutoEventWireup="true" Inherits="ExlViewer.templateList" %>
<% if (!isAuth) { Response.Redirect(redirectUrl); return; } %>
<!DOCTYPE html>
<html>
<head><title>Templates</title></head>
<body>
<form id="form1" runat="server">
<h1>Templates (<span id="templateCount"><%= templateCount %></span>)</h1>
<p><a href="addTemplate.aspx?idbw=<%: pubicIdbw %>">Add template</a> | <a href="dispCfgList.aspx?idbw=<%: pubicIdbw %>">Reports</a></p>
<table id="templates" border="1"><tr><th>Template</th><th>Description</th><th>Type</th><th></th></tr></table>
<pre id="jsAllTempalteDetails"><%: jsAllTempalteDetails %></pre>
</form>
<script>
var all = <%= jsAllTempalteDetails %>, table = document.getElementById("templates");
all.forEach(function (t) {
    var row = table.insertRow(-1);
    row.insertCell(-1).textContent = t.name;
    row.insertCell(-1).textContent = t.description || "";
    row.insertCell(-1).textContent = t.type;
    var cell = row.insertCell(-1), edit = document.createElement("a"), others = document.createElement("select"), rm = document.createElement("button");
    edit.href = "updateTemplate.aspx?idbw=<%: pubicIdbw %>&template=" + encodeURIComponent(t.name);
    edit.textContent = "Replace";
    all.forEach(function (o) { if (o.name != t.name && o.type == t.type) others.add(new Option(o.name, o.name)); });
    rm.type = "button";
    rm.textContent = "Delete, reports to:";
    rm.onclick = function () {
        location.href = "rmTemplate.aspx?idbw=<%: pubicIdbw %>&template=" + encodeURIComponent(t.name) + "&type=" + t.type + "&replace=" + encodeURIComponent(others.value);
    };
    cell.appendChild(edit); cell.appendChild(document.createTextNode(" ")); cell.appendChild(rm); cell.appendChild(others);
});
</script>
</body>
</html>
