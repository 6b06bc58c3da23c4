#!/usr/bin/env python3
# Remplaçant (stand-in) de Google Drive v3 et de Google Sheets v4, en lecture seule, pour les seuls
# appels de NetworkLayer.Utilitaires.GoogleDrive, servi depuis un dossier donné :
# - ses sous-dossiers sont les dossiers Drive (le dossier donné est « root ») ;
# - un sous-dossier nommé <nom>.gsheet est un classeur <nom>, dont chaque fichier <onglet>.csv
#   (séparateur « ; », UTF-8) est un onglet, les onglets dans l'ordre de leurs noms.
# GET /drive/v3/files?q=... : les trois recherches de GoogleDrive (un dossier par son nom ; les
# classeurs d'un parent ; un classeur par son nom dans un parent) ;
# GET /v4/spreadsheets/<id> : sheetId et titre de chaque onglet ;
# GET /v4/spreadsheets/<id>/values/<onglet> : les cellules de l'onglet.
# Toute requête dont le jeton (Authorization: Bearer) n'est pas celui donné au départ est refusée (401).
# Usage : serveur.py hôte:port dossier jeton
import csv
import json
import os
import re
import sys
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlparse

hote, port = sys.argv[1].rsplit(":", 1)
dossier = os.path.abspath(sys.argv[2])
jeton = sys.argv[3]
DOSSIER = "application/vnd.google-apps.folder"
CLASSEUR = "application/vnd.google-apps.spreadsheet"
CHAINE = r"'((?:[^'\\]|\\.)*)'"


def identifiant(chemin):
    relatif = os.path.relpath(chemin, dossier)
    return "root" if relatif == "." else relatif.encode().hex()


def chemin(ident):
    return dossier if ident == "root" else os.path.join(dossier, bytes.fromhex(ident).decode())


def fichier(chemin_fichier):
    nom = os.path.basename(chemin_fichier)
    classeur = nom.endswith(".gsheet")
    return {"kind": "drive#file", "id": identifiant(chemin_fichier),
            "name": nom[:-len(".gsheet")] if classeur else nom,
            "mimeType": CLASSEUR if classeur else DOSSIER,
            "parents": [identifiant(os.path.dirname(chemin_fichier))],
            "modifiedTime": datetime.fromtimestamp(os.path.getmtime(chemin_fichier), timezone.utc)
            .strftime("%Y-%m-%dT%H:%M:%S.000Z")}


def recherche(q):
    def valeur(motif):
        m = re.search(motif, q)
        return m and re.sub(r"\\(.)", r"\1", m.group(1))
    parent, type_, nom = valeur(CHAINE + " in parents"), valeur("mimeType=" + CHAINE), valeur("name=" + CHAINE)
    if parent is not None:
        base = chemin(parent)
        candidats = [os.path.join(base, n) for n in sorted(os.listdir(base))] if os.path.isdir(base) else []
    else:
        candidats = [os.path.join(r, n) for r, ds, _ in sorted(os.walk(dossier)) for n in sorted(ds)]
    fichiers = [fichier(c) for c in candidats if os.path.isdir(c)]
    return [f for f in fichiers if f["mimeType"] == type_ and (nom is None or f["name"] == nom)]


def onglets(ident):
    base = chemin(ident)
    return [n[:-len(".csv")] for n in sorted(os.listdir(base)) if n.endswith(".csv")]


class Google(BaseHTTPRequestHandler):
    def repondre(self, code, objet):
        donnees = json.dumps(objet).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json; charset=UTF-8")
        self.send_header("Content-Length", str(len(donnees)))
        self.end_headers()
        self.wfile.write(donnees)

    def do_GET(self):
        if self.headers.get("Authorization") != "Bearer " + jeton:
            return self.repondre(401, {"error": {"code": 401, "message": "Request had invalid authentication credentials.",
                                                 "status": "UNAUTHENTICATED"}})
        url = urlparse(self.path)
        parties = [unquote(p) for p in url.path.strip("/").split("/")]
        try:
            if parties == ["drive", "v3", "files"]:
                return self.repondre(200, {"kind": "drive#fileList", "files": recherche(parse_qs(url.query)["q"][0])})
            if parties[:2] == ["v4", "spreadsheets"] and len(parties) == 3:
                return self.repondre(200, {"spreadsheetId": parties[2], "sheets": [
                    {"properties": {"sheetId": i, "title": t}} for i, t in enumerate(onglets(parties[2]))]})
            if parties[:2] == ["v4", "spreadsheets"] and len(parties) == 5 and parties[3] == "values":
                if parties[4] in onglets(parties[2]):
                    with open(os.path.join(chemin(parties[2]), parties[4] + ".csv"), encoding="utf-8", newline="") as f:
                        lignes = list(csv.reader(f, delimiter=";"))
                    return self.repondre(200, {"range": parties[4], "majorDimension": "ROWS", "values": lignes})
        except (ValueError, OSError):
            pass
        self.repondre(404, {"error": {"code": 404, "message": "Requested entity was not found.", "status": "NOT_FOUND"}})

    def log_message(self, *args):
        pass


ThreadingHTTPServer((hote, int(port)), Google).serve_forever()
