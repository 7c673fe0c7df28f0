"""Stand-in Mushaf assets, for MushafAssetService, from the surahs in data.json on their pages of
the standard 604-page Madani layout (surah 1 on page 1, surahs 112-114 on page 604).

Each ayah is its words plus an ayah-end marker. A surah's words and markers are spread, in reading
order, over its text lines by letter count, and laid right to left across each line, so
Quran.com's word layout (line_number, v2_page, code_v2), the ayahinfo glyph boxes and the page
image drawn here (dark blocks where the words are, rings for the markers) all agree. The glyph
codes are numbered from U+FC41 in reading order on each page. Served as page fonts and as the
surah-names font: the app's Amiri, which draws those codes as unrelated Arabic ligatures.
"""
import io
import json
import os
import re
import sqlite3
import struct
import tempfile
import threading
import unicodedata
import zipfile
import zlib

HERE = os.path.dirname(os.path.abspath(__file__))
with open(os.path.join(HERE, "data.json"), encoding="utf-8") as f:
    SURAHS = json.load(f)["surahs"]
MEDIA = os.path.join(tempfile.gettempdir(), "cyredex-stubs", "mushaf")
FONT = os.path.join(HERE, "..", "..", "Cyredex.Web", "src", "Cyredex.Web", "wwwroot", "fonts", "Amiri-Regular.ttf")
WIDTH, HEIGHT, PITCH, GAP = 1260, 2038, 128, 20
_lock = threading.Lock()

# Page: its line count, then per surah on it its heading line, basmala line (al-Fatiha has none)
# and its first and last text lines.
PAGES = {1: (8, [(1, 1, None, 2, 8)]),
         604: (15, [(112, 1, 2, 3, 4), (113, 5, 6, 7, 9), (114, 10, 11, 12, 15)])}


def arabic_number(n):
    return str(n).translate(str.maketrans("0123456789", "٠١٢٣٤٥٦٧٨٩"))


def letters(text):
    return sum(1 for ch in text if not unicodedata.combining(ch))


def build():
    """Every word and marker of the stand-in's surahs with its page, line, code and box."""
    glyphs = []
    for page, (count, surahs) in PAGES.items():
        top, margin = (HEIGHT - count * PITCH) // 2, 60 if count == 15 else 230
        for surah, _, _, first, last in surahs:
            items = []
            for ayah, (arabic, _) in enumerate(SURAHS[str(surah)], start=1):
                words = arabic.split()
                items += [dict(surah=surah, ayah=ayah, position=i, text=w, end=False, weight=letters(w))
                          for i, w in enumerate(words, start=1)]
                items.append(dict(surah=surah, ayah=ayah, position=len(words) + 1, text=arabic_number(ayah),
                                  end=True, weight=2))
            total, lines, acc = sum(i["weight"] for i in items), last - first + 1, 0
            for item in items:
                item["page"] = page
                item["line"] = first + min(lines - 1, int((acc + item["weight"] / 2) * lines / total))
                acc += item["weight"]
            for line in range(first, last + 1):
                row = [i for i in items if i["line"] == line]
                unit = (WIDTH - 2 * margin - GAP * (len(row) - 1)) / sum(i["weight"] for i in row)
                x, y = WIDTH - margin, top + (line - 1) * PITCH
                for item in row:
                    item["box"] = (round(x - item["weight"] * unit) + 1, round(x), y + 16, y + PITCH - 17)
                    x -= item["weight"] * unit + GAP
            glyphs += items
        for n, item in enumerate(g for g in glyphs if g["page"] == page):
            item["code"] = chr(0xFC41 + n)
    return glyphs


GLYPHS = build()


def verse_fields(surah, ayah, query):
    """The fields the Mushaf asks of verses/by_chapter: text_qpc_hafs, and the words with
    their layout when words=true."""
    out = {}
    if "text_qpc_hafs" in query.get("fields", "").split(","):
        out["text_qpc_hafs"] = SURAHS[str(surah)][ayah - 1][0] + " " + arabic_number(ayah)
    if query.get("words") == "true":
        wanted = query.get("word_fields", "").split(",")
        out["words"] = []
        for g in (g for g in GLYPHS if (g["surah"], g["ayah"]) == (surah, ayah)):
            word = {"id": surah * 100000 + ayah * 100 + g["position"], "position": g["position"],
                    "char_type_name": "end" if g["end"] else "word", "text": g["text"],
                    "page_number": g["page"], "line_number": g["line"]}
            word.update({k: v for k, v in (("code_v2", g["code"]), ("v2_page", g["page"])) if k in wanted})
            out["words"].append(word)
    return out


