#!/usr/bin/env python3
"""Stand-in for the WeChat official-account API, which cannot be reached here.

A small working replacement of the calls that the back end makes, on http://127.0.0.1:8081.
The accounts and users it knows come from wechat.json beside it; tokens, sign-in codes, media
and news are kept in memory while it runs. Errors are answered as {"errcode":N,"errmsg":"..."}.
"""
import json, os, secrets, sys, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlencode, urlsplit

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "wechat.json"), encoding="utf-8") as f:
    DATA = json.load(f)
ACCOUNTS = {a["appid"]: a["secret"] for a in DATA["accounts"]}
USERS = {u["openid"]: u for u in DATA["users"]}
TOKENS, CODES, MEDIA, NEWS = {}, {}, {}, set()
LOCK = threading.Lock()
MSG_IDS = iter(range(1000, 10 ** 9))


def error(code, message):
    return {"errcode": code, "errmsg": message}


def token_valid(q):
    return TOKENS.get(q.get("access_token", ""), 0) > time.time()


def followers(group_id=None):
    return [o for o, u in USERS.items() if u["subscribe"] == 1 and (group_id is None or str(u["groupid"]) == str(group_id))]


def uploaded_file(content_type, body):
    """The content of the first multipart part that carries a file name, or None."""
    if "boundary=" not in content_type:
        return None
    boundary = content_type.split("boundary=", 1)[1].split(";")[0].strip('"').encode()
    for part in body.split(b"--" + boundary):
        head, _, content = part.partition(b"\r\n\r\n")
        if b"filename=" in head:
            return content[:-2] if content.endswith(b"\r\n") else content
    return None


def get(path, q):
    if path == "/cgi-bin/token":
        if q.get("appid") not in ACCOUNTS:
            return error(40013, "invalid appid")
        if ACCOUNTS[q["appid"]] != q.get("secret"):
            return error(40001, "invalid credential, secret is wrong")
        token = secrets.token_hex(32)
        TOKENS[token] = time.time() + 7200
        return {"access_token": token, "expires_in": 7200}
    if path == "/sns/oauth2/access_token":
        if ACCOUNTS.get(q.get("appid")) != q.get("secret"):
            return error(40001, "invalid credential")
        signin = CODES.pop(q.get("code", ""), None)
        if signin is None or signin[0] != q["appid"]:
            return error(40029, "invalid code")
        return {"access_token": secrets.token_hex(32), "expires_in": 7200, "refresh_token": secrets.token_hex(32),
                "openid": signin[1], "scope": "snsapi_base"}
    if path == "/cgi-bin/user/info":
        if not token_valid(q):
            return error(40001, "invalid credential, access_token is invalid or not latest")
        user = USERS.get(q.get("openid"))
        if user is None:
            return error(40003, "invalid openid")
        if user["subscribe"] != 1:
            return {"subscribe": 0, "openid": user["openid"]}
        return {"subscribe": 1, "openid": user["openid"], "nickname": user["nickname"], "groupid": user["groupid"]}
    return None


def post(path, q, content_type, body):
    if not token_valid(q):
        return error(40001, "invalid credential, access_token is invalid or not latest")
    now = int(time.time())
    if path == "/cgi-bin/media/upload":
        if q.get("type") not in ("image", "voice", "video", "thumb"):
            return error(40004, "invalid media type")
        content = uploaded_file(content_type, body)
        if not content:
            return error(41005, "media data missing")
        media_id = secrets.token_urlsafe(24)
        MEDIA[media_id] = content
        return {"type": q["type"], "media_id": media_id, "created_at": now}
    try:
        data = json.loads(body.decode("utf-8"))
    except ValueError:
        return error(47001, "data format error")
    if path == "/cgi-bin/media/uploadnews":
        articles = data.get("articles") or []
        if not articles:
            return error(44003, "empty news data")
        for article in articles:
            if not article.get("title") or not article.get("content"):
                return error(44003, "empty news data")
            if article.get("thumb_media_id") not in MEDIA:
                return error(40007, "invalid thumb_media_id")
        media_id = secrets.token_urlsafe(24)
        NEWS.add(media_id)
        return {"type": "news", "media_id": media_id, "created_at": now}
    if path in ("/cgi-bin/message/mass/sendall", "/cgi-bin/message/mass/preview"):
        if data.get("msgtype") != "mpnews":
            return error(40008, "invalid message type")
        media_id = (data.get("mpnews") or {}).get("media_id")
        if media_id not in NEWS:
            return error(40007, "invalid media_id")
        if path.endswith("preview"):
            if data.get("touser") not in followers():
                return error(40003, "invalid openid")
            recipients = [data["touser"]]
        else:
            group = data.get("filter") or {}
            recipients = followers(None if group.get("is_to_all") else group.get("group_id"))
        msg_id = next(MSG_IDS)
        print("message %d: mpnews %s to %s" % (msg_id, media_id, ", ".join(recipients)), flush=True)
        return {"errcode": 0, "errmsg": "send job submission success", "msg_id": msg_id}
    return None


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, status, answer, headers=()):
        body = b"" if answer is None else json.dumps(answer, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path == "/connect/oauth2/authorize":
            if q.get("appid") not in ACCOUNTS or q.get("openid") not in USERS or not q.get("redirect_uri"):
                return self.reply(200, error(40013, "invalid appid, openid or redirect_uri"))
            code = secrets.token_hex(16)
            with LOCK:
                CODES[code] = (q["appid"], q["openid"])
            target = q["redirect_uri"] + ("&" if "?" in q["redirect_uri"] else "?") + urlencode({"code": code, "state": q.get("state", "")})
            return self.reply(302, None, [("Location", target)])
        with LOCK:
            answer = get(url.path, q)
        self.reply(404 if answer is None else 200, answer)

    def do_POST(self):
        url = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        with LOCK:
            answer = post(url.path, q, self.headers.get("Content-Type", ""), body)
        self.reply(404 if answer is None else 200, answer)

    def log_message(self, format, *args):
        sys.stderr.write("wechat stand-in: %s\n" % (format % args))


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", 8081), Handler).serve_forever()
