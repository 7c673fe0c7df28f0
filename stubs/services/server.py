#!/usr/bin/env python3
"""Stand-in for the outside services Cyredex calls, for runs and tests on this machine.

It is not any of those services: it answers the requests the app's clients make, in the shapes
they read, from its own small data (data.json beside it) and from media it makes with ffmpeg.
  /quran/api/v4/...        Quran.com v4: verses by chapter (with a translation), word timings
  /everyayah/data/...      EveryAyah: one recitation file per reciter, surah and ayah (tones, one a word)
  /pexels/v1/..., /pexels/videos/...   Pexels: video and photo search over a small catalogue, by id,
                           and the media files themselves (a key is required, as with Pexels)
  /mushaf/..., /fonts/quran/...   Mushaf assets (mushaf.py): page images, ayahinfo glyph database and
                           page fonts, with the Quran.com word layout and QPC Hafs text to match
  /google/..., /instagram/...   Google sign-in and YouTube upload, Instagram Login and reel publishing
                           (publishing.py): codes, tokens, channel, resumable upload, Graph containers

    python3 stubs/services/server.py [--port 5090]
"""
import argparse
import json
import math
import os
import re
import subprocess
import tempfile
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

import mushaf
import publishing

HERE = os.path.dirname(os.path.abspath(__file__))
with open(os.path.join(HERE, "data.json"), encoding="utf-8") as f:
    DATA = json.load(f)
MEDIA = os.path.join(tempfile.gettempdir(), "cyredex-stubs")
WORD_SEC, GAP_SEC = 0.45, 0.15
_media_lock = threading.Lock()


def verses(surah):
    return DATA["surahs"].get(str(surah), [])


def word_count(arabic):
    return len(arabic.split())


def ayah_seconds(arabic):
    return word_count(arabic) * (WORD_SEC + GAP_SEC) + 0.3


def make_media(name, args):
    """Runs ffmpeg once per file name and keeps the result."""
    path = os.path.join(MEDIA, name)
    with _media_lock:
        if not os.path.exists(path):
            os.makedirs(os.path.dirname(path), exist_ok=True)
            tmp = path + ".part" + os.path.splitext(path)[1]
            subprocess.run(["ffmpeg", "-y", "-hide_banner", "-v", "error", *args, tmp], check=True)
            os.replace(tmp, path)
    return path


def recitation(surah, ayah, arabic):
    # One 440 Hz tone a word with a short pause after it, so the ayah's length and its word
    # boundaries follow the verse's own text.
    seconds = ayah_seconds(arabic)
    expr = f"0.4*sin(2*PI*440*t)*lt(mod(t\\,{WORD_SEC + GAP_SEC})\\,{WORD_SEC})*lt(t\\,{seconds - 0.3})"
    return make_media(f"everyayah/{surah:03d}{ayah:03d}.mp3",
                      ["-f", "lavfi", "-i", f"aevalsrc={expr}:s=44100:d={seconds:.2f}", "-c:a", "libmp3lame", "-b:a", "64k"])


