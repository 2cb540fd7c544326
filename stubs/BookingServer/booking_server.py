#!/usr/bin/python3
"""Stand-in for the maker's booking server (the "Terminserver" of WelnoTix.Booking.BookingApiClient).

Serves, on 127.0.0.1, only the endpoints IxneVio calls for a booking page it sets up, keeping everything in
memory: slug suggestions (GET api/slugs), page registration (POST api/pages), page settings
(PUT api/pages/{slug}), access requests (POST api/access-requests), the page's requests
(GET api/pages/{slug}/requests) and decisions on them (POST api/pages/{slug}/requests/{id}/decision).

Registration checks the licence key it is given and, like every licence server here, refuses it always
(403, code "license"): no key is made or accepted, so no page and no page token ever exist and the page
endpoints answer that the page is unknown. Errors are JSON {"code", "error"} as the client reads them.

Usage: /usr/bin/python3 booking_server.py [port]   (default 22091)
"""
import json
import re
import sys
import threading
import unicodedata
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

SLUG = re.compile(r"^[a-z0-9](?:[a-z0-9-]{1,38}[a-z0-9])$")
RESERVED = {"api", "admin", "www", "static", "help", "login"}
STATUS = ["Pending", "Confirmed", "Rejected", "Cancelled"]  # BookingStatus values 0-3

lock = threading.Lock()
pages = {}            # slug -> {"token", "email", "settings", "requests": {id: request}}
access_requests = []  # every access request received, newest last


def now():
    return datetime.now(timezone.utc).isoformat().replace("+00:00", "Z")


def slugify(text):
    """Lower case, umlauts spelled out, accents dropped, every other run of characters one hyphen."""
    text = (text or "").strip().lower()
    for a, b in (("ä", "ae"), ("ö", "oe"), ("ü", "ue"), ("ß", "ss")):
        text = text.replace(a, b)
    text = unicodedata.normalize("NFKD", text).encode("ascii", "ignore").decode()
    return re.sub(r"[^a-z0-9]+", "-", text).strip("-")[:40].strip("-")


def suggestions(name, email):
    """Addresses built from the name (full, surname, initial + surname), then the mail's local part;
    each valid one once, with whether it is still free, and numbered variants of the first."""
    words = [w for w in slugify(name).split("-") if w]
    local = slugify(email.split("@")[0]) if "@" in email else ""
    candidates = ["-".join(words)]
    if len(words) > 1:
        candidates += [words[-1], words[0][0] + "-" + words[-1], words[0] + words[-1]]
    candidates.append(local)
    seen, result = set(), []
    for slug in candidates:
        if slug and slug not in seen and SLUG.match(slug):
            seen.add(slug)
            result.append(slug)
    if result:
        base = result[0][:37]
        result += [f"{base}-{n}" for n in range(2, 5) if f"{base}-{n}" not in seen]
    with lock:
        return [{"slug": s, "available": s not in pages and s not in RESERVED} for s in result]


