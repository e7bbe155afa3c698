#!/usr/bin/env python3
"""Shop stand-in for runs and tests: answers the WooCommerce REST v3 endpoints AldeZa's export
uses (products, products/categories, products/tags, products/attributes[/{id}/terms],
products/{id}/variations[/batch]) from what it was sent, kept in memory only.

    python3 shop.py [PORT] [--key ck_test] [--secret cs_test]      (PORT defaults to 8089)

Listens on 127.0.0.1 only. Requests need HTTP basic auth (or consumer_key/consumer_secret query
parameters) matching --key/--secret; others get 401. Python 3 standard library only.
"""
import argparse
import base64
import json
import math
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from threading import Lock
from urllib.parse import parse_qs, urlsplit

PREFIX = "/wp-json/wc/v3/"
LOCK = Lock()
NEXT_ID = [0]
# collection key -> {id: item}; sub-collections are keyed ("terms", attr_id) / ("variations", product_id)
DATA = {"products": {}, "categories": {}, "tags": {}, "attributes": {}}


class ApiError(Exception):
    def __init__(self, status, code, message):
        super().__init__(message)
        self.status, self.code, self.message = status, code, message


def slugify(text):
    return re.sub(r"[^a-z0-9]+", "-", str(text).lower()).strip("-") or "item"


def new_id():
    NEXT_ID[0] += 1
    return NEXT_ID[0]


def route(path):
    """Returns (collection key, item id or None, batch?) for a path below PREFIX."""
    parts = [p for p in path.split("/") if p]
    if parts[:1] != ["products"]:
        raise ApiError(404, "rest_no_route", "No route was found matching the URL and request method.")
    rest = parts[1:]
    num = lambda s: int(s) if s.isdigit() else None
    if rest[:1] in (["categories"], ["tags"], ["attributes"]):
        kind = rest[0]
        if len(rest) == 1:
            return kind, None, False
        if len(rest) == 2 and num(rest[1]):
            return kind, num(rest[1]), False
        if kind == "attributes" and len(rest) in (3, 4) and num(rest[1]) and rest[2] == "terms" \
                and (len(rest) == 3 or num(rest[3])):
            parent(DATA["attributes"], num(rest[1]), "woocommerce_rest_invalid_attribute_id")
            return ("terms", num(rest[1])), num(rest[3]) if len(rest) == 4 else None, False
    elif not rest:
        return "products", None, False
    elif num(rest[0]):
        pid = num(rest[0])
        if len(rest) == 1:
            return "products", pid, False
        if rest[1] == "variations" and len(rest) <= 3:
            parent(DATA["products"], pid, "woocommerce_rest_product_invalid_id")
            if len(rest) == 3 and rest[2] == "batch":
                return ("variations", pid), None, True
            if len(rest) == 2 or num(rest[2]):
                return ("variations", pid), num(rest[2]) if len(rest) == 3 else None, False
    raise ApiError(404, "rest_no_route", "No route was found matching the URL and request method.")


def parent(store, pid, code):
    if pid not in store:
        raise ApiError(404, code, "Invalid ID.")


def store_of(key):
    return DATA.setdefault(key, {})


def create(key, body):
    if not isinstance(body, dict):
        raise ApiError(400, "rest_invalid_param", "Invalid parameter(s): body")
    kind = key if isinstance(key, str) else key[0]
    store = store_of(key)
    item = dict(body)
    item.pop("id", None)
    if kind != "variations":
        if not item.get("name"):
            raise ApiError(400, "rest_missing_callback_param", "Missing parameter(s): name")
        slug = item.get("slug") or slugify(item["name"])
        item["slug"] = ("pa_" + slug if kind == "attributes" and not slug.startswith("pa_") else slug)
        if kind != "products" and any(o["slug"] == item["slug"] for o in store.values()):
            raise ApiError(400, "term_exists" if kind != "attributes" else "woocommerce_rest_cannot_create",
                           "A resource with the name provided already exists.")
    item["id"] = new_id()
    if kind == "products":
        item.setdefault("type", "simple")
        item.setdefault("status", "publish")
        item["permalink"] = "/product/%s/" % item["slug"]
        item["variations"] = []
    elif kind == "variations":
        item.setdefault("status", "publish")
        DATA["products"][key[1]]["variations"].append(item["id"])
    elif kind in ("categories", "tags", "terms"):
        item.setdefault("count", 0)
    store[item["id"]] = item
    return item


def update(key, iid, body):
    item = get(key, iid)
    if not isinstance(body, dict):
        raise ApiError(400, "rest_invalid_param", "Invalid parameter(s): body")
    item.update({k: v for k, v in body.items() if k not in ("id", "variations")})
    return item


def get(key, iid):
    item = store_of(key).get(iid)
    if item is None:
        raise ApiError(404, "woocommerce_rest_invalid_id", "Invalid ID.")
    return item


def delete(key, iid):
    item = get(key, iid)
    del store_of(key)[iid]
    kind = key if isinstance(key, str) else key[0]
    if kind == "products":
        DATA.pop(("variations", iid), None)
    elif kind == "attributes":
        DATA.pop(("terms", iid), None)
    elif kind == "variations":
        DATA["products"][key[1]]["variations"].remove(iid)
    return item


