using System.IO;

namespace Cyredex.Desktop;

/// <summary>
/// Aplikacioni nuk duhet hapur dy herë njëkohësisht. Skedari <c>.lock</c> hapet me
/// <see cref="FileShare.None"/> dhe mbahet i hapur deri në mbyllje, kështu që
/// instanca e dytë nuk e merr dot.
/// </summary>
public sealed class SingleInstance : IDisposable
{
    /// <summary>
    /// Null means another instance already holds the lock file.
    /// </summary>
    private readonly FileStream? _lock;

    private SingleInstance(FileStream? lockStream) => _lock = lockStream;

    public bool IsFirst => _lock is not null;

    public static SingleInstance Acquire()
    {
        // The folder must exist before the lock file can be opened.
        Directory.CreateDirectory(LocalServer.DataDir);
        try
        {
            var lockPath = Path.Combine(LocalServer.DataDir, ".lock");
            return new SingleInstance(new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));
        }
        catch (IOException)
        {
            return new SingleInstance(null);
        }
    }

    public void Dispose() => _lock?.Dispose();
}
