/*
 * Contract for rendering overlay bytes from ayah pairs and render options, asynchronously.
 */
using Cyredex.Application.DTOs;

namespace Cyredex.Application.Interfaces;

public interface ITextRenderService
{
    Task<byte[]> RenderOverlayAsync(
        IReadOnlyList<AyahPair> pairs,
        RenderOptions opts,
        CancellationToken ct = default);
}
