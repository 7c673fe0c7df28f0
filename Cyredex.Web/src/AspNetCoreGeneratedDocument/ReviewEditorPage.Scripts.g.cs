#pragma warning disable 1591
using System.Linq;

namespace AspNetCoreGeneratedDocument
{
    internal abstract partial class ReviewEditorPage : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Cyredex.Web.ViewModels.VideoReviewViewModel>
    {
        #pragma warning disable 1998
        protected async System.Threading.Tasks.Task WriteScriptsSectionAsync(bool isHadith, double autoTrimStart, double autoTrimEnd)
        {
            WriteLiteral(@"
<script src=""https://cdnjs.cloudflare.com/ajax/libs/microsoft-signalr/8.0.0/signalr.min.js""
        crossorigin=""anonymous"" referrerpolicy=""no-referrer""></script>
<script src=""https://unpkg.com/wavesurfer.js@7/dist/wavesurfer.min.js""></script>
<script src=""https://unpkg.com/wavesurfer.js@7/dist/plugins/regions.min.js""></script>
<script src=""https://unpkg.com/wavesurfer.js@7/dist/plugins/timeline.min.js""></script>
<script>
// Duration badges te background-et e Review
function formatDur(sec) {
    var d = Math.round(sec);
    return d >= 60
        ? Math.floor(d / 60) + ':' + String(d % 60).padStart(2, '0')
        : d + 's';
}
document.querySelectorAll('.rp-bg-video').forEach(function(video) {
    var badge = video.parentElement.querySelector('.rp-dur-badge');
    if (!badge) return;
    if (video.readyState >= 1 && isFinite(video.duration)) {
        badge.textContent = formatDur(video.duration);
    } else {
        video.addEventListener('loadedmetadata', function() {
            if (isFinite(video.duration)) badge.textContent = formatDur(video.duration);
        }, { once: true });
        // Nëse preload=none, duhet t'i kërkojmë metadata
        if (video.preload === 'none') {
            video.preload = 'metadata';
            video.load();
        }
    }
});
</script>
<script>
// ── Surah/ayah/reciter source editor ──────────────────────────────────
(function () {
    function bind(inputId, hiddenId) {
        var inp = document.getElementById(inputId);
        var hid = document.getElementById(hiddenId);
        if (!inp || !hid) return;
        inp.addEventListener('input', function () { hid.value = inp.value; });
    }
    bind('editSurah',    'ReviewSurahNumber');
    bind('editAyahFrom', 'ReviewAyahNumber');
    bind('editAyahTo',   'ReviewAyahNumberEnd');
    var recSel = document.getElementById('editReciter');
    if (recSel) {
        recSel.addEventListener('change', function () {
            document.getElementById('ReviewReciterId').value = recSel.value;
        });
    }
})();
</script>

<script>
(function () {
    'use strict';
    var raw = JSON.parse(document.getElementById('reviewData').textContent || '{}');
    // WF_V2 = pamja e re e waveform-it (klasa ""wf-v2"" te #waveformCard). Pa klasën → gjithçka si më parë.
    var WF_V2 = !!document.querySelector('#waveformCard.wf-v2');
    var palette = WF_V2
        ? ['#22b07d','#f0a92b','#3e9ee0','#e8694a','#9b7bea','#23b5b5','#d8b23a','#d9628f'] // të forta, por jo neon
        : ['#34d399','#fbbf24','#60a5fa','#f472b6','#a78bfa','#fb923c','#22d3ee','#f87171'];
    var minDuration = 0.2;

    // Shared shape (ayahNumber/arabicText/albanianText/startSec/durationSec/isTitle) —
    // reused for the initial server payload AND for JSON import, so both go through the
    // exact same defensive normalization (no drift between the two paths).
    function chunksFromRaw(rawArr) {
        return (Array.isArray(rawArr) ? rawArr : []).map(function(c, i) {
            return {
                id: (c && c.isTitle ? 'title_' : 'c') + i + '_' + Date.now() + '_' + Math.random().toString(36).slice(2, 6),
                ayah: (c && c.ayahNumber) || 1,
                arabic: (c && c.arabicText) || '',
                albanian: (c && c.albanianText) || '',
                start: Math.max(0, +(c && c.startSec) || 0),
                duration: Math.max(minDuration, +(c && c.durationSec) || minDuration),
                isTitle: !!(c && c.isTitle)
            };
        });
    }
    var chunks = chunksFromRaw(raw.chunks);
    window._rpChunks = chunks; // live reference for preview (array is shared by reference)
    var totalDuration = +raw.totalDuration || 0;

    var list       = document.getElementById('chunkList');
    var tpl        = document.getElementById('chunkCardTemplate');
    var countLabel = document.getElementById('chunkCountLabel');
    var scriptCountLabel = document.getElementById('scriptChunkCount');
    var jsonInput  = document.getElementById('ReviewChunksJson');
    var form       = document.getElementById('reviewForm');
    var btn        = document.getElementById('confirmGenerateBtn');
    var spinEl     = document.getElementById('reviewSpinner');

    var ws = null;
    var regions = null;
    var regionById = {};
    var activeTrimStart  = 0;
    var activeTrimEnd    = 0;
    var _ppHandler       = null;   // play/pause button listener ref
    var currentAudioUrl  = '';     // what the waveform is playing now (full or trimmed)
    var waveReady        = false;  // did the current waveform finish decoding + drawing?
    var _waveRetryFor    = '';     // url we've already auto-retried (mobile blank-render guard)
    var _waveRetryTimer  = null;
    var realAudioDuration = 0;     // true length of the review audio track — trim math anchors to this
    var _lastPeaksForRender = null; // cached server-computed peaks, reused when extending the canvas

    function colorFor(i) { return palette[i % palette.length]; }
    function fmt(n) { return (Math.round(n * 100) / 100).toFixed(2); }
    function round3(n) { return Math.round(n * 1000) / 1000; }
    function chunksMaxEnd() {
        var m = 0;
        chunks.forEach(function(c) { var e = c.start + c.duration; if (e > m) m = e; });
        return m;
    }

    function sortChunks() { chunks.sort(function(a, b) { return a.start - b.start; }); }

    // ── Undo / redo (timing & structure ops; text fields keep native undo) ──
    var undoStack = [], redoStack = [];
    var undoBtn = document.getElementById('undoBtn');
    var redoBtn = document.getElementById('redoBtn');
    var activeChunk = null;

    function snapshotChunks() {
        return chunks.map(function(c) {
            return { id: c.id, ayah: c.ayah, arabic: c.arabic,
                     albanian: c.albanian, start: c.start, duration: c.duration,
                     isTitle: c.isTitle };
        });
    }
    function updateUndoButtons() {
        if (undoBtn) undoBtn.disabled = undoStack.length === 0;
        if (redoBtn) redoBtn.disabled = redoStack.length === 0;
    }
    function pushUndo() {
        undoStack.push(snapshotChunks());
        if (undoStack.length > 50) undoStack.shift();
        redoStack.length = 0;
        updateUndoButtons();
    }
    function clearUndoHistory() {
        undoStack.length = 0;
        redoStack.length = 0;
        updateUndoButtons();
    }
    function restoreSnapshot(snap) {
        chunks.length = 0;
        snap.forEach(function(c) { chunks.push(Object.assign({}, c)); });
        activeChunk = null;
        rebuildAll();
    }
    function undoLast() {
        if (!undoStack.length) return;
        redoStack.push(snapshotChunks());
        restoreSnapshot(undoStack.pop());
        updateUndoButtons();
    }
    function redoLast() {
        if (!redoStack.length) return;
        undoStack.push(snapshotChunks());
        restoreSnapshot(redoStack.pop());
        updateUndoButtons();
    }
    if (undoBtn) undoBtn.addEventListener('click', undoLast);
    if (redoBtn) redoBtn.addEventListener('click', redoLast);

    // ── Active chunk + playhead helpers ─────────────────────────────
    function setActiveChunk(chunk) {
        activeChunk = chunk;
        list.querySelectorAll('.chunk-card.is-active').forEach(function(c) { c.classList.remove('is-active'); });
        var card = chunk ? cardFor(chunk.id) : null;
        if (card) card.classList.add('is-active');
        paintActiveRegion();
    }

    // wf-v2: pjesa aktive ndriçon te waveform-i, të tjerat mbeten të zbehta.
    function paintActiveRegion() {
        if (!WF_V2) return;
        chunks.forEach(function(c, i) {
            var r = regionById[c.id];
            if (!r) return;
            var on = !!activeChunk && activeChunk.id === c.id;
            var col = c.isTitle ? '#C9A961' : colorFor(i);
            r.setOptions({ color: hexToRgba(col, on ? 0.52 : 0.3) });
            if (r.element) r.element.style.boxShadow = on ? 'inset 0 0 0 2px ' + col : 'none';
        });
        if (activeChunk) scrollWaveTo(activeChunk.start, activeChunk.start + activeChunk.duration);
        renderOverview();
    }

    // wf-v2: kur valët janë të zmadhuara, sill pjesën aktive në pamje (pa lëvizur nëse duket tashmë).
    function waveScroller() {
        try { return ws && waveReady ? ws.getWrapper().parentElement : null; } catch (e) { return null; }
    }
    function scrollWaveTo(t0, t1) {
        var sc = waveScroller();
        if (!sc || sc.scrollWidth <= sc.clientWidth + 2) return;
        var dur = ws.getDuration() || 1, pps = sc.scrollWidth / dur;
        var x0 = t0 * pps, x1 = t1 * pps;
        // Mjafton që një copë e mirë e pjesës të duket (p.sh. gjatë tërheqjes) — mos e lëviz pamjen kot.
        var visL = Math.max(x0, sc.scrollLeft), visR = Math.min(x1, sc.scrollLeft + sc.clientWidth);
        if (visR - visL >= Math.min(60, (x1 - x0) * 0.8)) return;
        sc.scrollLeft = Math.max(0, x0 - Math.max(40, (sc.clientWidth - (x1 - x0)) / 2));
    }

    // wf-v2: shiriti i hollë sipër valëve — të gjitha pjesët me ngjyrë + kutia e pjesës që shihet.
    var ovEl = document.getElementById('wfOverview');
    function renderOverview() {
        if (!WF_V2 || !ovEl) return;
        var sc = waveScroller();
        var zoomed = !!sc && sc.scrollWidth > sc.clientWidth + 2;
        ovEl.classList.toggle('d-none', !zoomed);
        if (!zoomed) return;
        var dur = ws.getDuration() || 1;
        var segs = ovEl.querySelector('.wf-ov-segs');
        segs.innerHTML = '';
        chunks.forEach(function(c, i) {
            var d = document.createElement('span');
            var on = !!activeChunk && activeChunk.id === c.id;
            d.className = 'wf-ov-seg' + (on ? ' is-on' : '');
            d.style.left = (c.start / dur * 100) + '%';
            d.style.width = (c.duration / dur * 100) + '%';
            d.style.background = c.isTitle ? '#C9A961' : colorFor(i);
            segs.appendChild(d);
        });
        updateOverviewView();
    }
    function updateOverviewView() {
        if (!WF_V2 || !ovEl || ovEl.classList.contains('d-none')) return;
        var sc = waveScroller();
        if (!sc) return;
        var v = ovEl.querySelector('.wf-ov-view');
        v.style.left = (sc.scrollLeft / sc.scrollWidth * 100) + '%';
        v.style.width = (sc.clientWidth / sc.scrollWidth * 100) + '%';
    }
    if (ovEl) {
        var ovDrag = false;
        var ovSeek = function(e) {
            var sc = waveScroller();
            if (!sc) return;
            var rect = ovEl.getBoundingClientRect();
            var f = Math.min(1, Math.max(0, (e.clientX - rect.left) / rect.width));
            sc.scrollLeft = f * sc.scrollWidth - sc.clientWidth / 2;
            updateOverviewView();
        };
        ovEl.addEventListener('pointerdown', function(e) { ovDrag = true; ovEl.setPointerCapture(e.pointerId); ovSeek(e); });
        ovEl.addEventListener('pointermove', function(e) { if (ovDrag) ovSeek(e); });
        ovEl.addEventListener('pointerup', function() { ovDrag = false; });
        ovEl.addEventListener('pointercancel', function() { ovDrag = false; });
    }

    function playheadTime() {
        return ws ? Math.max(0, ws.getCurrentTime() - activeTrimStart) : 0;
    }

    function playRange(from, to) {
        if (!ws) return;
        ws.setTime(from + activeTrimStart);
        ws.play();
        var stopRange = function() {
            ws.un('timeupdate', handler);
            ws.un('pause', stopRange);
            ws.un('interaction', stopRange);
        };
        var handler = function() {
            if (ws.getCurrentTime() >= to + activeTrimStart) { ws.pause(); stopRange(); }
        };
        ws.on('timeupdate', handler);
        ws.on('pause', stopRange);
        ws.on('interaction', stopRange);
    }

    // Refresh card inputs, waveform region and its label after a timing change.
    function afterTimingChange(chunk) {
        updateCardTiming(chunk);
        syncRegion(chunk);
        var region = regionById[chunk.id];
        var idx = chunks.indexOf(chunk);
        if (region && idx >= 0 && typeof region.setContent === 'function')
            region.setContent(regionLabel(idx, chunk));
        scheduleDraft();
    }

    function markStartAtPlayhead(chunk) {
        var end = chunk.start + chunk.duration;
        var t = Math.min(playheadTime(), end - minDuration);
        t = Math.max(0, t);
        pushUndo();
        chunk.start = round3(t);
        chunk.duration = round3(end - t);
        afterTimingChange(chunk);
        playChunk(chunk); // hear the new start immediately
    }

    function markEndAtPlayhead(chunk) {
        var t = Math.max(playheadTime(), chunk.start + minDuration);
        pushUndo();
        chunk.duration = round3(t - chunk.start);
        afterTimingChange(chunk);
        // Play the last ~1.5s so the new ending can be verified by ear.
        playRange(Math.max(chunk.start, t - 1.5), t);
    }

    // Coalesce rapid arrow-key nudges into a single undo entry.
    var lastNudge = { id: null, edge: null, t: 0 };
    function nudgeChunk(chunk, edge, delta) {
        var now = Date.now();
        if (lastNudge.id !== chunk.id || lastNudge.edge !== edge || now - lastNudge.t > 1500)
            pushUndo();
        lastNudge = { id: chunk.id, edge: edge, t: now };
        if (edge === 'start') {
            var end = chunk.start + chunk.duration;
            var newStart = Math.max(0, Math.min(chunk.start + delta, end - minDuration));
            chunk.start = round3(newStart);
            chunk.duration = round3(end - newStart);
        } else {
            chunk.duration = round3(Math.max(minDuration, chunk.duration + delta));
        }
        afterTimingChange(chunk);
    }

    // ── Cards ──────────────────────────────────────────────────────
    function renderCards() {
        list.innerHTML = '';
        chunks.forEach(function(chunk, index) {
            var node = tpl.content.firstElementChild.cloneNode(true);
            node.dataset.id = chunk.id;
            var dot = node.querySelector('.chunk-color-dot');
            dot.style.background = chunk.isTitle ? '#C9A961' : colorFor(index);
            dot.innerHTML = chunk.isTitle ? '<i class=""fa-solid fa-heading""></i>' : String(index + 1);
            node.querySelector('.chunk-index').textContent = chunk.isTitle ? 'Titulli' : 'Pjesa ' + (index + 1);

            var ayah     = node.querySelector('.chunk-ayah');
            var start    = node.querySelector('.chunk-start');
            var duration = node.querySelector('.chunk-duration');
            var arabic   = node.querySelector('.chunk-arabic');
            var albanian = node.querySelector('.chunk-albanian');

            ayah.value     = chunk.ayah;
            start.value    = fmt(chunk.start);
            duration.value = fmt(chunk.duration);
            arabic.value   = chunk.arabic;
            albanian.value = chunk.albanian;
            fillChunkSummary(node, chunk);

            if (chunk.isTitle) {
                node.classList.add('is-title-chunk');
                ayah.closest('label').style.display = 'none';
                var body = node.querySelector('.chunk-card-body');
                body.innerHTML = '<div class=""form-text small mb-0"">' +
                    '<i class=""fa-solid fa-circle-info me-1""></i>Titulli — teksti/fonti/ngjyra redaktohen te paneli ' +
                    '""Titulli i videos"" më lart; këtu vetëm e pozicionon në kohë.</div>';
                var splitBtn = node.querySelector('.chunk-split');
                var mergeBtnEl = node.querySelector('.chunk-merge');
                var autoSplitBtnEl = node.querySelector('.chunk-autosplit');
                if (splitBtn) splitBtn.style.display = 'none';
                if (mergeBtnEl) mergeBtnEl.style.display = 'none';
                if (autoSplitBtnEl) autoSplitBtnEl.style.display = 'none';
            }

            ayah.addEventListener('change', function() { pushUndo(); chunk.ayah = Math.max(1, parseInt(ayah.value, 10) || 1); scheduleDraft(); });
            arabic.addEventListener('input', function() {
                chunk.arabic = arabic.value;
                fillChunkSummary(node, chunk);
                scheduleDraft();
                window.dispatchEvent(new CustomEvent('rpChunkTextEdit', { detail: chunk }));
            });
            // Paste: a copied translation brings stray line breaks (Shift+Enter,
            // paragraph breaks) and doubled spaces — collapse them to single spaces.
            albanian.addEventListener('paste', function(e) {
                var pasted = (e.clipboardData || window.clipboardData).getData('text');
                if (!pasted) return;
                e.preventDefault();
                var collapse = function(t) { return t.replace(/[\s\u200B]+/g, ' ').replace(/^ /, ''); };
                var before = albanian.value.slice(0, albanian.selectionStart) + pasted;
                var after  = albanian.value.slice(albanian.selectionEnd);
                var full   = collapse(before + after).replace(/ $/, '');
                var caret  = Math.min(collapse(before).length, full.length);
                albanian.value = full;
                albanian.setSelectionRange(caret, caret);
                albanian.dispatchEvent(new Event('input', { bubbles: true }));
            });
            albanian.addEventListener('input', function() {
                chunk.albanian = albanian.value;
                fillChunkSummary(node, chunk);
                scheduleDraft();
                window.dispatchEvent(new CustomEvent('rpChunkTextEdit', { detail: chunk }));
            });
            start.addEventListener('change', function() {
                pushUndo();
                chunk.start = Math.max(0, parseFloat(start.value) || 0);
                syncRegion(chunk);
            });
            duration.addEventListener('change', function() {
                pushUndo();
                chunk.duration = Math.max(minDuration, parseFloat(duration.value) || minDuration);
                syncRegion(chunk);
            });

            node.querySelector('.chunk-play').addEventListener('click', function() { playChunk(chunk); });
            node.querySelector('.chunk-mark-start').addEventListener('click', function() { markStartAtPlayhead(chunk); });
            node.querySelector('.chunk-mark-end').addEventListener('click', function() { markEndAtPlayhead(chunk); });

            // Focusing any field makes this the active chunk (keyboard target)
            node.addEventListener('focusin', function() { setActiveChunk(chunk); });

            // Click anywhere on the card (not inputs/buttons) → play this chunk
            node.addEventListener('click', function(e) {
                if (e.target.closest('input, textarea, button, select, label')) return;
                playChunk(chunk);
            });
            node.querySelector('.chunk-split').addEventListener('click', function() { splitChunk(chunk); });
            var autoSplitBtn = node.querySelector('.chunk-autosplit');
            if (autoSplitBtn) autoSplitBtn.addEventListener('click', function() { autoSplitChunk(chunk); });
            node.querySelector('.chunk-merge').addEventListener('click', function() { mergeChunk(chunk); });
            node.querySelector('.chunk-delete').addEventListener('click', function() { deleteChunk(chunk); });

            var mergeBtn = node.querySelector('.chunk-merge');
            if (index === chunks.length - 1) mergeBtn.disabled = true;

            list.appendChild(node);
        });
        var chunkCountText = chunks.length + ' pjesë';
        countLabel.textContent = chunkCountText;
        if (scriptCountLabel) scriptCountLabel.textContent = chunkCountText;
    }

    function cardFor(id) { return list.querySelector('[data-id=""' + id + '""]'); }

    function updateCardTiming(chunk) {
        var card = cardFor(chunk.id);
        if (!card) return;
        card.querySelector('.chunk-start').value    = fmt(chunk.start);
        card.querySelector('.chunk-duration').value = fmt(chunk.duration);
        fillChunkSummary(card, chunk);
    }

    // One-line summary shown on collapsed cards in the ""E thjeshtë"" view.
    function fillChunkSummary(card, chunk) {
        var t = card.querySelector('.chunk-sum-time');
        var x = card.querySelector('.chunk-sum-text');
        if (!t || !x) return;
        t.textContent = fmt(chunk.start) + '–' + fmt(chunk.start + chunk.duration) + 's';
        var al = (chunk.albanian || '').trim(), ar = (chunk.arabic || '').trim();
        x.textContent = chunk.isTitle ? 'Titulli i videos' : (al || ar || '— pa tekst —');
        x.dir = (!chunk.isTitle && !al && ar) ? 'rtl' : 'auto';
    }

    // ── Ops ────────────────────────────────────────────────────────
    // Splits at the playhead when it sits inside the chunk, otherwise at the middle.
    function splitChunk(chunk) {
        var t = playheadTime();
        var splitAt = (t > chunk.start + minDuration && t < chunk.start + chunk.duration - minDuration)
            ? t - chunk.start
            : chunk.duration / 2;
        var first = Math.max(minDuration, splitAt);
        var second = {
            id: 'c_' + Date.now() + '_' + Math.random().toString(36).slice(2, 6),
            ayah: chunk.ayah, arabic: '', albanian: '',
            start: round3(chunk.start + first),
            duration: Math.max(minDuration, round3(chunk.duration - first))
        };
        pushUndo();
        chunk.duration = round3(first);
        chunks.splice(chunks.indexOf(chunk) + 1, 0, second);
        rebuildAll();
    }

    // ── Smart split (Hadith): break one long pasted block into readable chunks ──
    // using the Arabic text's own punctuation, then distribute the Albanian
    // translation across those chunks proportionally to each piece's word share.
    var STRONG_PUNCT = /[.!؟۔…]+/g;   // sentence-enders — always split here first
    var SOFT_PUNCT   = /[،؛,;:]+/g;    // clause-level — only used if a sentence is still long
    var TARGET_MAX_WORDS = 12;         // split further past this many words
    var TARGET_MIN_WORDS = 4;          // a sentence shorter than this extends to the next period

    function wordsOf(s) { return (s || '').trim().split(/\s+/).filter(Boolean); }

    // Splits on every match of `regex`, keeping the punctuation attached to the end
    // of the piece it closes. Empty/whitespace-only pieces are dropped.
    function splitOnPunctuation(text, regex) {
        var pieces = [];
        var last = 0;
        var m;
        regex.lastIndex = 0;
        while ((m = regex.exec(text))) {
            pieces.push(text.slice(last, m.index + m[0].length));
            last = m.index + m[0].length;
        }
        pieces.push(text.slice(last));
        return pieces.map(function(p) { return p.trim(); }).filter(Boolean);
    }

    function splitByWordCount(text, n) {
        var words = wordsOf(text);
        var out = [];
        for (var i = 0; i < words.length; i += n) out.push(words.slice(i, i + n).join(' '));
        return out;
    }

    // Sentence punctuation first; any sentence still too long for one screen gets a
    // second pass on clause-level punctuation, then, as a last resort, a hard cut by
    // word count. A sentence that comes out too SHORT (e.g. ""Tha:"" or ""Po."") doesn't
    // become its own on-screen chunk — it extends forward and cuts at the next period
    // instead, once the accumulated text reaches a comfortable reading length.
    function smartSplitArabic(text) {
        var sentences = splitOnPunctuation(text, STRONG_PUNCT);
        if (sentences.length === 0) sentences = [text.trim()].filter(Boolean);

        var expanded = [];
        sentences.forEach(function(s) {
            if (wordsOf(s).length <= TARGET_MAX_WORDS) { expanded.push(s); return; }
            var clauses = splitOnPunctuation(s, SOFT_PUNCT);
            if (clauses.length <= 1) clauses = [s];
            clauses.forEach(function(c) {
                if (wordsOf(c).length <= TARGET_MAX_WORDS) { expanded.push(c); return; }
                splitByWordCount(c, TARGET_MAX_WORDS).forEach(function(p) { expanded.push(p); });
            });
        });

        var pieces = [];
        var buffer = '';
        expanded.forEach(function(s) {
            buffer = buffer ? (buffer + ' ' + s) : s;
            if (wordsOf(buffer).length >= TARGET_MIN_WORDS) {
                pieces.push(buffer);
                buffer = '';
            }
        });
        if (buffer) {
            // A short leftover at the very end (no later period to extend into) —
            // attach it to the previous chunk instead of leaving it to dangle alone.
            if (pieces.length > 0) pieces[pieces.length - 1] += ' ' + buffer;
            else pieces.push(buffer);
        }
        return pieces;
    }

    // No sentence-level knowledge of the translation — just give each Arabic piece
    // the proportional word-slice of the translation matching its own share of the
    // total Arabic word count (same idea the server uses to split a translation
    // across Whisper-aligned chunks, see SplitTranslationByArabicSpans).
    function distributeAlbanianByShare(albanianText, arabicPieces) {
        var albWords = wordsOf(albanianText);
        var totalArabicWords = arabicPieces.reduce(function(n, p) { return n + wordsOf(p).length; }, 0);
        if (albWords.length === 0 || totalArabicWords === 0)
            return arabicPieces.map(function() { return ''; });

        var out = [];
        var cursor = 0;
        var usedArabicWords = 0;
        arabicPieces.forEach(function(p, i) {
            usedArabicWords += wordsOf(p).length;
            var isLast = i === arabicPieces.length - 1;
            var end = isLast ? albWords.length : Math.round((usedArabicWords / totalArabicWords) * albWords.length);
            end = Math.max(end, Math.min(cursor + 1, albWords.length));
            end = Math.min(end, albWords.length);
            out.push(albWords.slice(cursor, end).join(' '));
            cursor = end;
        });
        return out;
    }

    function autoSplitChunk(chunk) {
        var arabicPieces = smartSplitArabic(chunk.arabic || '');
        if (arabicPieces.length < 2) {
            setGenToast('Teksti s\'ka pikësim (pikë, presje) të mjaftueshëm për ta ndarë automatikisht.', false, true);
            setTimeout(hideGenToast, 3500);
            return;
        }
        var albanianPieces = distributeAlbanianByShare(chunk.albanian || '', arabicPieces);

        pushUndo();
        var idx = chunks.indexOf(chunk);
        var perPiece = Math.max(minDuration, round3(chunk.duration / arabicPieces.length));
        var cursor = chunk.start;
        var newChunks = arabicPieces.map(function(text, i) {
            var c = {
                id: 'c_' + Date.now() + '_' + i + '_' + Math.random().toString(36).slice(2, 6),
                ayah: chunk.ayah,
                arabic: text.trim(),
                albanian: (albanianPieces[i] || '').trim(),
                start: round3(cursor),
                duration: perPiece,
                isTitle: false
            };
            cursor = round3(cursor + perPiece);
            return c;
        });
        chunks.splice.apply(chunks, [idx, 1].concat(newChunks));
        activeChunk = null;
        rebuildAll();
        setGenToast('U ndanë ' + newChunks.length + ' pjesë sipas pikësimit — përdor Auto-sync për kohët e sakta.', false, false);
        setTimeout(hideGenToast, 4500);
    }

    function mergeChunk(chunk) {
        var idx = chunks.indexOf(chunk);
        if (idx < 0 || idx >= chunks.length - 1) return;
        var next = chunks[idx + 1];
        pushUndo();
        chunk.duration = Math.max(minDuration, Math.max(chunk.start + chunk.duration, next.start + next.duration) - chunk.start);
        chunk.arabic   = [chunk.arabic, next.arabic].filter(Boolean).join(' ').trim();
        chunk.albanian = [chunk.albanian, next.albanian].filter(Boolean).join(' ').trim();
        chunks.splice(idx + 1, 1);
        rebuildAll();
    }

    function deleteChunk(chunk) {
        if (chunks.length <= 1) return;
        pushUndo();
        chunks.splice(chunks.indexOf(chunk), 1);
        if (activeChunk === chunk) activeChunk = null;
        rebuildAll();
    }

    document.getElementById('addChunkBtn').addEventListener('click', function() {
        var last  = chunks[chunks.length - 1];
        var start = last ? last.start + last.duration : 0;
        pushUndo();
        chunks.push({
            id: 'c_' + Date.now() + '_' + Math.random().toString(36).slice(2, 6),
            ayah: last ? last.ayah : 1, arabic: '', albanian: '', start: start, duration: 1.5
        });
        rebuildAll();
    });

    // ── Export / Import pjesët si JSON ────────────────────────────
    document.getElementById('exportChunksBtn').addEventListener('click', function() {
        if (!chunks.length) {
            setGenToast('Nuk ka pjesë për t\'u eksportuar.', false, true);
            setTimeout(hideGenToast, 2500);
            return;
        }
        var payload = {
            cyredexChunksExport: 1,
            exportedAt: new Date().toISOString(),
            chunks: chunks.map(function(c) {
                return {
                    ayahNumber: c.ayah,
                    arabicText: c.arabic,
                    albanianText: c.albanian,
                    startSec: round3(c.start),
                    durationSec: round3(c.duration),
                    isTitle: !!c.isTitle
                };
            })
        };
        var blob = new Blob([JSON.stringify(payload, null, 2)], { type: 'application/json' });
        var url = URL.createObjectURL(blob);
        var a = document.createElement('a');
        a.href = url;
        a.download = 'cyredex_pjeset_' + (raw.requestId || 'video') + '.json';
        document.body.appendChild(a);
        a.click();
        a.remove();
        setTimeout(function() { URL.revokeObjectURL(url); }, 1000);
        setGenToast('Pjesët u eksportuan.', false, false);
        setTimeout(hideGenToast, 2000);
    });

    var importChunksInput = document.getElementById('importChunksFile');
    document.getElementById('importChunksBtn').addEventListener('click', function() {
        importChunksInput.click();
    });
    importChunksInput.addEventListener('change', function() {
        var file = importChunksInput.files && importChunksInput.files[0];
        if (!file) return;
        var reader = new FileReader();
        reader.onload = function() {
            var imported;
            try {
                var parsed = JSON.parse(String(reader.result));
                // Accept either the export envelope {chunks:[...]} or a bare array.
                var rawArr = Array.isArray(parsed) ? parsed : parsed.chunks;
                imported = chunksFromRaw(rawArr).filter(function(c) {
                    return c.arabic || c.albanian; // drop fully-empty rows silently
                });
            } catch (e) {
                imported = null;
            }
            if (!imported || !imported.length) {
                setGenToast('Skedari s\'ka pjesë të vlefshme (JSON i pasaktë ose bosh).', false, true);
                setTimeout(hideGenToast, 3000);
                importChunksInput.value = '';
                return;
            }
            if (chunks.length && !confirm('Kjo do t\'i zëvendësojë ' + chunks.length + ' pjesët aktuale me ' + imported.length + ' pjesë të importuara. Vazhdo?')) {
                importChunksInput.value = '';
                return;
            }
            pushUndo();
            // Mutate the existing array in place — window._rpChunks / the live preview
            // hold a reference to this exact array object, not to the `chunks` variable.
            chunks.splice(0, chunks.length);
            imported.forEach(function(c) { chunks.push(c); });
            activeChunk = null;
            rebuildAll();
            setGenToast('U importuan ' + imported.length + ' pjesë.', false, false);
            setTimeout(hideGenToast, 2500);
            importChunksInput.value = '';
        };
        reader.onerror = function() {
            setGenToast('Leximi i skedarit dështoi.', false, true);
            setTimeout(hideGenToast, 2500);
            importChunksInput.value = '';
        };
        reader.readAsText(file);
    });

    document.getElementById('reflowChunksBtn').addEventListener('click', function() {
        if (chunks.length < 2) return;
        pushUndo();
        sortChunks();
        var cursor = chunks[0].start;
        chunks.forEach(function(c) {
            c.start = round3(cursor);
            cursor = round3(cursor + c.duration);
        });
        activeChunk = null;
        rebuildAll();
        setGenToast('Pjesët u renditën pa hapësira/mbivendosje.', false, false);
        setTimeout(hideGenToast, 2000);
    });

    // ── Waveform ───────────────────────────────────────────────────
    function syncRegion(chunk) {
        var r = regionById[chunk.id];
        if (r) r.setOptions({ start: chunk.start, end: chunk.start + chunk.duration });
    }

    function regionLabel(idx, chunk) {
        if (WF_V2) {
            // Numri + 2–3 fjalët e para të përkthimit (kohët janë te lista e pjesëve).
            var lab = document.createElement('span');
            lab.style.cssText =
                'display:inline-flex;align-items:center;gap:5px;max-width:calc(100% - 10px);box-sizing:border-box;' +
                'margin:5px 0 0 5px;padding:2px 7px 2px 2px;border-radius:999px;' +
                'background:rgba(10,14,12,0.62);font-size:11px;font-weight:600;color:#FDF8EA;' +
                'white-space:nowrap;overflow:hidden;';
            var col = chunk.isTitle ? '#C9A961' : colorFor(idx);
            var badge = document.createElement('span');
            badge.style.cssText =
                'flex:0 0 auto;width:16px;height:16px;border-radius:50%;display:inline-flex;' +
                'align-items:center;justify-content:center;font-size:9px;font-weight:800;color:#0F1310;background:' + col;
            badge.innerHTML = chunk.isTitle ? '<i class=""fa-solid fa-heading""></i>' : String(idx + 1);
            var words = chunk.isTitle ? 'Titulli'
                : ((chunk.albanian || '').trim().split(/\s+/).slice(0, 3).join(' ') || (chunk.arabic || '').trim().split(/\s+/).slice(0, 2).join(' '));
            var txt = document.createElement('span');
            txt.style.cssText = 'overflow:hidden;text-overflow:ellipsis;min-width:0;';
            txt.textContent = words;
            lab.appendChild(badge);
            lab.appendChild(txt);
            lab.title = (chunk.isTitle ? 'Titulli · ' : 'Pjesa ' + (idx + 1) + ' · ') +
                fmt(chunk.start) + '–' + fmt(chunk.start + chunk.duration) + 's';
            return lab;
        }
        var el = document.createElement('span');
        el.style.cssText =
            'display:inline-flex;align-items:center;gap:3px;' +
            'background:rgba(0,0,0,0.55);border-radius:4px;' +
            'padding:1px 5px;font-size:11px;font-weight:900;color:#fff;';
        var badgeColor = chunk.isTitle ? '#C9A961' : colorFor(idx);
        var badgeText  = chunk.isTitle ? '<i class=""fa-solid fa-heading""></i>' : (idx + 1);
        el.innerHTML =
            '<span style=""background:' + badgeColor + ';border-radius:50%;' +
            'width:14px;height:14px;display:inline-flex;align-items:center;' +
            'justify-content:center;font-size:9px;font-weight:900;color:#0F1310;"">' +
            badgeText + '</span>' +
            '<span>' + (chunk.isTitle ? 'Titulli ' : '') + fmt(chunk.start) + '–' + fmt(chunk.start + chunk.duration) + 's</span>';
        return el;
    }

    // If chunks now extend past the waveform's rendered canvas (e.g. a new manually-added
    // text-only chunk with no narration behind it), reload wavesurfer with a wider canvas
    // duration so every region has room to render. Reuses the already-fetched peaks — no
    // extra network round-trip. Returns true if a reload was kicked off (caller should bail
    // out and let the resulting 'ready' event re-run rebuildRegions()).
    function ensureWaveCoversChunks() {
        if (!ws || !waveReady || !_lastPeaksForRender) return false;
        var needed = Math.max(realAudioDuration, chunksMaxEnd());
        if (needed > ws.getDuration() + 0.05) {
            ws.load(currentAudioUrl, [_lastPeaksForRender], needed);
            return true;
        }
        return false;
    }

    function rebuildRegions() {
        if (!regions) return;
        if (ensureWaveCoversChunks()) return;
        regions.clearRegions();
        regionById = {};
        titleLinkRegion = null; // clearRegions() wiped it too — re-added below if active
        chunks.forEach(function(chunk, i) {
            var r = regions.addRegion({
                id: chunk.id,
                start: chunk.start,
                end: chunk.start + chunk.duration,
                color: chunk.isTitle ? 'rgba(201,169,97,0.30)' : hexToRgba(colorFor(i), WF_V2 ? 0.3 : 0.22),
                content: regionLabel(i, chunk),
                drag: true, resize: true
            });
            regionById[chunk.id] = r;
        });
        if (typeof titleLinkActive !== 'undefined' && titleLinkActive &&
            titleAudioStartHidden && titleAudioStartHidden.value !== '' &&
            titleAudioDurHidden && titleAudioDurHidden.value !== '') {
            var tStart = parseFloat(titleAudioStartHidden.value);
            var tDur   = parseFloat(titleAudioDurHidden.value);
            if (!isNaN(tStart) && !isNaN(tDur) && tDur > 0) setTitleLink(tStart, tStart + tDur);
        }
        autoFitZoomForChunks();
        paintActiveRegion();
    }

    // wf-v2: etiketa te waveform-i tregon fjalët e para të përkthimit — rifreskoje kur ndryshon teksti.
    if (WF_V2) window.addEventListener('rpChunkTextEdit', function(e) {
        var c = e.detail, r = c && regionById[c.id], i = chunks.indexOf(c);
        if (r && i >= 0 && typeof r.setContent === 'function') r.setContent(regionLabel(i, c));
    });

    function rebuildAll() {
        sortChunks();
        renderCards();
        rebuildRegions();
        if (activeChunk && chunks.indexOf(activeChunk) >= 0) setActiveChunk(activeChunk);
        scheduleDraft();
    }

    // ── Perkthyesi — rifresko përkthimet e pjesëve kur ndryshon edicioni ──
    var editionSel = document.getElementById('editEdition');
    if (editionSel) {
        editionSel.addEventListener('change', function () {
            var edition = editionSel.value;
            document.getElementById('ReviewAlbanianEdition').value = edition;

            var surah = parseInt(document.getElementById('ReviewSurahNumber').value, 10);
            if (!surah || !chunks.length) return;

            var ayahs = [];
            chunks.forEach(function(c) { if (ayahs.indexOf(c.ayah) < 0) ayahs.push(c.ayah); });

            editionSel.disabled = true;
            setGenToast('Duke marrë përkthimin e ri…', true, false);

            Promise.all(ayahs.map(function(a) {
                return fetch('/api/verses/' + surah + '/' + a + '?edition=' + encodeURIComponent(edition))
                    .then(function(r) { return r.ok ? r.json() : null; })
                    .catch(function() { return null; });
            })).then(function(results) {
                editionSel.disabled = false;
                var byAyah = {};
                results.forEach(function(v) {
                    if (v && v.albanian) byAyah[v.ayah] = v.albanian;
                });
                if (!Object.keys(byAyah).length) {
                    setGenToast('Përkthimi nuk u gjet për këtë edicion.', false, true);
                    setTimeout(hideGenToast, 5000);
                    return;
                }

                pushUndo();
                var updated = 0, skippedSplit = 0;
                ayahs.forEach(function(a) {
                    if (!(a in byAyah)) return;
                    var same = chunks.filter(function(c) { return c.ayah === a; });
                    if (same.length === 1) {
                        same[0].albanian = byAyah[a];
                        updated++;
                        window.dispatchEvent(new CustomEvent('rpChunkTextEdit', { detail: same[0] }));
                    } else if (same.length > 1) {
                        // An ayah split across chunks can't be re-split automatically —
                        // keep the user's manual split text untouched.
                        skippedSplit++;
                    }
                });
                renderCards();
                scheduleDraft();

                var msg = 'Përkthimi u ndryshua për ' + updated + ' pjesë.';
                if (skippedSplit > 0)
                    msg += ' ' + skippedSplit + ' ajete të ndara u lanë siç ishin — përditësoji me dorë.';
                setGenToast(msg, false, false);
                setTimeout(hideGenToast, skippedSplit > 0 ? 8000 : 4000);
            });
        });
    }

    function hexToRgba(hex, alpha) {
        var v = hex.replace('#', '');
        return 'rgba(' + parseInt(v.slice(0,2),16) + ',' + parseInt(v.slice(2,4),16) + ',' + parseInt(v.slice(4,6),16) + ',' + alpha + ')';
    }

    var loopMode = false;
    var _chunkStopHandler = null;

    function playChunk(chunk) {
        setActiveChunk(chunk);
        if (!ws) return;
        if (_chunkStopHandler) { ws.un('timeupdate', _chunkStopHandler); _chunkStopHandler = null; }
        // Offset chunk.start by trimStart since the displayed timings are already
        // relative to the trimmed audio — add back the trim offset for the original file.
        ws.setTime(chunk.start + activeTrimStart);
        ws.play();
        window.dispatchEvent(new CustomEvent('rpChunkActive', { detail: chunk }));
        _chunkStopHandler = function() {
            // Live values — nudging the chunk while it loops takes effect immediately
            var stopAt = chunk.start + chunk.duration + activeTrimStart;
            if (ws.getCurrentTime() < stopAt) return;
            if (loopMode) { ws.setTime(chunk.start + activeTrimStart); return; }
            ws.pause();
            ws.un('timeupdate', _chunkStopHandler);
            _chunkStopHandler = null;
        };
        ws.on('timeupdate', _chunkStopHandler);
    }

    var loopBtn = document.getElementById('loopToggleBtn');
    function toggleLoop() {
        loopMode = !loopMode;
        if (loopBtn) loopBtn.classList.toggle('is-on', loopMode);
        if (loopMode && activeChunk) playChunk(activeChunk);
    }
    if (loopBtn) loopBtn.addEventListener('click', toggleLoop);

    // ── Waveform zoom ──────────────────────────────────────────────
    // 0 = auto-fit (wavesurfer's default, no horizontal scroll). Never compute
    // a ""fit"" px/s value ourselves — rounding puts it ±1px off the container
    // width and the horizontal scrollbar flickers, shaking the whole page.
    var zoomSlider = document.getElementById('waveZoom');
    var zoomTimer = null;
    var _userAdjustedZoom = false; // once the user touches the slider, stop auto-zooming for them
    function applyZoom() {
        if (!ws || !zoomSlider) return;
        var v = parseInt(zoomSlider.value, 10) || 0;
        try { ws.zoom(v); } catch (e) {}
    }
    if (zoomSlider) zoomSlider.addEventListener('input', function() {
        _userAdjustedZoom = true;
        clearTimeout(zoomTimer);
        zoomTimer = setTimeout(applyZoom, 80); // coalesce drag events — re-render is heavy
    });
    // wf-v2: butonat − / + lëvizin të njëjtin slider (slider-i fshihet me CSS).
    document.querySelectorAll('.wf-zoom-btn').forEach(function(b) {
        b.addEventListener('click', function() {
            if (!zoomSlider) return;
            var v = (parseInt(zoomSlider.value, 10) || 0) + (parseInt(b.dataset.zoomStep, 10) || 0);
            zoomSlider.value = String(Math.max(0, Math.min(240, v)));
            zoomSlider.dispatchEvent(new Event('input', { bubbles: true }));
        });
    });

    // Many small chunks packed into the auto-fit width become too thin to grab with a
    // mouse — widen the waveform (making it horizontally scrollable) so each region gets
    // a comfortable minimum width, based on the AVERAGE chunk duration (not the shortest,
    // so one odd tiny chunk doesn't force an absurd zoom level for everything else). Only
    // runs until the user manually touches the zoom slider themselves.
    var MIN_CHUNK_PX = WF_V2 ? 110 : 70; // wf-v2: pjesë më të gjera → më lehtë për t'i kapur me maus
    function autoFitZoomForChunks() {
        if (_userAdjustedZoom || !ws || !zoomSlider || !waveReady) return;
        if (!chunks.length || totalDuration <= 0) return;
        var waveEl = document.getElementById('waveform');
        var containerWidth = (waveEl && waveEl.clientWidth) || 800;
        var autoFitPxPerSec = containerWidth / totalDuration;
        var avgChunkDur = totalDuration / chunks.length;
        var neededPxPerSec = MIN_CHUNK_PX / Math.max(0.2, avgChunkDur);
        var target = Math.min(240, Math.max(autoFitPxPerSec, neededPxPerSec));
        target = Math.round(target / 10) * 10;
        if (target <= autoFitPxPerSec + 5) return; // auto-fit is already roomy enough
        zoomSlider.value = target;
        try { ws.zoom(target); } catch (e) {}
    }

    // Ask the server for pre-computed peaks so the waveform draws without any in-browser
    // audio decoding (the step that fails silently on phones). Resolves null on any
    // failure so the caller falls back to WaveSurfer's own url decoding.
    function fetchWaveformPeaks(url) {
        if (!url) return Promise.resolve(null);
        return fetch('/api/waveform?url=' + encodeURIComponent(url), { headers: { 'Accept': 'application/json' } })
            .then(function(r) { return r.ok ? r.json() : null; })
            .catch(function() { return null; });
    }

    // Reload the current waveform a single time when the first attempt never rendered.
    // Keyed by url so we never loop, but a genuinely new clip is allowed its own retry.
    var _isWaveRetry = false;
    function retryWaveformOnce() {
        if (waveReady || !currentAudioUrl) return;
        if (_waveRetryFor === currentAudioUrl) return;
        _waveRetryFor = currentAudioUrl;
        _isWaveRetry = true;
        initWaveformWithUrl(currentAudioUrl);
    }

    function initWaveformWithUrl(url) {
        // A fresh (user-initiated) load earns a new retry budget; a retry keeps the guard.
        if (_isWaveRetry) { _isWaveRetry = false; } else { _waveRetryFor = ''; }
        // Teardown old instance
        if (ws) { try { ws.destroy(); } catch(e){} ws = null; }
        regions = null; regionById = {};
        trimKeepRegion = null;
        currentAudioUrl = url || '';
        waveReady = false;
        if (_waveRetryTimer) { clearTimeout(_waveRetryTimer); _waveRetryTimer = null; }

        var missing   = document.getElementById('waveformMissing');
        var waveEl    = document.getElementById('waveform');
        var timelineEl= document.getElementById('waveTimeline');
        var playPause = document.getElementById('wavePlayPause');
        var current   = document.getElementById('waveCurrent');
        var total     = document.getElementById('waveTotal');

        if (!url || typeof WaveSurfer === 'undefined') {
            waveEl.classList.add('d-none');
            missing.classList.remove('d-none');
            playPause.disabled = true;
            return;
        }

        waveEl.classList.remove('d-none');
        missing.classList.add('d-none');
        playPause.disabled = false;
        current.textContent = '0.00';

        regions = WaveSurfer.Regions.create();
        var plugins = [regions];
        if (WaveSurfer.Timeline) {
            plugins.push(WaveSurfer.Timeline.create(WF_V2
                // Intervalet automatike të wavesurfer-it: numër çdo 5–10s, viza çdo sekondë
                // (ndryshojnë vetë me zoom-in).
                ? { container: '#waveTimeline', height: 18, secondaryLabelOpacity: 0.5,
                    style: { color: 'rgba(253,248,234,0.6)', fontSize: '10px' } }
                : { container: '#waveTimeline', height: 18, timeInterval: 0.5,
                    primaryLabelInterval: 1,
                    style: { color: 'rgba(245,241,232,0.6)', fontSize: '10px' } }));
        }

        // Playback runs through a real <audio> element — the reliable path on mobile.
        var audioEl = document.getElementById('rpReviewAudio');
        if (audioEl) audioEl.src = url;

        // Build WaveSurfer from whichever source we resolved: server-computed peaks
        // (no browser decode → renders on every phone, instantly) or, as a fallback,
        // the url that WaveSurfer decodes itself.
        function buildWs(sourceOpts) {
          ws = WaveSurfer.create(Object.assign({
            container: '#waveform', height: 120,
            waveColor: WF_V2 ? 'rgba(253,248,234,0.58)' : 'rgba(148,163,184,0.55)',
            progressColor: WF_V2 ? 'rgba(217,181,107,0.92)' : 'rgba(52,211,153,0.85)',
            cursorColor: WF_V2 ? '#FDF8EA' : '#fbbf24', cursorWidth: 2,
            plugins: plugins,
            mediaControls: false,
            media: audioEl || undefined
          }, sourceOpts));

        // Mobile browsers block audio until a user gesture. On the first tap
        // anywhere, prime the audio element so later play()/playChunk() works.
        if (!window._rpAudioUnlocked && audioEl) {
            var unlockAudio = function() {
                window._rpAudioUnlocked = true;
                try {
                    // If this same tap already started playback (Play button), don't
                    // prime — the pause below would stop what the user just asked for.
                    if (audioEl.paused) {
                        var p = audioEl.play();
                        if (p && p.then) p.then(function() { audioEl.pause(); audioEl.currentTime = 0; }).catch(function() {});
                    }
                } catch (e) {}
                // A real user gesture also resumes any suspended AudioContext — retry the
                // decode now if the waveform is still blank (common on iOS at first paint).
                if (!waveReady) retryWaveformOnce();
                document.removeEventListener('touchend', unlockAudio);
                document.removeEventListener('click', unlockAudio);
            };
            document.addEventListener('touchend', unlockAudio);
            document.addEventListener('click', unlockAudio);
        }

        if (WF_V2) {
            ws.on('scroll', function() { updateOverviewView(); });
            ws.on('zoom', function() { setTimeout(renderOverview, 0); });
            ws.on('redraw', function() { renderOverview(); });
        }

        ws.on('ready', function() {
            waveReady = true;
            if (_waveRetryTimer) { clearTimeout(_waveRetryTimer); _waveRetryTimer = null; }
            var dur = ws.getDuration();
            // dur may be padded past the real audio length (see ensureWaveCoversChunks) so
            // manually-added chunks beyond the narration still get a canvas to render on —
            // totalDuration (used for trim math elsewhere) must stay anchored to the REAL
            // track.
            if (!realAudioDuration) realAudioDuration = dur;
            totalDuration = realAudioDuration;
            total.textContent = fmt(totalDuration);
            rebuildRegions();
            // Re-apply only a real zoom; at 0 wavesurfer already auto-fits
            if (zoomSlider && (parseInt(zoomSlider.value, 10) || 0) > 0) applyZoom();
            // Re-arm drag-to-select if the trim panel is open
            if (trimMode) enterTrimMode();
        });

        // Mobile browsers sometimes fail the first Web-Audio decode silently (suspended
        // AudioContext, slow fetch, blank OffscreenCanvas) — the waveform then stays a
        // black box. Retry the load once per url so it recovers on its own.
        ws.on('error', function(err) {
            console.warn('Waveform decode error', err);
            retryWaveformOnce();
        });
        _waveRetryTimer = setTimeout(function() {
            if (!waveReady) retryWaveformOnce();
        }, 4000);
        _chunkStopHandler = null; // old handlers died with the previous instance

        ws.on('timeupdate', function(t) {
            current.textContent = fmt(Math.max(0, t));
            window.dispatchEvent(new CustomEvent('rpTimeUpdate', { detail: t - activeTrimStart }));
        });

        ws.on('play',  function() {
            playPause.querySelector('i').className = 'fa-solid fa-pause';
            var sp = playPause.querySelector('span'); if (sp) sp.textContent = ' Ndaloje';
        });
        ws.on('pause', function() {
            playPause.querySelector('i').className = 'fa-solid fa-play';
            var sp = playPause.querySelector('span'); if (sp) sp.textContent = ' Luaj të gjithën';
        });

        // Replace play/pause handler to avoid duplicates
        if (_ppHandler) playPause.removeEventListener('click', _ppHandler);
        _ppHandler = function() { if (ws) ws.playPause(); };
        playPause.addEventListener('click', _ppHandler);

        // Drag-to-select: a region the user draws on empty waveform becomes THE
        // trim selection (only one kept). Fired while trim mode is active.
        regions.on('region-created', function(region) {
            if (!trimMode) return;
            if (trimKeepRegion && region.id === trimKeepRegion.id) return; // our own
            if (trimKeepRegion) { try { trimKeepRegion.remove(); } catch (e) {} }
            trimKeepRegion = region;
            region.setOptions({ color: 'rgba(52,211,153,0.20)', drag: true, resize: true });
            selStart = region.start;
            selEnd   = region.end;
            syncSelection();
        });

        regions.on('region-updated', function(region) {
            // The selection region's edges define what is kept.
            if (trimKeepRegion && region.id === trimKeepRegion.id) {
                selStart = Math.max(0, Math.round(region.start * 1000) / 1000);
                selEnd   = Math.min(totalDuration, Math.round(region.end * 1000) / 1000);
                syncSelection();
                return;
            }
            if (titleLinkRegion && region.id === titleLinkRegion.id) {
                var tS = Math.max(0, Math.round(region.start * 1000) / 1000);
                var tE = Math.min(totalDuration, Math.round(region.end * 1000) / 1000);
                syncTitleLinkReadout(tS, tE);
                return;
            }
            if (!trimMode) {
            var idx = chunks.findIndex(function(c) { return c.id === region.id; });
            if (idx < 0) return;
            var chunk = chunks[idx];
            // Coalesce drag events of the same region into one undo entry
            if (lastNudge.id !== region.id || lastNudge.edge !== 'drag' || Date.now() - lastNudge.t > 1500)
                pushUndo();
            lastNudge = { id: region.id, edge: 'drag', t: Date.now() };
            setActiveChunk(chunk);
            chunk.start    = Math.max(0, region.start);
            chunk.duration = Math.max(minDuration, region.end - region.start);
            updateCardTiming(chunk);
            if (typeof region.setContent === 'function') region.setContent(regionLabel(idx, chunk));
            scheduleDraft();
            }
        });
        } // end buildWs

        // Prefer server-computed peaks; fall back to browser decode on any failure.
        fetchWaveformPeaks(url).then(function(data) {
            if (currentAudioUrl !== url) return;       // a newer load superseded this one
            if (data && data.peaks && data.peaks.length) {
                realAudioDuration = data.durationSec || 0;
                totalDuration = realAudioDuration;
                _lastPeaksForRender = data.peaks;
                if (total) total.textContent = fmt(totalDuration);
                // Pad the rendered canvas to cover any saved chunks that already extend past
                // the real audio (manually-added, text-only chunks with no narration behind
                // them) — otherwise their regions lay out past the visible waveform width.
                var renderDur = Math.max(realAudioDuration, chunksMaxEnd());
                buildWs({ peaks: [data.peaks], duration: renderDur });
            } else {
                realAudioDuration = 0;
                _lastPeaksForRender = null;
                buildWs({ url: url });
            }
        });
    }

    function initWaveform() { initWaveformWithUrl(raw.audioUrl); }

    // ── Personalization UI ─────────────────────────────────────────
    var bgIdInput  = document.getElementById('ReviewBgId');
    var wmIdInput  = document.getElementById('ReviewWmId');
    var wmPosInput = document.getElementById('ReviewWmPos');
    var wmPosPanel = document.getElementById('wmPosPanel');
    var esIdInput  = document.getElementById('ReviewEsId');

    // ── Accordion ─────────────────────────────────────────────────
    function toggleAcc(id) {
        var item = document.getElementById(id);
        if (!item) return;
        var body = item.querySelector('.rp-acc-body');
        if (item.classList.contains('is-open')) {
            body.style.maxHeight = body.scrollHeight + 'px';
            requestAnimationFrame(function() {
                requestAnimationFrame(function() { body.style.maxHeight = '0'; });
            });
            item.classList.remove('is-open');
        } else {
            item.classList.add('is-open');
            body.style.maxHeight = body.scrollHeight + 'px';
            body.addEventListener('transitionend', function done() {
                if (item.classList.contains('is-open')) body.style.maxHeight = 'none';
                body.removeEventListener('transitionend', done);
            });
        }
    }
    // Init: set maxHeight for items that start open
    document.querySelectorAll('.rp-acc.is-open .rp-acc-body').forEach(function(b) {
        b.style.maxHeight = 'none';
    });
    document.querySelectorAll('.rp-acc:not(.is-open) .rp-acc-body').forEach(function(b) {
        b.style.maxHeight = '0';
    });
    document.querySelectorAll('.rp-acc-hdr, .rp-acc-card-hdr').forEach(function(hdr) {
        hdr.addEventListener('click', function() { toggleAcc(hdr.dataset.acc); });
    });

    // ── Summary chip helper ────────────────────────────────────────
    function setSummary(key, text) {
        var el = document.getElementById('sum-' + key);
        if (el) el.textContent = text || '—';
    }

    // Update the hero tile (media + name) after a background pick
    function updateBgHero(heroId, mediaId, nameId, btn, emptyLabel) {
        var hero = document.getElementById(heroId);
        if (!hero) return;
        var id   = btn.dataset.id || '';
        var name = btn.dataset.name || '';
        if (!id && emptyLabel) {
            hero.classList.add('bg-hero--empty');
            hero.innerHTML = '<i class=""fa-solid fa-plus""></i>' + emptyLabel;
            return;
        }
        hero.classList.remove('bg-hero--empty');
        var media  = document.getElementById(mediaId);
        var nameEl = document.getElementById(nameId);
        if (!media || !nameEl) {
            hero.innerHTML =
                '<span class=""bg-hero__media"" id=""' + mediaId + '""></span>' +
                '<span class=""bg-hero__badge""><i class=""fa-solid fa-table-cells-large""></i>Ndrysho</span>' +
                '<span class=""bg-hero__scrim""><span class=""bg-hero__name"" id=""' + nameId + '""></span></span>';
            media  = document.getElementById(mediaId);
            nameEl = document.getElementById(nameId);
        }
        var srcMedia = btn.querySelector('video, img');
        media.innerHTML = '';
        if (srcMedia) {
            var clone = srcMedia.cloneNode(true);
            clone.removeAttribute('id');
            if (clone.tagName === 'VIDEO') {
                clone.muted = true; clone.loop = true; clone.autoplay = true;
                clone.play && clone.play().catch(function(){});
            }
            media.appendChild(clone);
        }
        nameEl.textContent = name;
    }

    // Size radios → summary (arabisht + shqip ndaras)
    document.querySelectorAll('[name=""ArabicTextSizePreset""], [name=""AlbanianTextSizePreset""]').forEach(function(r) {
        r.addEventListener('change', function() {
            var ar = (document.querySelector('[name=""ArabicTextSizePreset""]:checked') || {}).value || 'M';
            var al = (document.querySelector('[name=""AlbanianTextSizePreset""]:checked') || {}).value || 'M';
            setSummary('size', 'AR ' + ar + ' · SQ ' + al);
        });
    });
    // Quality radio → summary
    document.querySelectorAll('[name=""VideoBitrateKbps""]').forEach(function(r) {
        r.addEventListener('change', function() { setSummary('quality', r.value === '4000' ? 'High' : 'Standard'); });
    });
    // Position slider → summary
    var posSlider = document.getElementById('rpTextPositionY');
    if (posSlider) posSlider.addEventListener('input', function() {
        setSummary('pos', Math.round(posSlider.value * 100) + '%');
    });

    document.querySelectorAll('[data-rp=""bg""]').forEach(function(btn) {
        btn.addEventListener('click', function() {
            document.querySelectorAll('[data-rp=""bg""]').forEach(function(b) {
                b.classList.remove('is-selected');
                var v = b.querySelector('video');
                if (v) v.pause();
            });
            btn.classList.add('is-selected');
            bgIdInput.value = btn.dataset.id || '';
            setSummary('bg', btn.dataset.name || '—');
            updateBgHero('bgHero', 'bgHeroMedia', 'bgHeroName', btn, null);
            // Close offcanvas after selection
            var oc = document.getElementById('bgOffcanvas');
            if (oc && window.bootstrap) bootstrap.Offcanvas.getInstance(oc)?.hide();
            var v = btn.querySelector('video');
            if (v) v.play().catch(function(){});
        });
        btn.addEventListener('mouseenter', function() {
            var v = btn.querySelector('video');
            if (v) v.play().catch(function(){});
            // Try-on: apply temporarily to the live preview while hovering
            var media = btn.querySelector('video, img');
            if (window._rpTryBg && media)
                window._rpTryBg(media.getAttribute('src'), media.tagName === 'IMG');
        });
        btn.addEventListener('mouseleave', function() {
            if (!btn.classList.contains('is-selected')) {
                var v = btn.querySelector('video');
                if (v) { v.pause(); v.currentTime = 0; }
            }
            if (window._rpEndTryBg) window._rpEndTryBg();
        });
    });

    var bg2IdInput = document.getElementById('ReviewBg2Id');

    document.querySelectorAll('[data-rp=""bg2""]').forEach(function(btn) {
        btn.addEventListener('click', function() {
            document.querySelectorAll('[data-rp=""bg2""]').forEach(function(b) {
                b.classList.remove('is-selected');
                var v = b.querySelector('video');
                if (v) { v.pause(); v.currentTime = 0; }
            });
            btn.classList.add('is-selected');
            bg2IdInput.value = btn.dataset.id || '';
            setSummary('bg2', btn.dataset.name || 'Asnjë');
            updateBgHero('bg2Hero', 'bg2HeroMedia', 'bg2HeroName', btn, 'Shto sfond të dytë');
            var oc2 = document.getElementById('bg2Offcanvas');
            if (oc2 && window.bootstrap) bootstrap.Offcanvas.getInstance(oc2)?.hide();
            var v = btn.querySelector('video');
            if (v && btn.dataset.id) v.play().catch(function(){});
        });
        btn.addEventListener('mouseenter', function() {
            var v = btn.querySelector('video');
            if (v) v.play().catch(function(){});
        });
        btn.addEventListener('mouseleave', function() {
            if (!btn.classList.contains('is-selected')) {
                var v = btn.querySelector('video');
                if (v) { v.pause(); v.currentTime = 0; }
            }
        });
    });

    var wmPosWrap   = document.getElementById('wmPosWrap');
    var wmPosSelect = document.getElementById('wmPosSelect');
    var lpWatermark = document.getElementById('lpWatermark');

    // Place the preview watermark per the 9-position grid
    function applyLpWatermarkPos() {
        if (!lpWatermark) return;
        var pos = parseInt((wmPosSelect && wmPosSelect.value) || wmPosInput.value || '8', 10);
        var col = pos % 3;   // 0 left, 1 center, 2 right
        var row = Math.floor(pos / 3); // 0 top, 1 mid, 2 bottom
        var m = 6; // margin px in preview scale
        lpWatermark.style.left = lpWatermark.style.right = lpWatermark.style.top = lpWatermark.style.bottom = 'auto';
        lpWatermark.style.transform = '';
        if (col === 0) lpWatermark.style.left = m + 'px';
        else if (col === 2) lpWatermark.style.right = m + 'px';
        else { lpWatermark.style.left = '50%'; lpWatermark.style.transform = 'translateX(-50%)'; }
        if (row === 0) lpWatermark.style.top = m + 'px';
        else if (row === 2) lpWatermark.style.bottom = m + 'px';
        else {
            lpWatermark.style.top = '50%';
            lpWatermark.style.transform = (col === 1) ? 'translate(-50%,-50%)' : 'translateY(-50%)';
        }
    }

    function applyLpWatermark(url) {
        if (!lpWatermark) return;
        if (url) { lpWatermark.src = url; lpWatermark.style.display = ''; applyLpWatermarkPos(); }
        else { lpWatermark.removeAttribute('src'); lpWatermark.style.display = 'none'; }
    }

    document.querySelectorAll('[data-rp=""wm""]').forEach(function(btn) {
        btn.addEventListener('click', function() {
            document.querySelectorAll('[data-rp=""wm""]').forEach(function(b) { b.classList.remove('is-selected'); });
            btn.classList.add('is-selected');
            var id = btn.dataset.id || '';
            wmIdInput.value = id;
            setSummary('wm', btn.dataset.name || 'Asnjë');
            if (wmPosWrap) wmPosWrap.classList.toggle('d-none', !id);
            updateWmHero(btn);
            applyLpWatermark(id ? (btn.dataset.url || '') : '');
            var oc = document.getElementById('wmOffcanvas');
            if (oc && window.bootstrap) bootstrap.Offcanvas.getInstance(oc)?.hide();
        });
    });

    // ── Watermark default (""Bëje default"") — pin per-user, kapet pozicioni aktual ──
    document.querySelectorAll('#wmRow .rp-wm-default').forEach(function(pin) {
        pin.addEventListener('click', function(e) {
            e.stopPropagation();
            var item = pin.closest('.rp-oc-item');
            if (!item || !item.dataset.id) return;
            var body = new URLSearchParams();
            body.append('position', (wmPosInput && wmPosInput.value) || '8');
            body.append('__RequestVerificationToken', getCsrfToken());
            fetch('/Settings/SetDefaultWatermark/' + item.dataset.id, {
                method: 'POST',
                headers: { 'Content-Type': 'application/x-www-form-urlencoded' },
                body: body.toString()
            })
            .then(function(r) { return r.json(); })
            .then(function(res) {
                // Only one default at a time — clear every pin, then mark this one
                document.querySelectorAll('#wmRow .rp-wm-default').forEach(function(p) {
                    p.classList.remove('is-fav');
                    p.innerHTML = '<i class=""fa-regular fa-bookmark""></i>';
                });
                if (res.isDefault) {
                    pin.classList.add('is-fav');
                    pin.innerHTML = '<i class=""fa-solid fa-bookmark""></i>';
                }
            })
            .catch(function() {});
        });
    });

    if (wmPosSelect) {
        wmPosSelect.addEventListener('change', function() {
            wmPosInput.value = wmPosSelect.value;
            applyLpWatermarkPos();
        });
    }

    // ── Drag the watermark on the preview — snaps to the 3×3 grid ──
    (function() {
        var phone = document.getElementById('lpPhone');
        if (!lpWatermark || !phone) return;
        lpWatermark.style.pointerEvents = 'auto';
        lpWatermark.style.cursor = 'grab';
        lpWatermark.style.touchAction = 'none';
        var wmDragging = false;

        function gridPosFromPoint(clientX, clientY) {
            var rect = phone.getBoundingClientRect();
            var col = Math.min(2, Math.max(0, Math.floor((clientX - rect.left) / rect.width * 3)));
            var row = Math.min(2, Math.max(0, Math.floor((clientY - rect.top) / rect.height * 3)));
            return row * 3 + col;
        }

        lpWatermark.addEventListener('pointerdown', function(e) {
            wmDragging = true;
            lpWatermark.style.cursor = 'grabbing';
            try { lpWatermark.setPointerCapture(e.pointerId); } catch (x) {}
            e.preventDefault();
            e.stopPropagation();
        });
        lpWatermark.addEventListener('pointermove', function(e) {
            if (!wmDragging) return;
            var pos = String(gridPosFromPoint(e.clientX, e.clientY));
            if (pos !== wmPosInput.value) {
                wmPosInput.value = pos;
                if (wmPosSelect) wmPosSelect.value = pos;
                applyLpWatermarkPos();
            }
        });
        function endWmDrag() { wmDragging = false; lpWatermark.style.cursor = 'grab'; }
        lpWatermark.addEventListener('pointerup', endWmDrag);
        lpWatermark.addEventListener('pointercancel', endWmDrag);
    }());

    // Rebuild the watermark hero tile after a pick
    function updateWmHero(btn) {
        var hero = document.getElementById('wmHero');
        if (!hero) return;
        var id = btn.dataset.id || '', name = btn.dataset.name || '', url = btn.dataset.url || '';
        if (!id) {
            hero.classList.add('bg-hero--empty'); hero.classList.remove('bg-hero--wm');
            hero.innerHTML = '<i class=""fa-solid fa-plus""></i><span id=""wmHeroName"">Shto watermark</span>';
            return;
        }
        hero.classList.remove('bg-hero--empty'); hero.classList.add('bg-hero--wm');
        hero.innerHTML =
            '<span class=""bg-hero__media bg-hero__media--wm"" id=""wmHeroMedia""><img src=""' + escHtml(url) + '"" alt=""""></span>' +
            '<span class=""bg-hero__badge""><i class=""fa-solid fa-table-cells-large""></i>Ndrysho</span>' +
            '<span class=""bg-hero__scrim""><span class=""bg-hero__name"" id=""wmHeroName"">' + escHtml(name) + '</span></span>';
    }

    // Init preview watermark from current selection
    (function() {
        var selWmBtn = document.querySelector('[data-rp=""wm""].is-selected');
        if (selWmBtn && selWmBtn.dataset.id) applyLpWatermark(selWmBtn.dataset.url || '');
    }());

    // ── Social bar style selector ─────────────────────────────────
    var socialBarInput = document.getElementById('ReviewSocialBarStyle');
    var socialTimingInput = document.getElementById('ReviewSocialBarTiming');
    var lpSocialEl     = document.getElementById('lpSocial');
    var sumSocialEl    = document.getElementById('sum-social');
    var socialColorRow = document.getElementById('socialColorRow');
    var socialColorInput = document.getElementById('rpSocialColor');
    var socialCustomSwatch = document.getElementById('socialCustomSwatch');

    function applyLpSocialStyle(val) {
        if (!lpSocialEl) return;
        lpSocialEl.className = 'rp-lp-social rp-lp-social--' + (val || 'solid').toLowerCase();
        lpSocialEl.style.display = (val === 'None') ? 'none' : '';
        applyLpSocialCustomColor(val);
    }

    function applyLpSocialCustomColor(val) {
        if (!lpSocialEl) return;
        var icons = lpSocialEl.querySelectorAll('.rp-lp-social-icon');
        if (val !== 'Custom') {
            icons.forEach(function(ic) { ic.style.background = ''; ic.style.color = ''; });
            return;
        }
        var hex = (socialColorInput && socialColorInput.value) || '#FFFFFF';
        var glyphColor = contrastingTextColor(hex);
        icons.forEach(function(ic) { ic.style.background = hex; ic.style.color = glyphColor; });
    }

    // Same luminance-based pick as the server (ContrastingGlyphColor) so the live
    // preview badge text matches what actually renders.
    function contrastingTextColor(hex) {
        var h = hex.replace('#', '');
        if (h.length !== 6) return '#181818';
        var r = parseInt(h.substr(0,2),16), g = parseInt(h.substr(2,2),16), b = parseInt(h.substr(4,2),16);
        var lum = (0.299*r + 0.587*g + 0.114*b) / 255;
        return lum > 0.6 ? '#181818' : '#ffffff';
    }

    document.querySelectorAll('[data-rp=""social""]').forEach(function(btn) {
        btn.addEventListener('click', function() {
            document.querySelectorAll('[data-rp=""social""]').forEach(function(b) { b.classList.remove('is-selected'); });
            btn.classList.add('is-selected');
            var val = btn.dataset.val || 'Solid';
            if (socialBarInput) socialBarInput.value = val;
            if (sumSocialEl) sumSocialEl.textContent = val;
            if (socialColorRow) socialColorRow.classList.toggle('d-none', val !== 'Custom');
            applyLpSocialStyle(val);
        });
    });

    if (socialColorInput) {
        socialColorInput.addEventListener('input', function() {
            if (socialCustomSwatch) socialCustomSwatch.style.background = socialColorInput.value;
            applyLpSocialCustomColor(socialBarInput ? socialBarInput.value : 'Custom');
        });
    }

    // Init preview state from server value
    applyLpSocialStyle('");
            Write(Model.SocialBarStyle);
            WriteLiteral(@"');

    // ── Social bar timing selector (Fillimi / Fundi / Gjithë video) ─
    document.querySelectorAll('[data-rp=""social-timing""]').forEach(function(btn) {
        btn.addEventListener('click', function() {
            document.querySelectorAll('[data-rp=""social-timing""]').forEach(function(b) { b.classList.remove('is-selected'); });
            btn.classList.add('is-selected');
            if (socialTimingInput) socialTimingInput.value = btn.dataset.val || 'Start';
        });
    });

    // ── Video title (text + position + font/size/color) ────────────
    var titleInputEl = document.getElementById('videoTitleInput');
    var titleHidden = document.getElementById('ReviewVideoTitle');
    var titlePosHidden = document.getElementById('ReviewVideoTitlePosition');
    var titleFontSelect = document.getElementById('titleFontFamilySelect');
    var titleFontHidden = document.getElementById('ReviewTitleFontFamily');
    var titleColorInput = document.getElementById('titleColorInput');
    var titleColorHidden = document.getElementById('ReviewTitleColor');
    var titleSizeHidden = document.getElementById('ReviewTitleSizePreset');
    var titleIntroHintEl = document.getElementById('titleIntroHint');
    var titleChunkSilenceInput = document.getElementById('titleChunkSilenceInput');
    var titleChunkSilenceHidden = document.getElementById('ReviewTitleChunkSilence');
    var sumTitleEl = document.getElementById('sum-title');
    var lpTitleEl = document.getElementById('lpTitle');

    if (titleChunkSilenceInput) titleChunkSilenceInput.addEventListener('change', function() {
        if (titleChunkSilenceHidden) titleChunkSilenceHidden.value = titleChunkSilenceInput.checked ? 'true' : 'false';
        scheduleDraft();
    });

    var endSilenceInput = document.getElementById('endSilenceInput');
    var endSilenceHidden = document.getElementById('ReviewEndSilence');
    if (endSilenceInput) endSilenceInput.addEventListener('change', function() {
        if (endSilenceHidden) endSilenceHidden.value = endSilenceInput.checked ? 'true' : 'false';
        scheduleDraft();
    });

    // ── Hadith: the title is a timeline chunk, not an auto-intro ──────
    // Keep exactly one `isTitle` chunk in sync with the title text input: create it on
    // the first non-blank title (positioned at the very start, like a freshly-added
    // chunk), drop it the moment the title is cleared. Its own timing (start/duration)
    // is then dragged by the user on the waveform exactly like any other chunk.
    function syncTitleChunk() {
        if (typeof isHadithContent === 'undefined' || !isHadithContent) return;
        var hasText = !!(titleInputEl && titleInputEl.value.trim());
        var idx = chunks.findIndex(function(c) { return c.isTitle; });
        if (hasText && idx < 0) {
            chunks.unshift({
                id: 'title_' + Date.now(), ayah: 0, arabic: '', albanian: '',
                start: 0, duration: 2, isTitle: true
            });
            rebuildAll();
        } else if (!hasText && idx >= 0) {
            chunks.splice(idx, 1);
            rebuildAll();
        }
    }

    // Mirrors TitleOverlayRenderer.IntroDurationSec — client-side estimate only,
    // the server computes the authoritative value used in the actual render.
    function estimateIntroSec(text) {
        var len = (text || '').trim().length;
        return Math.min(4.5, Math.max(2.0, 1.6 + len * 0.045));
    }

    // The slot the title actually occupies, on the preview's own 0-based timeline —
    // mirrors ApplyTitleIntro (VideoGenerationJob): a Hadith title is a real chunk the
    // user drags on the waveform, a linked title is a window of the user's own audio,
    // and otherwise it is an auto intro rendered before the recitation (so on this
    // timeline it owns the head). Null when there is no title at all.
    window._rpTitleWindow = function() {
        var text = titleInputEl ? titleInputEl.value.trim() : '';
        if (!text) return null;
        var tc = chunks.find(function(c) { return c.isTitle; });
        if (tc) return { start: tc.start, end: tc.start + tc.duration };
        var s = titleAudioStartHidden && titleAudioStartHidden.value !== ''
            ? parseFloat(titleAudioStartHidden.value) : NaN;
        var d = titleAudioDurHidden && titleAudioDurHidden.value !== ''
            ? parseFloat(titleAudioDurHidden.value) : NaN;
        if (isFinite(s) && isFinite(d) && d > 0) return { start: s, end: s + d };
        return { start: 0, end: estimateIntroSec(text), intro: true };
    };

    function syncVideoTitle() {
        var val = titleInputEl ? titleInputEl.value.trim() : '';
        if (titleHidden) titleHidden.value = val;
        if (sumTitleEl) sumTitleEl.textContent = val || 'Asnjë';
        if (lpTitleEl) lpTitleEl.textContent = val;
        if (titleIntroHintEl) titleIntroHintEl.textContent = '~' + estimateIntroSec(val).toFixed(1) + 's';
        syncTitleChunk();
        window._rpUpdateLivePreview && window._rpUpdateLivePreview();
        // Keep it on screen while it is being typed, even if the playhead sits elsewhere.
        window._rpPinTitlePreview && window._rpPinTitlePreview();
    }
    if (titleInputEl) titleInputEl.addEventListener('input', syncVideoTitle);

    document.querySelectorAll('[data-rp=""title-position""]').forEach(function(btn) {
        btn.addEventListener('click', function() {
            document.querySelectorAll('[data-rp=""title-position""]').forEach(function(b) { b.classList.remove('is-selected'); });
            btn.classList.add('is-selected');
            var val = btn.dataset.val || 'Center';
            if (titlePosHidden) titlePosHidden.value = val;
            if (lpTitleEl) lpTitleEl.className = 'rp-lp-title rp-lp-title--' + val.toLowerCase();
            window._rpPinTitlePreview && window._rpPinTitlePreview();
        });
    });

    function syncTitleStyle() {
        if (titleFontHidden && titleFontSelect) titleFontHidden.value = titleFontSelect.value;
        if (titleColorHidden && titleColorInput) titleColorHidden.value = titleColorInput.value;
        window._rpUpdateLivePreview && window._rpUpdateLivePreview();
        window._rpPinTitlePreview && window._rpPinTitlePreview();
    }
    if (titleFontSelect) titleFontSelect.addEventListener('change', syncTitleStyle);
    if (titleColorInput) titleColorInput.addEventListener('input', syncTitleStyle);
    document.querySelectorAll('.title-size-input').forEach(function(r) {
        r.addEventListener('change', function() {
            if (titleSizeHidden) titleSizeHidden.value = r.value;
            window._rpUpdateLivePreview && window._rpUpdateLivePreview();
            window._rpPinTitlePreview && window._rpPinTitlePreview();
        });
    });
    var titleFrameHidden = document.getElementById('ReviewTitleFrameStyle');
    document.querySelectorAll('.title-frame-input').forEach(function(r) {
        r.addEventListener('change', function() {
            if (titleFrameHidden) titleFrameHidden.value = r.value;
            scheduleDraft();
        });
    });
    if (titleIntroHintEl) titleIntroHintEl.textContent = '~' + estimateIntroSec(titleInputEl ? titleInputEl.value : '').toFixed(1) + 's';

    // ── Karaoke word-highlight toggle ─────────────────────────────
    var karToggle = document.getElementById('karaokeToggle');
    var karColor  = document.getElementById('karaokeColor');
    var karHidden = document.getElementById('ReviewWordHighlight');
    var karColorHidden = document.getElementById('ReviewHighlightColor');
    var karSum = document.getElementById('sum-karaoke');
    function syncKaraoke() {
        var on = !!(karToggle && karToggle.checked);
        if (karHidden) karHidden.value = on ? 'true' : 'false';
        if (karColorHidden && karColor) karColorHidden.value = karColor.value;
        if (karSum) karSum.textContent = on ? 'Aktiv' : 'Joaktiv';
    }
    if (karToggle) karToggle.addEventListener('change', syncKaraoke);
    if (karColor)  karColor.addEventListener('input', syncKaraoke);

    // ── Video quality (resolution) selector ───────────────────────
    var qHidden = document.getElementById('ReviewOutputHeight');
    var qSum = document.getElementById('sum-quality');
    document.querySelectorAll('[name=""OutputHeightChoice""]').forEach(function (r) {
        r.addEventListener('change', function () {
            if (qHidden) qHidden.value = r.value;
            if (qSum) qSum.textContent = (r.value === '1920') ? '1080p (HD)' : '720p (Shpejt)';
        });
    });

    // ── Color pair sync ────────────────────────────────────────────
    function bindColorPair(colorId, hexId) {
        var color = document.getElementById(colorId);
        var hex   = document.getElementById(hexId);
        if (!color || !hex) return;
        color.addEventListener('input', function() {
            hex.value = color.value;
            window._rpUpdateLivePreview && window._rpUpdateLivePreview();
        });
        hex.addEventListener('input', function() {
            if (/^#[0-9A-Fa-f]{6}$/.test(hex.value)) {
                color.value = hex.value;
                color.dispatchEvent(new Event('input', { bubbles: true }));
                color.dispatchEvent(new Event('change', { bubbles: true }));
            }
        });
    }
    bindColorPair('rpArabicColor', 'rpArabicColorHex');
    bindColorPair('rpFontColor',   'rpFontColorHex');
    bindColorPair('rpSocialColor', 'rpSocialColorHex');

    // ── Select a background (used for dynamically added items) ──────
    function selectBg(target, btn) {
        document.querySelectorAll('[data-rp=""' + target + '""]').forEach(function(b) {
            b.classList.remove('is-selected');
            var v = b.querySelector('video'); if (v) v.pause();
        });
        btn.classList.add('is-selected');
        var input = (target === 'bg2') ? bg2IdInput : bgIdInput;
        if (input) input.value = btn.dataset.id || '';
        setSummary(target, btn.dataset.name || (target === 'bg2' ? 'Asnjë' : '—'));
        if (target === 'bg') updateBgHero('bgHero', 'bgHeroMedia', 'bgHeroName', btn, null);
        else updateBgHero('bg2Hero', 'bg2HeroMedia', 'bg2HeroName', btn, 'Shto sfond të dytë');
        var src = btn.querySelector('video, img');
        if (window._rpRegisterBg && btn.dataset.id && src)
            window._rpRegisterBg(btn.dataset.id, src.getAttribute('src'), src.tagName === 'IMG');
        if (window._rpUpdateBgPreview) window._rpUpdateBgPreview();
        var oc = document.getElementById(target === 'bg2' ? 'bg2Offcanvas' : 'bgOffcanvas');
        if (oc && window.bootstrap) bootstrap.Offcanvas.getInstance(oc)?.hide();
    }

    // ── Quick-swap i sfondit pa hapur offcanvas-in ──────────────────
    function bgItems() {
        return Array.prototype.filter.call(
            document.querySelectorAll('#bgRow .rp-oc-item[data-rp=""bg""]'),
            function(b) { return b.dataset.id; });
    }
    function stepBg(delta) {
        var items = bgItems();
        if (!items.length) return;
        var idx = items.findIndex(function(b) { return b.classList.contains('is-selected'); });
        var next = items[((idx < 0 ? 0 : idx) + delta + items.length) % items.length];
        selectBg('bg', next);
    }
    function shuffleBg() {
        var items = bgItems();
        var favs = items.filter(function(b) { return b.dataset.fav === '1' && !b.classList.contains('is-selected'); });
        var pool = favs.length ? favs : items.filter(function(b) { return !b.classList.contains('is-selected'); });
        if (!pool.length) return;
        selectBg('bg', pool[Math.floor(Math.random() * pool.length)]);
    }
    var bgPrevBtn = document.getElementById('bgPrevBtn');
    var bgNextBtn = document.getElementById('bgNextBtn');
    var bgShuffleBtn = document.getElementById('bgShuffleBtn');
    if (bgPrevBtn) bgPrevBtn.addEventListener('click', function() { stepBg(-1); });
    if (bgNextBtn) bgNextBtn.addEventListener('click', function() { stepBg(1); });
    if (bgShuffleBtn) bgShuffleBtn.addEventListener('click', shuffleBg);

    // ── Favoritet e sfondeve + filtrimi me tag ─────────────────────
    document.querySelectorAll('#bgRow .rp-oc-fav').forEach(function(star) {
        star.addEventListener('click', function(e) {
            e.stopPropagation();
            var item = star.closest('.rp-oc-item');
            if (!item) return;
            fetch('/Backgrounds/ToggleFavorite/' + item.dataset.id, {
                method: 'POST',
                headers: { 'X-CSRF-TOKEN': getCsrfToken() }
            })
            .then(function(r) { return r.json(); })
            .then(function(res) {
                var fav = !!res.isFavorite;
                item.dataset.fav = fav ? '1' : '0';
                star.classList.toggle('is-fav', fav);
                star.innerHTML = '<i class=""fa-' + (fav ? 'solid' : 'regular') + ' fa-star""></i>';
            })
            .catch(function() {});
        });
    });

    var bgTagFilter = document.getElementById('bgTagFilter');
    if (bgTagFilter) bgTagFilter.querySelectorAll('.rp-oc-chip').forEach(function(chip) {
        chip.addEventListener('click', function() {
            var f = chip.dataset.filter || '';
            document.querySelectorAll('#bgRow .rp-oc-item').forEach(function(item) {
                var show = !f || (f === '__fav' ? item.dataset.fav === '1' : (item.dataset.tag || '') === f);
                item.style.display = show ? '' : 'none';
            });
        });
    });

    // ── Pexels search inside the background offcanvas ───────────────
    var antiForgery = (document.querySelector('input[name=""__RequestVerificationToken""]') || {}).value || '';

    // Which media kind each offcanvas is currently searching for (""videos"" | ""photos"").
    var bgSearchKind = { bg: 'videos', bg2: 'videos' };

    function runBgSearch(target) {
        var input  = document.getElementById(target + 'SearchInput');
        var statusEl = document.getElementById(target + 'SearchStatus');
        var resultsEl = document.getElementById(target + 'SearchResults');
        if (!input || !resultsEl) return;
        var q = (input.value || '').trim();
        if (!q) { input.focus(); return; }
        var kind = bgSearchKind[target] || 'videos';
        statusEl.textContent = 'Duke kërkuar “' + q + '”...';
        resultsEl.innerHTML = '';
        fetch('/Backgrounds/SearchApi?query=' + encodeURIComponent(q) + '&type=' + kind + '&duration=0',
              { headers: { 'X-Requested-With': 'XMLHttpRequest' } })
            .then(function(r) { return r.json(); })
            .then(function(data) {
                if (!data.success) { statusEl.textContent = data.error || 'Kërkimi dështoi.'; return; }
                if (!data.items || !data.items.length) { statusEl.textContent = 'Asnjë rezultat për “' + q + '”.'; return; }
                statusEl.textContent = kind === 'photos'
                    ? 'Kliko një foto për ta shkarkuar:'
                    : 'Kliko një video për ta shkarkuar:';
                data.items.forEach(function(it) { resultsEl.appendChild(buildPexelsCard(it, target)); });
            })
            .catch(function() { statusEl.textContent = 'Gabim rrjeti gjatë kërkimit.'; });
    }

    function buildPexelsCard(it, target) {
        var card = document.createElement('button');
        card.type = 'button';
        card.className = 'rp-oc-item rp-oc-srch';
        var label = it.type === 'photo'
            ? 'Foto · ' + (it.author || 'Pexels')
            : (it.duration || '') + 's · ' + (it.author || 'Pexels');
        card.innerHTML =
            '<span class=""rp-oc-media""><img src=""' + escHtml(it.poster) + '"" alt="""" loading=""lazy""></span>' +
            '<span class=""rp-oc-srch-badge"">' + (it.owned
                ? '<i class=""fa-solid fa-check""></i>'
                : '<i class=""fa-solid fa-download""></i>') + '</span>' +
            '<span class=""rp-oc-lbl"">' + escHtml(label) + '</span>';
        card.addEventListener('click', function() { downloadPexels(it, card, target); });
        return card;
    }

    // Resolve a pasted Pexels link to the exact video and show it as a single result.
    function runBgLinkSearch(target) {
        var input = document.getElementById(target + 'LinkInput');
        var statusEl = document.getElementById(target + 'SearchStatus');
        var resultsEl = document.getElementById(target + 'SearchResults');
        if (!input || !resultsEl) return;
        var url = (input.value || '').trim();
        if (!url) { input.focus(); return; }
        statusEl.textContent = 'Duke zgjidhur linkun...';
        resultsEl.innerHTML = '';
        fetch('/Backgrounds/ResolveLinkApi?link=' + encodeURIComponent(url),
              { headers: { 'X-Requested-With': 'XMLHttpRequest' } })
            .then(function(r) { return r.json(); })
            .then(function(data) {
                if (!data.success || !data.item) { statusEl.textContent = data.error || 'Linku nuk u zgjidh.'; return; }
                statusEl.textContent = data.item.type === 'photo'
                    ? 'Kliko foton për ta shkarkuar:'
                    : 'Kliko videon për ta shkarkuar:';
                resultsEl.appendChild(buildPexelsCard(data.item, target));
            })
            .catch(function() { statusEl.textContent = 'Gabim rrjeti gjatë zgjidhjes së linkut.'; });
    }

    function downloadPexels(it, card, target) {
        var badge = card.querySelector('.rp-oc-srch-badge');
        if (badge) badge.innerHTML = '<i class=""fa-solid fa-spinner fa-spin""></i>';
        var isPhoto = it.type === 'photo';
        var body = new URLSearchParams();
        body.append(isPhoto ? 'photoId' : 'videoId', it.id);
        body.append(isPhoto ? 'photoUrl' : 'videoUrl', it.url);
        body.append('authorName', it.author || '');
        // The search query becomes the asset's filter tag
        body.append('query', (document.getElementById(target + 'SearchInput') || {}).value || '');
        body.append('__RequestVerificationToken', antiForgery);
        fetch(isPhoto ? '/Backgrounds/DownloadPhoto' : '/Backgrounds/Download', {
            method: 'POST',
            headers: { 'Content-Type': 'application/x-www-form-urlencoded' },
            body: body.toString()
        })
        .then(function(r) { return r.json().then(function(j) { return { ok: r.ok, j: j }; }); })
        .then(function(res) {
            if (!res.ok || !res.j || !res.j.id) {
                if (badge) badge.innerHTML = '<i class=""fa-solid fa-triangle-exclamation""></i>';
                return;
            }
            if (badge) badge.innerHTML = '<i class=""fa-solid fa-check""></i>';
            addLibraryItem(target, res.j);
        })
        .catch(function() { if (badge) badge.innerHTML = '<i class=""fa-solid fa-triangle-exclamation""></i>'; });
    }

    function addLibraryItem(target, asset) {
        var grid = document.getElementById(target === 'bg2' ? 'bg2Row' : 'bgRow');
        if (!grid) return;
        var emptyNote = grid.querySelector('.rp-oc-emptynote');
        if (emptyNote) emptyNote.remove();

        var btn = document.createElement('button');
        btn.type = 'button';
        btn.className = 'rp-oc-item';
        btn.setAttribute('data-rp', target);
        btn.dataset.id = asset.id;
        btn.dataset.name = asset.displayName;
        btn.title = asset.displayName;
        var media = asset.type === 'photo'
            ? '<img src=""' + escHtml(asset.previewUrl) + '"" alt="""" loading=""lazy"">'
            : '<video src=""' + escHtml(asset.previewUrl) + '"" muted loop playsinline class=""rp-oc-vid""></video>';
        btn.innerHTML =
            '<span class=""rp-oc-media"">' + media + '</span>' +
            '<span class=""rp-oc-check""><i class=""fa-solid fa-check""></i></span>' +
            '<span class=""rp-oc-lbl"">' + escHtml(asset.displayName) + '</span>';
        btn.addEventListener('click', function() { selectBg(target, btn); });
        grid.appendChild(btn);
        if (window._rpRegisterBg) window._rpRegisterBg(asset.id, asset.previewUrl, asset.type === 'photo');
        selectBg(target, btn); // auto-select the freshly downloaded/uploaded background
    }

    // ── Upload own photo/video from the device ───────────────────────
    function uploadOwnBackground(target, file) {
        var statusEl = document.getElementById(target + 'SearchStatus');
        if (statusEl) statusEl.textContent = 'Duke ngarkuar ""' + file.name + '""...';
        var body = new FormData();
        body.append('file', file);
        body.append('__RequestVerificationToken', antiForgery);
        fetch('/Backgrounds/UploadOwn', { method: 'POST', body: body })
            .then(function(r) { return r.json().then(function(j) { return { ok: r.ok, j: j }; }); })
            .then(function(res) {
                if (!res.ok || !res.j || !res.j.id) {
                    if (statusEl) statusEl.textContent = (res.j && res.j.error) || 'Ngarkimi dështoi.';
                    return;
                }
                if (statusEl) statusEl.textContent = 'U ngarkua: ' + res.j.displayName;
                addLibraryItem(target, res.j);
            })
            .catch(function() { if (statusEl) statusEl.textContent = 'Gabim rrjeti gjatë ngarkimit.'; });
    }

    document.querySelectorAll('.rp-oc-upload-btn').forEach(function(btn) {
        btn.addEventListener('click', function() {
            var input = document.getElementById(btn.dataset.target + 'UploadInput');
            if (input) input.click();
        });
    });
    document.querySelectorAll('.rp-oc-upload-input').forEach(function(input) {
        input.addEventListener('change', function() {
            var file = input.files && input.files[0];
            if (!file) return;
            uploadOwnBackground(input.dataset.target, file);
            input.value = '';
        });
    });

    // Video/Foto toggle — switches which Pexels library the search hits. The link
    // lookup is video-only, so its row is hidden while photos are selected.
    document.querySelectorAll('.rp-oc-kind').forEach(function(group) {
        var target = group.dataset.target;
        group.querySelectorAll('.rp-oc-kind-btn').forEach(function(btn) {
            btn.addEventListener('click', function() {
                group.querySelectorAll('.rp-oc-kind-btn').forEach(function(b) { b.classList.remove('is-active'); });
                btn.classList.add('is-active');
                bgSearchKind[target] = btn.dataset.kind;

                var input = document.getElementById(target + 'SearchInput');
                if (input && (input.value || '').trim()) runBgSearch(target);
            });
        });
    });

    document.querySelectorAll('.rp-oc-search__btn:not(.rp-oc-search__linkbtn)').forEach(function(btn) {
        btn.addEventListener('click', function() { runBgSearch(btn.dataset.target); });
    });

    document.querySelectorAll('.rp-oc-search__linkbtn').forEach(function(btn) {
        btn.addEventListener('click', function() { runBgLinkSearch(btn.dataset.target); });
    });

    // Quick-filter chips — fill input and search immediately
    document.querySelectorAll('.rp-oc-chip').forEach(function(chip) {
        chip.addEventListener('click', function() {
            var container = chip.closest('.rp-oc-chips');
            if (!container) return;
            // Mark active chip
            container.querySelectorAll('.rp-oc-chip').forEach(function(c) { c.classList.remove('is-active'); });
            chip.classList.add('is-active');
            // Fill the linked input
            var inputEl = document.getElementById(container.dataset.input);
            if (inputEl) inputEl.value = chip.dataset.query;
            // Run search
            runBgSearch(container.dataset.target);
        });
    });
    document.querySelectorAll('.rp-oc-search__input').forEach(function(inp) {
        inp.addEventListener('keydown', function(e) {
            if (e.key !== 'Enter') return;
            e.preventDefault();
            var linkMatch = /^(.*)LinkInput$/.exec(inp.id);
            if (linkMatch) { runBgLinkSearch(linkMatch[1]); }
            else { runBgSearch(inp.dataset.target); }
        });
    });

    // ── Drag the text vertically on the preview to set its position ──
    (function() {
        var layer    = document.getElementById('lpTextLayer');
        var phone    = document.getElementById('lpPhone');
        var posInput = document.getElementById('rpTextPositionY');
        if (!layer || !phone || !posInput) return;
        var dragging = false;
        function setFromY(clientY) {
            var rect = phone.getBoundingClientRect();
            var frac = (clientY - rect.top) / rect.height;
            frac = Math.max(0.2, Math.min(0.8, frac));
            posInput.value = frac.toFixed(2);
            layer.style.top = (frac * 100) + '%';
        }
        layer.style.pointerEvents = 'auto';
        layer.style.cursor = 'grab';
        layer.addEventListener('pointerdown', function(e) {
            dragging = true; layer.style.cursor = 'grabbing';
            try { layer.setPointerCapture(e.pointerId); } catch (x) {}
            e.preventDefault();
        });
        layer.addEventListener('pointermove', function(e) { if (dragging) setFromY(e.clientY); });
        layer.addEventListener('pointerup',   function() { dragging = false; layer.style.cursor = 'grab'; });
        layer.addEventListener('pointercancel', function() { dragging = false; });
    }());

    // ── Submit — generate in place, stay on this page ──────────────
    var genToast     = document.getElementById('genToast');
    var genToastSpin = document.getElementById('genToastSpin');
    var genToastErr  = document.getElementById('genToastErrIcon');
    var genToastText = document.getElementById('genToastText');
    var genPollTimer = null;
    var genStartedAt = 0;

    function setGenToast(text, working, isError) {
        genToast.classList.remove('d-none');
        genToast.classList.toggle('gen-toast--error', !!isError);
        genToastSpin.classList.toggle('d-none', !working);
        genToastErr.classList.toggle('d-none', !isError);
        genToastText.textContent = text;
    }
    function hideGenToast() { genToast.classList.add('d-none'); }

    // ── Live generation progress (SignalR + trickle + notification) ──
    // Brought in-place so the popup shows real %/stages, not just elapsed seconds.
    var genConn = null;
    var genDisplayPct = 0, genTargetCeil = 0, genTrickle = null, genLastMsg = '', genTerminalDone = false;
    function genBar(pct, msg) {
        var label = (typeof pct === 'number' ? Math.round(pct) + '% · ' : '') + (msg || 'Duke gjeneruar…');
        setGenToast(label, true);
    }
    function genStopTrickle() { if (genTrickle) { clearInterval(genTrickle); genTrickle = null; } }
    function genStartTrickle() {
        if (genTrickle) return;
        genTrickle = setInterval(function () {
            if (genDisplayPct < genTargetCeil) { genDisplayPct += Math.max(0.2, (genTargetCeil - genDisplayPct) * 0.04); genBar(genDisplayPct, genLastMsg); }
        }, 500);
    }
    function genApplyProgress(pct, msg) {
        if (msg) genLastMsg = msg;
        if (typeof pct === 'number' && pct >= 0) {
            genDisplayPct = Math.max(genDisplayPct, pct);
            genTargetCeil = Math.min(pct + 12, 98);
            genBar(genDisplayPct, genLastMsg);
            genStartTrickle();
        } else if (msg) { genBar(genDisplayPct, genLastMsg); }
    }
    function genNotifyDone(statusCode) {
        if (!('Notification' in window) || Notification.permission !== 'granted') return;
        var title = statusCode === 3 ? 'Gjenerimi dështoi' : statusCode === 4 ? 'Gjenerimi u anulua' : 'Video u bë gati! 🎬';
        try { var n = new Notification(title, { body: 'Frymëzim — trokit për ta parë.', icon: '/assets/brand/logo-192.png', tag: 'cyredex-gen' }); n.onclick = function () { window.focus(); n.close(); }; } catch (e) {}
    }
    function genStopTracking() {
        genStopTrickle();
        if (genConn) { try { genConn.stop(); } catch (e) {} genConn = null; }
    }
    function startGenerationTracking(id) {
        genDisplayPct = 0; genTargetCeil = 0; genLastMsg = ''; genTerminalDone = false;
        if ('Notification' in window && Notification.permission === 'default') { try { Notification.requestPermission(); } catch (e) {} }
        if (window.signalR) {
            try {
                genStopTracking();
                genConn = new signalR.HubConnectionBuilder().withUrl('/hubs/video').withAutomaticReconnect().build();
                genConn.on('progress', function (u) {
                    if (!u || u.requestId !== id) return;
                    if (u.statusCode === 1) genApplyProgress(u.percent, u.message);
                    else pollGeneration(id); // terminal — fetch full details, show modal + notify
                });
                genConn.start().then(function () { genConn.invoke('Subscribe', id).catch(function () {}); }).catch(function () {});
            } catch (e) {}
        }
        pollGeneration(id); // fallback + drives the result modal on completion
    }

    function genFail(msg) {
        genStopTracking();
        btn.disabled = false;
        spinEl.classList.add('d-none');
        setGenToast(msg, false, true);
        setTimeout(hideGenToast, 8000);
    }

    // Auto title/description for YouTube from the current editor state
    var reciterFallbackName = ");
            Write(Html.Raw(Json.Serialize(Model.ReciterDisplayName)));
            WriteLiteral(@";
    var isHadithContent = ");
            Write(Html.Raw(Json.Serialize(isHadith)));
            WriteLiteral(@";
    function buildYtMeta() {
        var reciterSel = document.getElementById('editReciter');
        var reciter = reciterSel ? ((reciterSel.options[reciterSel.selectedIndex] || {}).text || '') : '';
        if (!reciter) reciter = (document.getElementById('ReciterNameHidden') || {}).value || reciterFallbackName || '';

        if (isHadithContent) {
            return {
                title: ('Hadith' + (reciter ? ' — ' + reciter : '') + ' | Frymëzim').slice(0, 100),
                desc: (reciter ? 'Dijetari: ' + reciter : 'Hadith') +
                      '\n\n#shorts #hadith #cyredex #islam'
            };
        }

        var s  = parseInt((document.getElementById('ReviewSurahNumber')   || {}).value, 10) || ");
            Write(Model.SurahNumber);
            WriteLiteral(@";
        var a1 = parseInt((document.getElementById('ReviewAyahNumber')    || {}).value, 10) || ");
            Write(Model.AyahNumber);
            WriteLiteral(@";
        var a2 = parseInt((document.getElementById('ReviewAyahNumberEnd') || {}).value, 10) || 0;
        var range = (a2 && a2 !== a1) ? a1 + '-' + a2 : String(a1);
        var names = window._rpSurahNames || [];
        var sName = names[s] || ('Sure ' + s);
        return {
            title: ('Surja ' + sName + ' ' + s + ':' + range + (reciter ? ' — ' + reciter : '') + ' | Frymëzim').slice(0, 100),
            desc: 'Surja ' + sName + ' (' + s + '), ajeti ' + range +
                  (reciter ? '\nRecitues: ' + reciter : '') +
                  '\n\n#shorts #quran #kuran #cyredex #islam'
        };
    }

    function showGenResult(id, path, title, allowPublish) {
        var video = document.getElementById('genResultVideo');
        var url = path + (path.indexOf('?') < 0 ? '?t=' : '&t=') + Date.now();
        video.src = url;
        document.getElementById('genResultDownload').href = url;
        var titleEl = document.getElementById('genResultTitle');
        titleEl.innerHTML = '<i class=""fa-solid fa-circle-check me-1"" style=""color:var(--gold)""></i>' + title;

        // YouTube publish UI — only for final renders, never drafts
        var ytBox = document.getElementById('ytPublishBox');
        var ytPub = document.getElementById('ytPublishBtn');
        if (ytBox && ytPub) {
            ytBox.classList.toggle('d-none', !allowPublish);
            ytPub.classList.toggle('d-none', !allowPublish);
            if (allowPublish) {
                ytPub.disabled = false;
                var meta = buildYtMeta();
                document.getElementById('ytTitle').value = meta.title;
                document.getElementById('ytDesc').value = meta.desc;
                document.getElementById('ytPublishStatus').textContent = '';
            }
        }

        var modalEl = document.getElementById('genResultModal');
        modalEl.addEventListener('hidden.bs.modal', function once() {
            video.pause();
            modalEl.removeEventListener('hidden.bs.modal', once);
        });
        bootstrap.Modal.getOrCreateInstance(modalEl).show();
    }

    var ytPublishBtn = document.getElementById('ytPublishBtn');
    if (ytPublishBtn) ytPublishBtn.addEventListener('click', function() {
        var statusEl = document.getElementById('ytPublishStatus');
        var spin = document.getElementById('ytPublishSpin');
        ytPublishBtn.disabled = true;
        spin.classList.remove('d-none');
        statusEl.textContent = 'Duke ngarkuar në YouTube…';
        statusEl.style.color = '';
        var body = new URLSearchParams();
        body.append('videoRequestId', requestId);
        body.append('title', (document.getElementById('ytTitle') || {}).value || '');
        body.append('description', (document.getElementById('ytDesc') || {}).value || '');
        body.append('__RequestVerificationToken', getCsrfToken());
        fetch('/YouTube/Upload', {
            method: 'POST',
            headers: { 'Content-Type': 'application/x-www-form-urlencoded', 'X-Requested-With': 'XMLHttpRequest' },
            body: body.toString()
        })
        .then(function(r) { return r.json(); })
        .then(function(res) {
            spin.classList.add('d-none');
            if (res.success) {
                statusEl.innerHTML = 'U publikua! <a href=""https://youtu.be/' + escHtml(encodeURIComponent(res.videoId || '')) +
                    '"" target=""_blank"" rel=""noopener"">youtu.be/' + escHtml(res.videoId) + '</a>';
                statusEl.style.color = '#15803d';
            } else {
                ytPublishBtn.disabled = false;
                statusEl.textContent = res.message || 'Publikimi dështoi.';
                statusEl.style.color = '#dc2626';
            }
        })
        .catch(function() {
            spin.classList.add('d-none');
            ytPublishBtn.disabled = false;
            statusEl.textContent = 'Gabim rrjeti — provo përsëri.';
            statusEl.style.color = '#dc2626';
        });
    });

    function pollGeneration(id) {
        clearTimeout(genPollTimer);
        fetch('/api/status/' + id)
            .then(function(r) { return r.json(); })
            .then(function(s) {
                if (s.isCompleted && s.videoFilePath) {
                    genStopTracking();
                    if (!genTerminalDone) { genTerminalDone = true; genNotifyDone(2); }
                    btn.disabled = false;
                    spinEl.classList.add('d-none');
                    hideGenToast();
                    showGenResult(id, s.videoFilePath, 'Video u gjenerua', true);
                    return;
                }
                if (s.isFailed)    { genFail('Gjenerimi dështoi: ' + (s.errorMessage || 'gabim i panjohur')); return; }
                if (s.status === 'Cancelled') { genFail('Gjenerimi u anulua.'); return; }
                // Prefer real stage/percent (from the job) over raw elapsed seconds.
                if (typeof s.percent === 'number') {
                    genApplyProgress(s.percent, s.progressMessage);
                } else {
                    var secs = Math.round((Date.now() - genStartedAt) / 1000);
                    setGenToast('Duke gjeneruar… ' + secs + 's', true);
                }
                genPollTimer = setTimeout(function() { pollGeneration(id); }, 2500);
            })
            .catch(function() {
                // Transient network error — keep polling
                genPollTimer = setTimeout(function() { pollGeneration(id); }, 4000);
            });
    }

    form.addEventListener('submit', function(e) {
        e.preventDefault();
        sortChunks();
        var payload = chunks
            .filter(function(c) { return c.isTitle || (c.arabic || '').trim().length > 0 || (c.albanian || '').trim().length > 0; })
            .map(function(c) {
                return {
                    AyahNumber:  c.ayah,
                    ArabicText:  c.arabic.trim(),
                    AlbanianText:(c.albanian || '').trim(),
                    StartSec:    Math.max(0, Math.round(c.start    * 1000) / 1000),
                    DurationSec: Math.max(minDuration, Math.round(c.duration * 1000) / 1000),
                    IsTitle: !!c.isTitle
                };
            });
        jsonInput.value = JSON.stringify(payload);
        btn.disabled = true;
        spinEl.classList.remove('d-none');
        clearTimeout(draftTimer); // generate persists everything — skip the pending autosave

        fetch(form.action, {
            method: 'POST',
            body: new URLSearchParams(new FormData(form)),
            headers: { 'X-Requested-With': 'XMLHttpRequest' }
        })
        .then(function(r) {
            var ctype = r.headers.get('content-type') || '';
            if (!r.ok || ctype.indexOf('json') < 0) throw new Error('http ' + r.status);
            return r.json();
        })
        .then(function(data) {
            if (!data.success) { genFail(data.message || 'Gjenerimi nuk u nis.'); return; }
            genStartedAt = Date.now();
            setGenToast('Duke gjeneruar…', true);
            startGenerationTracking(data.requestId);
        })
        .catch(function() { genFail('Gabim rrjeti — provo përsëri.'); });
    });

    // ── Draft i shpejtë — low-quality render for sync/layout checks ──
    var draftBtn       = document.getElementById('draftPreviewBtn');
    var draftSpin      = document.getElementById('draftSpinner');
    var draftPollTimer = null;

    function draftFail(msg) {
        draftBtn.disabled = false;
        draftSpin.classList.add('d-none');
        setGenToast(msg || 'Drafti dështoi.', false, true);
        setTimeout(hideGenToast, 8000);
    }

    function pollDraft(id, startedAt) {
        clearTimeout(draftPollTimer);
        fetch('/Video/DraftStatus/' + id)
            .then(function(r) { return r.json(); })
            .then(function(s) {
                if (s.status === 'Ready' && s.url) {
                    draftBtn.disabled = false;
                    draftSpin.classList.add('d-none');
                    hideGenToast();
                    showGenResult(id, s.url, 'Draft (cilësi e ulët)', false);
                    return;
                }
                if (s.status === 'Failed') { draftFail('Drafti dështoi: ' + (s.error || 'gabim i panjohur')); return; }
                if (Date.now() - startedAt > 120000) { draftFail('Drafti po zgjat shumë — provo përsëri.'); return; }
                setGenToast('Draft duke u renderuar… ' + Math.round((Date.now() - startedAt) / 1000) + 's', true);
                draftPollTimer = setTimeout(function() { pollDraft(id, startedAt); }, 1200);
            })
            .catch(function() {
                if (Date.now() - startedAt > 120000) { draftFail('Drafti po zgjat shumë — provo përsëri.'); return; }
                draftPollTimer = setTimeout(function() { pollDraft(id, startedAt); }, 2500);
            });
    }

    if (draftBtn) draftBtn.addEventListener('click', function() {
        sortChunks();
        var payload = chunks
            .filter(function(c) { return c.isTitle || (c.arabic || '').trim().length > 0 || (c.albanian || '').trim().length > 0; })
            .map(function(c) {
                return {
                    AyahNumber:  c.ayah,
                    ArabicText:  c.arabic.trim(),
                    AlbanianText:(c.albanian || '').trim(),
                    StartSec:    Math.max(0, Math.round(c.start    * 1000) / 1000),
                    DurationSec: Math.max(minDuration, Math.round(c.duration * 1000) / 1000),
                    IsTitle: !!c.isTitle
                };
            });
        if (!payload.length) {
            setGenToast('Shto të paktën një pjesë me tekst para parapamjes.', false, true);
            setTimeout(hideGenToast, 5000);
            return;
        }
        jsonInput.value = JSON.stringify(payload);
        draftBtn.disabled = true;
        draftSpin.classList.remove('d-none');

        var body = new URLSearchParams(new FormData(form));
        body.append('audioUrl', currentAudioUrl || '');
        fetch('/Video/DraftPreview', {
            method: 'POST',
            body: body,
            headers: { 'X-Requested-With': 'XMLHttpRequest' }
        })
        .then(function(r) {
            var ctype = r.headers.get('content-type') || '';
            if (!r.ok || ctype.indexOf('json') < 0) throw new Error('http ' + r.status);
            return r.json();
        })
        .then(function(data) {
            if (!data.ok) { draftFail(data.error); return; }
            setGenToast('Draft duke u renderuar…', true);
            pollDraft(data.requestId, Date.now());
        })
        .catch(function() { draftFail('Gabim rrjeti — provo përsëri.'); });
    });

    // ── Ruaj setup-in aktual si template ──────────────────────────
    var saveTemplateBtn = document.getElementById('saveTemplateBtn');
    if (saveTemplateBtn) saveTemplateBtn.addEventListener('click', function() {
        var name = prompt('Emri i template-it (i njëjti emër e mbishkruan):');
        if (!name || !name.trim()) return;
        saveTemplateBtn.disabled = true;
        var body = new URLSearchParams(new FormData(form));
        body.append('templateName', name.trim());
        fetch('/Templates/SaveFromReview', {
            method: 'POST',
            body: body,
            headers: { 'X-Requested-With': 'XMLHttpRequest' }
        })
        .then(function(r) { return r.json(); })
        .then(function(res) {
            saveTemplateBtn.disabled = false;
            if (!res.success) {
                setGenToast(res.message || 'Ruajtja e template-it dështoi.', false, true);
                setTimeout(hideGenToast, 6000);
                return;
            }
            // Offer to make this the Brand Kit right here — the single default that
            // preloads everything on the Create page — instead of a separate trip
            // there to flip it on.
            if (confirm('Template ""' + res.name + '"" u ruajt.\n\nDo ta bësh këtë Brand Kit-in tënd (default)? Do të parambushet automatikisht herën tjetër kur krijon video.')) {
                var sdBody = new FormData();
                sdBody.append('id', res.templateId);
                sdBody.append('__RequestVerificationToken', getCsrfToken());
                fetch('/Templates/SetDefault', {
                    method: 'POST',
                    body: sdBody,
                    headers: { 'X-Requested-With': 'XMLHttpRequest' }
                })
                .then(function(r2) { return r2.json(); })
                .then(function(res2) {
                    setGenToast(res2.success ? 'Template ""' + res.name + '"" u ruajt dhe u bë Brand Kit.' : (res2.message || 'U ruajt, por s\'u bë dot default.'), false, !res2.success);
                    setTimeout(hideGenToast, 6000);
                })
                .catch(function() {
                    setGenToast('U ruajt, por gabim rrjeti gjatë vendosjes si default.', false, true);
                    setTimeout(hideGenToast, 6000);
                });
            } else {
                setGenToast('Template ""' + res.name + '"" u ruajt.', false, false);
                setTimeout(hideGenToast, 6000);
            }
        })
        .catch(function() {
            saveTemplateBtn.disabled = false;
            setGenToast('Gabim rrjeti — template-i nuk u ruajt.', false, true);
            setTimeout(hideGenToast, 6000);
        });
    });

    // ── Auto-sync me Whisper (vetëm për upload/YouTube) ──────────────
    // Dummies when the button isn't rendered (EveryAyah): the retime flow after ""Ndrysho zërin"" reuses the poller.
    var autoSyncBtn  = document.getElementById('autoSyncBtn') || document.createElement('button');
    var autoSyncSpin = document.getElementById('autoSyncSpin') || document.createElement('span');
    var autoSyncTimer = null;

    function autoSyncFail(msg) {
        autoSyncBtn.disabled = false;
        autoSyncSpin.classList.add('d-none');
        setGenToast(msg || 'Auto-sync dështoi.', false, true);
        setTimeout(hideGenToast, 10000);
    }

    function adoptAutoSyncChunks(json) {
        var parsed;
        try { parsed = JSON.parse(json); } catch (e) { parsed = null; }
        if (!parsed || !parsed.length) { autoSyncFail('Auto-sync nuk ktheu asnjë pjesë.'); return; }
        pushUndo(); // one Ctrl+Z restores the previous chunks
        chunks.length = 0;
        parsed.forEach(function(c, i) {
            var isTitle = !!(c.IsTitle != null ? c.IsTitle : c.isTitle);
            chunks.push({
                id: (isTitle ? 'title_' : 'ws_') + Date.now() + '_' + i,
                ayah: c.AyahNumber || c.ayahNumber || 1,
                arabic: c.ArabicText || c.arabicText || '',
                albanian: c.AlbanianText || c.albanianText || '',
                start: Math.max(0, +(c.StartSec != null ? c.StartSec : c.startSec) || 0),
                duration: Math.max(minDuration, +(c.DurationSec != null ? c.DurationSec : c.durationSec) || minDuration),
                isTitle: isTitle
            });
        });
        rebuildAll();
        setGenToast('Auto-sync u krye — ' + chunks.length + ' pjesë. Verifiko me Loop + ←/→ (Ctrl+Z për t\'i kthyer).', false, false);
        setTimeout(hideGenToast, 9000);
        scheduleDraft(); // keep the new timings even if the page is closed without other edits
    }

    function pollAutoSync(startedAt) {
        clearTimeout(autoSyncTimer);
        fetch('/Video/AutoSyncStatus/' + requestId)
            .then(function(r) { return r.json(); })
            .then(function(s) {
                if (s.status === 'Ready' && s.chunksJson) {
                    autoSyncBtn.disabled = false;
                    autoSyncSpin.classList.add('d-none');
                    hideGenToast();
                    adoptAutoSyncChunks(s.chunksJson);
                    return;
                }
                if (s.status === 'Failed') { autoSyncFail('Auto-sync dështoi: ' + (s.error || 'gabim i panjohur')); return; }
                // First run downloads the Whisper model — allow up to 15 minutes
                if (Date.now() - startedAt > 900000) { autoSyncFail('Auto-sync po zgjat shumë — provo përsëri.'); return; }
                setGenToast('Whisper duke transkriptuar… ' + Math.round((Date.now() - startedAt) / 1000) + 's', true, false);
                autoSyncTimer = setTimeout(function() { pollAutoSync(startedAt); }, 2000);
            })
            .catch(function() {
                if (Date.now() - startedAt > 900000) { autoSyncFail('Auto-sync po zgjat shumë — provo përsëri.'); return; }
                autoSyncTimer = setTimeout(function() { pollAutoSync(startedAt); }, 4000);
            });
    }

    if (autoSyncBtn) autoSyncBtn.addEventListener('click', function() {
        autoSyncBtn.disabled = true;
        autoSyncSpin.classList.remove('d-none');
        setGenToast('Whisper duke u nisur… hera e parë shkarkon modelin dhe mund të zgjasë.', true, false);
        var body = new URLSearchParams();
        body.append('audioUrl', currentAudioUrl || '');
        // Hadith has no canonical verse text server-side — send the user's own currently
        // typed chunks so the job can align the audio against THIS text. Quran ignores it.
        var reviewChunksPayload = chunks
            .filter(function(c) { return c.isTitle || (c.arabic || '').trim().length > 0 || (c.albanian || '').trim().length > 0; })
            .map(function(c) {
                return {
                    AyahNumber:  c.ayah,
                    ArabicText:  c.arabic.trim(),
                    AlbanianText:(c.albanian || '').trim(),
                    StartSec:    Math.max(0, Math.round(c.start    * 1000) / 1000),
                    DurationSec: Math.max(minDuration, Math.round(c.duration * 1000) / 1000),
                    IsTitle: !!c.isTitle
                };
            });
        body.append('reviewChunksJson', JSON.stringify(reviewChunksPayload));
        body.append('__RequestVerificationToken', getCsrfToken());
        fetch('/Video/AutoSync/' + requestId, {
            method: 'POST',
            headers: { 'Content-Type': 'application/x-www-form-urlencoded' },
            body: body.toString()
        })
        .then(function(r) {
            var ctype = r.headers.get('content-type') || '';
            if (!r.ok || ctype.indexOf('json') < 0) throw new Error('http ' + r.status);
            return r.json();
        })
        .then(function(data) {
            if (!data.ok) { autoSyncFail(data.error); return; }
            pollAutoSync(Date.now());
        })
        .catch(function() { autoSyncFail('Gabim rrjeti — provo përsëri.'); });
    });

    // ── Reciter name sync ─────────────────────────────────────────
    var reciterNameInput  = document.getElementById('reciterNameInput');
    var reciterNameHidden = document.getElementById('ReciterNameHidden');
    if (reciterNameInput && reciterNameHidden) {
        reciterNameInput.addEventListener('input', function() {
            reciterNameHidden.value = reciterNameInput.value;
            scheduleDraft();
        });
    }

    // ── Auto-save draft ───────────────────────────────────────────
    var draftTimer = null;
    var requestId  = ");
            Write(Model.RequestId);
            WriteLiteral(@";

    function buildDraftPayload() {
        sortChunks();
        var payload = chunks
            .filter(function(c) { return c.isTitle || (c.arabic || '').trim().length > 0 || (c.albanian || '').trim().length > 0; })
            .map(function(c) {
                return {
                    AyahNumber:  c.ayah,
                    ArabicText:  c.arabic.trim(),
                    AlbanianText:(c.albanian || '').trim(),
                    StartSec:    Math.round(c.start    * 1000) / 1000,
                    DurationSec: Math.round(c.duration * 1000) / 1000,
                    IsTitle: !!c.isTitle
                };
            });
        return JSON.stringify({
            chunksJson: JSON.stringify(payload),
            reciterName: reciterNameHidden ? reciterNameHidden.value : null
        });
    }

    function getCsrfToken() {
        var el = document.querySelector('[name=""__RequestVerificationToken""]');
        return el ? el.value : '';
    }

    function saveDraft() {
        try {
            fetch('/Video/SaveDraft/' + requestId, {
                method: 'POST',
                headers: {
                    'Content-Type': 'application/json',
                    'X-CSRF-TOKEN': getCsrfToken()
                },
                body: buildDraftPayload(),
                keepalive: true
            });
        } catch(e) {}
    }

    function scheduleDraft() {
        clearTimeout(draftTimer);
        draftTimer = setTimeout(saveDraft, 1800);
    }

    window.addEventListener('beforeunload', function() {
        clearTimeout(draftTimer);
        // After ""Ndrysho zërin"" the server holds the re-timed chunks — don't overwrite them with the old ones.
        if (voiceReloading) return;
        saveDraft();
    });

    // ── Ndrysho zërin: another reciter / recording, keeping the user's chunks ──────────
    var voiceReloading = false;
    (function () {
        var applyBtn = document.getElementById('voiceApplyBtn');
        if (!applyBtn) return;
        var spin = document.getElementById('voiceSpin');
        var err = document.getElementById('voiceError');
        function mode() {
            var el = document.querySelector('input[name=""voiceMode""]:checked');
            return el ? el.value : 'upload';
        }
        function syncMode() {
            var m = mode();
            document.querySelectorAll('[data-voice]').forEach(function (el) {
                el.classList.toggle('d-none', el.getAttribute('data-voice').split(' ').indexOf(m) < 0);
            });
        }
        document.querySelectorAll('input[name=""voiceMode""]').forEach(function (r) { r.addEventListener('change', syncMode); });
        syncMode();

        applyBtn.addEventListener('click', function () {
            var m = mode();
            err.textContent = '';
            var fd = new FormData();
            fd.append('mode', m);
            if (m === 'everyayah') fd.append('reciterId', document.getElementById('voiceReciter').value);
            if (m === 'upload') {
                var f = document.getElementById('voiceFile').files[0];
                if (!f) { err.textContent = 'Zgjidh skedarin.'; return; }
                fd.append('file', f);
            }
            if (m === 'youtube') {
                var u = document.getElementById('voiceYoutube').value.trim();
                if (!u) { err.textContent = 'Vendos linkun.'; return; }
                fd.append('youtubeUrl', u);
            }
            fd.append('reciterName', (document.getElementById('voiceReciterName') || {}).value || '');
            fd.append('chunksJson', JSON.parse(buildDraftPayload()).chunksJson);
            fd.append('__RequestVerificationToken', getCsrfToken());
            applyBtn.disabled = true;
            spin.classList.remove('d-none');
            setGenToast(m === 'youtube' ? 'Po shkarkohet audio nga YouTube…' : 'Po vendoset zëri i ri…', true, false);
            fetch('/Video/ReplaceAudio/' + requestId, { method: 'POST', body: fd })
                .then(function (r) {
                    var ct = r.headers.get('content-type') || '';
                    if (!r.ok || ct.indexOf('json') < 0) throw new Error('http ' + r.status);
                    return r.json();
                })
                .then(function (d) {
                    if (!d.ok) throw new Error(d.message || 'Gabim');
                    voiceReloading = true;
                    clearTimeout(draftTimer);
                    location.href = location.pathname + (d.resync ? '?resync=1' : '');
                })
                .catch(function (e) {
                    applyBtn.disabled = false;
                    spin.classList.add('d-none');
                    hideGenToast();
                    err.textContent = (e && e.message && e.message.indexOf('http') !== 0) ? e.message : 'Nuk u arrit — provo përsëri.';
                });
        });

        // Back from a new upload/YouTube recording: find each chunk in the new voice (Whisper).
        if (/[?&]resync=1/.test(location.search)) {
            history.replaceState(null, '', location.pathname);
            var body = new URLSearchParams();
            body.append('audioUrl', currentAudioUrl || '');
            body.append('reviewChunksJson', JSON.parse(buildDraftPayload()).chunksJson);
            body.append('__RequestVerificationToken', getCsrfToken());
            autoSyncBtn.disabled = true;
            autoSyncSpin.classList.remove('d-none');
            setGenToast('Po i gjej pjesët në zërin e ri (Whisper)…', true, false);
            fetch('/Video/RetimeAudio/' + requestId, {
                method: 'POST',
                headers: { 'Content-Type': 'application/x-www-form-urlencoded' },
                body: body.toString()
            })
                .then(function (r) { return r.json(); })
                .then(function (d) {
                    if (!d.ok) { autoSyncFail(d.message); return; }
                    pollAutoSync(Date.now());
                })
                .catch(function () { autoSyncFail('Rillogaritja e kohëve dështoi — kohët u shtrinë sipas gjatësisë së re; rregulloji me dorë ose me Auto-sync.'); });
        }
    })();

    // ── Dynamic style presets (localStorage) ─────────────────────
    var PRESET_KEY = 'cyredex_presets_v5';
    var PRESET_DEFAULTS = [
        // ── Modern ──
        { id: 'glassmorphism', name: 'Glassmorphism', font: 'Poppins',    ar: '#F7E8C3', al: '#E0D9CC', bd: 'Glass',    rs: 'Pill'  },
        { id: 'golden_glow',   name: 'Golden Glow',   font: 'Poppins',    ar: '#F5E4B5', al: '#C8C4BB', bd: 'DimBlack', rs: 'Gold'  },
        { id: 'layl',          name: 'Layl',          font: 'Poppins',    ar: '#FFFFFF', al: '#7090A8', bd: 'Glass',    rs: 'Pill'  },
        { id: 'fajr',          name: 'Fajr',          font: 'Manrope',    ar: '#C8E4FF', al: '#90B8D8', bd: 'None',     rs: 'White' },
        { id: 'amber',         name: 'Amber',         font: 'Poppins',    ar: '#FFD090', al: '#E0B060', bd: 'DimBlack', rs: 'Gold'  },
        { id: 'pearl',         name: 'Pearl',         font: 'Lora',       ar: '#FFF8F0', al: '#C8B8A8', bd: 'None',     rs: 'White' },
        { id: 'vignette',      name: 'Vignette',      font: 'Manrope',    ar: '#FFFFFF', al: '#E0E0E0', bd: 'Vignette', rs: 'White' },
        // ── Classic ──
        { id: 'classic',       name: 'Classic',       font: 'Poppins',    ar: '#FFFFFF', al: '#C8C4BB', bd: 'None',     rs: 'Gold'  },
        { id: 'cinema',        name: 'Cinema',        font: 'Montserrat', ar: '#FFFFFF', al: '#FFFFFF', bd: 'Black',    rs: 'Pill'  },
        { id: 'bold',          name: 'Bold',          font: 'BebasNeue',  ar: '#FFFFFF', al: '#FFFFFF', bd: 'Black',    rs: 'Gold'  },
        { id: 'minimal',       name: 'Minimal',       font: 'Manrope',    ar: '#FFFFFF', al: '#AAAAAA', bd: 'None',     rs: 'White' },
        { id: 'gold',          name: 'Gold',          font: 'Poppins',    ar: '#C9A961', al: '#FFFFFF', bd: 'None',     rs: 'Gold'  }
    ];

    var customStylePanel = document.getElementById('customStylePanel');
    var bsPresetModal = null;
    var pmEditingId = null;

    // Presets live in the DB per user; localStorage is only read once for migration.
    var presetList = [];

    function getPresets() { return presetList; }

    function presetHeaders() {
        return { 'Content-Type': 'application/json', 'X-CSRF-TOKEN': getCsrfToken() };
    }

    function mapServerPresets(list) {
        return (list || []).map(function(p) {
            return { id: String(p.id), name: p.name, font: p.font, ar: p.ar, al: p.al, bd: p.bd, rs: p.rs };
        });
    }

    function initPresetUi() {
        renderPresetCards();
        var active = detectActivePreset();
        if (active) setActiveCard(active);
        else { setActiveCard('custom'); if (customStylePanel) customStylePanel.style.display = ''; }
    }

    function loadPresets() {
        fetch('/StylePresets/List')
            .then(function(r) { if (!r.ok) throw new Error('http'); return r.json(); })
            .then(function(list) {
                if (list && list.length) {
                    presetList = mapServerPresets(list);
                    initPresetUi();
                    return;
                }
                // First run on this account — migrate localStorage presets (or defaults)
                var legacy = null;
                try { legacy = JSON.parse(localStorage.getItem(PRESET_KEY) || 'null'); } catch (e) {}
                var seed = (legacy && legacy.length ? legacy : PRESET_DEFAULTS).map(function(p) {
                    return { id: null, name: p.name, font: p.font, ar: p.ar, al: p.al, bd: p.bd, rs: p.rs };
                });
                fetch('/StylePresets/Import', { method: 'POST', headers: presetHeaders(), body: JSON.stringify(seed) })
                    .then(function() { return fetch('/StylePresets/List'); })
                    .then(function(r) { return r.json(); })
                    .then(function(list2) { presetList = mapServerPresets(list2); initPresetUi(); })
                    .catch(function() { presetList = PRESET_DEFAULTS.slice(); initPresetUi(); });
            })
            .catch(function() {
                // Server unreachable — defaults as a read-only fallback
                presetList = PRESET_DEFAULTS.slice();
                initPresetUi();
            });
    }

    function hexToRgba(hex, alpha) {
        var h = hex.replace('#', '');
        return 'rgba(' + parseInt(h.substr(0,2),16) + ',' + parseInt(h.substr(2,2),16) + ',' + parseInt(h.substr(4,2),16) + ',' + alpha + ')';
    }
    function escHtml(s) {
        return (s||'').replace(/&/g,'&amp;').replace(/</g,'&lt;').replace(/>/g,'&gt;').replace(/""/g,'&quot;');
    }
    function buildPreviewInner(p) {
        var isGlass    = p.bd === 'Glass';
        var isVignette = p.bd === 'Vignette';
        var isBottomW  = p.bd === 'BottomWhite';
        var isBottomB  = p.bd === 'BottomBlack';
        var bdVis = p.bd !== 'None' && !isGlass && !isVignette && !isBottomW && !isBottomB;
        var bdClr = p.bd === 'Black' ? 'rgba(0,0,0,0.52)'
                  : p.bd === 'DimBlack' ? 'rgba(0,0,0,0.28)'
                  : p.bd === 'DimWhite' ? 'rgba(255,255,255,0.16)'
                  : p.bd === 'DimGreen' ? 'rgba(9,44,33,0.42)'
                  : 'rgba(255,255,255,0.25)';
        var rsStyle = p.rs === 'Gold'  ? 'background:rgba(201,169,97,0.8)'
                    : p.rs === 'White' ? 'background:rgba(255,255,255,0.6)'
                    : 'background:rgba(255,255,255,0.5);border-radius:8px;height:8px';
        var glassStyle = isGlass
            ? 'position:absolute;inset:3px;border-radius:5px;border:1px solid rgba(201,169,97,0.55);background:rgba(6,14,10,0.48);pointer-events:none'
            : 'display:none';
        var vigStyle = isVignette
            ? 'position:absolute;inset:0;border-radius:inherit;background:radial-gradient(ellipse at center,transparent 25%,rgba(0,0,0,0.72) 100%);pointer-events:none'
            : 'display:none';
        var bottomStyle = isBottomW
            ? 'position:absolute;left:0;right:0;bottom:0;top:50%;pointer-events:none;' +
              'background:linear-gradient(to bottom,rgba(255,255,255,0) 0%,rgba(255,255,255,0.55) 58%,rgba(255,255,255,0.99) 100%)'
            : isBottomB
                ? 'position:absolute;left:0;right:0;bottom:0;top:50%;pointer-events:none;' +
                  'background:linear-gradient(to bottom,rgba(8,8,8,0) 0%,rgba(8,8,8,0.46) 58%,rgba(8,8,8,0.93) 100%)'
                : 'display:none';
        return '<div class=""pc-backdrop-band"" style=""' + (bdVis ? 'background:'+bdClr : 'display:none') + '""></div>' +
               '<div style=""' + vigStyle + '""></div>' +
               '<div style=""' + glassStyle + '""></div>' +
               '<div style=""' + bottomStyle + '""></div>' +
               '<div class=""pc-arabic"" style=""background:' + hexToRgba(p.ar, 0.85) + '""></div>' +
               '<div class=""pc-divider""></div>' +
               '<div class=""pc-albanian"" style=""background:' + hexToRgba(p.al, 0.65) + '""></div>' +
               '<div class=""pc-ref"" style=""' + rsStyle + '""></div>';
    }

    function renderPresetCards() {
        var row = document.getElementById('presetCardsRow');
        row.innerHTML = '';
        getPresets().forEach(function(p) {
            var wrap = document.createElement('div');
            wrap.className = 'preset-card-wrap';
            wrap.innerHTML =
                '<button type=""button"" class=""preset-card"" data-preset-id=""' + escHtml(p.id) + '"" data-preset-name=""' + escHtml(p.name) + '"" title=""' + escHtml(p.name) + '"">' +
                    '<div class=""preset-card-preview"">' + buildPreviewInner(p) + '</div>' +
                    '<span class=""preset-card-name"">' + escHtml(p.name) + '</span>' +
                '</button>' +
                '<div class=""preset-card-actions"">' +
                    '<button type=""button"" class=""pca-btn pca-edit"" data-id=""' + escHtml(p.id) + '"" title=""Ndrysho""><i class=""fa-solid fa-pen""></i></button>' +
                    '<button type=""button"" class=""pca-btn pca-del""  data-id=""' + escHtml(p.id) + '"" title=""Fshi""><i class=""fa-solid fa-xmark""></i></button>' +
                '</div>';
            row.appendChild(wrap);
        });

        // ""+"" add card
        var addCard = document.createElement('button');
        addCard.type = 'button'; addCard.id = 'presetAddBtn';
        addCard.className = 'preset-card preset-card--add'; addCard.title = 'Shto preset të ri';
        addCard.innerHTML = '<div class=""preset-card-preview preset-card-preview--custom""><i class=""fa-solid fa-plus"" style=""color:rgba(6,38,25,0.42);font-size:1.5rem""></i></div><span class=""preset-card-name"">Shto</span>';
        row.appendChild(addCard);

        // ""Custom"" card
        var cusCard = document.createElement('button');
        cusCard.type = 'button'; cusCard.id = 'presetCustomBtn';
        cusCard.className = 'preset-card'; cusCard.setAttribute('data-preset-id','custom'); cusCard.title = 'Personalizo vetë';
        cusCard.innerHTML = '<div class=""preset-card-preview preset-card-preview--custom""><i class=""fa-solid fa-sliders"" style=""color:rgba(6,38,25,0.3);font-size:1.4rem""></i></div><span class=""preset-card-name"">Custom</span>';
        row.appendChild(cusCard);

        attachCardListeners();
    }

    function attachCardListeners() {
        document.querySelectorAll('.preset-card[data-preset-id]').forEach(function(card) {
            card.addEventListener('click', function() {
                var id = card.dataset.presetId;
                styleSnapshot = null; // selection is final — don't revert on mouseleave
                if (id === 'custom') { if (customStylePanel) customStylePanel.style.display = ''; setActiveCard('custom'); return; }
                var p = getPresets().find(function(x) { return x.id === id; });
                if (p) {
                    applyPresetData(p); setActiveCard(id);
                    var oc = document.getElementById('styleOffcanvas');
                    if (oc && window.bootstrap) bootstrap.Offcanvas.getInstance(oc)?.hide();
                }
            });
            card.addEventListener('mouseenter', function() {
                var id = card.dataset.presetId;
                if (id === 'custom') return;
                var p = getPresets().find(function(x) { return x.id === id; });
                if (!p) return;
                if (!styleSnapshot) styleSnapshot = captureStyleValues();
                applyStyleValues(p);
            });
            card.addEventListener('mouseleave', function() {
                if (styleSnapshot) { applyStyleValues(styleSnapshot); styleSnapshot = null; }
            });
        });
        document.querySelectorAll('.pca-edit').forEach(function(btn) {
            btn.addEventListener('click', function(e) {
                e.stopPropagation();
                var p = getPresets().find(function(x) { return x.id === btn.dataset.id; });
                if (p) openPresetModal(p);
            });
        });
        document.querySelectorAll('.pca-del').forEach(function(btn) {
            btn.addEventListener('click', function(e) {
                e.stopPropagation();
                var id = btn.dataset.id;
                var p = getPresets().find(function(x) { return x.id === id; });
                if (!confirm('Fshi presetin ""' + (p ? p.name : '') + '""?')) return;
                fetch('/StylePresets/Delete/' + encodeURIComponent(id), {
                    method: 'POST',
                    headers: { 'X-CSRF-TOKEN': getCsrfToken() }
                })
                .then(function(r) {
                    if (!r.ok) throw new Error('http ' + r.status);
                    presetList = presetList.filter(function(x) { return x.id !== id; });
                    renderPresetCards();
                })
                .catch(function() { alert('Gabim — preseti nuk u fshi.'); });
            });
        });
        var addBtn = document.getElementById('presetAddBtn');
        if (addBtn) addBtn.addEventListener('click', function() { openPresetModal(null); });
    }

    // Sets the style form values + refreshes the preview (no panel logic) —
    // used both for real selection and for hover try-on.
    function applyStyleValues(p) {
        var ff  = document.querySelector('[name=""FontFamily""]');
        var bd  = document.querySelector('[name=""TextBackdrop""]');
        var rs  = document.querySelector('[name=""ReferenceStyle""]');
        var ac  = document.getElementById('rpArabicColor'), ach = document.getElementById('rpArabicColorHex');
        var fc  = document.getElementById('rpFontColor'),   fch = document.getElementById('rpFontColorHex');
        if (ff) ff.value = p.font; if (bd) bd.value = p.bd; if (rs) rs.value = p.rs;
        if (ac) { ac.value = p.ar; if (ach) ach.value = p.ar; }
        if (fc) { fc.value = p.al; if (fch) fch.value = p.al; }
        window._rpUpdateLivePreview && window._rpUpdateLivePreview();
    }

    function applyPresetData(p) {
        applyStyleValues(p);
        if (customStylePanel) customStylePanel.style.display = 'none';
    }

    // Hover try-on for preset cards: preview while hovering, revert on leave
    var styleSnapshot = null;
    function captureStyleValues() {
        return {
            font: (document.querySelector('[name=""FontFamily""]')     || {}).value || 'Poppins',
            bd:   (document.querySelector('[name=""TextBackdrop""]')   || {}).value || 'None',
            rs:   (document.querySelector('[name=""ReferenceStyle""]') || {}).value || 'Gold',
            ar:   (document.getElementById('rpArabicColor')          || {}).value || '#FFFFFF',
            al:   (document.getElementById('rpFontColor')            || {}).value || '#FFFFFF'
        };
    }

    function setActiveCard(id) {
        document.querySelectorAll('.preset-card').forEach(function(c) { c.classList.remove('is-active'); });
        if (!id) return;
        var presetInput = document.getElementById('ReviewVideoStylePreset');
        if (presetInput) {
            var backendPreset = ['EmeraldGold', 'ClassicDark', 'MinimalWhite', 'Cinematic', 'LogoBrand'].indexOf(id) >= 0
                ? id
                : 'Custom';
            presetInput.value = backendPreset;
        }
        var card = document.querySelector('.preset-card[data-preset-id=""' + id + '""]');
        if (card) {
            card.classList.add('is-active');
            var nm = card.dataset.presetName || (id === 'custom' ? 'Custom' : id);
            setSummary('style', nm);
            var trg = document.getElementById('styleTriggerName');
            if (trg) trg.textContent = nm;
        }
    }

    function detectActivePreset() {
        var ff = document.querySelector('[name=""FontFamily""]'), bd = document.querySelector('[name=""TextBackdrop""]'),
            rs = document.querySelector('[name=""ReferenceStyle""]'),
            ac = document.getElementById('rpArabicColor'), fc = document.getElementById('rpFontColor');
        if (!ff||!bd||!rs||!ac||!fc) return null;
        var cur = { font: ff.value, bd: bd.value, rs: rs.value, ar: ac.value.toUpperCase(), al: fc.value.toUpperCase() };
        var m = getPresets().find(function(p) {
            return p.font===cur.font && p.bd===cur.bd && p.rs===cur.rs && p.ar.toUpperCase()===cur.ar && p.al.toUpperCase()===cur.al;
        });
        return m ? m.id : null;
    }

    // ── Modal ─────────────────────────────────────────────────────
    function openPresetModal(preset) {
        pmEditingId = preset ? preset.id : null;
        var pmName = document.getElementById('pmName'), pmFont = document.getElementById('pmFont'),
            pmAr   = document.getElementById('pmAr'),   pmAl   = document.getElementById('pmAl'),
            pmBd   = document.getElementById('pmBd'),   pmRs   = document.getElementById('pmRs'),
            pmDel  = document.getElementById('pmDelete'), title = document.getElementById('presetModalLabel');
        if (pmName) pmName.value = preset ? preset.name : '';
        if (pmFont) pmFont.value = preset ? preset.font : 'Poppins';
        if (pmAr)   pmAr.value   = preset ? preset.ar   : '#FFFFFF';
        if (pmAl)   pmAl.value   = preset ? preset.al   : '#FFFFFF';
        if (pmBd)   pmBd.value   = preset ? preset.bd   : 'None';
        if (pmRs)   pmRs.value   = preset ? preset.rs   : 'Gold';
        if (title)  title.textContent = preset ? 'Ndrysho ""' + preset.name + '""' : 'Preset i ri';
        if (pmDel)  pmDel.classList.toggle('d-none', !preset);
        updateModalPreview();
        if (!bsPresetModal) bsPresetModal = new bootstrap.Modal(document.getElementById('presetModal'));
        bsPresetModal.show();
    }

    function updateModalPreview() {
        var pmAr = document.getElementById('pmAr'), pmAl = document.getElementById('pmAl'),
            pmBd = document.getElementById('pmBd'), pmRs = document.getElementById('pmRs');
            var bd = pmBd ? pmBd.value : 'None', rs = pmRs ? pmRs.value : 'Gold',
            ar = pmAr ? pmAr.value : '#FFFFFF', al = pmAl ? pmAl.value : '#FFFFFF';
        var prevBd = document.getElementById('pmPrevBd'), prevAr = document.getElementById('pmPrevAr'),
            prevAl = document.getElementById('pmPrevAl'), prevRs = document.getElementById('pmPrevRs');
        if (prevBd) {
            if (bd === 'Glass') {
                prevBd.style.top = ''; prevBd.style.bottom = ''; prevBd.style.inset = '0';
                prevBd.style.display = ''; prevBd.style.background = 'rgba(6,14,10,0.48)';
                prevBd.style.border = '1px solid rgba(201,169,97,0.45)'; prevBd.style.borderRadius = '4px';
            } else if (bd === 'Vignette') {
                prevBd.style.top = ''; prevBd.style.bottom = ''; prevBd.style.inset = '0';
                prevBd.style.display = ''; prevBd.style.background = 'radial-gradient(ellipse at center,transparent 20%,rgba(0,0,0,0.68) 100%)';
                prevBd.style.border = 'none'; prevBd.style.borderRadius = '0';
            } else if (bd === 'BottomWhite') {
                prevBd.style.display = ''; prevBd.style.inset = '';
                prevBd.style.top = '50%'; prevBd.style.bottom = '0';
                prevBd.style.background = 'linear-gradient(to bottom,rgba(255,255,255,0) 0%,rgba(255,255,255,0.55) 58%,rgba(255,255,255,0.99) 100%)';
                prevBd.style.border = 'none'; prevBd.style.borderRadius = '0';
            } else if (bd === 'BottomBlack') {
                prevBd.style.display = ''; prevBd.style.inset = '';
                prevBd.style.top = '50%'; prevBd.style.bottom = '0';
                prevBd.style.background = 'linear-gradient(to bottom,rgba(8,8,8,0) 0%,rgba(8,8,8,0.46) 58%,rgba(8,8,8,0.93) 100%)';
                prevBd.style.border = 'none'; prevBd.style.borderRadius = '0';
            } else if (bd !== 'None') {
                prevBd.style.top = ''; prevBd.style.bottom = '';
                prevBd.style.display = ''; prevBd.style.background = bd==='Black' ? 'rgba(0,0,0,0.52)'
                    : bd==='DimBlack' ? 'rgba(0,0,0,0.28)'
                    : bd==='DimWhite' ? 'rgba(255,255,255,0.16)'
                    : bd==='DimGreen' ? 'rgba(9,44,33,0.42)'
                    : 'rgba(255,255,255,0.25)';
                prevBd.style.border = 'none'; prevBd.style.borderRadius = '0';
            } else { prevBd.style.display = 'none'; }
        }
        if (prevAr) prevAr.style.background = hexToRgba(ar, 0.85);
        if (prevAl) prevAl.style.background = hexToRgba(al, 0.65);
        if (prevRs) {
            if (rs==='Gold')  { prevRs.style.cssText = 'background:rgba(201,169,97,0.8);border-radius:3px;height:5px'; }
            else if (rs==='White') { prevRs.style.cssText = 'background:rgba(255,255,255,0.6);border-radius:3px;height:5px'; }
            else { prevRs.style.cssText = 'background:rgba(255,255,255,0.5);border-radius:8px;height:8px'; }
        }
    }

    ['pmAr','pmAl','pmBd','pmRs'].forEach(function(id) {
        var el = document.getElementById(id);
        if (el) el.addEventListener('input', updateModalPreview);
    });

    document.getElementById('pmSave') && document.getElementById('pmSave').addEventListener('click', function() {
        var pmName = document.getElementById('pmName'), name = pmName ? pmName.value.trim() : '';
        if (!name) { if (pmName) pmName.focus(); return; }
        var pmFont = document.getElementById('pmFont'), pmAr = document.getElementById('pmAr'),
            pmAl   = document.getElementById('pmAl'),  pmBd = document.getElementById('pmBd'),
            pmRs   = document.getElementById('pmRs');
        var preset = {
            id: pmEditingId, name: name,
            font: pmFont ? pmFont.value : 'Poppins', ar: pmAr ? pmAr.value : '#FFFFFF',
            al:   pmAl  ? pmAl.value   : '#FFFFFF',  bd: pmBd ? pmBd.value : 'None',
            rs:   pmRs  ? pmRs.value   : 'Gold'
        };
        fetch('/StylePresets/Save', {
            method: 'POST',
            headers: presetHeaders(),
            body: JSON.stringify({
                id: pmEditingId ? parseInt(pmEditingId, 10) || null : null,
                name: preset.name, font: preset.font,
                ar: preset.ar, al: preset.al, bd: preset.bd, rs: preset.rs
            })
        })
        .then(function(r) { return r.json(); })
        .then(function(res) {
            if (!res.success) { alert(res.error || 'Ruajtja dështoi.'); return; }
            preset.id = String(res.id);
            var idx = presetList.findIndex(function(x) { return x.id === preset.id; });
            if (idx >= 0) presetList[idx] = preset; else presetList.push(preset);
            renderPresetCards();
            if (bsPresetModal) bsPresetModal.hide();
            applyPresetData(preset); setActiveCard(preset.id);
        })
        .catch(function() { alert('Gabim rrjeti — preseti nuk u ruajt.'); });
    });

    document.getElementById('pmDelete') && document.getElementById('pmDelete').addEventListener('click', function() {
        if (!pmEditingId) return;
        var p = getPresets().find(function(x){return x.id===pmEditingId;});
        if (!confirm('Fshi ""' + (p?p.name:'') + '""?')) return;
        var delId = pmEditingId;
        fetch('/StylePresets/Delete/' + encodeURIComponent(delId), {
            method: 'POST',
            headers: { 'X-CSRF-TOKEN': getCsrfToken() }
        })
        .then(function(r) {
            if (!r.ok) throw new Error('http ' + r.status);
            presetList = presetList.filter(function(x){return x.id!==delId;});
            renderPresetCards(); if (bsPresetModal) bsPresetModal.hide();
        })
        .catch(function() { alert('Gabim — preseti nuk u fshi.'); });
    });

    // Init presets (async — loads from server, migrates localStorage on first run)
    loadPresets();

    // ── Trim controls — drag the green ""keep"" region; server cut on Apply only ──
    var trimStartHidden = document.getElementById('TrimStartHidden');
    var trimEndHidden   = document.getElementById('TrimEndHidden');
    var trimBar         = document.getElementById('trimBar');
    var trimToggleBtn   = document.getElementById('trimToggleBtn');
    var trimAutoBtn     = document.getElementById('trimAutoBtn');
    var trimMarkStartBtn= document.getElementById('trimMarkStartBtn');
    var trimMarkEndBtn  = document.getElementById('trimMarkEndBtn');
    var trimPlayBtn     = document.getElementById('trimPlayBtn');
    var trimApplyBtn    = document.getElementById('trimApplyBtn');
    var trimResetBtn    = document.getElementById('trimResetBtn');
    var trimReadout     = document.getElementById('trimReadout');
    var trimStatus      = document.getElementById('trimStatus');

    // Silence boundaries detected server-side — used by the one-click auto button
    var autoTrimStartSec = ");
            Write(autoTrimStart.ToString("F3", global::System.Globalization.CultureInfo.InvariantCulture));
            WriteLiteral(@";
    var autoTrimEndSec   = ");
            Write(autoTrimEnd.ToString("F3", global::System.Globalization.CultureInfo.InvariantCulture));
            WriteLiteral(@";

    // Standard editor model: drag across the waveform to select the segment to
    // KEEP (e.g. 3s → 10s); everything outside is cut on Apply. selStart/selEnd are
    // the selection bounds in seconds; trimStart/trimEnd derive from them.
    var selStart = 0, selEnd = 0;     // selection bounds (seconds)
    var trimStart = 0, trimEnd = 0;   // derived: cut from start / from end
    var trimKeepRegion = null;        // the selection region
    var trimMode = false;
    var disableTrimDrag = null;       // unsubscribe fn from enableDragSelection
    var originalChunks = null;        // snapshot before trim applied
    var trimApplied = false;
    var hasSelection = false;

    // ── Title-audio link — the title is a window into the user's OWN existing audio
    // (e.g. a spoken intro already in an uploaded/YouTube recording), dragged/resized as
    // a single region on the same waveform. No server round-trip: the region's bounds go
    // straight into two hidden fields, submitted with the rest of the form. ──
    var titleAudioStartHidden = document.getElementById('ReviewTitleAudioStartSec');
    var titleAudioDurHidden   = document.getElementById('ReviewTitleAudioDurationSec');
    var titleLinkToggleBtn    = document.getElementById('titleLinkToggleBtn');
    var titleLinkBar          = document.getElementById('titleLinkBar');
    var titleLinkMarkStartBtn = document.getElementById('titleLinkMarkStartBtn');
    var titleLinkMarkEndBtn   = document.getElementById('titleLinkMarkEndBtn');
    var titleLinkPlayBtn      = document.getElementById('titleLinkPlayBtn');
    var titleLinkClearBtn     = document.getElementById('titleLinkClearBtn');
    var titleLinkReadout      = document.getElementById('titleLinkReadout');
    var titleLinkRegion = null;
    // Starts active when the video was already linked on a previous save.
    var titleLinkActive = !!(titleAudioStartHidden && titleAudioStartHidden.value &&
                              titleAudioDurHidden && titleAudioDurHidden.value);
    if (titleLinkActive && titleLinkBar && titleLinkToggleBtn) {
        titleLinkBar.classList.remove('d-none');
        titleLinkToggleBtn.classList.add('is-on');
    }

    function syncTitleLinkReadout(s, e) {
        if (titleAudioStartHidden) titleAudioStartHidden.value = s.toFixed(3);
        if (titleAudioDurHidden)   titleAudioDurHidden.value   = (e - s).toFixed(3);
        if (titleLinkReadout) titleLinkReadout.textContent =
            'Titulli: ' + fmt(s) + 's → ' + fmt(e) + 's  ·  ' + fmt(e - s) + 's';
    }

    // Creates/moves the title-link region to [s, e] and writes the hidden fields.
    function setTitleLink(s, e) {
        if (!regions) return;
        s = Math.max(0, Math.min(s, totalDuration - 0.2));
        e = Math.max(s + 0.2, Math.min(e, totalDuration));
        if (titleLinkRegion) {
            titleLinkRegion.setOptions({ start: s, end: e });
        } else {
            titleLinkRegion = regions.addRegion({
                id: '__title_link', start: s, end: e,
                color: 'rgba(201,169,97,0.30)', drag: true, resize: true
            });
        }
        syncTitleLinkReadout(s, e);
    }

    function clearTitleLink() {
        if (titleLinkRegion) { try { titleLinkRegion.remove(); } catch (e) {} titleLinkRegion = null; }
        if (titleAudioStartHidden) titleAudioStartHidden.value = '';
        if (titleAudioDurHidden)   titleAudioDurHidden.value = '';
        if (titleLinkReadout) titleLinkReadout.textContent = 'Zgjedh një interval (tërhiq mbi waveform)';
    }

    if (titleLinkToggleBtn) titleLinkToggleBtn.addEventListener('click', function() {
        var hidden = titleLinkBar.classList.toggle('d-none');
        titleLinkToggleBtn.classList.toggle('is-on', !hidden);
        titleLinkActive = !hidden;
        if (!titleLinkActive) clearTitleLink();
    });

    if (titleLinkMarkStartBtn) titleLinkMarkStartBtn.addEventListener('click', function() {
        if (!ws) return;
        var t = ws.getCurrentTime();
        var curEnd = titleLinkRegion ? titleLinkRegion.end : t + 2;
        setTitleLink(t, Math.max(t + 0.3, curEnd));
    });
    if (titleLinkMarkEndBtn) titleLinkMarkEndBtn.addEventListener('click', function() {
        if (!ws) return;
        var curStart = titleLinkRegion ? titleLinkRegion.start : 0;
        setTitleLink(curStart, ws.getCurrentTime());
    });
    if (titleLinkPlayBtn) titleLinkPlayBtn.addEventListener('click', function() {
        if (titleLinkRegion) playRange(titleLinkRegion.start, titleLinkRegion.end);
        else if (ws) ws.playPause();
    });
    if (titleLinkClearBtn) titleLinkClearBtn.addEventListener('click', clearTitleLink);

    function clearTrimZones() {
        if (trimKeepRegion) { try { trimKeepRegion.remove(); } catch (e) {} trimKeepRegion = null; }
        hasSelection = false;
    }

    // Recompute trim values from the current selection and refresh the readout.
    function syncSelection() {
        selStart = Math.max(0, Math.min(selStart, totalDuration));
        selEnd   = Math.max(selStart + 0.1, Math.min(selEnd, totalDuration));
        trimStart = selStart;
        trimEnd   = Math.max(0, totalDuration - selEnd);
        hasSelection = (trimStart >= 0.05 || trimEnd >= 0.05);
        if (!trimReadout) return;
        if (!hasSelection) {
            trimReadout.textContent = 'Zgjedh një interval (tërhiq mbi waveform)';
            return;
        }
        trimReadout.textContent =
            'Mban ' + fmt(selStart) + 's → ' + fmt(selEnd) + 's  ·  ' +
            fmt(selEnd - selStart) + 's nga ' + fmt(totalDuration) + 's';
        if (trimPlayBtn) trimPlayBtn.classList.add('trim-play-hint');
    }

    // Creates/moves the green selection region to [s, e].
    function setSelection(s, e) {
        if (!regions) return;
        selStart = Math.max(0, Math.min(s, totalDuration - 0.3));
        selEnd   = Math.max(selStart + 0.3, Math.min(e, totalDuration));
        if (trimKeepRegion) {
            trimKeepRegion.setOptions({ start: selStart, end: selEnd });
        } else {
            trimKeepRegion = regions.addRegion({
                id: '__trim_keep', start: selStart, end: selEnd,
                color: 'rgba(52,211,153,0.20)', drag: true, resize: true
            });
        }
        syncSelection();
    }

    // Enter trim mode: hide chunk regions, enable drag-to-select on empty waveform.
    function enterTrimMode() {
        if (!regions) return;
        trimMode = true;
        regions.clearRegions();
        regionById = {};
        clearTrimZones();
        if (disableTrimDrag) { try { disableTrimDrag(); } catch (e) {} disableTrimDrag = null; }
        disableTrimDrag = regions.enableDragSelection({ color: 'rgba(52,211,153,0.20)' });
        // No automatic selection — the user always draws it by hand
        syncSelection();
    }

    function exitTrimMode() {
        trimMode = false;
        if (disableTrimDrag) { try { disableTrimDrag(); } catch (e) {} disableTrimDrag = null; }
        clearTrimZones();
        rebuildRegions(); // restore chunk regions
    }

    if (trimToggleBtn) trimToggleBtn.addEventListener('click', function() {
        var hidden = trimBar.classList.toggle('d-none');
        trimToggleBtn.classList.toggle('is-on', !hidden);
        if (!hidden) enterTrimMode();
        else exitTrimMode();
    });

    // Local audible preview of the kept selection — no server round-trip
    if (trimPlayBtn) trimPlayBtn.addEventListener('click', function() {
        trimPlayBtn.classList.remove('trim-play-hint');
        if (hasSelection) playRange(selStart, selEnd);
        else if (ws) ws.playPause();
    });

    // ""Start/End here"" set the selection edge to the playhead position
    if (trimMarkStartBtn) trimMarkStartBtn.addEventListener('click', function() {
        if (!ws) return;
        var t = ws.getCurrentTime();
        setSelection(t, Math.max(t + 0.3, selEnd || totalDuration));
    });
    if (trimMarkEndBtn) trimMarkEndBtn.addEventListener('click', function() {
        if (!ws) return;
        setSelection(selStart, ws.getCurrentTime());
    });

    // Suggests the spoken part from detected silence — only sets the selection,
    // never cuts on its own. The user reviews it and presses Apliko.
    if (trimAutoBtn) trimAutoBtn.addEventListener('click', function() {
        if (autoTrimStartSec < 0.05 && autoTrimEndSec < 0.05) {
            trimStatus.textContent = 'Nuk u zbulua heshtje — zgjedh intervalin me dorë.';
            trimStatus.style.color = '#fbbf24';
            return;
        }
        setSelection(autoTrimStartSec, totalDuration - autoTrimEndSec);
        trimStatus.textContent = 'Zgjedhja u propozua — shtyp Apliko për të prerë.';
        trimStatus.style.color = '#34d399';
    });

    function applyTrim() {
        var tStart = trimStart, tEnd = trimEnd;

        if (!hasSelection || (tStart < 0.05 && tEnd < 0.05)) {
            trimStatus.textContent = 'Zgjedh një interval në waveform, ose ""Hiq heshtjen vetë"".';
            trimStatus.style.color = '#f87171';
            return;
        }
        if (totalDuration - tStart - tEnd < 0.5) {
            trimStatus.textContent = 'Prerja lë audio < 0.5s — zvogëlo prerjen.';
            trimStatus.style.color = '#f87171';
            return;
        }

        // Kept so a failed server cut can put the editor back as it was
        var prevChunks = snapshotChunks();
        var prevTrimStartVal = trimStartHidden.value, prevTrimEndVal = trimEndHidden.value;
        var prevTrimApplied = trimApplied;

        // Snapshot original chunks once so Reset can restore them
        if (!trimApplied) {
            originalChunks = chunks.map(function(c) {
                return { id: c.id, ayah: c.ayah, arabic: c.arabic,
                         albanian: c.albanian, start: c.start, duration: c.duration,
                         isTitle: c.isTitle };
            });
        }

        var maxEnd = totalDuration - tEnd;
        var kept = [];
        // The selection is drawn on the track as shown, so the chunks as shown are cut with it.
        prevChunks.forEach(function(oc) {
            var newStart = Math.max(0, oc.start - tStart);
            var absEnd   = oc.start + oc.duration - tStart;
            if (absEnd <= 0) return;
            if (oc.start - tStart >= maxEnd - tStart) return;
            var newDur = Math.min(absEnd, maxEnd - tStart) - newStart;
            if (newDur < minDuration) return;
            kept.push({
                id: oc.id, ayah: oc.ayah, arabic: oc.arabic, albanian: oc.albanian,
                start: Math.round(newStart * 1000) / 1000,
                duration: Math.round(Math.max(minDuration, newDur) * 1000) / 1000,
                isTitle: oc.isTitle
            });
        });
        chunks.length = 0;
        kept.forEach(function(c) { chunks.push(c); });

        // After a first trim the track shown is already shorter: the cuts made before are added,
        // so the server cuts the original audio.
        tStart += +prevTrimStartVal || 0;
        tEnd   += +prevTrimEndVal || 0;
        trimStartHidden.value = tStart.toFixed(3);
        trimEndHidden.value   = tEnd.toFixed(3);
        trimApplied = true;
        trimResetBtn.style.display = '';
        clearUndoHistory();

        trimApplyBtn.disabled = true;
        trimStatus.textContent = 'Po pret dhe ngarkon audion…';
        trimStatus.style.color = '#fbbf24';

        activeTrimStart = 0;
        activeTrimEnd   = 0;
        renderCards();

        fetch('/Video/ApplyTrimPreview/");
            Write(Model.RequestId);
            WriteLiteral(@"', {
            method: 'POST',
            headers: { 'Content-Type': 'application/json', 'X-CSRF-TOKEN': getCsrfToken() },
            body: JSON.stringify({ start: tStart, end: tEnd })
        })
        .then(function(r) { if (!r.ok) throw new Error('server error'); return r.json(); })
        .then(function(data) {
            totalDuration = data.resultingDurationSec;
            // The new track is already trimmed — clear the selection state
            trimStart = 0; trimEnd = 0; selStart = 0; selEnd = 0; hasSelection = false;
            initWaveformWithUrl(data.previewUrl); // ready handler re-enters trim mode
            trimStatus.textContent = 'U pre: -' + fmt(tStart) + 's fillim, -' + fmt(tEnd) + 's fund.';
            trimStatus.style.color = '#34d399';
        })
        .catch(function() {
            chunks.length = 0;
            prevChunks.forEach(function(c) { chunks.push(Object.assign({}, c)); });
            trimStartHidden.value = prevTrimStartVal;
            trimEndHidden.value   = prevTrimEndVal;
            trimApplied = prevTrimApplied;
            trimResetBtn.style.display = prevTrimApplied ? '' : 'none';
            renderCards();
            trimStatus.textContent = 'Gabim gjatë prerjes — provo përsëri.';
            trimStatus.style.color = '#f87171';
        })
        .finally(function() { trimApplyBtn.disabled = false; });
    }

    if (trimApplyBtn) trimApplyBtn.addEventListener('click', applyTrim);

    if (trimResetBtn) trimResetBtn.addEventListener('click', function() {
        if (!originalChunks) return;
        chunks.length = 0;
        originalChunks.forEach(function(c) { chunks.push(Object.assign({}, c)); });
        trimStart = 0; trimEnd = 0; selStart = 0; selEnd = 0; hasSelection = false;
        trimStartHidden.value = '0';
        trimEndHidden.value   = '0';
        trimApplied     = false;
        activeTrimStart = 0;
        activeTrimEnd   = 0;
        trimResetBtn.style.display = 'none';
        clearUndoHistory();
        trimStatus.textContent = 'Po riniset audio origjinale…';
        trimStatus.style.color = 'rgba(245,241,232,0.6)';
        renderCards();
        totalDuration = +raw.totalDuration || 0;
        initWaveformWithUrl(raw.audioUrl); // ready handler re-enters trim mode
        trimStatus.textContent = 'U rivendos.';
    });


    // ── Keyboard shortcuts ─────────────────────────────────────────
    document.addEventListener('keydown', function(e) {
        var tgt = e.target;
        var inField = tgt && (tgt.closest('input, textarea, select') || tgt.isContentEditable);

        // Ctrl+Enter = Gjenero (works even while typing in a field)
        if ((e.ctrlKey || e.metaKey) && e.key === 'Enter') {
            e.preventDefault();
            if (!btn.disabled) form.requestSubmit();
            return;
        }

        // Undo/redo — outside form fields so native text-undo keeps working
        if (!inField && (e.ctrlKey || e.metaKey) && e.key.toLowerCase() === 'z') {
            e.preventDefault();
            if (e.shiftKey) redoLast(); else undoLast();
            return;
        }
        if (!inField && (e.ctrlKey || e.metaKey) && e.key.toLowerCase() === 'y') {
            e.preventDefault(); redoLast(); return;
        }

        if (inField || e.ctrlKey || e.metaKey || e.altKey) return;
        if (document.querySelector('.offcanvas.show, .modal.show')) return;

        if (e.code === 'Space') {
            e.preventDefault();
            if (ws) ws.playPause();
            return;
        }
        if (e.key.toLowerCase() === 's') {
            if (activeChunk && !activeChunk.isTitle) { e.preventDefault(); splitChunk(activeChunk); }
            return;
        }
        if (e.key.toLowerCase() === 'l') {
            e.preventDefault(); toggleLoop(); return;
        }
        if (e.key.toLowerCase() === 'd') {
            var dBtn = document.getElementById('draftPreviewBtn');
            if (dBtn && !dBtn.disabled) { e.preventDefault(); dBtn.click(); }
            return;
        }
        if ((e.key === 'ArrowLeft' || e.key === 'ArrowRight') && activeChunk) {
            e.preventDefault();
            var delta = e.key === 'ArrowLeft' ? -0.05 : 0.05;
            nudgeChunk(activeChunk, e.shiftKey ? 'end' : 'start', delta);
        }
    });

    // ── Boot ───────────────────────────────────────────────────────
    renderCards();
    initWaveform();

}());
</script>

<script>
// ── Live preview module ───────────────────────────────────────────
(function () {
    'use strict';

    // Build background id→{url, photo} map from server data — photos and videos both
    // preview, in an <img> or a <video> respectively.
    var bgMap = ");
            Write(Html.Raw(Json.Serialize(Model.BackgroundChoices.ToDictionary(b => b.Id.ToString(), b => new { url = b.VideoUrl, photo = !b.IsVideo }))));
            WriteLiteral(@";

    var rpSurahNumber = ");
            Write(Model.SurahNumber);
            WriteLiteral(@";

    var lpPhone     = document.getElementById('lpPhone');
    var lpBgVideo   = document.getElementById('lpBgVideo');
    var lpBgImg     = document.getElementById('lpBgImg');
    var lpTextLayer = document.getElementById('lpTextLayer');
    var lpArabic    = document.getElementById('lpArabic');
    var lpAlbanian  = document.getElementById('lpAlbanian');
    var lpSep       = document.getElementById('lpSep');
    var lpRef       = document.getElementById('lpRef');
    var lpSocial    = document.getElementById('lpSocial');
    var lpTitleEl   = document.getElementById('lpTitle');

    if (!lpPhone) return;

    // Albanian surah names (1-indexed, matches SkiaTextRenderer)
    var SURAH_NAMES = [
        '',
        'El-Fatiha',    'El-Bekare',    'Ali Imran',    'En-Nisa',
        'El-Maide',     'El-En\'am',     'El-A\'raf',     'El-Enfal',
        'Et-Teube',     'Junus',        'Hud',          'Jusuf',
        'Er-Ra\'d',      'Ibrahim',      'El-Hixhr',     'En-Nahl',
        'El-Isra',      'El-Kehf',      'Merjem',       'Ta-Ha',
        'El-Enbija',    'El-Haxhxh',    'El-Mu\'minun',  'En-Nur',
        'El-Furkan',    'Esh-Shu\'ara',  'En-Neml',      'El-Kasas',
        'El-Ankebut',   'Er-Rum',       'Lukman',       'Es-Sexhde',
        'El-Ahzab',     'Sebe',         'Fatir',        'Ja-Sin',
        'Es-Saffat',    'Sad',          'Ez-Zumer',     'Gafir',
        'Fussilet',     'Esh-Shura',    'Ez-Zuhruf',    'Ed-Duhan',
        'El-Xhathije',  'El-Ahkaf',     'Muhammed',     'El-Feth',
        'El-Huxhurat',  'Kaf',          'Ez-Zarijat',   'Et-Tur',
        'En-Nexhm',     'El-Kamer',     'Er-Rahman',    'El-Vakia',
        'El-Hadid',     'El-Muxhadile', 'El-Hashr',     'El-Mumtehine',
        'Es-Saff',      'El-Xhumu\'a',   'El-Munafikun', 'Et-Tegabun',
        'Et-Talak',     'Et-Tahrim',    'El-Mulk',      'El-Kalem',
        'El-Hakka',     'El-Mearixh',   'Nuh',          'El-Xhinn',
        'El-Muzzemmil', 'El-Muddethir', 'El-Kijame',    'El-Insan',
        'El-Murselat',  'En-Nebe',      'En-Nazi\'at',   'Abese',
        'Et-Tekvir',    'El-Infitar',   'El-Mutaffifin','El-Inshikak',
        'El-Buruxh',    'Et-Tarik',     'El-A\'la',      'El-Gashije',
        'El-Fexhxhr',   'El-Beled',     'Esh-Shems',    'El-Lejl',
        'Ed-Duha',      'Esh-Sherh',    'Et-Tin',       'El-Alek',
        'El-Kadr',      'El-Bejjine',   'Ez-Zelzele',   'El-Adijat',
        'El-Kari\'a',    'Et-Tekathur',  'El-Asr',       'El-Humeze',
        'El-Fil',       'Kurejsh',      'El-Ma\'un',     'El-Keuther',
        'El-Kafirun',   'En-Nasr',      'El-Mesed',     'El-Ihlas',
        'El-Felek',     'En-Nas'
    ];
    // Shared with the result modal's YouTube title builder
    window._rpSurahNames = SURAH_NAMES;

    // Font sizes at preview scale (270/1080 = 0.25)
    var AR_SIZES = { Smaller: 17, Small: 20, Medium: 23, Large: 26 };
    var AL_SIZES = { Smaller:  7, Small:  8, Medium: 10, Large: 11 };
    var TITLE_SIZES = { Smaller: 9, Small: 11, Medium: 13, Large: 16 };
    var FONT_MAP = {
        'Poppins':         ""'Poppins', sans-serif"",
        'Montserrat':      ""'Montserrat', sans-serif"",
        'BebasNeue':       ""'Bebas Neue', cursive"",
        'Anton':           ""'Anton', cursive"",
        'Oswald':          ""'Oswald', sans-serif"",
        'Lora':            ""'Lora', serif"",
        'Manrope':         ""'Manrope', sans-serif"",
        'PlusJakartaSans': ""'Plus Jakarta Sans', sans-serif"",
        'Oriental':        ""'Yuji Syuku', serif""
    };
    var ARABIC_FONT_MAP = {
        'UthmanicHafs':    ""'UthmanicHafs', 'Amiri', serif"",
        'UthmanTN':        ""'UthmanTN', 'Amiri', serif"",
        'Amiri':           ""'Amiri', 'UthmanicHafs', serif"",
        'Scheherazade':    ""'Scheherazade', 'Amiri', serif"",
        'ArefRuqaa':       ""'Aref Ruqaa', 'Amiri', serif"",
        'Rakkas':          ""'Rakkas', 'Amiri', serif"",
        'Akatab':          ""'Akatab', 'Amiri', serif"",
        'NotoKufiArabic':  ""'Noto Kufi Arabic', 'Amiri', serif"",
        'NotoNaskhArabic': ""'Noto Naskh Arabic', 'Amiri', serif"",
        'ReemKufi':        ""'Reem Kufi', 'Amiri', serif"",
        'Lateef':          ""'Lateef', 'Amiri', serif"",
        'Vibes':           ""'Vibes', 'Amiri', serif""
    };

    var currentChunk = null;

    var WORD_SPACING_PX = { Normal: 0, Tight: -2, Tighter: -4 };

    function getStyles() {
        var font     = (document.querySelector('[name=""FontFamily""]')       || {}).value || 'Poppins';
        var arFont   = (document.querySelector('[name=""ArabicFontFamily""]') || {}).value || 'UthmanicHafs';
        var arSpacing = (document.querySelector('[name=""ArabicWordSpacing""]') || {}).value || 'Normal';
        var arSizeEl = document.querySelector('[name=""ArabicTextSizePreset""]:checked');
        var alSizeEl = document.querySelector('[name=""AlbanianTextSizePreset""]:checked');
        var arSizeKey = arSizeEl ? arSizeEl.value : 'Medium';
        var alSizeKey = alSizeEl ? alSizeEl.value : 'Medium';
        var arColor  = (document.getElementById('rpArabicColor')            || {}).value || '#FFFFFF';
        var alColor  = (document.getElementById('rpFontColor')              || {}).value || '#FFFFFF';
        var backdrop = (document.querySelector('[name=""TextBackdrop""]')     || {}).value || 'None';
        var posY     = parseFloat((document.getElementById('rpTextPositionY') || {}).value || '0.5');
        var titleFont = (document.getElementById('titleFontFamilySelect') || {}).value || 'Montserrat';
        var titleColor = (document.getElementById('titleColorInput')       || {}).value || '#FFFFFF';
        var titleSizeEl = document.querySelector('.title-size-input:checked');
        var titleSizeKey = titleSizeEl ? titleSizeEl.value : 'Medium';
        return { font: font, arFont: arFont, arSpacing: arSpacing, arSizeKey: arSizeKey, alSizeKey: alSizeKey, arColor: arColor, alColor: alColor, backdrop: backdrop, posY: posY, titleFont: titleFont, titleColor: titleColor, titleSizeKey: titleSizeKey };
    }

    function applyStyles() {
        var s      = getStyles();
        var arSize = AR_SIZES[s.arSizeKey] || 23;
        var alSize = AL_SIZES[s.alSizeKey] || 10;

        lpArabic.style.fontSize   = arSize + 'px';
        lpArabic.style.color      = s.arColor;
        lpArabic.style.fontFamily = ARABIC_FONT_MAP[s.arFont] || ""'UthmanicHafs', 'Amiri', serif"";
        // Approximation only — the live preview is plain HTML/CSS, not the real Skia
        // shaper; the actual video always renders the exact per-word gap server-side.
        lpArabic.style.wordSpacing = (WORD_SPACING_PX[s.arSpacing] || 0) + 'px';

        lpAlbanian.style.fontSize      = alSize + 'px';
        lpAlbanian.style.color         = s.alColor;
        lpAlbanian.style.fontFamily    = ""'FrymHonorific', "" + (FONT_MAP[s.font] || ""'Poppins', sans-serif"");
        lpAlbanian.style.letterSpacing = '0.8px';

        lpTextLayer.style.top = (s.posY * 100) + '%';

        if (lpTitleEl) {
            lpTitleEl.style.fontFamily = FONT_MAP[s.titleFont] || ""'Montserrat', sans-serif"";
            lpTitleEl.style.color      = s.titleColor;
            lpTitleEl.style.fontSize   = (TITLE_SIZES[s.titleSizeKey] || 13) + 'px';
        }

        // Backdrop band
        var band = lpPhone.querySelector('.rp-lp-band');
        if (!band) {
            band = document.createElement('div');
            band.className = 'rp-lp-band';
            lpPhone.insertBefore(band, lpTextLayer);
        }
        var phoneH  = lpPhone.offsetHeight || 480;
        var bandH   = Math.round(arSize * 3.5 + alSize * 3 + 28);
        var bandTop = Math.round(s.posY * phoneH - bandH * 0.5);
        if (s.backdrop === 'Black') {
            band.style.cssText = 'position:absolute;left:0;right:0;z-index:1;pointer-events:none;' +
                'background:rgba(0,0,0,0.68);height:' + bandH + 'px;top:' + bandTop + 'px;display:block';
        } else if (s.backdrop === 'DimBlack') {
            band.style.cssText = 'position:absolute;left:0;right:0;z-index:1;pointer-events:none;' +
                'background:rgba(0,0,0,0.35);height:' + bandH + 'px;top:' + bandTop + 'px;display:block';
        } else if (s.backdrop === 'White') {
            band.style.cssText = 'position:absolute;left:0;right:0;z-index:1;pointer-events:none;' +
                'background:rgba(255,255,255,0.38);height:' + bandH + 'px;top:' + bandTop + 'px;display:block';
        } else if (s.backdrop === 'DimWhite') {
            band.style.cssText = 'position:absolute;left:0;right:0;z-index:1;pointer-events:none;' +
                'background:rgba(255,255,255,0.20);height:' + bandH + 'px;top:' + bandTop + 'px;display:block';
        } else if (s.backdrop === 'DimGreen') {
            band.style.cssText = 'position:absolute;left:0;right:0;z-index:1;pointer-events:none;' +
                'background:rgba(9,44,33,0.46);height:' + bandH + 'px;top:' + bandTop + 'px;display:block';
        } else if (s.backdrop === 'Glass') {
            var padH = Math.round(lpPhone.offsetWidth * 0.055);
            band.style.cssText = 'position:absolute;z-index:1;pointer-events:none;display:block;' +
                'left:' + padH + 'px;right:' + padH + 'px;' +
                'height:' + bandH + 'px;top:' + bandTop + 'px;' +
                'background:rgba(6,4,2,0.76);' +
                'border-radius:12px;' +
                'border:1px solid rgba(201,169,97,0.55)';
        } else if (s.backdrop === 'Vignette') {
            band.style.cssText = 'position:absolute;inset:0;z-index:1;pointer-events:none;display:block;' +
                'background:radial-gradient(ellipse at center,transparent 30%,rgba(0,0,0,0.75) 100%);' +
                'border-radius:inherit';
        } else if (s.backdrop === 'BottomWhite') {
            band.style.cssText = 'position:absolute;left:0;right:0;bottom:0;top:50%;z-index:1;pointer-events:none;display:block;' +
                'background:linear-gradient(to bottom,rgba(255,255,255,0) 0%,rgba(255,255,255,0.16) 30%,rgba(255,255,255,0.55) 58%,rgba(255,255,255,0.86) 82%,rgba(255,255,255,0.99) 100%)';
        } else if (s.backdrop === 'BottomBlack') {
            band.style.cssText = 'position:absolute;left:0;right:0;bottom:0;top:50%;z-index:1;pointer-events:none;display:block;' +
                'background:linear-gradient(to bottom,rgba(8,8,8,0) 0%,rgba(8,8,8,0.13) 30%,rgba(8,8,8,0.46) 58%,rgba(8,8,8,0.77) 82%,rgba(8,8,8,0.93) 100%)';
        } else {
            band.style.cssText = 'position:absolute;left:0;right:0;z-index:1;pointer-events:none;display:none';
        }

        // Exact mode: the server PNG carries text + backdrop, hide the CSS replica
        if (exactMode) {
            lpTextLayer.style.display = 'none';
            band.style.display = 'none';
            scheduleExact();
        }

        syncTitleVisibility();
    }

    function showChunk(chunk) {
        currentChunk = chunk || null;
        var display = chunk || (window._rpChunks && window._rpChunks[0]) || null;
        if (display) {
            lpArabic.textContent   = display.arabic   || '';
            lpAlbanian.textContent = display.albanian ? '“' + display.albanian + '”' : '';
            lpSep.style.display    = (display.arabic || display.albanian) ? '' : 'none';
            if (lpRef) {
                var refSurah = parseInt((document.getElementById('ReviewSurahNumber') || {}).value, 10) || rpSurahNumber;
                var surahName = SURAH_NAMES[refSurah] || ('Sure ' + refSurah);
                lpRef.textContent = surahName.toUpperCase() + '  ·  ' + (display.ayah || '');
                lpRef.style.display = '';
            }
        } else {
            lpArabic.textContent   = '';
            lpAlbanian.textContent = '';
            lpSep.style.display    = 'none';
            if (lpRef) { lpRef.textContent = ''; lpRef.style.display = 'none'; }
        }
        applyStyles();
    }

    function chunkAtTime(t) {
        var arr = window._rpChunks;
        if (!arr || !arr.length) return null;
        for (var i = 0; i < arr.length; i++) {
            var c = arr[i];
            if (t >= c.start && t < c.start + c.duration) return c;
        }
        return null;
    }

    // ── Title follows the playhead, like every other chunk ────────────
    // The title is not a permanent layer: in the final video it only occupies its own
    // slot (see _rpTitleWindow). Leaving it up for the whole preview parked it right on
    // top of the Arabic text, since both sit at the vertical centre of the frame.
    // While a title control is being used it is pinned on screen for a few seconds so
    // styling stays visible even when the playhead is parked somewhere else.
    // Starts before the timeline: on load the preview is parked on the recitation, not
    // on the intro, so styling the Arabic is what the page opens on. The first real
    // playhead update replaces this.
    var lpTime = -1;
    var titlePinnedUntil = 0;
    var titlePinTimer = null;

    function syncTitleVisibility() {
        if (!lpTitleEl) return;
        if (!(lpTitleEl.textContent || '').trim()) { lpTitleEl.style.display = 'none'; return; }
        if (Date.now() < titlePinnedUntil) { lpTitleEl.style.display = ''; return; }
        var w = window._rpTitleWindow && window._rpTitleWindow();
        var on = !!w && lpTime >= w.start && lpTime < w.end;
        lpTitleEl.style.display = on ? '' : 'none';
        // An auto intro plays before the recitation, so the ayah text is not on screen
        // with it. A title chunk or a linked window shares the frame, as it does in the
        // render. Exact mode owns the text layer itself — leave it alone there.
        if (lpTextLayer && !exactMode) lpTextLayer.style.display = (on && w.intro) ? 'none' : '';
    }

    window._rpPinTitlePreview = function() {
        titlePinnedUntil = Date.now() + 4000;
        clearTimeout(titlePinTimer);
        titlePinTimer = setTimeout(syncTitleVisibility, 4100);
        syncTitleVisibility();
    };

    // Shows `url` in the preview, in the <img> when it is a photo and the <video>
    // otherwise, hiding whichever element is not in use.
    function showBg(entry) {
        if (!entry || !entry.url) {
            lpBgVideo.removeAttribute('src');
            lpBgVideo.style.display = '';
            if (lpBgImg) { lpBgImg.removeAttribute('src'); lpBgImg.style.display = 'none'; }
            return;
        }
        if (entry.photo && lpBgImg) {
            lpBgVideo.pause();
            lpBgVideo.removeAttribute('src');
            lpBgVideo.style.display = 'none';
            if (lpBgImg.getAttribute('src') !== entry.url) lpBgImg.src = entry.url;
            lpBgImg.style.display = '';
            return;
        }
        if (lpBgImg) lpBgImg.style.display = 'none';
        lpBgVideo.style.display = '';
        if (lpBgVideo.getAttribute('src') !== entry.url) {
            lpBgVideo.src = entry.url;
            lpBgVideo.play().catch(function(){});
        }
    }

    function updateBg() {
        var sel = document.querySelector('[data-rp=""bg""].is-selected');
        var id  = sel ? sel.dataset.id : null;
        showBg(id ? bgMap[id] : null);
    }

    // ── Events from IIFE ──────────────────────────────────────────
    window.addEventListener('rpTimeUpdate', function(e) {
        lpTime = e.detail || 0;
        titlePinnedUntil = 0;   // playing or scrubbing outranks the editing pin
        var c = chunkAtTime(lpTime);
        if (c && c !== currentChunk) showChunk(c);
        syncTitleVisibility();
    });

    window.addEventListener('rpChunkActive', function(e) {
        // Selecting a chunk is the user saying ""show me here"", so the title follows.
        if (e.detail && typeof e.detail.start === 'number') lpTime = e.detail.start;
        titlePinnedUntil = 0;
        showChunk(e.detail);
        syncTitleVisibility();
    });

    window.addEventListener('rpChunkTextEdit', function(e) {
        // Refresh if editing the currently displayed chunk
        if (!currentChunk || e.detail.id === currentChunk.id) showChunk(e.detail);
    });

    // Background change
    document.querySelectorAll('[data-rp=""bg""]').forEach(function(btn) {
        btn.addEventListener('click', function() { setTimeout(updateBg, 0); });
    });

    // Hooks for dynamically-downloaded backgrounds (Pexels in offcanvas)
    window._rpRegisterBg = function(id, url, isPhoto) {
        if (id && url) bgMap[String(id)] = { url: url, photo: !!isPhoto };
    };
    window._rpUpdateBgPreview = updateBg;

    // Hover try-on: show a candidate background in the preview without selecting it
    window._rpTryBg = function(url, isPhoto) {
        if (!url) return;
        showBg({ url: url, photo: !!isPhoto });
    };
    window._rpEndTryBg = updateBg; // updateBg restores the selected background's src

    // Social bar style change — sync to preview
    window.addEventListener('rpSocialBarChange', function(e) {
        if (lpSocial) {
            var val = (e.detail || 'Solid').toLowerCase();
            lpSocial.className = 'rp-lp-social rp-lp-social--' + val;
        }
    });

    // Style inputs — watch all controls that affect appearance
    [
        document.querySelector('[name=""FontFamily""]'),
        document.querySelector('[name=""ArabicFontFamily""]'),
        document.querySelector('[name=""ArabicWordSpacing""]'),
        document.querySelector('[name=""TextBackdrop""]'),
        document.getElementById('rpArabicColor'),
        document.getElementById('rpArabicColorHex'),
        document.getElementById('rpFontColor'),
        document.getElementById('rpFontColorHex'),
        document.getElementById('rpTextPositionY')
    ].forEach(function(el) {
        if (!el) return;
        el.addEventListener('change', applyStyles);
        el.addEventListener('input',  applyStyles);
    });
    document.querySelectorAll('[name=""ArabicTextSizePreset""], [name=""AlbanianTextSizePreset""]').forEach(function(el) {
        el.addEventListener('change', applyStyles);
    });

    // Hook called by applyPresetData (no DOM events fire on programmatic value changes)
    window._rpUpdateLivePreview = applyStyles;

    // ── Exact preview — the real SkiaTextRenderer PNG over the background ──
    var exactMode   = false;
    var exactImg    = document.getElementById('lpExactImg');
    var exactToggle = document.getElementById('lpExactToggle');
    var exactLabel  = document.getElementById('lpExactLabel');
    var exactTimer  = null;
    var exactAbort  = null;
    var exactBlobUrl = null;

    function exactPayload() {
        var s = getStyles();
        var display = currentChunk || (window._rpChunks && window._rpChunks[0]) || null;
        if (!display || !(display.arabic || '').trim()) return null;
        return {
            arabicText: display.arabic,
            albanianText: display.albanian || '',
            ayahNumber: display.ayah || 1,
            surahNumber: parseInt((document.getElementById('ReviewSurahNumber') || {}).value, 10) || rpSurahNumber,
            fontFamily: s.font,
            arabicFontFamily: s.arFont,
            arabicWordSpacing: s.arSpacing,
            arabicTextSizePreset: s.arSizeKey,
            albanianTextSizePreset: s.alSizeKey,
            videoStylePreset: (document.getElementById('ReviewVideoStylePreset') || {}).value || 'EmeraldGold',
            arabicFontColor: s.arColor,
            fontColor: s.alColor,
            textBackdrop: s.backdrop,
            referenceStyle: (document.querySelector('[name=""ReferenceStyle""]') || {}).value || 'Gold',
            textPositionY: s.posY
        };
    }

    function refreshExact() {
        if (!exactMode || !exactImg) return;
        var payload = exactPayload();
        if (!payload) { exactImg.style.display = 'none'; return; }
        if (exactAbort) exactAbort.abort();
        exactAbort = new AbortController();
        exactImg.style.opacity = '0.55';
        fetch('/api/preview/overlay', {
            method: 'POST',
            headers: { 'Content-Type': 'application/json' },
            body: JSON.stringify(payload),
            signal: exactAbort.signal
        })
        .then(function(r) { if (!r.ok) throw new Error('http'); return r.blob(); })
        .then(function(blob) {
            if (exactBlobUrl) URL.revokeObjectURL(exactBlobUrl);
            exactBlobUrl = URL.createObjectURL(blob);
            exactImg.src = exactBlobUrl;
            exactImg.style.display = '';
            exactImg.style.opacity = '1';
        })
        .catch(function(err) {
            if (err && err.name === 'AbortError') return;
            exactImg.style.opacity = '1';
        });
    }

    function scheduleExact() {
        if (!exactMode) return;
        clearTimeout(exactTimer);
        exactTimer = setTimeout(refreshExact, 450);
    }

    function setExactMode(on) {
        exactMode = on;
        if (exactLabel) exactLabel.textContent = on ? 'Ekzakt: ON' : 'Ekzakt: OFF';
        if (exactToggle) exactToggle.classList.toggle('is-on', on);
        if (on) {
            lpTextLayer.style.display = 'none';
            var band = lpPhone.querySelector('.rp-lp-band');
            if (band) band.style.display = 'none';
            refreshExact();
        } else {
            if (exactImg) exactImg.style.display = 'none';
            lpTextLayer.style.display = '';
            applyStyles();
        }
    }

    if (exactToggle) exactToggle.addEventListener('click', function() { setExactMode(!exactMode); });

    // ── Init ─────────────────────────────────────────────────────
    updateBg();
    showChunk(null);
}());
</script>

<script>
// ── Mobile layout: preview pinned to the top (video 9:16, no phone frame) ──
// Desktop is untouched; this only runs at ≤991px and reverses above it.
(function () {
    var mq = window.matchMedia('(max-width: 991.98px)');
    var lpCard = document.getElementById('lpCard');
    var grid   = document.querySelector('.rp-studio-grid');
    if (!lpCard || !grid) return;

    // Remember the original spot so we can restore it on desktop.
    var home = document.createComment('lpCard-home');
    lpCard.parentNode.insertBefore(home, lpCard);

    function apply() {
        if (mq.matches) {
            if (grid.firstElementChild !== lpCard) grid.insertBefore(lpCard, grid.firstElementChild);
            lpCard.classList.add('rp-m-preview');
        } else if (home.parentNode) {
            home.parentNode.insertBefore(lpCard, home.nextSibling);
            lpCard.classList.remove('rp-m-preview');
        }
    }
    apply();
    if (mq.addEventListener) mq.addEventListener('change', apply);
    else if (mq.addListener) mq.addListener(apply);
}());
</script>

<script>
// ── Mobile tab bar: quick navigation to each editing area ──
(function () {
    var bar = document.querySelector('.rp-tabbar');
    if (!bar) return;

    function openOffcanvas(id) {
        var el = document.getElementById(id);
        if (el && window.bootstrap) bootstrap.Offcanvas.getOrCreateInstance(el).show();
    }
    function scrollToEl(el) {
        if (!el) return;
        // Account for the sticky preview at the top
        var preview = document.getElementById('lpCard');
        var offset = (preview && preview.classList.contains('rp-m-preview')) ? preview.offsetHeight + 8 : 8;
        var y = el.getBoundingClientRect().top + window.pageYOffset - offset;
        window.scrollTo({ top: Math.max(0, y), behavior: 'smooth' });
    }
    function openAccordion(id) {
        var item = document.getElementById(id);
        if (item && !item.classList.contains('is-open')) {
            var hdr = item.querySelector('.rp-acc-hdr, .rp-acc-card-hdr');
            if (hdr) hdr.click();
        }
        return item;
    }

    bar.addEventListener('click', function (e) {
        var btn = e.target.closest('.rp-tab');
        if (!btn) return;
        var tab = btn.dataset.mtab;

        bar.querySelectorAll('.rp-tab').forEach(function (t) { t.classList.remove('is-active'); });
        btn.classList.add('is-active');

        if (tab === 'sfond') {
            openOffcanvas('bgOffcanvas');
        } else if (tab === 'stil') {
            openOffcanvas('styleOffcanvas');
        } else if (tab === 'pjeset') {
            scrollToEl(document.querySelector('.rp-script-panel'));
        } else if (tab === 'prit') {
            var tb = document.getElementById('trimToggleBtn');
            if (tb && document.getElementById('trimBar') &&
                document.getElementById('trimBar').classList.contains('d-none')) tb.click();
            scrollToEl(document.getElementById('waveformCard'));
        } else if (tab === 'gjenero') {
            var gen = document.getElementById('confirmGenerateBtn');
            if (gen) gen.click();
        }
    });

    // Swipe down on a sheet's header to close it (native bottom-sheet gesture)
    document.querySelectorAll('.rp-bg-offcanvas').forEach(function (sheet) {
        var startY = null;
        sheet.addEventListener('touchstart', function (e) {
            startY = e.target.closest('.rp-bg-offcanvas-hdr') ? e.touches[0].clientY : null;
        }, { passive: true });
        sheet.addEventListener('touchmove', function (e) {
            if (startY === null) return;
            if (e.touches[0].clientY - startY > 70) {
                startY = null;
                if (window.bootstrap) {
                    var inst = bootstrap.Offcanvas.getInstance(sheet);
                    if (inst) inst.hide();
                }
            }
        }, { passive: true });
        sheet.addEventListener('touchend', function () { startY = null; }, { passive: true });
    });
}());
</script>

<script>
// ── Pamja ""E thjeshtë"" (parazgjedhje) / ""E plotë"" — vetëm fsheh/shfaq me CSS; asnjë vlerë nuk ndryshon ──
(function () {
    var page = document.getElementById('reviewPage');
    if (!page) return;
    var KEY = 'cyredex.reviewMode';
    function apply(mode, remember) {
        var simple = mode !== 'full';
        page.classList.toggle('rp-simple', simple);
        document.querySelectorAll('.rp-mode-btn').forEach(function (b) {
            var on = b.dataset.mode === (simple ? 'simple' : 'full');
            b.classList.toggle('is-on', on);
            b.setAttribute('aria-pressed', on ? 'true' : 'false');
        });
        if (remember) { try { localStorage.setItem(KEY, simple ? 'simple' : 'full'); } catch (e) { } }
    }
    var saved = null;
    try { saved = localStorage.getItem(KEY); } catch (e) { }
    apply(saved === 'full' ? 'full' : 'simple', false);
    document.querySelectorAll('.rp-mode-btn').forEach(function (b) {
        b.addEventListener('click', function () { apply(b.dataset.mode, true); });
    });
    var more = document.getElementById('rpMoreBtn');
    if (more) more.addEventListener('click', function () {
        apply('full', true);
        var wm = document.getElementById('acc-social') || document.getElementById('acc-effects');
        if (wm) wm.scrollIntoView({ behavior: 'smooth', block: 'center' });
    });
}());
</script>
");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
