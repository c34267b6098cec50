#!/usr/bin/env python3
"""Stand-in for the update server, which cannot be had here. Given a folder of setup files named
"<name>-Setup-<version>.msi" (as 설치파일받기 names them), it serves
  GET /latest.json  -> {"version", "url", "size", "sha256"} of the newest setup file (size and SHA-256
                       computed from the file, url pointing back at this server)
  GET /<file name>  -> that file.

Usage: python3 stubs/update-server/server.py PORT FOLDER   (listens on 127.0.0.1)
"""
import hashlib
import json
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote

PORT, FOLDER = int(sys.argv[1]), sys.argv[2]
NAME = re.compile(r"-Setup-(\d+(?:\.\d+)*)\.msi$")


def newest():
    files = [(tuple(map(int, m.group(1).split("."))), n, m)
             for n in os.listdir(FOLDER) if (m := NAME.search(n))]
    return max(files, default=None)


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path == "/latest.json":
            found = newest()
            if found is None:
                return self.send_error(404)
            _, name, match = found
            with open(os.path.join(FOLDER, name), "rb") as f:
                data = f.read()
            body = json.dumps({"version": match.group(1), "url": f"http://127.0.0.1:{PORT}/{name}",
                               "size": len(data), "sha256": hashlib.sha256(data).hexdigest()}).encode()
            kind = "application/json"
        else:
            path = os.path.join(FOLDER, os.path.basename(unquote(self.path)))
            if not os.path.isfile(path):
                return self.send_error(404)
            with open(path, "rb") as f:
                body = f.read()
            kind = "application/octet-stream"
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
