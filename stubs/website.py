"""Stand-in for the program's website, www.puzzlesite.example, which cannot be reached here.

Serves the files of one folder (default: site/ beside this file) on 127.0.0.1 by the path of the
request, and answers 404 for a file that is not there. The program reaches it through Mono's
http_proxy setting, so requests arrive in proxy form: GET http://www.puzzlesite.example/version.txt

Usage: python3 website.py PORT [FOLDER]
"""
import os
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import unquote, urlsplit


class SiteHandler(BaseHTTPRequestHandler):
    def do_GET(self):
        name = os.path.normpath(unquote(urlsplit(self.path).path)).lstrip("/\\.")
        path = os.path.join(self.server.folder, name)
        if not name or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as source:
            body = source.read()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    server = HTTPServer(("127.0.0.1", int(sys.argv[1])), SiteHandler)
    server.folder = os.path.abspath(sys.argv[2] if len(sys.argv) > 2
                                    else os.path.join(os.path.dirname(__file__), "site"))
    server.serve_forever()