def matches(item, query):
    words = [w for w in re.split(r"\W+", (query or "").lower()) if w]
    return all(any(w in tag for tag in item["tags"]) for w in words)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, fmt, *args):
        if os.environ.get("STUBS_QUIET") != "1":
            super().log_message(fmt, *args)

    # ── plumbing ──────────────────────────────────────────────────────────
    def send_json(self, body, status=200):
        raw = json.dumps(body, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(raw)))
        self.end_headers()
        self.wfile.write(raw)

    def send_file(self, path, content_type):
        with open(path, "rb") as f:
            raw = f.read()
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(raw)))
        self.end_headers()
        self.wfile.write(raw)

    def not_found(self):
        self.send_json({"error": "not found", "path": self.path}, 404)

    def base(self):
        return f"http://{self.headers.get('Host')}"

    def do_GET(self):
        url = urlparse(self.path)
        query = {k: v[-1] for k, v in parse_qs(url.query).items()}
        for prefix, handler in (("/quran/api/v4/", self.quran), ("/everyayah/data/", self.everyayah),
                                ("/pexels/", self.pexels),
                                ("/mushaf/", lambda p, q: mushaf.files(self, p, q)), ("/fonts/quran/", lambda p, q: mushaf.fonts(self, p, q)),
                                ("/google/", lambda p, q: publishing.google(self, p, q)), ("/instagram/", lambda p, q: publishing.instagram(self, p, q))):
            if url.path.startswith(prefix):
                return handler(url.path[len(prefix):], query)
        self.not_found()

    def do_POST(self):
        url = urlparse(self.path)
        query = {k: v[-1] for k, v in parse_qs(url.query).items()}
        for prefix, handler in (("/google/", lambda p, q: publishing.google(self, p, q)), ("/instagram/", lambda p, q: publishing.instagram(self, p, q))):
            if url.path.startswith(prefix):
                return handler(url.path[len(prefix):], query)
        self.not_found()

    do_PUT = do_POST

    # ── Quran.com v4 ──────────────────────────────────────────────────────
    def quran(self, path, query):
        m = re.fullmatch(r"verses/by_chapter/(\d+)", path)
        if m:
            return self.quran_verses(int(m.group(1)), query)
        m = re.fullmatch(r"chapter_recitations/(\d+)/(\d+)", path)
        if m:
            return self.quran_timings(int(m.group(2)))
        self.not_found()

    def quran_verses(self, surah, query):
        items = verses(surah)
        if not items:
            return self.not_found()
        per_page = max(1, min(50, int(query.get("per_page", 10))))
        page = max(1, int(query.get("page", 1)))
        pages = max(1, math.ceil(len(items) / per_page))
        out = []
        for number in range(1 + (page - 1) * per_page, min(len(items), page * per_page) + 1):
            arabic, translation = items[number - 1]
            verse = {"id": surah * 1000 + number, "verse_number": number, "verse_key": f"{surah}:{number}",
                     "text_uthmani": arabic}
            if "translations" in query:
                verse["translations"] = [{"resource_id": int(query["translations"]), "text": translation}]
            verse.update(mushaf.verse_fields(surah, number, query))
            out.append(verse)
        self.send_json({"verses": out, "pagination": {
            "per_page": per_page, "current_page": page, "next_page": page + 1 if page < pages else None,
            "total_pages": pages, "total_records": len(items)}})

    def quran_timings(self, surah):
        items = verses(surah)
        if not items:
            return self.not_found()
        timings, offset_ms = [], 0
        for number, (arabic, _) in enumerate(items, start=1):
            step = (WORD_SEC + GAP_SEC) * 1000
            segments = [[w + 1, round(offset_ms + w * step), round(offset_ms + w * step + WORD_SEC * 1000)]
                        for w in range(word_count(arabic))]
            length = round(ayah_seconds(arabic) * 1000)
            timings.append({"verse_key": f"{surah}:{number}", "timestamp_from": offset_ms,
                            "timestamp_to": offset_ms + length, "segments": segments})
            offset_ms += length
        self.send_json({"audio_file": {"chapter_id": surah, "verse_timings": timings}})

    # ── EveryAyah ─────────────────────────────────────────────────────────
    def everyayah(self, path, query):
        m = re.fullmatch(r"[^/]+/(\d{3})(\d{3})\.mp3", path)
        if not m:
            return self.not_found()
        surah, ayah = int(m.group(1)), int(m.group(2))
        items = verses(surah)
        if not 1 <= ayah <= len(items):
            return self.not_found()
        self.send_file(recitation(surah, ayah, items[ayah - 1][0]), "audio/mpeg")

    # ── Pexels ────────────────────────────────────────────────────────────
    def pexels(self, path, query):
        m = re.fullmatch(r"media/video/(\d+)\.mp4", path)
        if m:
            item = next((v for v in DATA["videos"] if v["id"] == int(m.group(1))), None)
            if not item:
                return self.not_found()
            file = make_media(f"pexels/video_{item['id']}.mp4", [
                "-f", "lavfi", "-i", f"color=c={item['color']}:s=720x1280:d={item['duration']}:r=25",
                "-c:v", "libx264", "-pix_fmt", "yuv420p"])
            return self.send_file(file, "video/mp4")
        m = re.fullmatch(r"media/photo/(\d+)\.jpg", path)
        if m:
            item = next((p for p in DATA["photos"] if p["id"] == int(m.group(1))), None)
            if not item:
                return self.not_found()
            file = make_media(f"pexels/photo_{item['id']}.jpg", [
                "-f", "lavfi", "-i", f"color=c={item['color']}:s=1080x1920", "-vf", "noise=alls=20", "-frames:v", "1"])
            return self.send_file(file, "image/jpeg")

        if not self.headers.get("Authorization"):
            return self.send_json({"error": "Authorization header required"}, 401)
        page = max(1, int(query.get("page", 1)))
        per_page = max(1, min(80, int(query.get("per_page", 15))))
        if path == "videos/search":
            found = [v for v in DATA["videos"] if matches(v, query.get("query"))
                     and v["duration"] >= int(query.get("min_duration", 0))
                     and v["duration"] <= int(query.get("max_duration", 10 ** 6))]
            return self.send_json(self.paged(found, page, per_page, "videos", self.video))
        if path == "v1/search":
            found = [p for p in DATA["photos"] if matches(p, query.get("query"))]
            return self.send_json(self.paged(found, page, per_page, "photos", self.photo))
        m = re.fullmatch(r"videos/videos/(\d+)", path)
        if m:
            item = next((v for v in DATA["videos"] if v["id"] == int(m.group(1))), None)
            return self.send_json(self.video(item)) if item else self.not_found()
        m = re.fullmatch(r"v1/photos/(\d+)", path)
        if m:
            item = next((p for p in DATA["photos"] if p["id"] == int(m.group(1))), None)
            return self.send_json(self.photo(item)) if item else self.not_found()
        self.not_found()

    def paged(self, found, page, per_page, key, shape):
        chunk = found[(page - 1) * per_page: page * per_page]
        body = {"page": page, "per_page": per_page, "total_results": len(found), key: [shape(i) for i in chunk]}
        if page * per_page < len(found):
            body["next_page"] = f"{self.base()}{self.path.split('?')[0]}?page={page + 1}&per_page={per_page}"
        if page > 1:
            body["prev_page"] = f"{self.base()}{self.path.split('?')[0]}?page={page - 1}&per_page={per_page}"
        return body

    def video(self, item):
        link = f"{self.base()}/pexels/media/video/{item['id']}.mp4"
        return {"id": item["id"], "width": 720, "height": 1280, "duration": item["duration"],
                "image": f"{self.base()}/pexels/media/photo/{DATA['photos'][0]['id']}.jpg",
                "user": {"id": item["id"] * 10, "name": item["author"]},
                "video_files": [{"id": item["id"] * 10 + 1, "quality": "hd", "file_type": "video/mp4",
                                 "width": 720, "height": 1280, "link": link}]}

    def photo(self, item):
        src = f"{self.base()}/pexels/media/photo/{item['id']}.jpg"
        return {"id": item["id"], "width": 1080, "height": 1920, "photographer": item["author"],
                "src": {"original": src, "large": src, "medium": src, "small": src}}


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=5090)
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print(f"stand-in services on http://127.0.0.1:{args.port}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
