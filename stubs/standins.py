#!/usr/bin/env python3
"""Stand-in servers for trying and testing the connector on one machine, both on 127.0.0.1; neither
is the real device or server:
- the Teltonika SMS gateway: HTTPS with a self-signed certificate made with openssl at start, its
  cgi-bin calls (sms_list, sms_send, sms_delete) with username and password checked, and the phone
  side for people and tests: /inbox/add?sender=&text= texts a message in, /outbox lists what was sent;
- the EcoStruxure alarm source: HTTP, any path prefix; GET alarms, POST alarms (one alarm as JSON,
  added or replaced by SourceId), POST acknowledge (a JSON list of alarm ids), GET info.
Usage: python3 standins.py [--gateway-port 8443] [--ews-port 8095] [--user admin] [--password admin01]"""
import argparse, itertools, json, os, shutil, ssl, subprocess, tempfile, threading
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

parser = argparse.ArgumentParser()
parser.add_argument('--gateway-port', type=int, default=8443)
parser.add_argument('--ews-port', type=int, default=8095)
parser.add_argument('--user', default='admin')
parser.add_argument('--password', default='admin01')
args = parser.parse_args()

lock = threading.Lock()
inbox, outbox, alarms = [], [], {}
sms_numbers, alarm_ids = itertools.count(1), itertools.count(1)


def now():
    return datetime.now().isoformat(timespec='seconds')


class Handler(BaseHTTPRequestHandler):
    def answer(self, body, status=200):
        data = body.encode()
        self.send_response(status)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *_):
        pass


class Gateway(Handler):
    def do_GET(self):
        url = urlparse(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        with lock:
            if url.path == '/inbox/add':
                inbox.append({'Index': next(sms_numbers), 'Date': now(), 'Sender': q['sender'], 'Text': q['text'], 'Status': 'read'})
                return self.answer('OK')
            if url.path == '/outbox':
                return self.answer(''.join(f'{number}: {text}\n' for number, text in outbox))
            if (q.get('username'), q.get('password')) != (args.user, args.password):
                return self.answer('Bad username or password', 401)
            if url.path == '/cgi-bin/sms_list':
                return self.answer(''.join(f'{k}: {v}\n' for sms in inbox for k, v in sms.items()))
            if url.path == '/cgi-bin/sms_send':
                outbox.append((q['number'], q['text']))
                print(f"SMS to {q['number']}: {q['text']}", flush=True)
                return self.answer('OK')
            if url.path == '/cgi-bin/sms_delete':
                inbox[:] = [sms for sms in inbox if str(sms['Index']) != q['number']]
                return self.answer('OK')
        self.answer('Not found', 404)


class EcoStruxure(Handler):
    def do_GET(self):
        with lock:
            if self.path.endswith('/alarms'):
                return self.answer(json.dumps(list(alarms.values())))
            if self.path.endswith('/info'):
                return self.answer(json.dumps({'Name': 'EcoStruxure stand-in'}))
        self.answer('Not found', 404)

    def do_POST(self):
        body = json.loads(self.rfile.read(int(self.headers['Content-Length'])))
        with lock:
            if self.path.endswith('/alarms'):
                old = alarms.get(body['SourceId'], {})
                if old.get('State') != body.get('State'):
                    body.update(Id=str(next(alarm_ids)), Transition=now())
                alarms[body['SourceId']] = alarm = {'Occurrence': now(), **old, **body}
                return self.answer(json.dumps(alarm))
            if self.path.endswith('/acknowledge'):
                results = []
                for alarm_id in body:
                    found = [alarm for alarm in alarms.values() if alarm['Id'] == alarm_id]
                    for alarm in found:
                        alarm['State'] = 'Acknowledged'
                    results.append({'Success': bool(found), 'Message': '' if found else 'No alarm ' + alarm_id})
                return self.answer(json.dumps({'AcknowledgeAlarmEventsResults': results}))
        self.answer('Not found', 404)


folder = tempfile.mkdtemp()
cert, key = os.path.join(folder, 'cert.pem'), os.path.join(folder, 'key.pem')
subprocess.run(['openssl', 'req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-days', '2', '-subj', '/CN=127.0.0.1',
                '-keyout', key, '-out', cert], check=True, capture_output=True)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(cert, key)
shutil.rmtree(folder)
gateway = ThreadingHTTPServer(('127.0.0.1', args.gateway_port), Gateway)
gateway.socket = context.wrap_socket(gateway.socket, server_side=True)
ecostruxure = ThreadingHTTPServer(('127.0.0.1', args.ews_port), EcoStruxure)
threading.Thread(target=ecostruxure.serve_forever, daemon=True).start()
print(f'Gateway on https://127.0.0.1:{args.gateway_port}, EcoStruxure on http://127.0.0.1:{args.ews_port}', flush=True)
gateway.serve_forever()
