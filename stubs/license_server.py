#!/usr/bin/env python3
# Stand-in for the licence server, which can't be had here: an HTTP server on 127.0.0.1 at the
# port given on the command line. It prints each request it gets and refuses every one with 403;
# it never issues a licence.
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Refuse(BaseHTTPRequestHandler):
    def refuse(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        print(self.command, self.path, self.headers.get("Authorization"), body.decode("ascii", "replace"), flush=True)
        self.send_response(403)
        self.send_header("Content-Length", "0")
        self.end_headers()

    do_GET = do_POST = refuse


HTTPServer(("127.0.0.1", int(sys.argv[1])), Refuse).serve_forever()
