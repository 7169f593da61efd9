/*
 * Writes timestamped speech-to-text and translation lines to a log file under root/yyyy-MM-dd/,
 * running every write in order on one task chain. StartSession opens the file once. Each Write
 * method stamps its entry under _queueGate and queues it; the queued step writes and flushes the
 * line, and rolls over to a new file when the entry's date changes. CompleteAsync stops new
 * entries, closes the writer after the pending work, and reports success only if no error
 * occurred. Errors are routed to ReportError and never thrown to callers. Entries written before
 * StartSession or after CompleteAsync are dropped.
 */
using System.IO;
using System.Text;

namespace MineTec.Services;

public sealed class CaptionFileLogger
{
    // UTF-8 without BOM so tools like `findstr` / `grep` don't hit a
    // spurious EF BB BF marker at byte 0 of the log.
    static readonly Encoding Utf8 = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

    /// <summary>
    /// The default root is resolved on first use of RootDirectory, so a missing LocalAppData fails
    /// inside OpenWriter, where the error is reported, instead of in the constructor.
    /// </summary>
    readonly Lazy<string> _rootDirectory;
    readonly Func<DateTimeOffset> _clock;
    readonly Action<Exception>? _onError;
    /// <summary>
    /// Set once by CompleteAsync; after that FlushAsync and CompleteAsync both return it.
    /// </summary>
    Task<bool>? _completion;
    StreamWriter? _writer;
    DateTime _writerDate;
    bool _startAttempted;
    /// <summary>
    /// True only between a successful StartSession and CompleteAsync.
    /// </summary>
    bool _accepting;
    volatile bool _hasErrors;
    readonly object _queueGate = new();
    /// <summary>
    /// The tail of the write chain; it is replaced only under _queueGate so entries keep their call
    /// order.
    /// </summary>
    Task _pending = Task.CompletedTask;

    public string RootDirectory => _rootDirectory.Value;
    public string? FilePath { get; private set; }
    public bool HasErrors => _hasErrors;

    public CaptionFileLogger(
        string? rootDirectory = null, Func<DateTimeOffset>? clock = null,
        Action<Exception>? onError = null)
    {
        // A relative root is fixed against the current directory at construction time.
        var resolvedRoot = rootDirectory is null ? null : Path.GetFullPath(rootDirectory);
        _rootDirectory = resolvedRoot is null
            ? new Lazy<string>(GetDefaultRootDirectory)
            : new Lazy<string>(() => resolvedRoot);
        _clock = clock ?? (() => DateTimeOffset.Now);
        _onError = onError;
    }

    public static string GetDefaultRootDirectory()
    {
        var localAppData = Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData);
        if (string.IsNullOrWhiteSpace(localAppData) || !Path.IsPathFullyQualified(localAppData))
        {
            throw new InvalidOperationException(
                "Could not locate an absolute LocalAppData folder for the Windows account running the application.");
        }

