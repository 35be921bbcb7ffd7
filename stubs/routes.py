#!/usr/bin/env python3
"""Stand-in for the Bing Maps Routes service, on 127.0.0.1 (port given as the argument).

Answers GET /REST/v1/Routes?wayPoint.1=...&wayPoint.2=...&key=... with the service's JSON shape. The
travel duration is computed from the two addresses: one minute, plus one minute for every 100 between
their house numbers (the first number in each address). Without both addresses or a key: 400."""
import json, re, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlparse, parse_qs


def house_number(address):
    match = re.search(r'\d+', address)
    return int(match.group()) if match else 0


class Routes(BaseHTTPRequestHandler):
    def do_GET(self):
        query = parse_qs(urlparse(self.path).query)
        start, end, key = (query.get(name, [''])[0] for name in ('wayPoint.1', 'wayPoint.2', 'key'))
        if not (start and end and key):
            return self.answer({'statusCode': 400, 'resourceSets': []})
        seconds = 60 + 60 * (abs(house_number(start) - house_number(end)) // 100)
        resource = {'travelDuration': seconds, 'durationUnit': 'Second'}
        self.answer({'statusCode': 200, 'resourceSets': [{'estimatedTotal': 1, 'resources': [resource]}]})

    def answer(self, body):
        data = json.dumps(body).encode()
        self.send_response(body['statusCode'])
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


HTTPServer(('127.0.0.1', int(sys.argv[1])), Routes).serve_forever()
