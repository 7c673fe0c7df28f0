"""Stand-in Google sign-in with the YouTube Data API upload, and Instagram Login with Graph reel
publishing, for YouTubeController/YouTubeUploadService and InstagramController/InstagramService.

One registered app on each side (the ids and secrets appsettings.Stubs.json gives) and one account
that signs in; the consent screens approve at once and send the browser back with a code. Codes are
single use and short lived, tokens expire as the real ones do, and each call checks the client,
secret, redirect_uri, token and scope the real one checks, answering a refusal in its shape. All of
it is kept in memory; uploaded videos and fetched reels under $TMPDIR/cyredex-stubs.
  /google/o/oauth2/v2/auth, /google/token (authorization_code, refresh_token)
  /google/youtube/v3/channels, /google/upload/youtube/v3/videos (resumable: POST starts, PUT sends)
  /instagram/oauth/authorize, /instagram/oauth/access_token (code -> short-lived token)
  /instagram/graph/access_token (ig_exchange_token -> long-lived), /instagram/graph/me,
  /instagram/graph/<user>/media (fetches video_url), /instagram/graph/<container>, .../media_publish
"""
import gzip
import json
import os
import re
import secrets
import subprocess
import tempfile
import time
from datetime import datetime, timezone
from urllib.parse import parse_qs, urlencode, urlparse
from urllib.request import urlopen

MEDIA = os.path.join(tempfile.gettempdir(), "cyredex-stubs")

GOOGLE_CLIENTS = {"cyredex-stand-in.apps.googleusercontent.com": "stand-in-google-secret"}
CHANNEL = {"id": "UCcyredexStandInChannel", "title": "Cyredex Stand-in"}
INSTAGRAM_APPS = {"990000000000001": "stand-in-instagram-secret"}
IG_USER = {"id": "17841400000000001", "username": "cyredex.standin"}

# Any one of these scopes lets a call through, as in the APIs' reference pages.
UPLOAD_SCOPES = {f"https://www.googleapis.com/auth/{s}" for s in ("youtube", "youtube.force-ssl", "youtube.upload", "youtubepartner")}
CHANNEL_SCOPES = {f"https://www.googleapis.com/auth/{s}" for s in (
    "youtube", "youtube.force-ssl", "youtube.readonly", "youtubepartner", "youtubepartner-channel-audit")}
IG_BASIC = {"instagram_basic", "instagram_business_basic"}
IG_PUBLISH = {"instagram_content_publish", "instagram_business_content_publish"}

codes, tokens, uploads, containers = {}, {}, {}, {}


# ── plumbing ──────────────────────────────────────────────────────────────
def body(handler):
    raw = handler.rfile.read(int(handler.headers.get("Content-Length") or 0))
    return gzip.decompress(raw) if handler.headers.get("Content-Encoding") == "gzip" else raw


def form(raw):
    return {k: v[-1] for k, v in parse_qs(raw.decode("utf-8")).items()}


def redirect(handler, location):
    handler.send_response(302)
    handler.send_header("Location", location)
    handler.send_header("Content-Length", "0")
    handler.end_headers()


def page(handler, status, text):
    """The consent screens refuse on a page of their own; nothing is sent back to the app."""
    raw = f"<!doctype html><title>Error</title><pre>{text}</pre>".encode("utf-8")
    handler.send_response(status)
    handler.send_header("Content-Type", "text/html; charset=utf-8")
    handler.send_header("Content-Length", str(len(raw)))
    handler.end_headers()
    handler.wfile.write(raw)


def with_query(uri, params):
    return uri + ("&" if "?" in uri else "?") + urlencode({k: v for k, v in params.items() if v is not None})


def loopback(uri):
    # Only the app on this machine is registered (as with Google's loopback redirects for desktop apps).
    url = urlparse(uri or "")
    return url.scheme in ("http", "https") and url.hostname in ("localhost", "127.0.0.1", "::1")


