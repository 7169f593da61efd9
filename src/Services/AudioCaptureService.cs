/*
 * Captures Windows audio through NAudio's WASAPI wrappers from one of three sources: a microphone,
 * the loopback of a render endpoint, or a process loopback that leaves out this application's own
 * audio. The static helpers list and open endpoints by ID. Prepare first tears down any earlier
 * capture, then builds exactly one source and wires its handlers; Start begins delivery; Dispose
 * stops and releases everything. The handlers raise AudioChunkReceived or DeviceLost only while
 * _recording is set and the source that fired is still the current one, so a replaced or disposed
 * source stays silent. Call Prepare, optionally CheckDevice, then Start.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using MineTec.Localization;

namespace MineTec.Services;

public sealed record AudioEndpoint(string Id, string Name)
{
    public override string ToString() => Name;
}

public sealed class AudioCaptureService : IDisposable
{
    /// <summary>
    /// After a successful Prepare, exactly one of _capture and _processLoopback is non-null, and
    /// Dispose clears both.
    /// </summary>
    WasapiCapture? _capture;
    ProcessLoopbackCapture? _processLoopback;
    MMDevice? _device;
    /// <summary>
    /// Read on capture callback threads and written by Start and Dispose, so it is volatile to keep
    /// the flag visible across threads.
    /// </summary>
    volatile bool _recording;

    /// <summary>
    /// The process loopback format takes precedence, and reading this before Prepare throws.
    /// </summary>
    public WaveFormat Format => _processLoopback?.Format
        ?? _capture?.WaveFormat
        ?? throw new InvalidOperationException("Capture has not been prepared.");
    public bool ExcludesOwnAudio => _processLoopback is not null;

    public event Action<byte[]>? AudioChunkReceived;
    public event Action? DeviceLost;

    /// <summary>
    /// Lists only active endpoints. Each MMDevice is disposed right after its ID and friendly name
    /// are copied, and the result is sorted by name.
    /// </summary>
    public static IReadOnlyList<AudioEndpoint> Enumerate(DataFlow flow)
    {
        using var enumerator = new MMDeviceEnumerator();
        var devices = new List<AudioEndpoint>();
        foreach (var device in enumerator.EnumerateAudioEndPoints(flow, DeviceState.Active))
            using (device) devices.Add(new AudioEndpoint(device.ID, device.FriendlyName));
        return devices.OrderBy(x => x.Name).ToArray();
    }

    public static string DefaultId(DataFlow flow)
    {
        using var enumerator = new MMDeviceEnumerator();
        using var device = enumerator.GetDefaultAudioEndpoint(flow, Role.Console);
        return device.ID;
    }

    /// <summary>
    /// Returns the first endpoint, in the given order, whose name contains the text
    /// case-insensitively, or null if none does.
    /// </summary>
    public static AudioEndpoint? FindVirtualCableInput(IEnumerable<AudioEndpoint> renderDevices) =>
        renderDevices.FirstOrDefault(d => d.Name.Contains("CABLE Input", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A blank ID fails with the flow's "no device" message. Any failure after that, including a
    /// device that is inactive or has the wrong flow, disposes the device and is rethrown as the
    /// flow's "device gone" message.
    /// </summary>
    public static MMDevice Open(string id, DataFlow flow)
    {
        if (string.IsNullOrWhiteSpace(id))
            throw new SpeechPipelineException(flow == DataFlow.Render ? Loc.T("Err_NoOutput") : Loc.T("Err_NoMic"));
        MMDevice? device = null;
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            device = enumerator.GetDevice(id);
            if (device.State != DeviceState.Active || device.DataFlow != flow)
                throw new InvalidOperationException();
            return device;
        }
        catch
        {
            device?.Dispose();
            throw new SpeechPipelineException(flow == DataFlow.Render ? Loc.T("Err_OutputGone") : Loc.T("Err_MicGone"));
        }
    }

    public void Prepare(LiveFeature feature, string? deviceId, bool excludeOwnAudio = false)
    {
        Dispose();
        try
        {
            // Process loopback is tried only for Listen with excludeOwnAudio set; if it cannot be
            // created, the code falls through to ordinary endpoint loopback.
            if (feature == LiveFeature.Listen && excludeOwnAudio &&
                TryPrepareProcessLoopback()) return;

            using var enumerator = new MMDeviceEnumerator();
            bool listen = feature == LiveFeature.Listen;
            // Listen with a blank ID falls back to the default render endpoint for
            // Role.Multimedia; the capture path goes through Open, which rejects a blank ID.
            _device = listen
                ? (string.IsNullOrWhiteSpace(deviceId)
                    ? enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia)
                    : Open(deviceId, DataFlow.Render))
                : Open(deviceId!, DataFlow.Capture);

            _capture = listen ? new WasapiLoopbackCapture(_device) : new WasapiCapture(_device);
            _capture.ShareMode = AudioClientShareMode.Shared;
            // The microphone is asked for 48 kHz, 16-bit mono, while loopback keeps the endpoint's
            // own format.
            if (!listen) _capture.WaveFormat = new WaveFormat(48_000, 16, 1);
            // The handlers keep this local so ReferenceEquals can tell whether _capture has since
            // been replaced or cleared.
            var capture = _capture;
            capture.DataAvailable += (_, e) =>
            {
                if (!_recording || !ReferenceEquals(_capture, capture) ||
                    e.BytesRecorded <= 0) return;
                // Only BytesRecorded bytes are copied, into a new array that subscribers receive.
                var bytes = new byte[e.BytesRecorded];
                Buffer.BlockCopy(e.Buffer, 0, bytes, 0, bytes.Length);
                AudioChunkReceived?.Invoke(bytes);
            };
            capture.RecordingStopped += (_, _) =>
            {
                // Because Dispose clears _recording first, only a stop that happens during active
                // recording on the current capture counts as a lost device.
                if (_recording && ReferenceEquals(_capture, capture)) DeviceLost?.Invoke();
            };
        }
        catch
        {
            // Releases whatever was partly built before rethrowing.
            Dispose();
            throw;
        }
    }

    bool TryPrepareProcessLoopback()
    {
        ProcessLoopbackCapture capture;
        // Any failure to create the capture within the 5-second timeout returns false so the
        // caller can fall back.
        try { capture = ProcessLoopbackCapture.Create(TimeSpan.FromSeconds(5)); }
        catch { return false; }

        _processLoopback = capture;
        capture.DataAvailable += bytes =>
        {
            if (_recording && ReferenceEquals(_processLoopback, capture))
                AudioChunkReceived?.Invoke(bytes);
        };
        capture.Stopped += () =>
        {
            if (_recording && ReferenceEquals(_processLoopback, capture))
                DeviceLost?.Invoke();
        };
        return true;
    }

    /// <summary>
    /// Empty when process loopback is in use or nothing is prepared.
    /// </summary>
    public string DeviceId => _device?.ID ?? "";

    public void CheckDevice()
    {
        // Process loopback has no MMDevice to check.
        if (_processLoopback is not null) return;

        if (_device is null || _device.State != DeviceState.Active)
            throw new SpeechPipelineException(Loc.T("Err_CaptureLost"));
    }

    public void Start()
    {
        if (_processLoopback is not null)
        {
            // The flag is set before Start so the earliest chunks are not dropped by the handler
            // check.
            _recording = true;
            _processLoopback.Start();
            return;
        }

        var capture = _capture ?? throw new InvalidOperationException("Capture has not been prepared.");
        _recording = true;
        // Resets the flag if starting fails, so a later stop event is not reported as a lost
        // device.
        try { capture.StartRecording(); }
        catch { _recording = false; throw; }
    }

    public void Dispose()
    {
        // Clear the flag first so any in-flight DataAvailable callback that
        // fires during dispose can check _recording and no-op.
        _recording = false;
        var processLoopback = _processLoopback;
        _processLoopback = null;
        try { processLoopback?.Dispose(); }
        catch { }

        var capture = _capture;
        _capture = null;
        try
        {
            // The capture and device are disposed in finally even if StopRecording throws; that
            // exception still propagates.
            capture?.StopRecording();
        }
        finally
        {
            capture?.Dispose();
            _device?.Dispose();
            _device = null;
        }
    }
}
