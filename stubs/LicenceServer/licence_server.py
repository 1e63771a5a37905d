#!/usr/bin/env python3
"""Stand-in for the licence server that LicenceChecker asks (the real one cannot be had here).
It listens on 127.0.0.1:<port> and refuses every installation: HTTP 403 with the reason as text.
Usage: python3 licence_server.py <port>"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Refuse(BaseHTTPRequestHandler):
    def do_GET(self):
        body = "Brak licencji dla tej instalacji.".encode("utf-8")
        self.send_response(403)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Refuse).serve_forever()
