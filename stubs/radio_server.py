#!/usr/bin/env python3
"""Stand-in for radiko's and NHK's programme-guide servers, which cannot be reached here.

    python3 stubs/radio_server.py PORT

Listens on 127.0.0.1:PORT. The program reaches it through http_proxy=http://127.0.0.1:PORT,
so each request line holds the whole URL. It answers, in the shapes that RadioEpg parses:
  http://radiko.jp/v2/station/list/AREA.xml                 the stations of an area
  http://radiko.jp/v3/program/date/YYYYMMDD/AREA.xml        an area's guide of a broadcast day
  http://radiko.jp/v3/program/today/AREA.xml                the same for today
  http://api.nhk.or.jp/v2/pg/list/AREA/SERVICE/YYYY-MM-DD.json?key=...
Every answer is worked out, for the date asked, from the weekly timetable in radio_data.json
beside this file (a broadcast day runs from 05:00 to 29:00). An area without stations gets an
empty list; anything else is 404.
"""
import datetime
import json
import os
import re
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape, quoteattr

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "radio_data.json"), encoding="utf-8") as f:
    DATA = json.load(f)


def programmes(timetable, day):
    """(start, end, programme) of a broadcast day, from a list of weekly programmes."""
    weekday = (day.weekday() + 1) % 7  # 0 is Sunday
    result = []
    for p in timetable:
        if "days" in p and weekday not in p["days"]:
            continue
        hour, minute = map(int, p["time"].split(":"))
        start = datetime.datetime(day.year, day.month, day.day) + datetime.timedelta(hours=hour, minutes=minute)
        result.append((start, start + datetime.timedelta(minutes=p["min"]), p))
    return sorted(result, key=lambda r: r[0])


def broadcast_today():
    now = datetime.datetime.now()
    return (now - datetime.timedelta(hours=5)).date()


def station_list(area):
    rows = ["<station><id>%s</id><name>%s</name></station>" % (escape(tag), escape(DATA["stations"][tag]["name"]))
            for tag in DATA["areas"].get(area, [])]
    return '<?xml version="1.0" encoding="UTF-8"?>\n<stations area_id=%s>%s</stations>' % (quoteattr(area), "".join(rows))


def radiko_guide(area, day):
    stations = []
    for tag in DATA["areas"].get(area, []):
        progs = []
        for start, end, p in programmes(DATA["stations"][tag]["programs"], day):
            progs.append('<prog ft="%s" to="%s" ftl="%s" tol="%s" dur="%d"><title>%s</title><pfm>%s</pfm><info>%s</info></prog>' % (
                start.strftime("%Y%m%d%H%M%S"), end.strftime("%Y%m%d%H%M%S"), start.strftime("%H%M"), end.strftime("%H%M"),
                (end - start).total_seconds(), escape(p["title"]), escape(p.get("pfm", "")), escape(p.get("info", ""))))
        stations.append('<station id=%s><name>%s</name><progs><date>%s</date>%s</progs></station>' % (
            quoteattr(tag), escape(DATA["stations"][tag]["name"]), day.strftime("%Y%m%d"), "".join(progs)))
    return '<?xml version="1.0" encoding="UTF-8"?>\n<radiko><stations>%s</stations></radiko>' % "".join(stations)


def nhk_guide(area, service, day):
    items = []
    for start, end, p in programmes(DATA["nhk"].get(area, {}).get(service, []), day):
        items.append({"start_time": start.strftime("%Y-%m-%dT%H:%M:%S"), "end_time": end.strftime("%Y-%m-%dT%H:%M:%S"),
                      "title": p["title"], "act": p.get("pfm", ""), "content": p.get("info", ""), "genres": p.get("genres", [])})
    return json.dumps({"list": {service: items}}, ensure_ascii=False)


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        host = url.netloc or self.headers.get("Host", "")
        body = None
        try:
            if host == "radiko.jp":
                m = re.fullmatch(r"/v2/station/list/(\w+)\.xml", url.path)
                if m:
                    body, kind = station_list(m.group(1)), "text/xml"
                m = re.fullmatch(r"/v3/program/(?:date/(\d{8})|today)/(\w+)\.xml", url.path)
                if m:
                    day = datetime.datetime.strptime(m.group(1), "%Y%m%d").date() if m.group(1) else broadcast_today()
                    body, kind = radiko_guide(m.group(2), day), "text/xml"
            elif host == "api.nhk.or.jp":
                m = re.fullmatch(r"/v2/pg/list/(\w+)/(\w+)/(\d{4}-\d{2}-\d{2})\.json", url.path)
                if m:
                    day = datetime.datetime.strptime(m.group(3), "%Y-%m-%d").date()
                    body, kind = nhk_guide(m.group(1), m.group(2), day), "application/json"
        except ValueError:
            body = None
        if body is None:
            self.send_error(404)
            return
        data = body.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", kind + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    print("radio_server: listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()