def issue(kind, client, scopes, seconds, prefix, **extra):
    token = prefix + secrets.token_urlsafe(32)
    tokens[token] = {"kind": kind, "client": client, "scopes": scopes, "expires": time.time() + seconds, **extra}
    return token


def valid(token, *kinds):
    entry = tokens.get(token or "")
    return entry if entry and entry["kind"] in kinds and entry["expires"] > time.time() else None


def new_code(service, client, redirect_uri, scopes, seconds, prefix="", **extra):
    code = prefix + secrets.token_urlsafe(32)
    codes[code] = {"service": service, "client": client, "redirect_uri": redirect_uri, "scopes": scopes,
                   "expires": time.time() + seconds, **extra}
    return code


def take_code(code, service, client):
    entry = codes.pop(code or "", None)
    return entry if entry and entry["service"] == service and entry["client"] == client and entry["expires"] > time.time() else None


# ── Google ────────────────────────────────────────────────────────────────
def google(handler, path, query):
    raw = body(handler) if handler.command in ("POST", "PUT") else b""
    if handler.command == "GET" and path == "o/oauth2/v2/auth":
        return google_consent(handler, query)
    if handler.command == "POST" and path == "token":
        return google_token(handler, form(raw))
    if handler.command == "GET" and path == "youtube/v3/channels":
        return channels(handler, query)
    if path == "upload/youtube/v3/videos" and handler.command == "POST":
        return upload_start(handler, query, raw)
    if path == "upload/youtube/v3/videos" and handler.command == "PUT":
        return upload_bytes(handler, query, raw)
    handler.not_found()


def google_error(handler, status, message, reason, state, short=None, domain="global"):
    handler.send_json({"error": {"code": status, "message": message, "errors": [
        {"message": short or message, "domain": domain, "reason": reason}], "status": state}}, status)


def google_consent(handler, q):
    client, redirect_uri = q.get("client_id"), q.get("redirect_uri")
    if client not in GOOGLE_CLIENTS:
        return page(handler, 401, "Error 401: invalid_client\nThe OAuth client was not found.")
    if not loopback(redirect_uri):
        return page(handler, 400, f"Error 400: redirect_uri_mismatch\nredirect_uri={redirect_uri}")
    scopes = set((q.get("scope") or "").split())
    if not scopes:
        return page(handler, 400, "Error 400: invalid_request\nMissing required parameter: scope")
    if q.get("response_type") != "code":
        return redirect(handler, with_query(redirect_uri, {"error": "unsupported_response_type", "state": q.get("state")}))
    code = new_code("google", client, redirect_uri, scopes, 600, "4/0", offline=q.get("access_type") == "offline")
    redirect(handler, with_query(redirect_uri, {"state": q.get("state"), "code": code, "scope": " ".join(sorted(scopes))}))


def google_token(handler, f):
    client = f.get("client_id")
    if client not in GOOGLE_CLIENTS or GOOGLE_CLIENTS[client] != f.get("client_secret"):
        return handler.send_json({"error": "invalid_client", "error_description": "Unauthorized"}, 401)
    grant = f.get("grant_type")
    if grant == "authorization_code":
        entry = take_code(f.get("code"), "google", client)
        if not entry:
            return handler.send_json({"error": "invalid_grant", "error_description": "Malformed auth code."}, 400)
        if f.get("redirect_uri") != entry["redirect_uri"]:
            return handler.send_json({"error": "redirect_uri_mismatch", "error_description": "Bad Request"}, 400)
        scopes = entry["scopes"]
        answer = {"access_token": issue("google_access", client, scopes, 3599, "ya29."), "expires_in": 3599,
                  "scope": " ".join(sorted(scopes)), "token_type": "Bearer"}
        if entry["offline"]:
            answer["refresh_token"] = issue("google_refresh", client, scopes, 180 * 86400, "1//")
        return handler.send_json(answer)
    if grant == "refresh_token":
        entry = valid(f.get("refresh_token"), "google_refresh")
        if not entry or entry["client"] != client:
            return handler.send_json({"error": "invalid_grant", "error_description": "Token has been expired or revoked."}, 400)
        return handler.send_json({"access_token": issue("google_access", client, entry["scopes"], 3599, "ya29."),
                                  "expires_in": 3599, "scope": " ".join(sorted(entry["scopes"])), "token_type": "Bearer"})
    handler.send_json({"error": "unsupported_grant_type", "error_description": f"Invalid grant_type: {grant}"}, 400)


