#!/usr/bin/env python3
# Remplaçant (stand-in) de l'API des fichiers du service superviseur, que les services qui ne sont
# pas tête de réseau appellent pour télécharger une photo (RepClient.Api.ClientFiles.MediaGetPhoto) :
# GET /medias/photos/<numéro>?size=<taille> rend le fichier <numéro>.<ext> du dossier donné, dans sa
# taille d'origine (le remplaçant ne retaille pas), 404 s'il n'y est pas.
# Usage : serveur.py hôte:port dossier
import mimetypes
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse

hote, port = sys.argv[1].rsplit(":", 1)
dossier = sys.argv[2]


class Medias(BaseHTTPRequestHandler):
    def do_GET(self):
        parties = urlparse(self.path).path.strip("/").split("/")
        if len(parties) == 3 and parties[:2] == ["medias", "photos"] and parties[2].isdigit():
            for nom in sorted(os.listdir(dossier)):
                if os.path.splitext(nom)[0] == parties[2]:
                    with open(os.path.join(dossier, nom), "rb") as f:
                        donnees = f.read()
                    self.send_response(200)
                    self.send_header("Content-Type", mimetypes.guess_type(nom)[0] or "application/octet-stream")
                    self.send_header("Content-Length", str(len(donnees)))
                    self.end_headers()
                    self.wfile.write(donnees)
                    return
        self.send_error(404)

    def log_message(self, *args):
        pass


ThreadingHTTPServer((hote, int(port)), Medias).serve_forever()
