/*
 * Immutable record pairing a user's 64-bit id with a name string.
 */
namespace Cyredex.Application.DTOs;
public record PexelsUser(long Id, string Name);
