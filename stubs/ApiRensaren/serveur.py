#!/usr/bin/env python3
# Remplaçant du service central (API REST « ApiRensaren », partie Core) pour les tests et le poste :
# HTTPS sur l'adresse et le port donnés, avec le certificat et la clé donnés (faits au lancement).
# Le jumelage des accès d'applications est gardé en mémoire :
#   GET  /api/Core                       -> 200 (l'appareil y lit l'empreinte du certificat)
#   PUT  /api/Core/AppBinding/<guid>     {"To": destinataires} -> {"Guid"} ; un code PIN est tiré
#        et le message qui le porterait aux destinataires est gardé (au lieu d'être envoyé)
#   GET  /api/Core/AppBinding?pin=<pin>  -> {"Guid"} de l'accès, une seule fois ; 404 sinon
#   GET  /api/Core/Messages              -> les messages gardés [{"To", "Guid", "Pin"}]
# Usage : serveur.py ADRESSE PORT CERTIFICAT CLE
import json, secrets, ssl, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

PINS = {}
MESSAGES = []


class Requete(BaseHTTPRequestHandler):
    def _repondre(self, code, corps=None):
        contenu = json.dumps(corps).encode() if corps is not None else b""
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(contenu)))
        self.end_headers()
        self.wfile.write(contenu)

    def do_GET(self):
        url = urlparse(self.path)
        if url.path.rstrip("/") == "/api/Core":
            self._repondre(200, {"Service": "Core"})
        elif url.path == "/api/Core/Messages":
            self._repondre(200, MESSAGES)
        elif url.path == "/api/Core/AppBinding":
            guid = PINS.pop(parse_qs(url.query).get("pin", [""])[0].upper(), None)
            self._repondre(200, {"Guid": guid}) if guid else self._repondre(404, {"Message": "Code PIN inconnu"})
        else:
            self._repondre(404)

    def do_PUT(self):
        url = urlparse(self.path)
        if not url.path.startswith("/api/Core/AppBinding/"):
            return self._repondre(404)
        guid = url.path.rsplit("/", 1)[1]
        corps = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        for pin in [p for p, g in PINS.items() if g == guid]:
            del PINS[pin]
        pin = secrets.token_hex(3).upper()
        PINS[pin] = guid
        MESSAGES.append({"To": corps.get("To", ""), "Guid": guid, "Pin": pin})
        self._repondre(200, {"Guid": guid})

    def log_message(self, *args):
        pass


serveur = ThreadingHTTPServer((sys.argv[1], int(sys.argv[2])), Requete)
contexte = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
contexte.load_cert_chain(sys.argv[3], sys.argv[4])
serveur.socket = contexte.wrap_socket(serveur.socket, server_side=True)
serveur.serve_forever()