def bearer(handler, needed):
    auth = handler.headers.get("Authorization") or ""
    entry = valid(auth[len("Bearer "):], "google_access") if auth.startswith("Bearer ") else None
    if not entry:
        return google_error(handler, 401, "Request had invalid authentication credentials. Expected OAuth 2 access token, "
                            "login cookie or other valid authentication credential.", "authError", "UNAUTHENTICATED",
                            "Invalid Credentials")
    if not entry["scopes"] & needed:
        return google_error(handler, 403, "Request had insufficient authentication scopes.", "insufficientPermissions",
                            "PERMISSION_DENIED", "Insufficient Permission")
    return entry


def channels(handler, q):
    if not bearer(handler, CHANNEL_SCOPES):
        return
    parts = [p for p in (q.get("part") or "").split(",") if p]
    if not parts:
        return google_error(handler, 400, "Required parameter: part", "required", "INVALID_ARGUMENT")
    items = []
    if q.get("mine") == "true" or q.get("id") == CHANNEL["id"]:
        item = {"kind": "youtube#channel", "etag": secrets.token_urlsafe(16), "id": CHANNEL["id"]}
        if "snippet" in parts:
            item["snippet"] = {"title": CHANNEL["title"], "description": "", "customUrl": "@cyredexstandin"}
        items.append(item)
    handler.send_json({"kind": "youtube#channelListResponse", "etag": secrets.token_urlsafe(16),
                       "pageInfo": {"totalResults": len(items), "resultsPerPage": 5}, "items": items})


def upload_start(handler, q, raw):
    if not bearer(handler, UPLOAD_SCOPES):
        return
    part = q.get("part") or ""
    if not part:
        return google_error(handler, 400, "Required parameter: part", "required", "INVALID_ARGUMENT")
    if q.get("uploadType") != "resumable":
        return google_error(handler, 400, "Only resumable uploads are served here.", "badRequest", "INVALID_ARGUMENT")
    metadata = json.loads(raw or b"{}")
    title = ((metadata.get("snippet") or {}).get("title") or "").strip()
    if not 0 < len(title) <= 100 or "<" in title or ">" in title:
        return google_error(handler, 400, "The request metadata specifies an invalid or empty video title.",
                            "invalidTitle", "INVALID_ARGUMENT", domain="youtube.video")
    upload_id = secrets.token_urlsafe(24)
    uploads[upload_id] = {"parts": part.split(","), "metadata": metadata, "data": bytearray()}
    handler.send_response(200)
    handler.send_header("Location", f"{handler.base()}/google/upload/youtube/v3/videos?"
                        + urlencode({"uploadType": "resumable", "part": part, "upload_id": upload_id}))
    handler.send_header("X-GUploader-UploadID", upload_id)
    handler.send_header("Content-Length", "0")
    handler.end_headers()