def listing(key, query):
    items = list(store_of(key).values())
    for field in ("sku", "slug", "status", "type"):
        if field in query:
            items = [i for i in items if str(i.get(field, "")) == query[field]]
    if "search" in query:
        items = [i for i in items if query["search"].lower() in str(i.get("name", "")).lower()]
    per_page = max(1, min(100, int(query.get("per_page", "10"))))
    page = max(1, int(query.get("page", "1")))
    pages = max(1, math.ceil(len(items) / per_page))
    return items[(page - 1) * per_page: page * per_page], len(items), pages


def batch(key, body):
    if not isinstance(body, dict):
        raise ApiError(400, "rest_invalid_param", "Invalid parameter(s): body")
    if sum(len(body.get(k) or []) for k in ("create", "update", "delete")) > 100:
        raise ApiError(413, "woocommerce_rest_request_entity_too_large",
                       "Unable to accept more than 100 items for this request.")
    out = {"create": [], "update": [], "delete": []}
    for k, fn in (("create", lambda b: create(key, b)), ("update", lambda b: update(key, b.get("id") if isinstance(b, dict) else None, b)),
                  ("delete", lambda i: delete(key, i))):
        for entry in body.get(k) or []:
            try:
                out[k].append(fn(entry))
            except ApiError as e:  # a batch reports each failed item and goes on
                out[k].append({"id": entry.get("id", 0) if isinstance(entry, dict) else entry,
                               "error": {"code": e.code, "message": e.message, "data": {"status": e.status}}})
    return out


class Handler(BaseHTTPRequestHandler):
    key = secret = ""

    def log_message(self, fmt, *args):
        sys.stderr.write("shop: " + (fmt % args) + "\n")

    def reply(self, status, payload, headers=None):
        data = json.dumps(payload).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=UTF-8")
        self.send_header("Content-Length", str(len(data)))
        for k, v in (headers or {}).items():
            self.send_header(k, v)
        self.end_headers()
        self.wfile.write(data)

    def authorized(self, query):
        auth = self.headers.get("Authorization", "")
        if auth.startswith("Basic "):
            try:
                user, _, pwd = base64.b64decode(auth[6:]).decode().partition(":")
            except ValueError:
                return False
        else:
            user, pwd = query.get("consumer_key", ""), query.get("consumer_secret", "")
        return user == self.key and pwd == self.secret

    def handle_any(self, method):
        url = urlsplit(self.path)
        query = {k: v[-1] for k, v in parse_qs(url.query).items()}
        try:
            if not url.path.startswith(PREFIX):
                raise ApiError(404, "rest_no_route", "No route was found matching the URL and request method.")
            if not self.authorized(query):
                raise ApiError(401, "woocommerce_rest_cannot_view", "Sorry, the consumer key or secret is not valid.")
            body = None
            if method in ("POST", "PUT"):
                raw = self.rfile.read(int(self.headers.get("Content-Length") or 0))
                try:
                    body = json.loads(raw or b"{}")
                except ValueError:
                    raise ApiError(400, "rest_invalid_json", "Invalid JSON body passed.")
            with LOCK:
                key, iid, is_batch = route(url.path[len(PREFIX):])
                if is_batch and method in ("POST", "PUT"):
                    return self.reply(200, batch(key, body))
                if iid is None and method == "GET":
                    items, total, pages = listing(key, query)
                    return self.reply(200, items, {"X-WP-Total": str(total), "X-WP-TotalPages": str(pages)})
                if iid is None and method == "POST" and not is_batch:
                    return self.reply(201, create(key, body))
                if iid is not None and method == "GET":
                    return self.reply(200, get(key, iid))
                if iid is not None and method in ("PUT", "POST"):
                    return self.reply(200, update(key, iid, body))
                if iid is not None and method == "DELETE":
                    return self.reply(200, delete(key, iid))
            raise ApiError(404, "rest_no_route", "No route was found matching the URL and request method.")
        except ValueError:
            self.reply(400, {"code": "rest_invalid_param", "message": "Invalid parameter(s).", "data": {"status": 400}})
        except ApiError as e:
            self.reply(e.status, {"code": e.code, "message": e.message, "data": {"status": e.status}})

    def do_GET(self):
        self.handle_any("GET")

    def do_POST(self):
        self.handle_any("POST")

    def do_PUT(self):
        self.handle_any("PUT")

    def do_DELETE(self):
        self.handle_any("DELETE")


def main():
    ap = argparse.ArgumentParser(description="WooCommerce REST v3 stand-in (in memory).")
    ap.add_argument("port", nargs="?", type=int, default=8089)
    ap.add_argument("--key", default="ck_test")
    ap.add_argument("--secret", default="cs_test")
    args = ap.parse_args()
    Handler.key, Handler.secret = args.key, args.secret
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("shop listening on http://127.0.0.1:%d%s" % (args.port, PREFIX), flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
