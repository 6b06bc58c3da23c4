#!/usr/bin/env python3
# Remplaçant (stand-in) du service d'envoi de SMS Rensaren Mailing, appelé par le client REST
# Zalvaren.RensarenMailing de norroZo (SendSMS). Tout est gardé en mémoire : les comptes donnés au
# lancement, leurs campagnes, leurs relevés et les numéros en erreur. Les SMS ne partent nulle part.
# Chaque appel porte X-Api-Key « code/sha1hex("SALT_PLACEHOLDER" + phrase secrète) » d'un compte connu
# (401 sinon) ; une campagne refusée rend 400 et {"status":400,"errors":{champ:[messages]}}.
# Usage : serveur.py hôte:port code:phrase:solde:crédit-mensuel ...
import hashlib
import json
import re
import sys
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

hote, port = sys.argv[1].rsplit(":", 1)
comptes = {}
for compte in sys.argv[2:]:
    code, phrase, solde, credit = compte.split(":")
    comptes[code] = {"code": code, "phrase": phrase, "balance": float(solde), "maxCreditPerMonth": float(credit)}
campagnes = []


def maintenant():
    return datetime.now(timezone.utc)


def date(texte):
    return datetime.fromisoformat(texte.replace("Z", "+00:00")) if texte else None


class Service(BaseHTTPRequestHandler):
    def _repondre(self, statut, corps, type_contenu="application/json"):
        donnees = (json.dumps(corps) if type_contenu == "application/json" else corps).encode("utf-8")
        self.send_response(statut)
        self.send_header("Content-Type", type_contenu + "; charset=utf-8")
        self.send_header("Content-Length", str(len(donnees)))
        self.end_headers()
        self.wfile.write(donnees)

    def _compte(self):
        code, _, cle = (self.headers.get("X-Api-Key") or "").partition("/")
        compte = comptes.get(code)
        if compte and cle == hashlib.sha1(("SALT_PLACEHOLDER" + compte["phrase"]).encode("utf-8")).hexdigest():
            return compte
        self._repondre(401, {"status": 401, "title": "Unauthorized"})
        return None

    def _campagne(self, compte, numero):
        for c in campagnes:
            if c["id"] == int(numero) and c["accountCode"] == compte["code"]:
                return c
        self._repondre(404, {"status": 404, "title": "Not Found"})
        return None

    def _traiter(self, methode):
        url = urlparse(self.path)
        args = {k: v[0] for k, v in parse_qs(url.query).items()}
        parties = url.path.strip("/").split("/")
        compte = self._compte()
        if compte is None:
            return
        if parties[0] == "accounts" and len(parties) >= 2 and methode == "GET":
            if parties[1] != compte["code"]:
                return self._repondre(403, {"status": 403, "title": "Forbidden"})
            if len(parties) == 2:
                return self._repondre(200, {k: compte[k] for k in ("code", "balance", "maxCreditPerMonth")})
            debut, fin = date(args.get("dateFrom")), date(args.get("dateTo"))
            lignes = "".join("<tr><td>%s</td><td>%s</td><td>%d</td></tr>" % (c["dateCreation"], c["name"], len(c["numeros"]))
                             for c in campagnes if c["accountCode"] == compte["code"] and (not debut or date(c["dateCreation"]) >= debut) and (not fin or date(c["dateCreation"]) <= fin))
            return self._repondre(200, "<html><body><h1>Relevé %s</h1><p>Solde : %g</p><table>%s</table></body></html>" % (compte["code"], compte["balance"], lignes), "text/html")
        if parties[0] != "campaigns":
            return self._repondre(404, {"status": 404, "title": "Not Found"})
        if methode == "POST" and len(parties) == 1:
            corps = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
            numeros = [n.strip() for n in re.split(r"[\r\n;,]+", corps.get("recipients") or "") if n.strip()]
            erreurs = {}
            if not (corps.get("message") or "").strip():
                erreurs["message"] = ["Le message est vide."]
            if not numeros:
                erreurs["recipients"] = ["Aucun destinataire."]
            elif len(numeros) > compte["balance"] + compte["maxCreditPerMonth"]:
                erreurs["recipients"] = ["Crédit insuffisant."]
            if erreurs:
                return self._repondre(400, {"status": 400, "title": "Validation", "errors": erreurs})
            campagne = dict(corps, id=len(campagnes) + 1, dateCreation=maintenant().isoformat(),
                            state="Planned" if args.get("autoSend") == "true" else "Draft", numeros=numeros,
                            erreurs=[n for n in numeros if not re.fullmatch(r"\+?\d{10,15}", n)])
            compte["balance"] -= len(numeros)
            campagnes.append(campagne)
            return self._repondre(200, self._public(campagne))
        campagne = self._campagne(compte, parties[1]) if len(parties) >= 2 else None
        if len(parties) >= 2 and campagne is None:
            return
        if methode == "PUT":
            campagne["state"] = "Planned" if args.get("planned") == "true" else "Draft"
            return self._repondre(200, self._public(campagne))
        if methode == "DELETE":
            campagne["state"] = "Cancelled"
            return self._repondre(200, self._public(campagne))
        if len(parties) == 3 and parties[2] == "errors.csv":
            return self._repondre(200, "numero;code;operateur\n" + "".join("\"%s\";1;\"inconnu\"\n" % n for n in campagne["erreurs"]), "text/csv")
        debut, fin = date(args.get("dateFrom")), date(args.get("dateTo"))
        liste = [self._public(c) for c in campagnes if c["accountCode"] == compte["code"] and (not debut or date(c["dateCreation"]) >= debut) and (not fin or date(c["dateCreation"]) <= fin)]
        liste = liste[:int(args.get("limit", len(liste)))]
        return self._repondre(200, {"totalCount": len(liste), "data": liste})

    @staticmethod
    def _public(campagne):
        return {k: v for k, v in campagne.items() if k not in ("numeros", "erreurs")}

    def do_GET(self):
        self._traiter("GET")

    def do_POST(self):
        self._traiter("POST")

    def do_PUT(self):
        self._traiter("PUT")

    def do_DELETE(self):
        self._traiter("DELETE")

    def log_message(self, *args):
        pass


ThreadingHTTPServer((hote, int(port)), Service).serve_forever()