def upload_bytes(handler, q, raw):
    upload = uploads.get(q.get("upload_id") or "")
    if not upload:
        return google_error(handler, 404, "The upload session was not found.", "notFound", "NOT_FOUND")
    data = upload["data"]
    m = re.fullmatch(r"bytes (?:(\d+)-(\d+)|\*)/(\d+|\*)", handler.headers.get("Content-Range") or "")
    if not m:
        return google_error(handler, 400, "Content-Range is missing or invalid.", "badContent", "INVALID_ARGUMENT")
    if m.group(1) is not None and int(m.group(1)) == len(data):
        data.extend(raw)
    if m.group(3) == "*" or len(data) < int(m.group(3)):
        # 308 Resume Incomplete: the client sends again from the first byte not received.
        handler.send_response(308)
        if data:
            handler.send_header("Range", f"bytes=0-{len(data) - 1}")
        handler.send_header("Content-Length", "0")
        return handler.end_headers()
    del uploads[q["upload_id"]]
    video_id = secrets.token_urlsafe(8)
    os.makedirs(os.path.join(MEDIA, "youtube"), exist_ok=True)
    with open(os.path.join(MEDIA, "youtube", f"{video_id}.mp4"), "wb") as out:
        out.write(data)
    video = {"kind": "youtube#video", "etag": secrets.token_urlsafe(16), "id": video_id}
    metadata = upload["metadata"]
    if "snippet" in upload["parts"]:
        video["snippet"] = {**metadata.get("snippet", {}), "channelId": CHANNEL["id"], "channelTitle": CHANNEL["title"],
                            "publishedAt": datetime.now(timezone.utc).strftime("%Y-%m-%dT%H:%M:%SZ")}
    if "status" in upload["parts"]:
        video["status"] = {"privacyStatus": "public", **metadata.get("status", {}), "uploadStatus": "uploaded"}
    handler.send_json(video)


# ── Instagram ─────────────────────────────────────────────────────────────
def instagram(handler, path, query):
    raw = body(handler) if handler.command in ("POST", "PUT") else b""
    if handler.command == "GET" and path == "oauth/authorize":
        return instagram_consent(handler, query)
    if handler.command == "POST" and path == "oauth/access_token":
        return instagram_token(handler, form(raw))
    if not path.startswith("graph/"):
        return handler.not_found()
    path = path[len("graph/"):]
    query = {**query, **form(raw)}
    auth = handler.headers.get("Authorization") or ""
    token = query.get("access_token") or (auth[len("Bearer "):] if auth.startswith("Bearer ") else None)
    if handler.command == "GET" and path == "access_token":
        return long_lived(handler, query)
    entry = valid(token, "ig_short", "ig_long")
    if not entry:
        return graph_error(handler, "Invalid OAuth access token - Cannot parse access token", 190)
    m = re.fullmatch(r"(\d+)/(media|media_publish)", path)
    if handler.command == "POST" and m:
        if m.group(1) != IG_USER["id"]:
            return graph_error(handler, f"Unsupported post request. Object with ID '{m.group(1)}' does not exist, "
                               "cannot be loaded due to missing permissions, or does not support this operation.")
        if not entry["scopes"] & IG_PUBLISH:
            return graph_error(handler, "Application does not have permission for this action", 10, 403)
        return create_container(handler, query) if m.group(2) == "media" else publish(handler, query)
    if handler.command == "GET" and path == "me":
        return handler.send_json(fields(IG_USER, query))
    if handler.command == "GET" and path in containers:
        return handler.send_json(fields(containers[path], query))
    graph_error(handler, f"Unsupported {handler.command.lower()} request. Object with ID '{path}' does not exist, "
                "cannot be loaded due to missing permissions, or does not support this operation.")


def graph_error(handler, message, code=100, status=400):
    handler.send_json({"error": {"message": message, "type": "OAuthException", "code": code,
                                 "fbtrace_id": secrets.token_urlsafe(12)}}, status)


def fields(item, query):
    wanted = ["id"] + [f for f in (query.get("fields") or "").split(",") if f and f != "id"]
    return {f: item[f] for f in wanted if f in item}


