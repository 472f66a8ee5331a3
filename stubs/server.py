#!/usr/bin/env python3
"""Stand-in for the app's local server that the launcher starts: python3 stubs/server.py PORT NAME.

Serves on 127.0.0.1 (PORT 0 takes a free one): GET /api/ping answers the JSON that tells the host it is
the app, GET / a small home page titled NAME. Prints "serving http://127.0.0.1:PORT/" once it listens.
Stopping it is how the host's server watch is shown."""
import html
import http.server
import json
import sys


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path == '/api/ping':
            self.answer('application/json', json.dumps({'app': 'periboy', 'name': self.server.name}))
        elif self.path == '/':
            name = html.escape(self.server.name)
            self.answer('text/html; charset=utf-8',
                        '<!doctype html><title>%s</title><h1>%s</h1>' % (name, name))
        else:
            self.send_error(404)

    def answer(self, kind, body):
        data = body.encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


server = http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler)
server.name = sys.argv[2]
print('serving http://127.0.0.1:%d/' % server.server_address[1], flush=True)
server.serve_forever()
