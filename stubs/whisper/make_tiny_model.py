#!/usr/bin/env python3
"""Stand-in Whisper model: writes a tiny, UNTRAINED ggml Whisper model (about 8 MB).

No registry here serves a Whisper model and nothing can be downloaded at run time, so this
script makes one that whisper.cpp (the native library in Whisper.net.Runtime 1.9.1) loads and
runs: the real ggml layout (magic, hyperparameters, mel filters, vocabulary, named tensors) with
the smallest dimensions the loader takes. Its weights are random, so what it "hears" is noise:
transcripts are random tokens with timestamps, and the jobs' own alignment and fallbacks decide
what becomes of them.

- hyperparameters: n_vocab 51865 (the multilingual size, so the loader places the special,
  language and timestamp tokens where whisper.cpp expects them), n_audio_ctx 1500, n_text_ctx
  448, n_mels 80, n_audio_state = n_text_state = 64, one head and one layer each, ftype 1 (f16).
- mel filters: the real 80 x 201 Slaney mel filter bank for 16 kHz, n_fft 400.
- vocabulary: ids 0-50256 only (the loader adds the rest). These are byte-level PLACEHOLDERS, not
  the GPT-2 byte tokens: ids 0-255 are the single bytes, the others short strings of Arabic
  letters made from the id, every second one with a leading space (a word start). So the noise
  reads as Arabic-looking words.
- tensors: the names and shapes whisper.cpp's whisper_model_load expects; 2-D weights, conv
  kernels and the token embedding f16, the rest f32. Layer norms are 1/0, biases 0, everything
  else small random values from a fixed seed (the file is the same on every run).

Usage: python3 stubs/whisper/make_tiny_model.py <model directory> [--type base]
writes <model directory>/ggml-<type>.bin, the file the app loads for Whisper:ModelType <Type>
from Whisper:ModelDirectory.
"""
import argparse
import math
import os
import random
import struct

N_VOCAB = 51865
N_AUDIO_CTX = 1500
N_TEXT_CTX = 448
N_MELS = 80
N_STATE = 64
N_HEAD = 1
N_LAYER = 1
FTYPE_F16 = 1
N_FFT = 400
SAMPLE_RATE = 16000
N_WRITTEN_TOKENS = 50257  # ids 0..50256; eot (50257) and everything after it the loader names

F32, F16 = 0, 1
ARABIC_LETTERS = "ابتثجحخدذرزسشصضطظعغفقكلمنهوي"


def slaney_mel_filters():
    """librosa.filters.mel(sr=16000, n_fft=400, n_mels=80), as Whisper's mel_filters.npz."""
    f_sp, min_log_hz, min_log_mel, logstep = 200.0 / 3, 1000.0, 15.0, math.log(6.4) / 27.0

    def hz_to_mel(f):
        return min_log_mel + math.log(f / min_log_hz) / logstep if f >= min_log_hz else f / f_sp

    def mel_to_hz(m):
        return min_log_hz * math.exp(logstep * (m - min_log_mel)) if m >= min_log_mel else f_sp * m

    n_bins = N_FFT // 2 + 1
    fft_freqs = [i * SAMPLE_RATE / N_FFT for i in range(n_bins)]
    top = hz_to_mel(SAMPLE_RATE / 2)
    hz = [mel_to_hz(top * i / (N_MELS + 1)) for i in range(N_MELS + 2)]
    data = []
    for m in range(N_MELS):
        lo, mid, hi = hz[m], hz[m + 1], hz[m + 2]
        norm = 2.0 / (hi - lo)
        for f in fft_freqs:
            data.append(max(0.0, min((f - lo) / (mid - lo), (hi - f) / (hi - mid))) * norm)
    return n_bins, data


def placeholder_token(i):
    if i < 256:
        return bytes([i])
    k, letters = i - 256, ""
    for _ in range(1 + k % 3):
        letters += ARABIC_LETTERS[k % len(ARABIC_LETTERS)]
        k //= len(ARABIC_LETTERS)
    return ((" " if i % 2 else "") + letters).encode("utf-8")


def random_f16(rng, n):
    """n f16 values of magnitude 1/64..1/32 with random sign and mantissa, as raw bytes."""
    high = bytes((b & 0x83) | (9 << 2) for b in range(256))
    buf = bytearray(2 * n)
    buf[0::2] = rng.randbytes(n)
    buf[1::2] = rng.randbytes(n).translate(high)
    return bytes(buf)


