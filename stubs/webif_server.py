#!/usr/bin/env python3
"""Stand-in for the host's web interface (waconfig), on this machine only.

It answers GET /waconfig/api/version, the request that the WakeUpMqttBrokerReceiver service
sends when it starts, with the version of this stand-in, and prints each request that
arrives, so a run can see it. Any other path is 404.
Usage: python3 stubs/webif_server.py [port]   (default 80, bound to 127.0.0.1)
"""
import http.server
import json
import sys

VERSION = "stand-in 1.0"


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        print("GET " + self.path, flush=True)
        if self.path.rstrip("/") != "/waconfig/api/version":
            self.send_error(404)
            return
        body = json.dumps({"version": VERSION}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, fmt, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 80
    http.server.HTTPServer(("127.0.0.1", port), Handler).serve_forever()
