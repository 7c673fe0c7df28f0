/*
 * Contract for rendering a post card from options into bytes, asynchronously.
 */
using Cyredex.Application.DTOs;

namespace Cyredex.Application.Interfaces;

public interface IPostCardRenderer
{
    Task<byte[]> RenderAsync(PostCardOptions opts, CancellationToken ct = default);
}
