"""Stand-in for the update server http://updates.example/Gemini/, not the real one.

Usage: python3 update_server.py PORT FOLDER
Listens on 127.0.0.1:PORT as the proxy that http_proxy names, so requests come as
GET http://updates.example/Gemini/VersionInfo.dat; answers with FOLDER/Gemini/VersionInfo.dat, or 404.
"""
import http.server
import os
import sys
import urllib.parse


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        path = os.path.join(FOLDER, urllib.parse.urlsplit(self.path).path.lstrip("/"))
        if not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


FOLDER = sys.argv[2]
http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
