#!/usr/bin/env python3
"""Stand-in for the Telegram Bot API, which can't be reached from here.

Serves GET /bot<token>/sendMessage?chat_id=...&text=... on 127.0.0.1 at the given port and answers
as the API does. Every accepted message is printed to stdout as one JSON line (chat, text).
Usage: python3 stubs/telegram_api_stub.py PORT
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlparse


class Handler(BaseHTTPRequestHandler):
    message_id = 0

    def do_GET(self):
        url = urlparse(self.path)
        query = parse_qs(url.query)
        chat, text = query.get("chat_id", [""])[0], query.get("text", [""])[0]
        if not (url.path.startswith("/bot") and url.path.endswith("/sendMessage")):
            self.answer(404, {"ok": False, "error_code": 404, "description": "Not Found"})
        elif not chat or not text:
            self.answer(400, {"ok": False, "error_code": 400,
                              "description": "Bad Request: " + ("chat_id is empty" if not chat else "message text is empty")})
        else:
            Handler.message_id += 1
            print(json.dumps({"chat": chat, "text": text}, ensure_ascii=False), flush=True)
            self.answer(200, {"ok": True, "result": {"message_id": Handler.message_id,
                                                     "chat": {"id": chat}, "text": text}})

    def answer(self, status, body):
        data = json.dumps(body, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
