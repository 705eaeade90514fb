<%@ Page Language="C#" AutoEventWireup="true" Inherits="WaCloudWhitelist.EventGroup" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Event groups</title>
</head>
<body>
    <h1>Event groups: <%: ProjInfo.ProjName %> / <%: ProjInfo.ScadaName %> (<%: TBName %>)</h1>
    <table>
        <tr><th>Id</th><th>Name</th><th>Description</th><th>Type</th><th></th></tr>
        <% foreach (var e in eventList) { %>
        <tr><td><%= e.EventId %></td><td><%: e.EventName %></td><td><%: e.Descript %></td><td><%= e.EventType %></td>
            <td><a href="EventGroupForm.aspx?pid=<%= ProjInfo.ProjID %>&amp;nid=<%= ProjInfo.ScadaID %>&amp;tb=<%= tbtype %>&amp;eid=<%= e.EventId %>">Edit</a>
                <button type="button" onclick="remove(<%= e.EventId %>)">Delete</button></td></tr>
        <% } %>
    </table>
    <p><a href="EventGroupForm.aspx?pid=<%= ProjInfo.ProjID %>&amp;nid=<%= ProjInfo.ScadaID %>&amp;tb=<%= tbtype %>">New event group</a></p>
    <script>
        function remove(eventId) {
            var x = new XMLHttpRequest();
            x.open('POST', 'EventGroup.aspx/Delete');
            x.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
            x.onload = function () { location.reload(); };
            x.send(JSON.stringify({ eventId: eventId }));
        }
    </script>
</body>
</html>
