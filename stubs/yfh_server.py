#!/usr/bin/env python3
"""Stand-in for yourfilehost.com and its 38.x.x.x media hosts, which are gone.

Not the real site: a small threaded web server that the program reaches as its
HTTP proxy (http_proxy=http://127.0.0.1:PORT), so every address it names is
answered on this machine from the files in FOLDER:

  http://<host>/<path>                          the file FOLDER/<path> (pages), else 404
  http://(www.)yourfilehost.com/media.php?cat=C&file=F
                                                a page holding "http://38.a.b.c/dl/<md5>/<mtime>/C/F"
                                                when FOLDER/F exists, a page without a link otherwise
  http://38.*/dl/<32 hex>/<8 hex>/<cat>/<file>  the bytes of FOLDER/<file>, with ETag and Range

Start: python3 stubs/yfh_server.py PORT FOLDER
YFH_RATE (bytes a second, optional) slows the video bytes so a download can be stopped midway.
"""
import hashlib, os, re, sys, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

FOLDER = sys.argv[2] if len(sys.argv) > 2 else "."
RATE = int(os.environ.get("YFH_RATE", "0"))
DL = re.compile(r"^/dl/[0-9a-f]{32}/[0-9a-f]{8}/[^/]+/(?P<file>[^/]+)$")


def video(name):
    path = os.path.join(FOLDER, os.path.basename(name))
    if not os.path.isfile(path):
        return None, None, None
    with open(path, "rb") as f:
        data = f.read()
    return data, hashlib.md5(data).hexdigest(), "%08x" % (int(os.path.getmtime(path)) & 0xFFFFFFFF)


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        host, path = (url.hostname or "").lower(), unquote(url.path)
        if host in ("yourfilehost.com", "www.yourfilehost.com") and path == "/media.php":
            return self.media_page(parse_qs(url.query))
        m = DL.match(path)
        if host.startswith("38.") and m:
            return self.video_bytes(m.group("file"))
        file = os.path.join(FOLDER, path.lstrip("/"))
        if not os.path.isfile(file):
            return self.send_error(404)
        with open(file, "rb") as f:
            self.reply(200, f.read(), [("Content-Type", "text/html")])

    def media_page(self, query):
        cat, name = query.get("cat", [""])[0], query.get("file", [""])[0]
        data, md5, mtime = video(name)
        body = "<html><body><p>%s</p>" % name
        if data is not None:
            ip = "38.%d.%d.%d" % tuple(bytes.fromhex(md5)[:3])
            body += '<embed src="http://%s/dl/%s/%s/%s/%s">' % (ip, md5, mtime, cat, name)
        self.reply(200, (body + "</body></html>").encode(), [("Content-Type", "text/html")])

    def video_bytes(self, name):
        data, md5, _ = video(name)
        if data is None:
            return self.send_error(404)
        etag = '"%s"' % md5
        headers = [("Content-Type", "video/x-ms-wmv"), ("ETag", etag), ("Accept-Ranges", "bytes")]
        rng = re.match(r"bytes=(\d+)-$", self.headers.get("Range", ""))
        if_range = self.headers.get("If-Range")
        if rng and (if_range is None or if_range == etag):
            first = int(rng.group(1))
            if first >= len(data):
                return self.reply(416, b"", [("Content-Range", "bytes */%d" % len(data))])
            headers.append(("Content-Range", "bytes %d-%d/%d" % (first, len(data) - 1, len(data))))
            return self.reply(206, data[first:], headers)
        self.reply(200, data, headers)

    def reply(self, status, body, headers):
        self.send_response(status)
        for k, v in headers:
            self.send_header(k, v)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        step = max(RATE // 10, 1) if RATE else len(body) or 1
        try:
            for i in range(0, len(body), step):
                self.wfile.write(body[i:i + step])
                if RATE:
                    time.sleep(0.1)
        except (BrokenPipeError, ConnectionResetError):
            pass


if __name__ == "__main__":
    ThreadingHTTPServer.daemon_threads = True
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
