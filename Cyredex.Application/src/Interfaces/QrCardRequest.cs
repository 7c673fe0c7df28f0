/*
 * Carries a QR card's URL and its optional label texts.
 */
namespace Cyredex.Application.Interfaces;

public sealed record QrCardRequest(
    string Url,
    string? Title,
    string? KindLabel,
    string? CallToAction = null,
    string? FooterText = null);
