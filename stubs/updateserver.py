#!/usr/bin/env python3
# Stand-in for the update server, which cannot be had here. It issues a fresh key
# per area and serves the files of stubs/package/ as a zip whose Green_10.hex is
# RC4-encrypted with that key.
# Usage: python3 stubs/updateserver.py PORT   (binds 127.0.0.1; reach it with
# http_proxy=http://127.0.0.1:PORT, the program's own URL stays as it is)
import io
import os
import random
import string
import sys
import zipfile
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs

PACKAGE = os.path.join(os.path.dirname(os.path.abspath(__file__)), "package")
ENCRYPTED = "Green_10.hex"
KEY_CHARS = string.ascii_letters + string.digits + string.punctuation
keys = {}


def rc4(key, data):
    state = list(range(256))
    j = 0
    for i in range(256):
        j = (j + state[i] + key[i % len(key)]) & 0xFF
        state[i], state[j] = state[j], state[i]
    out = bytearray()
    i = j = 0
    for byte in data:
        i = (i + 1) & 0xFF
        j = (j + state[i]) & 0xFF
        state[i], state[j] = state[j], state[i]
        out.append(byte ^ state[(state[i] + state[j]) & 0xFF])
    return bytes(out)


def package(key):
    buffer = io.BytesIO()
    with zipfile.ZipFile(buffer, "w", zipfile.ZIP_DEFLATED) as archive:
        for name in sorted(os.listdir(PACKAGE)):
            with open(os.path.join(PACKAGE, name), "rb") as f:
                data = f.read()
            archive.writestr(name, rc4(key, data) if name == ENCRYPTED else data)
    return buffer.getvalue()


def answer(body):
    form = parse_qs(body)
    area = form.get("area", [None])[0]
    cmd = form.get("cmd", [None])[0]
    if area is not None and cmd == "key":
        keys[area] = "".join(random.SystemRandom().choice(KEY_CHARS) for _ in range(256))
        return b"SN\0" + keys[area].encode("ascii")
    if area is not None and cmd == "zip":
        if area not in keys:
            return b"SN\x02"
        return b"SN\0" + package(keys[area].encode("ascii"))
    return b"NG\0"


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length", 0))
        reply = answer(self.rfile.read(length).decode("ascii", "replace"))
        self.send_response(200)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
