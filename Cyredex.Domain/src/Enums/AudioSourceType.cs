/*
 * Where recitation audio comes from; EveryAyah is 0, the default value.
 */
namespace Cyredex.Domain.Enums;

public enum AudioSourceType
{
    EveryAyah,
    UserUpload,
    YouTube
}