        return Path.Combine(localAppData, "MineTec", "logs");
    }

    public bool StartSession()
    {
        lock (_queueGate)
        {
            // One use only: a second call throws even if the first failed, and so does a call
            // after CompleteAsync.
            if (_startAttempted || _completion is not null)
                throw new InvalidOperationException("A caption logger can only start one session.");

            _startAttempted = true;
            try
            {
                // The file opens synchronously, so on failure _accepting stays false and later
                // writes are ignored.
                OpenWriter(_clock());
                _accepting = true;
                return true;
            }
            catch (Exception ex)
            {
                ReportError(ex);
                return false;
            }
        }
    }

    void OpenWriter(DateTimeOffset timestamp)
    {
        Directory.CreateDirectory(RootDirectory);
        var sessionDirectory = Path.Combine(
            RootDirectory, timestamp.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
        Directory.CreateDirectory(sessionDirectory);

        // The name combines 100 ns clock precision with a GUID, and CreateNew refuses to overwrite
        // an existing file.
        var fileName = "conversation_" +
            timestamp.ToString("yyyyMMdd_HHmmss_fffffff", System.Globalization.CultureInfo.InvariantCulture) +
            "_" + Guid.NewGuid().ToString("N") + ".log";
        var filePath = Path.Combine(sessionDirectory, fileName);
        var stream = new FileStream(
            filePath, FileMode.CreateNew, FileAccess.Write, FileShare.Read);
        try
        {
            _writer = new StreamWriter(stream, Utf8);
        }
        catch
        {
            // Closes the file handle if the writer cannot be created.
            stream.Dispose();
            throw;
        }
        _writerDate = timestamp.Date;
        FilePath = filePath;
    }

    public void WriteSpeechToText(string? text) =>
        Enqueue("speech-to-text", text);

    public void WriteTranslation(string? text) =>
        Enqueue("translation", text);

    void Enqueue(string kind, string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        try
        {
            lock (_queueGate)
            {
                if (!_accepting) return;
                // The timestamp is taken when the entry is queued, not when it is written.
                var timestamp = _clock();
                Queue(() => Write(kind, timestamp, text));
            }
        }
        catch (Exception ex)
        {
            ReportError(ex);
        }
    }

    /// <summary>
    /// TaskContinuationOptions.None runs each step whatever the outcome of the one before, so one
    /// failed step does not block later entries.
    /// </summary>
    void Queue(Action action) => _pending = _pending.ContinueWith(
        _ => action(), CancellationToken.None,
        TaskContinuationOptions.None, TaskScheduler.Default);

    void Write(string kind, DateTimeOffset timestamp, string text)
    {
        try
        {
            // Date rollover example: an entry stamped 23:59:59 followed by one at 00:00:01 closes
            // the first file and opens a new one in the next day's folder, and FilePath moves to
            // the new file.
            if (_writer is null || _writerDate != timestamp.Date)
            {
                try { _writer?.Dispose(); }
                finally { _writer = null; }
                OpenWriter(timestamp);
            }

            // The backslash is doubled first, then CR, LF and tab become backslash escapes, so
            // each entry stays on one line and can be decoded without ambiguity.
            var escaped = text
                .Replace("\\", "\\\\")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n")
                .Replace("\t", "\\t");
            _writer!.WriteLine(
                "[" + timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff zzz", System.Globalization.CultureInfo.InvariantCulture) +
                "] [" + kind + "] " + escaped);
            // Flushing after each entry keeps the file current for readers allowed by
            // FileShare.Read.
            _writer.Flush();
        }
        catch (Exception ex)
        {
            ReportError(ex);
        }
    }

    void FlushWriter()
    {
        try { _writer?.Flush(); }
        catch (Exception ex) { ReportError(ex); }
    }

    public Task FlushAsync()
    {
        lock (_queueGate)
        {
            if (_completion is not null) return _completion;
            Queue(FlushWriter);
            // The returned task completes once every earlier entry and this flush have run.
            return _pending;
        }
    }

    public Task<bool> CompleteAsync()
    {
        lock (_queueGate)
        {
            if (_completion is not null) return _completion;
            _accepting = false;
            _completion = _pending.ContinueWith(_ =>
            {
                FlushWriter();
                try { _writer?.Dispose(); }
                catch (Exception ex) { ReportError(ex); }
                finally { _writer = null; }
                // Returns false if the file never opened or if any error was reported at any
                // point, including errors from writes and from closing.
                return _startAttempted && FilePath is not null && !_hasErrors;
            }, CancellationToken.None, TaskContinuationOptions.None,
            TaskScheduler.Default);
            _pending = _completion;
            return _completion;
        }
    }

    // The logger is observational and must never interrupt the local translation/
    // caption session.
    void ReportError(Exception ex)
    {
        _hasErrors = true;
        // Diagnostic observation must not become an exception path. Consumers
        // that need to inspect failures can supply onError; otherwise the local
        // session can safely degrade to "no log" and continue.
        try { _onError?.Invoke(ex); }
        catch { }
    }
}
