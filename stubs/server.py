#!/usr/bin/env python3
"""Stand-in for the internet services the ticker reads: news feeds (CNN, Fox News, Yahoo Finance
headlines and custom feeds), quotes (Yahoo quotes CSV, Google Finance quote info, IEX) and the
company lists (Nasdaq companies and ETFs, ASX). Every answer is computed on each request from
quotes.csv and news.csv beside this file, by Host header and path; a symbol the table lacks is
left out. Serves http on 127.0.0.1:80 and, given a certificate and key, https on 127.0.0.1:443.

Usage: server.py [CERT KEY]
"""
import csv, email.utils, json, os, ssl, sys, threading, time
from datetime import datetime, timedelta, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))


def table(name):
    with open(os.path.join(HERE, name), newline="", encoding="utf-8") as f:
        return list(csv.DictReader(f))


def quotes(symbols=None):
    rows = {r["symbol"].upper(): r for r in table("quotes.csv")}
    if symbols is None:
        return list(rows.values())
    return [rows[s.upper()] for s in symbols if s.upper() in rows]


def num(row, key):
    return float(row[key])


def change(row):
    return num(row, "price") - num(row, "prev_close")


def percent(row):
    return change(row) * 100 / num(row, "prev_close")


def rss(feed):
    now = datetime.now(timezone.utc)
    items = []
    for r in table("news.csv"):
        if r["feed"] != feed:
            continue
        published = now - timedelta(hours=float(r["age_hours"]))
        items.append("<item><title>%s</title><link>%s</link><description>%s</description>"
                     "<pubDate>%s</pubDate><category>%s</category></item>" % (
                         escape(r["title"]), escape(r["link"]), escape(r["summary"]),
                         email.utils.format_datetime(published, usegmt=True), escape(feed)))
    return ('<?xml version="1.0" encoding="UTF-8"?>\n<rss version="2.0"><channel><title>%s</title>%s'
            "</channel></rss>\n" % (escape(feed), "".join(items)))


# Yahoo quotes CSV: each tag gives one field; text fields are quoted.
YAHOO_TAGS = {
    "s": lambda r: '"%s"' % r["symbol"],
    "n": lambda r: '"%s"' % r["name"],
    "x": lambda r: '"%s"' % r["exchange"],
    "l1": lambda r: "%.2f" % num(r, "price"),
    "p": lambda r: "%.2f" % num(r, "prev_close"),
    "c1": lambda r: "%+.2f" % change(r),
    "p2": lambda r: '"%+.2f%%"' % percent(r),
    "v": lambda r: r["volume"],
    "a2": lambda r: r["avg_volume"],
    "b": lambda r: r["bid"],
    "a": lambda r: r["ask"],
    "b6": lambda r: r["bid_size"],
    "a5": lambda r: r["ask_size"],
}


def yahoo_csv(symbols, fields):
    tags, i = [], 0
    while i < len(fields):
        # A tag is a letter, followed by a digit where the tag has one.
        tag = fields[i] + (fields[i + 1] if i + 1 < len(fields) and fields[i + 1].isdigit() else "")
        tags.append(tag)
        i += len(tag)
    return "".join(",".join(YAHOO_TAGS[t](r) if t in YAHOO_TAGS else "N/A" for t in tags) + "\r\n"
                   for r in quotes(symbols))


def google_info(symbols):
    out = [{"id": str(1000 + i), "t": r["symbol"], "e": r["exchange"], "l": "{:,.2f}".format(num(r, "price")),
            "l_fix": "%.2f" % num(r, "price"), "c": "%+.2f" % change(r), "cp": "%.2f" % percent(r),
            "pcls_fix": "%.2f" % num(r, "prev_close")} for i, r in enumerate(quotes(symbols))]
    return "\n// " + json.dumps(out, indent=1) + "\n"


def iex_symbols():
    today = time.strftime("%Y-%m-%d")
    return json.dumps([{"symbol": r["symbol"], "name": r["name"], "date": today, "isEnabled": True,
                        "type": "et" if r["etf"] == "yes" else "cs"} for r in quotes()])


