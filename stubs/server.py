#!/usr/bin/env python3
"""Stand-in for the back-office web server, which can't be had here: answers the configuration
and takes the bug reports on the links of src/label.json, and prints each request's path and
form fields, a line each. Usage: server.py [folder of label files, stubs/labels by default]"""
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qsl, urlsplit

here = os.path.dirname(os.path.abspath(__file__))
labels = sys.argv[1] if len(sys.argv) > 1 else os.path.join(here, "labels")
with open(os.path.join(here, "..", "src", "label.json")) as f:
    links = json.load(f)
config = urlsplit(links["BackofficeLink"])
report = urlsplit(links["BugReportLink"]).path


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()
        fields = dict(parse_qsl(body, keep_blank_values=True))
        print(self.path, json.dumps(fields), flush=True)
        if self.path == config.path:
            try:
                with open(os.path.join(labels, fields.get("labelid", "") + ".json")) as f:
                    answer = dict(json.load(f), JsonSuccess=True)
            except OSError:
                answer = {"JsonSuccess": False}
            self.reply(json.dumps(answer))
        elif self.path == report:
            self.reply("OK")
        else:
            self.send_error(404)

    def reply(self, text):
        data = text.encode()
        self.send_response(200)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


server = HTTPServer(("127.0.0.1", config.port), Handler)
print("serving on", config.port, flush=True)
server.serve_forever()
