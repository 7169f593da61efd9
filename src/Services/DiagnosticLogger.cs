/*
 * Stores diagnostic events as JSON lines in a local spool file and uploads them in batches to an
 * endpoint with a bearer token. Log appends under _fileLock and moves the spool to a ".1" file
 * once it passes 2 MiB. A background loop calls FlushAsync every 8 seconds; FlushAsync reads up to
 * 50 parseable events, posts them, and after a success acknowledgement rewrites the spool without
 * those event IDs. Failures leave events spooled and are never thrown to callers. ShutdownAsync
 * stops the loop and tries one last flush, while Dispose only cancels the loop.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace MineTec.Services;

public sealed class DiagnosticLogger : IDisposable
{
    // Shared so every diagnostic upload reuses one pooled connection instead of
    // creating a new HttpClient per FlushAsync call.
    // The Authorization header is set per-request, so sharing is safe.
    static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    readonly string _endpoint;
    /// <summary>
    /// Called on every flush; a null or blank token skips the upload and leaves events spooled.
    /// </summary>
    readonly Func<string?> _getSessionToken;
    readonly string _spoolPath;
    /// <summary>
    /// With WaitAsync(0), a flush that overlaps a running one returns at once instead of waiting.
    /// </summary>
    readonly SemaphoreSlim _flushLock = new(1, 1);
    readonly CancellationTokenSource _cts = new();
    readonly object _fileLock = new();
    Task? _worker;
    bool _disposed;

    public DiagnosticLogger(
        string endpoint, Func<string?> getSessionToken, string? spoolPath = null)
    {
        _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
        _getSessionToken = getSessionToken ?? throw new ArgumentNullException(nameof(getSessionToken));
        _spoolPath = spoolPath ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "MineTec", "diagnostics.jsonl");
        // The constructor creates the spool folder, which can throw, and starts the upload loop.
        Directory.CreateDirectory(Path.GetDirectoryName(_spoolPath)!);
        _worker = Task.Run(WorkerAsync);
    }

    public void Info(string name, int? sessionId = null, object? details = null) => Log(
            "INFO", name, sessionId, details);
    public void Warning(string name, int? sessionId = null, object? details = null) => Log(
            "WARN", name, sessionId, details);
    public void Error(string name, int? sessionId = null, object? details = null) => Log(
            "ERROR", name, sessionId, details);

    public void Log(string severity, string name, int? sessionId = null, object? details = null)
    {
        if (_disposed) return;
        // The GUID ID is how acknowledged events are later removed from the spool; an unknown
        // severity becomes INFO.
        var value = new DiagnosticEvent
        {
            client_event_id = Guid.NewGuid().ToString("N"),
            event_name = Safe(name, 64),
            severity = severity is "INFO" or "WARN" or "ERROR" ? severity : "INFO",
            session_id = sessionId,
            occurred_at = DateTimeOffset.UtcNow,
            details = details ?? new { }
        };
        try
        {
            var line = JsonConvert.SerializeObject(value);
            lock (_fileLock)
            {
                var info = new FileInfo(_spoolPath);
                // Checked before each append: beyond 2,097,152 bytes, the old ".1" file is deleted
                // and the spool is renamed to it, so only one earlier generation is kept.
                if (info.Exists && info.Length > 2 * 1024 * 1024)
                {
                    var oldPath = _spoolPath + ".1";
                    if (File.Exists(oldPath)) File.Delete(oldPath);
                    File.Move(_spoolPath, oldPath);
                }
                File.AppendAllText(_spoolPath, line + Environment.NewLine, Encoding.UTF8);
            }
        }
        catch
        {
            // Diagnostics are deliberately non-blocking and must never affect the active session.
        }
    }

    async Task WorkerAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            try
            {
                // The first upload attempt comes 8 seconds after start, and cancelling ends the
                // loop through OperationCanceledException.
                await Task.Delay(TimeSpan.FromSeconds(8), _cts.Token);
                await FlushAsync(_cts.Token);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch
            {
                // Upload failure is retried later; logging failure must not create new risk.
            }
        }
    }

    public async Task FlushAsync(CancellationToken cancellationToken = default)
    {
        if (!await _flushLock.WaitAsync(0, cancellationToken)) return;
        try
        {
            var token = _getSessionToken();
            if (string.IsNullOrWhiteSpace(token) || !File.Exists(_spoolPath)) return;
            List<DiagnosticEvent> events;
            lock (_fileLock)
            {
                // Blank lines and lines that fail to parse or parse to null are skipped, and the
                // first 50 remaining events in file order form the batch.
                events = File.ReadLines(_spoolPath)
                    .Where(line => !string.IsNullOrWhiteSpace(line))
                    .Select(line =>
                    {
                        try { return JsonConvert.DeserializeObject<DiagnosticEvent>(line); }
                        catch { return null; }
                    })
                    .Where(x => x is not null)
                    .Cast<DiagnosticEvent>()
                    .Take(50)
                    .ToList();
            }
            if (events.Count == 0) return;

            using var request = new HttpRequestMessage(HttpMethod.Post, _endpoint);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            request.Content = new StringContent(
                JsonConvert.SerializeObject(new { events }), Encoding.UTF8, "application/json");
            // Uses the shared client's 15-second timeout; a timeout or network error ends up in
            // the catch below.
            using var response = await Http.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode) return;
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            // The spool is trimmed only when the response is 2xx and its body parses with success
            // set to true.
            if (JsonConvert.DeserializeObject<DiagnosticAck>(body)?.success != true) return;

            // The file is read again because Log may have added lines since the batch was taken;
            // only matching IDs are dropped, and lines that fail to parse are kept.
            var sent = new HashSet<string>(events.Select(x => x.client_event_id));
            lock (_fileLock)
            {
                if (!File.Exists(_spoolPath)) return;
                var remaining = new List<string>();
                foreach (var line in File.ReadAllLines(_spoolPath))
                {
                    try
                    {
                        var parsed = JsonConvert.DeserializeObject<DiagnosticEvent>(line);
                        if (parsed is null || !sent.Contains(parsed.client_event_id)) remaining.Add(line);
                    }
                    catch
                    {
                        remaining.Add(line);
                    }
                }
                File.WriteAllLines(_spoolPath, remaining, Encoding.UTF8);
            }
        }
        catch
        {
            // Leave events spooled and retry on the next cycle.
        }
        finally
        {
            _flushLock.Release();
        }
    }

    /// <summary>
    /// Removes control characters and cuts to max, so a 70-character name becomes 64; blank input
    /// becomes "UNKNOWN".
    /// </summary>
    static string Safe(string? value, int max)
    {
        if (string.IsNullOrWhiteSpace(value)) return "UNKNOWN";
        value = new string(value.Where(c => !char.IsControl(c)).ToArray());
        return value.Length <= max ? value : value[..max];
    }

    /// <summary>
    /// _disposed is set only after the final flush, so Log still accepts events while that flush
    /// runs.
    /// </summary>
    public async Task ShutdownAsync()
    {
        if (_disposed) return;
        _cts.Cancel();
        if (_worker is not null)
        {
            try { await _worker; } catch { }
        }
        try { await FlushAsync(); } catch { }
        _disposed = true;
        _cts.Dispose();
        _flushLock.Dispose();
    }

    /// <summary>
    /// Unlike ShutdownAsync, this neither waits for the loop nor flushes.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _cts.Cancel();
        _disposed = true;
        _cts.Dispose();
    }

    /// <summary>
    /// The property names are used unchanged as the JSON field names in both the spool and the
    /// upload.
    /// </summary>
    sealed class DiagnosticEvent
    {
        public string client_event_id { get; set; } = "";
        public string event_name { get; set; } = "";
        public string severity { get; set; } = "INFO";
        public int? session_id { get; set; }
        public DateTimeOffset occurred_at { get; set; }
        public object details { get; set; } = new { };
    }

    /// <summary>
    /// Only success is checked; accepted is read from the response but not used.
    /// </summary>
    sealed class DiagnosticAck
    {
        public bool success { get; set; }
        public int accepted { get; set; }
    }
}
