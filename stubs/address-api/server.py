#!/usr/bin/env python3
"""Stand-in for the public road-address search API (business.juso.go.kr/addrlink/addrLinkApi.do),
which cannot be reached here. It answers AddressService's GET (confmKey, currentPage, countPerPage,
keyword, resultType=json) with the API's JSON shape, searching addresses.csv (real public buildings)
for rows that contain every word of the keyword. A missing key gets E0001, an empty keyword E0005.

Usage: python3 stubs/address-api/server.py PORT   (listens on 127.0.0.1)
"""
import csv
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "addresses.csv"), encoding="utf-8") as f:
    ROWS = list(csv.DictReader(f))


def answer(query):
    get = lambda name, default="": query.get(name, [default])[0]
    page, per = int(get("currentPage", "1")), int(get("countPerPage", "10"))
    keyword = get("keyword").strip().lower()

    def reply(code, message, found=None):
        common = {"errorCode": code, "errorMessage": message, "totalCount": str(len(found or [])),
                  "currentPage": str(page), "countPerPage": str(per)}
        juso = None if found is None else found[(page - 1) * per:page * per]
        return {"results": {"common": common, "juso": juso}}

    if not get("confmKey"):
        return reply("E0001", "승인되지 않은 KEY 입니다.")
    if not keyword:
        return reply("E0005", "검색어가 입력되지 않았습니다.")
    found = [dict(row) for row in ROWS if all(w in " ".join(row.values()).lower() for w in keyword.split())]
    return reply("0", "정상", found)


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        body = json.dumps(answer(parse_qs(urlparse(self.path).query)), ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json;charset=UTF-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