def iex_last(symbols):
    now = int(time.time() * 1000)
    return json.dumps([{"symbol": r["symbol"], "price": num(r, "price"), "size": 100, "time": now}
                       for r in quotes(symbols)])


def csv_text(rows):
    return "".join(",".join('"%s"' % str(v).replace('"', '""') for v in row) + "\r\n" for row in rows)


def nasdaq_companies():
    rows = [("Symbol", "Name", "LastSale", "MarketCap", "Sector", "industry")]
    rows += [(r["symbol"], r["name"], r["price"], "n/a", "n/a", "n/a") for r in quotes()
             if r["etf"] != "yes" and r["exchange"] != "ASX"]
    return csv_text(rows)


def nasdaq_etfs():
    # The change columns are unsigned, with the direction in a column of their own.
    rows = [("Symbol", "Name", "LastSale", "NetChange", "NetChangeDirection", "PercentChange", "1YrPercentChange")]
    for r in quotes():
        if r["etf"] == "yes":
            c = change(r)
            rows.append((r["symbol"], r["name"], "$%.2f" % num(r, "price"), "%.2f" % abs(c),
                         "up" if c > 0 else "down" if c < 0 else "unch", "%.2f" % abs(percent(r)), "0"))
    return csv_text(rows)


def asx_companies():
    head = "ASX listed companies as at %s\r\n\r\n" % time.strftime("%a %b %d %H:%M:%S %Y")
    rows = [("Company name", "ASX code", "GICS industry group")]
    rows += [(r["name"].upper(), r["symbol"], "Materials") for r in quotes() if r["exchange"] == "ASX"]
    return head + csv_text(rows)


def split_symbols(text):
    return [s for s in text.replace("+", " ").replace(",", " ").split() if s]


def answer(host, path, query):
    q = {k: v[0] for k, v in parse_qs(query, keep_blank_values=True).items()}
    if host in ("finance.yahoo.com", "feeds.finance.yahoo.com") and path.endswith("/headline"):
        return "application/rss+xml", rss("yahoo:" + q.get("s", "").upper())
    if host == "download.finance.yahoo.com" and path == "/d/quotes.csv":
        return "text/csv", yahoo_csv(split_symbols(q.get("s", "")), q.get("f", ""))
    if host == "finance.google.com" and path == "/finance/info":
        return "application/json", google_info(split_symbols(q.get("q", "")))
    if host == "api.iextrading.com" and path == "/1.0/ref-data/symbols":
        return "application/json", iex_symbols()
    if host == "api.iextrading.com" and path == "/1.0/tops/last":
        return "application/json", iex_last(split_symbols(q.get("symbols", "")))
    if host == "www.nasdaq.com" and path == "/screening/companies-by-industry.aspx":
        return "text/csv", nasdaq_companies()
    if host == "www.nasdaq.com" and path == "/investing/etfs/etf-finder-results.aspx":
        return "text/csv", nasdaq_etfs()
    if host == "www.asx.com.au" and path == "/asx/research/ASXListedCompanies.csv":
        return "text/csv", asx_companies()
    feed = host + path
    if any(r["feed"] == feed for r in table("news.csv")):
        return "application/rss+xml", rss(feed)
    return None


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        host = (self.headers.get("Host") or "").split(":")[0].lower()
        url = urlsplit(self.path)
        try:
            found = answer(host, url.path, url.query)
        except Exception as e:
            found = None
            self.log_message("error: %r", e)
        if found is None:
            self.send_error(404)
            return
        body = found[1].encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", found[0] + "; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, fmt, *args):
        if os.environ.get("STUBS_LOG"):
            sys.stderr.write("stubs: %s %s\n" % (self.headers.get("Host") if hasattr(self, "headers") else "", fmt % args))


def main():
    servers = [ThreadingHTTPServer(("127.0.0.1", 80), Handler)]
    if len(sys.argv) == 3:
        tls = ThreadingHTTPServer(("127.0.0.1", 443), Handler)
        ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        ctx.load_cert_chain(sys.argv[1], sys.argv[2])
        tls.socket = ctx.wrap_socket(tls.socket, server_side=True)
        servers.append(tls)
    for s in servers[1:]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    servers[0].serve_forever()


if __name__ == "__main__":
    main()