def licence_refusal(key):
    # The key is checked like any licence server here would: none is valid.
    if not key.strip():
        return "Für die Buchungsseite ist ein Lizenzschlüssel nötig; es wurde keiner übermittelt."
    return "Der Lizenzschlüssel ist für Buchungsseiten nicht freigeschaltet."


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, status, body=None):
        data = b"" if body is None else json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def error(self, status, code, message):
        self.answer(status, {"code": code, "error": message})

    def body(self):
        if "chunked" in (self.headers.get("Transfer-Encoding") or "").lower():
            data = b""
            while True:  # the client sends JSON content without a length, in chunks
                size = int(self.rfile.readline().split(b";")[0].strip() or b"0", 16)
                data += self.rfile.read(size)
                self.rfile.readline()
                if size == 0:
                    break
        else:
            data = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        try:
            value = json.loads(data or b"null")
        except ValueError:
            value = None
        return value if isinstance(value, dict) else None

    def page(self, slug):
        """The page the path names, if the Bearer token is its own; otherwise answers and gives None."""
        with lock:
            page = pages.get(slug)
        if page is None:
            self.error(404, "", "Die Buchungsseite gibt es nicht (mehr).")
            return None
        auth = self.headers.get("Authorization") or ""
        if auth != "Bearer " + page["token"]:
            self.error(401, "", "Der Zugangsschlüssel der Buchungsseite ist ungültig. Bitte die Seite neu verbinden.")
            return None
        return page

    def route(self, method):
        url = urlsplit(self.path)
        parts = [unquote(p) for p in url.path.strip("/").split("/")]
        query = parse_qs(url.query)
        if parts[:1] != ["api"]:
            return self.error(404, "", "Unbekannte Adresse.")
        parts = parts[1:]

        if method == "GET" and parts == ["slugs"]:
            name = query.get("name", [""])[0]
            email = query.get("email", [""])[0]
            return self.answer(200, {"suggestions": suggestions(name, email)})

        if method == "POST" and parts == ["pages"]:
            request = self.body()
            if request is None:
                return self.error(400, "", "Ungültige Anfrage.")
            slug = str(request.get("slug") or "")
            if not SLUG.match(slug) or slug in RESERVED:
                return self.error(400, "slug_invalid", f"„{slug}“ ist keine gültige Adresse.")
            if "@" not in str(request.get("email") or ""):
                return self.error(400, "", "Für die Buchungsseite ist eine E-Mail-Adresse nötig.")
            return self.error(403, "license", licence_refusal(str(request.get("licenseKey") or "")))

        if method == "POST" and parts == ["access-requests"]:
            request = self.body()
            if request is None or "@" not in str(request.get("email") or ""):
                return self.error(400, "", "Für die Anfrage ist eine E-Mail-Adresse nötig.")
            entry = {k: str(request.get(k) or "") for k in ("email", "name", "slug", "notifyEmail", "appVersion", "language")}
            entry["receivedUtc"] = now()
            with lock:
                access_requests.append(entry)
            # Nobody operates this stand-in, so a request is never granted; it stays waiting.
            return self.answer(200, {"status": "pending"})

        if len(parts) >= 2 and parts[0] == "pages":
            page = self.page(parts[1])
            if page is None:
                return None
            rest = parts[2:]
            if method == "PUT" and rest == []:
                settings = self.body()
                if settings is None:
                    return self.error(400, "", "Ungültige Einstellungen.")
                with lock:
                    page["settings"] = settings
                return self.answer(204)
            if method == "GET" and rest == ["requests"]:
                since = query.get("since", [""])[0]
                with lock:
                    found = [r for r in page["requests"].values() if not since or r["modifiedUtc"] > since]
                return self.answer(200, found)
            if method == "POST" and len(rest) == 3 and rest[0] == "requests" and rest[2] == "decision":
                decision = self.body()
                if decision is None:
                    return self.error(400, "", "Ungültige Entscheidung.")
                with lock:
                    request = page["requests"].get(rest[1])
                    if request is None:
                        return self.error(404, "", "Die Anfrage gibt es nicht (mehr).")
                    if request["status"] != STATUS.index("Pending"):
                        return self.error(409, "not_allowed", "Über die Anfrage ist schon entschieden.")
                    request["status"] = STATUS.index("Confirmed" if decision.get("confirm") else "Rejected")
                    request["decisionNote"] = str(decision.get("note") or "")
                    request["modifiedUtc"] = now()
                    return self.answer(200, request)
        return self.error(404, "", "Unbekannte Adresse.")

    def do_GET(self):
        self.route("GET")

    def do_POST(self):
        self.route("POST")

    def do_PUT(self):
        self.route("PUT")


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 22091
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print(f"booking stand-in on 127.0.0.1:{port}", flush=True)
    server.serve_forever()
