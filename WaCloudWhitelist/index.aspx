<%@ Page Language="C#" AutoEventWireup="true" Inherits="WaCloudWhitelist.index" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: WhitelistTitle %> whitelist</title>
</head>
<body>
    <form id="form1" runat="server" onsubmit="return false;">
        <h1><%: WhitelistTitle %> whitelist</h1>
        <p>Project <%: ProjInfo.ProjName %> (<%= ProjInfo.ProjID %>), node <%: ProjInfo.ScadaName %> (<%= ProjInfo.ScadaID %>) <%: ProjInfo.ScadaDesc %>
            <% if (ProjInfo.BackupNodeId > 0) { %>, backup node <%: ProjInfo.BackupNodeName %> (access <%= ProjInfo.BackupAccRight %>)<% } %></p>
        <% if (tbtype == 1 && WaCloudWhitelist.ServerConfig.Instance.VisibleFuncEventGroup()) { %>
        <p><a href="EventGroup.aspx?pid=<%= ProjInfo.ProjID %>&amp;nid=<%= ProjInfo.ScadaID %>&amp;tb=<%= tbtype %>">Event groups</a></p>
        <% } %>
        <% if (!isConfig9) { %><p><a href="<%: SigninPage %>">Sign in again</a></p><% } %>

        <h2>Tags</h2>
        <p>
            <button type="button" onclick="load('AccureType')">Accumulated</button>
            <button type="button" onclick="load('CalcType')">Calculated</button>
            <button type="button" onclick="load('ConType')">Constant</button>
            <button type="button" onclick="load('SysType')">System</button>
            <span id="comports"></span>
            <button type="button" onclick="load('SettedType')">Whitelisted</button>
            <input type="text" id="searchName" /> <button type="button" onclick="load('SearchType', '', 1, document.getElementById('searchName').value)">Search</button>
        </p>
        <p>Default deadband: <%= DefaultDeadband %></p>
        <div id="tags"></div>
        <p><button type="button" onclick="save('whiteList')">Save whitelist</button> <span id="status"></span></p>

        <h2>Connection</h2>
        <div id="connection">
        <% object conn = tbtype == 0 ? (object)WAMQTTConnection : WISEMQTTConnection;
           if (conn != null) foreach (var p in conn.GetType().GetProperties()) if (p.PropertyType == typeof(string)) { %>
            <p><%: p.Name %> <input type="text" name="<%: p.Name %>" value="<%: p.GetValue(conn, null) %>" /></p>
        <% } %>
        </div>
        <p><button type="button" onclick="save('connection')">Save connection</button> <button type="button" onclick="save('all')">Save all</button></p>
    </form>
    <script>
        var pid = <%= ProjInfo.ProjID %>, nid = <%= ProjInfo.ScadaID %>, tb = <%= tbtype %>;
        var comData = <%= ComDataStr %>;
        var last = { tagType: '' };
        // [add key, dis key, row value]: ActionWhitelist's form arrays, one entry a row.
        var fields = [['addTags', 'disTags', 'name'], ['addTagTables', 'disTables', 'table'], ['addDeadband', 'disDeadband', 'deadband'],
            ['addTagTypes', 'disTagTypes', 'typewa'], ['adddeviceIdbw', 'disdeviceIdbw', 'device'], ['addcomportIdbw', 'discomportIdbw', 'comport'],
            ['addcloudLog', 'discloudLog', 'cloudlog'], ['addarrSize', 'disarrSize', 'arraysize'], ['addDevName', 'disDevName', 'devname'],
            ['addComportNbr', 'disComportNbr', 'comnbr'], ['addScantype', 'disScantype', 'scantype']];

        function post(url, form, done) {
            var x = new XMLHttpRequest();
            x.open('POST', url);
            x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
            x.onload = function () { done(x.responseText); };
            x.send(new URLSearchParams(form).toString());
        }
        function load(tagType, query, page, searchName) {
            last = { tagType: tagType, query: query || '&devicename=', searchName: searchName };
            var form = { tagType: tagType };
            if (searchName !== undefined) form.searchName = encodeURIComponent(searchName);
            post('TagInfo.aspx?pid=' + pid + '&nid=' + nid + '&tbtype=' + tb + '&page=' + (page || 1) + last.query, form,
                function (html) { document.getElementById('tags').innerHTML = html; });
        }
        comData.forEach(function (c) {
            var b = document.createElement('button');
            b.type = 'button';
            b.textContent = 'Port ' + c.ComportNbr + ' ' + c.InterfaceName;
            b.onclick = function () { load('Device_' + c.ComportID); };
            document.getElementById('comports').appendChild(b);
        });
        document.getElementById('tags').onclick = function (e) {
            var d = e.target.dataset;
            if (d.page) load(last.tagType, last.query, d.page, last.searchName);
            else if (d.deviceid) load('DeviceType', '&comportid=' + d.comportid + '&deviceid=' + d.deviceid + '&devicename=' + encodeURIComponent(d.devicename)
                + '&comportNbr=' + d.comportnbr + '&deviceUID=' + d.deviceuid);
        };
        function save(dataType) {
            var form = { tagType: last.tagType };
            if (dataType != 'connection') {
                var lists = {};
                fields.forEach(function (f) { lists[f[0]] = []; lists[f[1]] = []; });
                document.querySelectorAll('#tags tr[data-name]').forEach(function (tr) {
                    var up = tr.querySelector('.upload').checked;
                    fields.forEach(function (f) {
                        var input = tr.querySelector('.' + f[2]);
                        lists[up ? f[0] : f[1]].push(!input ? tr.dataset[f[2]] : input.type == 'checkbox' ? String(input.checked) : input.value);
                    });
                });
                for (var key in lists) form[key] = encodeURIComponent(lists[key].join(','));
            }
            if (dataType != 'whiteList')
                document.querySelectorAll('#connection input').forEach(function (i) { form[i.name] = i.value; });
            post('ActionWhitelist.aspx?pid=' + pid + '&nid=' + nid + '&tbtype=' + tb + '&dataType=' + dataType, form,
                function (text) { document.getElementById('status').textContent = text.trim() || 'saved'; });
        }
    </script>
</body>
</html>