def cached(name, make):
    path = os.path.join(MEDIA, name)
    with _lock:
        if not os.path.exists(path):
            os.makedirs(MEDIA, exist_ok=True)
            with open(path + ".part", "wb") as f:
                f.write(make())
            os.replace(path + ".part", path)
    return path


def page_png(page):
    """Grey page: blocks for words, rings for ayah markers, a framed band for each surah heading
    and a short row of blocks for each basmala."""
    count, surahs = PAGES[page]
    top, margin = (HEIGHT - count * PITCH) // 2, 60 if count == 15 else 230
    pixels = bytearray(b"\xff" * WIDTH * HEIGHT)

    def fill(x0, x1, y0, y1, value=40):
        for y in range(y0, y1 + 1):
            pixels[y * WIDTH + x0:y * WIDTH + x1 + 1] = bytes([value]) * (x1 - x0 + 1)

    for surah, header, basmala, _, _ in surahs:
        y = top + (header - 1) * PITCH
        fill(margin, WIDTH - margin, y + 12, y + PITCH - 13)
        fill(margin + 8, WIDTH - margin - 8, y + 20, y + PITCH - 21, 255)
        fill(WIDTH // 2 - 150, WIDTH // 2 + 150, y + 40, y + PITCH - 41)
        if basmala:
            y = top + (basmala - 1) * PITCH
            for i in range(4):
                fill(WIDTH // 2 - 250 + i * 130, WIDTH // 2 - 140 + i * 130, y + 34, y + PITCH - 35)
    for g in (g for g in GLYPHS if g["page"] == page):
        min_x, max_x, min_y, max_y = g["box"]
        fill(min_x + 3, max_x - 3, min_y + 14, max_y - 14)
        if g["end"]:
            fill(min_x + 11, max_x - 11, min_y + 22, max_y - 22, 255)

    raw = b"".join(b"\x00" + pixels[y * WIDTH:(y + 1) * WIDTH] for y in range(HEIGHT))

    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))

    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", WIDTH, HEIGHT, 8, 0, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw, 9)) + chunk(b"IEND", b""))


def ayahinfo_zip():
    """A zip holding ayahinfo_1260.db: one glyphs row per word and marker."""
    with tempfile.TemporaryDirectory() as tmp:
        db = os.path.join(tmp, "ayahinfo_1260.db")
        conn = sqlite3.connect(db)
        conn.execute("CREATE TABLE glyphs (glyph_id INTEGER PRIMARY KEY, page_number INTEGER, line_number INTEGER, "
                     "sura_number INTEGER, ayah_number INTEGER, position INTEGER, "
                     "min_x INTEGER, max_x INTEGER, min_y INTEGER, max_y INTEGER)")
        conn.executemany("INSERT INTO glyphs (page_number, line_number, sura_number, ayah_number, position, "
                         "min_x, max_x, min_y, max_y) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)",
                         [(g["page"], g["line"], g["surah"], g["ayah"], g["position"], *g["box"]) for g in GLYPHS])
        conn.commit()
        conn.close()
        out = io.BytesIO()
        with zipfile.ZipFile(out, "w", zipfile.ZIP_DEFLATED) as z:
            z.write(db, "ayahinfo_1260.db")
        return out.getvalue()


def files(handler, path, query):
    """files.quran.app's madani folder: page images and the ayahinfo database, width 1260 only."""
    m = re.fullmatch(r"width_(\d+)/page(\d{3})\.png", path)
    if m and int(m.group(1)) == WIDTH and int(m.group(2)) in PAGES:
        page = int(m.group(2))
        return handler.send_file(cached(f"page{page:03d}.png", lambda: page_png(page)), "image/png")
    if path == f"databases/ayahinfo/ayahinfo_{WIDTH}.zip":
        return handler.send_file(cached(f"ayahinfo_{WIDTH}.zip", ayahinfo_zip), "application/zip")
    handler.not_found()


def fonts(handler, path, query):
    """The font CDN: page fonts (V2 and V4) of the pages above and the surah-names font."""
    m = re.fullmatch(r"hafs/(?:v2|v4/colrv1)/ttf/p(\d+)\.ttf", path)
    if (m and int(m.group(1)) in PAGES) or path == "surah-names/v1/sura_names.ttf":
        return handler.send_file(FONT, "font/ttf")
    handler.not_found()
