#!/usr/bin/env python3
"""Stand-in for the host's report-value service that ElviRio's MongoHelper asks (001).

GET /api/reportvalue?nid=&rptid=&type=&date=yyyy-MM-dd&shift=&year=&month= with the header
Authorization: <a password of pUserPassword>. Answers {"error": 0, "result": {"ReportValue":
[...]}}: for each tag of the report and type in pSchReportTag (SeqNbr order) its TimeLine (one
entry per time slot of the period, in order, with Value "" where BwAnalogTable has no rows for
it; empty TimeLines where no tag has rows in the period, ElviRio's no-data case) and its
summaries, computed from the slots that have values:
  type 1 (shift): the slots of the shift `shift` (pSchReport ShiftStartTime, ShiftInterval:
         slot minutes * 65536 + shift minutes), a shift may pass midnight;
  type 2 (daily): the 24 hours of `date`;
  type 3 (monthly): the days of `month` of `year`.
A slot's value follows the tag's DispMethod (1 avg of AvgValue, 2 max of MaxValue, 3 min of
MinValue, 4 the last LastValue, 5 sum of AvgValue) times DispFactor, with DispDigit decimals.
The summaries are the maximum, minimum, average, last and total of the slot values; which are
enabled follows the report's ReportSummary byte for the type (bits max, min, avg, last, total).

Usage: python3 stubs/reportvalue_server.py [port] [database]  (127.0.0.1, port 8010, the
database $BW_HOST_DIR/config/bwCfg.mdb, by default /opt/bwhost).
"""
import calendar
import datetime
import json
import os
import sqlite3
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8010
DB = sys.argv[2] if len(sys.argv) > 2 else os.path.join(
    os.environ.get("BW_HOST_DIR", "/opt/bwhost"), "config", "bwCfg.mdb")


def slots(db, rptid, rtype, day, shift):
    """[(label, [(date 'MM/dd/yyyy', first minute, last minute), ...])] of the report's rows;
    a slot that crosses midnight reads two dates."""
    if rtype == 3:
        n = calendar.monthrange(day.year, day.month)[1]
        return [(str(d), [(day.replace(day=d).strftime("%m/%d/%Y"), 0, 1439)]) for d in range(1, n + 1)]
    if rtype == 2:
        return [("%02d:00-%02d:59" % (h, h), [(day.strftime("%m/%d/%Y"), h * 60, h * 60 + 59)])
                for h in range(24)]
    row = db.execute("SELECT ShiftStartTime, ShiftInterval FROM pSchReport WHERE ReportId = ?",
                     (rptid,)).fetchone()
    start, interval = row
    shift_len, slot_len = interval % 65536, interval // 65536
    out, m = [], start + (shift - 1) * shift_len
    for _ in range(shift_len // slot_len):
        d = day + datetime.timedelta(days=m // 1440)
        a, b = m % 1440, (m + slot_len - 1) % 1440
        ranges = [(d.strftime("%m/%d/%Y"), a, b)] if a <= b else \
            [(d.strftime("%m/%d/%Y"), a, 1439), ((d + datetime.timedelta(days=1)).strftime("%m/%d/%Y"), 0, b)]
        out.append(("%02d:%02d-%02d:%02d" % (a // 60, a % 60, b // 60, b % 60), ranges))
        m += slot_len
    return out


def minutes(logtime):
    h, m = logtime.split(":")[:2]
    return int(h) * 60 + int(m)


def report_values(db, q):
    nid, rptid, rtype = int(q["nid"]), int(q["rptid"]), int(q["type"])
    day = datetime.datetime.strptime(q["date"], "%Y-%m-%d").date()
    if rtype == 3:
        day = datetime.date(int(q.get("year", day.year)), int(q.get("month", day.month)), 1)
    summary = db.execute("SELECT ReportSummary FROM pSchReport WHERE ReportId = ?", (rptid,)).fetchone()
    if summary is None:
        return []
    bits = (summary[0] >> (8 * (rtype - 1))) & 0xFF
    tags = db.execute("SELECT SeqNbr, TagName, DispMethod, DispDigit, DispFactor FROM pSchReportTag"
                      " WHERE ReportId = ? AND ReportType = ? AND TagName <> '' ORDER BY SeqNbr",
                      (rptid, rtype)).fetchall()
    slot_list = slots(db, rptid, rtype, day, int(q.get("shift", 0)))
    out = []
    for seq, tag, method, digits, factor in tags:
        try:
            factor = float(factor)
        except (TypeError, ValueError):
            factor = 1.0
        fmt = "%%.%df" % (digits or 0)
        timeline, values = [], []
        for label, ranges in slot_list:
            rows = [r for date, a, b in ranges for r in db.execute(
                "SELECT LogTime, MaxValue, MinValue, AvgValue, LastValue FROM BwAnalogTable"
                " WHERE ProjNodeId = ? AND TagName = ? AND LogDate = ? ORDER BY LogTime",
                (nid, tag, date)) if a <= minutes(r[0]) <= b]
            if not rows:
                timeline.append({"Time": label, "Value": ""})
                continue
            if method == 2:
                v = max(r[1] for r in rows)
            elif method == 3:
                v = min(r[2] for r in rows)
            elif method == 4:
                v = rows[-1][4]
            elif method == 5:
                v = sum(r[3] for r in rows)
            else:
                v = sum(r[3] for r in rows) / len(rows)
            v *= factor
            values.append(v)
            timeline.append({"Time": label, "Value": fmt % v})
        item = {"SeqNbr": seq, "TagName": tag, "TimeLine": timeline}
        sums = [("Maximum", max), ("Minimum", min), ("Average", lambda x: sum(x) / len(x)),
                ("LastValue", lambda x: x[-1]), ("Total", sum)]
        for bit, (name, fn) in enumerate(sums):
            item[name] = fmt % fn(values) if values else ""
            item[name + "Enable"] = bool(bits >> bit & 1)
        out.append(item)
    if not any(v["Value"] for item in out for v in item["TimeLine"]):
        for item in out:
            item["TimeLine"] = []
    return out


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        if url.path.rstrip("/") != "/api/reportvalue":
            self.send_error(404)
            return
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        db = sqlite3.connect(DB)
        try:
            token = self.headers.get("Authorization", "")
            if not db.execute("SELECT 1 FROM pUserPassword WHERE Password = ?", (token,)).fetchone():
                body = {"error": 401, "message": "invalid token", "result": None}
            else:
                try:
                    body = {"error": 0, "result": {"ReportValue": report_values(db, q)}}
                except (KeyError, ValueError, TypeError) as ex:
                    body = {"error": 400, "message": "bad request: %s" % ex, "result": None}
        finally:
            db.close()
        data = json.dumps(body).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, fmt, *args):
        sys.stderr.write("reportvalue: " + fmt % args + "\n")


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
