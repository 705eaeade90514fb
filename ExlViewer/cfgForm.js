// The choices of the report forms (Rptconfig.aspx, UpdateCfg.aspx): the tag pick list follows the
// data source, and the filter fields offer what the page methods of Rptconfig.aspx answer.
function pageMethod(name, done) {
    var r = new XMLHttpRequest();
    r.open("POST", "Rptconfig.aspx/" + name);
    r.setRequestHeader("Content-Type", "application/json; charset=utf-8");
    r.onload = function () { if (r.status == 200) done(JSON.parse(r.responseText).d); };
    r.send("{}");
}
// Fills a datalist with the names, as "A$B$" or a list.
function offer(id, names) {
    var l = document.getElementById(id);
    (typeof names == "string" ? names.split("$") : names).forEach(function (n) {
        if (!n) return;
        var o = document.createElement("option");
        o.value = n;
        l.appendChild(o);
    });
}
// lists: the tags of each data source; ODBC's come from getODBCNormalTagList. A tag already
// chosen stays in the right list only.
function showTags(lists) {
    var left = document.getElementById("tagsLeftList"), right = document.getElementById("tagsRightList");
    function fill(tags) {
        var chosen = [].map.call(right.options, function (o) { return o.value; });
        left.options.length = 0;
        tags.forEach(function (t) { if (chosen.indexOf(t) < 0) left.add(new Option(t, t)); });
    }
    var src = document.forms[0].dataSrc.value;
    if (src == 1) pageMethod("getODBCNormalTagList", fill); else fill(lists[src] || []);
}