def write_tensor(out, name, ne, ttype, data):
    encoded = name.encode()
    out.write(struct.pack("<iii", len(ne), len(encoded), ttype))
    out.write(struct.pack("<%di" % len(ne), *ne))
    out.write(encoded)
    out.write(data)


def main():
    parser = argparse.ArgumentParser(description="Write the stand-in Whisper model.")
    parser.add_argument("directory")
    parser.add_argument("--type", default="base", help="model type in the file name (ggml-<type>.bin)")
    parser.add_argument("--seed", type=int, default=1)
    args = parser.parse_args()

    rng = random.Random(args.seed)
    os.makedirs(args.directory, exist_ok=True)
    path = os.path.join(args.directory, "ggml-%s.bin" % args.type.lower())

    def count(ne):
        return math.prod(ne)

    def f32(values):
        return struct.pack("<%df" % len(values), *values)

    def const(ne, value):
        return f32([value] * count(ne))

    def small(ne):
        return f32([rng.uniform(-0.05, 0.05) for _ in range(count(ne))])

    s = N_STATE
    tensors = [
        ("encoder.positional_embedding", [s, N_AUDIO_CTX], F32, small),
        ("encoder.conv1.weight", [3, N_MELS, s], F16, None),
        ("encoder.conv1.bias", [1, s], F32, lambda ne: const(ne, 0.0)),
        ("encoder.conv2.weight", [3, s, s], F16, None),
        ("encoder.conv2.bias", [1, s], F32, lambda ne: const(ne, 0.0)),
        ("encoder.ln_post.weight", [s], F32, lambda ne: const(ne, 1.0)),
        ("encoder.ln_post.bias", [s], F32, lambda ne: const(ne, 0.0)),
        ("decoder.positional_embedding", [s, N_TEXT_CTX], F32, small),
        ("decoder.token_embedding.weight", [s, N_VOCAB], F16, None),
        ("decoder.ln.weight", [s], F32, lambda ne: const(ne, 1.0)),
        ("decoder.ln.bias", [s], F32, lambda ne: const(ne, 0.0)),
    ]
    attention = ["attn"]
    for part, blocks in (("encoder", attention), ("decoder", attention + ["cross_attn"])):
        for layer in range(N_LAYER):
            p = "%s.blocks.%d." % (part, layer)
            tensors += [
                (p + "mlp_ln.weight", [s], F32, lambda ne: const(ne, 1.0)),
                (p + "mlp_ln.bias", [s], F32, lambda ne: const(ne, 0.0)),
                (p + "mlp.0.weight", [s, 4 * s], F16, None),
                (p + "mlp.0.bias", [4 * s], F32, lambda ne: const(ne, 0.0)),
                (p + "mlp.2.weight", [4 * s, s], F16, None),
                (p + "mlp.2.bias", [s], F32, lambda ne: const(ne, 0.0)),
            ]
            for a in blocks:
                tensors += [
                    (p + a + "_ln.weight", [s], F32, lambda ne: const(ne, 1.0)),
                    (p + a + "_ln.bias", [s], F32, lambda ne: const(ne, 0.0)),
                    (p + a + ".query.weight", [s, s], F16, None),
                    (p + a + ".query.bias", [s], F32, lambda ne: const(ne, 0.0)),
                    (p + a + ".key.weight", [s, s], F16, None),
                    (p + a + ".value.weight", [s, s], F16, None),
                    (p + a + ".value.bias", [s], F32, lambda ne: const(ne, 0.0)),
                    (p + a + ".out.weight", [s, s], F16, None),
                    (p + a + ".out.bias", [s], F32, lambda ne: const(ne, 0.0)),
                ]

    with open(path, "wb") as out:
        out.write(struct.pack("<I", 0x67676D6C))  # "ggml"
        out.write(struct.pack("<11i", N_VOCAB, N_AUDIO_CTX, s, N_HEAD, N_LAYER,
                              N_TEXT_CTX, s, N_HEAD, N_LAYER, N_MELS, FTYPE_F16))
        n_bins, filters = slaney_mel_filters()
        out.write(struct.pack("<ii", N_MELS, n_bins))
        out.write(f32(filters))
        out.write(struct.pack("<i", N_WRITTEN_TOKENS))
        for i in range(N_WRITTEN_TOKENS):
            token = placeholder_token(i)
            out.write(struct.pack("<I", len(token)))
            out.write(token)
        for name, ne, ttype, fill in tensors:
            write_tensor(out, name, ne, ttype, random_f16(rng, count(ne)) if ttype == F16 else fill(ne))
    print(path)


if __name__ == "__main__":
    main()
