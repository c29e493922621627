#!/usr/bin/env python3
"""Printer web pages stand-in (a device, so a plain one): serves one printer's XML pages from a
folder on port 80 of its address. A PUT or POST stores its body, so a later GET shows it. With
--canon-session the pages under /rui/ go through a Canon-style session: without the session
cookie they answer with SES_ERR_URL, /rui/logon_manager.html gives the cookie and the SBID value,
and a POST carrying both gives the page. A page asked for under /secure/ needs the printer's web
login (admin / hp-admin) as basic auth."""
import base64, os, secrets, sys, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

address, folder = sys.argv[1], sys.argv[2]
canon_session = '--canon-session' in sys.argv
stored, sessions = {}, {}

class Printer(BaseHTTPRequestHandler):
    def answer(self, status, body, content_type='text/xml', headers=()):
        data = body.encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', content_type + '; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def page(self, path):
        if path in stored:
            return stored[path]
        file = os.path.realpath(os.path.join(folder, path.lstrip('/')))
        if file.startswith(os.path.realpath(folder) + os.sep) and os.path.isfile(file):
            with open(file, encoding='utf-8') as f:
                return f.read()
        return None

    def session(self):
        cookies = dict(c.strip().split('=', 1) for c in self.headers.get('Cookie', '').split(';') if '=' in c)
        return cookies.get('sessionid')

    def protected(self, path):
        return canon_session and path.startswith('/rui/') and path != '/rui/logon_manager.html'

    def do_GET(self):
        path = urllib.parse.urlsplit(self.path).path
        if canon_session and path == '/rui/logon_manager.html':
            token, sbid = secrets.token_hex(8), secrets.token_hex(8)
            sessions[token] = sbid
            return self.answer(200, f'<html><body><form method="post"><input type="hidden" name="SBID" value="{sbid}"/></form></body></html>',
                               'text/html', [('Set-Cookie', f'sessionid={token}; Path=/rui')])
        if path.startswith('/secure/'):
            if self.headers.get('Authorization') != 'Basic ' + base64.b64encode(b'admin:hp-admin').decode():
                return self.answer(401, 'unauthorized', 'text/plain', [('WWW-Authenticate', 'Basic realm="printer"')])
            path = path[len('/secure'):]
        if self.protected(path) and self.session() not in sessions:
            return self.answer(200, '<html><script>var SES_ERR_URL="/rui/logon_manager.html";</script></html>', 'text/html')
        body = self.page(path)
        if body is None:
            return self.answer(404, 'not found', 'text/plain')
        self.answer(200, body)

    def do_PUT(self):
        length = int(self.headers.get('Content-Length', 0))
        stored[urllib.parse.urlsplit(self.path).path] = self.rfile.read(length).decode('utf-8')
        self.answer(200, '')

    def do_POST(self):
        path = urllib.parse.urlsplit(self.path).path
        length = int(self.headers.get('Content-Length', 0))
        body = self.rfile.read(length).decode('utf-8')
        if self.protected(path):
            sbid = urllib.parse.parse_qs(body).get('SBID', [''])[0]
            if sessions.get(self.session()) != sbid:
                return self.answer(403, 'session error', 'text/plain')
            page = self.page(path)
            return self.answer(200, page) if page is not None else self.answer(404, 'not found', 'text/plain')
        stored[path] = body
        self.answer(200, '')

    def log_message(self, format, *args):
        pass

ThreadingHTTPServer((address, 80), Printer).serve_forever()
