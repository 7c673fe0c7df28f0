/*
 * Contract for rendering a QR card request, or a code for a URL at a size, into bytes.
 */
namespace Cyredex.Application.Interfaces;

public interface IQrCardRenderer
{
    byte[] RenderCard(QrCardRequest request);
    byte[] RenderCode(string url, int size);
}