def instagram_consent(handler, q):
    app, redirect_uri = q.get("client_id"), q.get("redirect_uri")
    if app not in INSTAGRAM_APPS:
        return page(handler, 400, "Invalid Request: Request parameters are invalid: Invalid platform app")
    if not loopback(redirect_uri):
        return page(handler, 400, "Invalid Request: Request parameters are invalid: Invalid redirect_uri")
    scopes = set(re.split(r"[,\s]+", q.get("scope") or "")) - {""}
    unknown = scopes - IG_BASIC - IG_PUBLISH
    if unknown or not scopes & IG_BASIC:
        return page(handler, 400, f"Invalid Request: Request parameters are invalid: Invalid scope field(s): {','.join(sorted(unknown)) or 'scope'}")
    if q.get("response_type") != "code":
        return page(handler, 400, "Invalid Request: Request parameters are invalid: Invalid response_type")
    code = new_code("instagram", app, redirect_uri, scopes, 3600)
    # Instagram adds "#_" after the redirect; browsers keep it out of the request.
    redirect(handler, with_query(redirect_uri, {"code": code, "state": q.get("state")}) + "#_")


def instagram_token(handler, f):
    def refuse(message):
        handler.send_json({"error_type": "OAuthException", "code": 400, "error_message": message}, 400)
    app = f.get("client_id")
    if app not in INSTAGRAM_APPS:
        return refuse("Invalid platform app")
    if INSTAGRAM_APPS[app] != f.get("client_secret"):
        return refuse("Error validating client secret.")
    if f.get("grant_type") != "authorization_code":
        return refuse("Unsupported grant_type")
    entry = take_code(f.get("code"), "instagram", app)
    if not entry:
        return refuse("Invalid authorization code")
    if f.get("redirect_uri") != entry["redirect_uri"]:
        return refuse("Error validating verification code. Please make sure your redirect_uri is identical to the "
                      "one you used in the OAuth dialog request")
    handler.send_json({"access_token": issue("ig_short", app, entry["scopes"], 3600, "IGQV"),
                       "user_id": int(IG_USER["id"]), "permissions": sorted(entry["scopes"])})


def long_lived(handler, q):
    if q.get("grant_type") != "ig_exchange_token":
        return graph_error(handler, "Unsupported grant type")
    entry = valid(q.get("access_token"), "ig_short")
    if not entry:
        return graph_error(handler, "Invalid OAuth access token - Cannot parse access token", 190)
    if INSTAGRAM_APPS[entry["client"]] != q.get("client_secret"):
        return graph_error(handler, "Error validating client secret.", 1)
    seconds = 60 * 86400
    handler.send_json({"access_token": issue("ig_long", entry["client"], entry["scopes"], seconds, "IGAA"),
                       "token_type": "bearer", "expires_in": seconds})


def create_container(handler, f):
    if f.get("media_type") != "REELS":
        return graph_error(handler, "Invalid parameter: media_type (only REELS is served here)")
    if not f.get("video_url"):
        return graph_error(handler, "The parameter video_url is required")
    container_id = str(17_900_000_000_000_000 + secrets.randbelow(10 ** 14))
    path = os.path.join(MEDIA, "instagram", f"{container_id}.mp4")
    os.makedirs(os.path.dirname(path), exist_ok=True)
    # Instagram downloads the video itself and checks it is one it can publish.
    try:
        with urlopen(f["video_url"], timeout=60) as resp, open(path, "wb") as out:
            out.write(resp.read())
        probe = subprocess.run(["ffprobe", "-v", "error", "-select_streams", "v:0", "-show_entries", "stream=codec_name",
                                "-of", "csv=p=0", path], capture_output=True, text=True)
        ok = probe.stdout.strip() in ("h264", "hevc")
    except (OSError, ValueError):
        ok = False
    containers[container_id] = {
        "id": container_id, "user": IG_USER["id"], "caption": f.get("caption"), "published": False,
        "status_code": "FINISHED" if ok else "ERROR",
        "status": "Finished: Media has been uploaded and it is ready to be published." if ok
        else "Error: Media download has failed. The media URI doesn't meet our requirements."}
    handler.send_json({"id": container_id})


def publish(handler, f):
    container = containers.get(f.get("creation_id") or "")
    if not container or container["status_code"] != "FINISHED" or container["published"]:
        return graph_error(handler, "Media ID is not available", 9007)
    container["published"] = True
    handler.send_json({"id": str(18_000_000_000_000_000 + secrets.randbelow(10 ** 15))})
