/*
 * Connects a capture device, a streaming recognition and translation service and, when a synthesis
 * protocol is given, a speech synthesis service into one cancellable pipeline. Captured chunks
 * pass through a bounded queue to a sender worker, and recognition events are re-raised for the
 * UI. With synthesis, final results are grouped into utterances, queued as text, spoken, and the
 * returned audio is buffered for playback on an output device. Prepare must run once before
 * StartAsync, and DisposeAsync performs the shutdown once. Any worker failure cancels the shared
 * token source and raises Faulted, and only the first failure is reported.
 */
using System.Text;
using System.Threading.Channels;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using MineTec.Localization;

namespace MineTec.Services;

public sealed partial class TranscriptEntry(LiveFeature feature, string speaker, TimeSpan start) : ObservableObject
{
    internal bool OriginalDone, TranslationDone;

    public LiveFeature Feature { get; } = feature;
    public string Speaker { get; } = speaker;
    public TimeSpan Start { get; } = start;
    /// <summary>
    /// End starts equal to Start, so a new entry has zero length until it is set.
    /// </summary>
    public TimeSpan End { get; set; } = start;

    // h:mm:ss for sessions at or past an hour.
    public string StartText => Start.ToString(Start.TotalHours >= 1 ? @"h\:mm\:ss" : @"mm\:ss",
        System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The generated Original and Translation properties raise change notifications, so bound
    /// captions update while text streams in.
    /// </summary>
    [ObservableProperty] private string original = "";
    [ObservableProperty] private string translation = "";
}

public sealed class LiveSpeechPipeline : IAsyncDisposable
{
    private readonly AudioCaptureService _capture = new();
    private readonly SonioxSttService _stt = new();
    private readonly SonioxTtsService? _tts;
    /// <summary>
    /// Holds up to 64 chunks between the capture callback and the sender worker; an exception from
    /// Enqueue in the capture handler ends the pipeline through Fail.
    /// </summary>
    private readonly BoundedSpeechQueue<byte[]> _audio = new(64);
    /// <summary>
    /// Holds up to 32 utterances between the utterance poller and the speaking worker.
    /// </summary>
    private readonly BoundedSpeechQueue<string> _text = new(32);
    private readonly UtteranceAssembler _utterances = new();
    private readonly CaptionFileLogger _log = new(); // this run's conversation log
    /// <summary>
    /// One source is shared by every worker and is cancelled by Fail, by the caller's token or by
    /// the stop sequence.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private readonly object _outputGate = new(); // guards the playback buffer and output device together
    private CancellationTokenRegistration _registration;
    private MMDevice? _outputDevice;
    private WasapiOut? _output;
    private BufferedWaveProvider? _buffer;
    private Task[] _workers = [];
    private Task? _stopTask;
    /// <summary>
    /// These are 0/1 flags set with Interlocked, so only the first failure is reported and a
    /// playback stop during shutdown is not treated as a fault.
    /// </summary>
    private int _failed, _stopping;
    private bool _sameLanguage, _prepared;
    private LiveFeature _feature;
    private Func<bool>? _micOpen; // Speak gate, inline per chunk

    public event Action<string, string>? Transcript;        // grey partial, with speaker
    public event Action<string, string, string>? FinalText;  // recognized, translation, speaker
    public event Action<string>? Translation;                // partial translation
    public event Action<string>? Faulted;                    // worker failure → UI

    /// The capture device actually in use: resolved once at Prepare, so the
    /// caller persists this rather than re-reading the named setting.
    public string CaptureDeviceId => _capture.DeviceId;

    public LiveSpeechPipeline(ISpeechSynthesisProtocol? synthesisProtocol, DiagnosticLogger? diagnostics)
    {
        if (synthesisProtocol is not null)
            _tts = new SonioxTtsService(synthesisProtocol);
        _stt.SetDiagnostics(diagnostics);

        // Runs on the capture callback. A chunk over 1,048,576 bytes fails the pipeline, and with
        // the gate closed a 4000-byte chunk is sent as 4000 zero bytes.
        _capture.AudioChunkReceived += bytes =>
        {
            if (_cts.IsCancellationRequested) return;
            try
            {
                if (bytes.Length > 1024 * 1024)
                    throw new SpeechPipelineException(Loc.T("Err_ChunkTooLarge"));
                // Speak mic gate: while closed, the chunk is replaced by
                // silence of the same length, so the stream keeps its timeline.
                if (_micOpen is { } open && !open())
                    bytes = new byte[bytes.Length];
                _audio.Enqueue(bytes);
            }
            catch (Exception ex)
            {
                Fail(ex);
            }
        };
        _capture.DeviceLost += () => Fail(new SpeechPipelineException(Loc.T("Err_CaptureStopped")));
        _stt.PartialTranscript += (text, speaker) =>
        {
            if (!_cts.IsCancellationRequested) Transcript?.Invoke(text, speaker);
        };
        _stt.FinalWithSpeaker += (original, translated, speaker) =>
        {
            if (_cts.IsCancellationRequested) return;
            _log.WriteSpeechToText(original);
            _log.WriteTranslation(translated);
            FinalText?.Invoke(original, translated, speaker);
        };
        _stt.TranslationReceived += text =>
        {
            if (!_cts.IsCancellationRequested) Translation?.Invoke(text);
        };
        // Utterances are collected only when synthesis exists. When input and output languages
        // match, the recognized text is queued instead of the translation.
        _stt.FinalResults += (original, translated) =>
        {
            if (_tts is null || _cts.IsCancellationRequested) return;
            _utterances.Add(_sameLanguage ? original : translated, DateTime.UtcNow);
        };
        // Endpoints are passed on without a cancellation check, since the assembler only records
        // the time.
        _stt.EndpointDetected += () =>
        {
            if (_tts is null) return;
            _utterances.Endpoint(DateTime.UtcNow);
        };

        if (_tts is not null) _tts.AudioReceived += AddAudio;
    }

    /// <summary>
    /// Throws on a second call. A Listen setup fails when capture uses the same device as playback
    /// and does not exclude its own audio, because the spoken output would be captured again.
    /// </summary>
    public void Prepare(LiveFeature feature, string captureDeviceId, string outputId)
    {
        if (_prepared) throw new InvalidOperationException("A pipeline can only be prepared once.");
        _feature = feature;
        _capture.Prepare(feature, captureDeviceId, _tts is not null);
        SonioxSttService.GetAudioEncoding(_capture.Format); // Fail fast on an unsupported capture format.
        if (_tts is not null)
        {
            // Listen with the output empty plays on the Windows default output.
            _outputDevice = feature == LiveFeature.Listen && string.IsNullOrWhiteSpace(outputId)
                ? DefaultRenderDevice()
                : AudioCaptureService.Open(outputId, DataFlow.Render);
            if (feature == LiveFeature.Listen && !_capture.ExcludesOwnAudio
                && _capture.DeviceId == _outputDevice.ID)
                throw new SpeechPipelineException(Loc.T("Err_ReadAloudLoop"));
            // A 120-second buffer. Overflow is not discarded, and AddAudio checks free space
            // first, so a full buffer becomes a fault. ReadFully makes the provider return silence
            // when it is empty, so playback keeps running between utterances.
            _buffer = new BufferedWaveProvider(_tts.OutputFormat)
            {
                BufferDuration = TimeSpan.FromSeconds(120), ReadFully = true, DiscardOnBufferOverflow = false
            };
            _output = new WasapiOut(_outputDevice, AudioClientShareMode.Shared, true, 100);
            // Any playback stop while running is a fault; during shutdown the _stopping flag
            // suppresses it.
            _output.PlaybackStopped += (_, _) =>
            {
                if (Volatile.Read(ref _stopping) == 0 && !_cts.IsCancellationRequested)
                    Fail(new SpeechPipelineException(Loc.T("Err_PlaybackStopped")));
            };
            _output.Init(_buffer);
        }

        // Set last, so a Prepare that throws leaves StartAsync refusing to run.
        _prepared = true;
    }

    /// <summary>
    /// Any failure to get the default render endpoint becomes the localized no-output error.
    /// </summary>
    private static MMDevice DefaultRenderDevice()
    {
        try
        {
            using var enumerator = new MMDeviceEnumerator();
            return enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
        }
        catch
        {
            throw new SpeechPipelineException(Loc.T("Err_NoOutput"));
        }
    }

    /// <summary>
    /// Workers are expected to run until cancellation, so a normal return while the token is live
    /// counts as a failure. Exceptions after cancellation are swallowed, so Guard never throws and
    /// StopCoreAsync can await every worker.
    /// </summary>
    private async Task Guard(Func<Task> run)
    {
        try
        {
            await run();
            if (!_cts.IsCancellationRequested)
                throw new IOException("Speech worker ended unexpectedly.");
        }
        catch (Exception ex)
        {
            if (!_cts.IsCancellationRequested) Fail(ex);
        }
    }

    /// <summary>
    /// The first check is a cheap early exit. The second runs under the lock because shutdown may
    /// have nulled the buffer in between.
    /// </summary>
    private void AddAudio(byte[] bytes)
    {
        if (_cts.IsCancellationRequested) return;
        try
        {
            lock (_outputGate)
            {
                if (_cts.IsCancellationRequested || _buffer is null) return;
                if (bytes.Length > _buffer.BufferLength - _buffer.BufferedBytes)
                    throw new SpeechPipelineException(Loc.T("Err_PlaybackBuffer"));
                _buffer.AddSamples(bytes, 0, bytes.Length);
            }
        }
        catch (Exception ex)
        {
            Fail(ex);
        }
    }

    /// <summary>
    /// Exchange lets only the first caller through. Exceptions other than SpeechPipelineException
    /// are shown as a generic localized message.
    /// </summary>
    private void Fail(Exception error)
    {
        if (Interlocked.Exchange(ref _failed, 1) != 0 || _cts.IsCancellationRequested) return;
        _cts.Cancel();
        string message = error is SpeechPipelineException s ? s.Message : Loc.T("Err_PipelineGeneric");
        Faulted?.Invoke(message);
    }

    /// <summary>
    /// ??= keeps the first stop task, so repeated calls await the same shutdown.
    /// </summary>
    public ValueTask DisposeAsync() => new(_stopTask ??= StopCoreAsync());

    private async Task StopCoreAsync()
    {
        // _stopping BEFORE the cancel → PlaybackStopped reads it only after
        // observing cancellation; stop/dispose is never a fault.
        Interlocked.Exchange(ref _stopping, 1);
        _cts.Cancel();
        // Completing both queues ends the await foreach loops of the sender and speaking workers.
        _audio.Complete();
        _text.Complete();
        try { _capture.Dispose(); } catch { }
        // The output is torn down under the same lock AddAudio uses, so no audio is written into a
        // disposed device or cleared buffer.
        lock (_outputGate)
        {
            try { _output?.Stop(); } catch { }
            try { _output?.Dispose(); } catch { }
            _output = null;
            _buffer?.ClearBuffer();
            _buffer = null;
            try { _outputDevice?.Dispose(); } catch { }
            _outputDevice = null;
        }

        // The services are stopped before the workers are awaited, and the registration and token
        // source are disposed even if that throws.
        try
        {
            _tts?.Stop();
            await _stt.Stop();
            await Task.WhenAll(_workers);
        }
        finally
        {
            await _log.CompleteAsync();
            _registration.Dispose();
            _cts.Dispose();
        }
    }

    /// <summary>
    /// Connects recognition, then synthesis, starts playback, launches the workers and starts
    /// capture last, so capture never runs when setup throws.
    /// </summary>
    public async Task StartAsync(string sttKey, string ttsKey, int sessionId,
        string inputLanguage, string outputLanguage, string voice, CancellationToken token,
        SpeechModels? models = null, SpeechOptions? options = null)
    {
        models ??= SpeechModels.Default;
        options ??= SpeechOptions.Default;
        _micOpen = _feature == LiveFeature.Speak ? options.MicOpen : null;
        if (!_prepared) throw new InvalidOperationException("Prepare must precede Start.");
        if (!_log.StartSession()) throw new SpeechPipelineException(Loc.T("Err_LogFile"));
        _registration = token.Register(() => _cts.Cancel());
        _sameLanguage = inputLanguage == outputLanguage;
        CancellationToken ct = _cts.Token;
        _stt.SetSessionId(sessionId);
        // Translation is requested whenever the languages differ, and diarization and speaker
        // labels only for Listen.
        await _stt.Connect(sttKey, inputLanguage, outputLanguage,
                _capture.Format, ct, translate: !_sameLanguage,
                diarize: _feature == LiveFeature.Listen, model: models.Recognition,
                options: options with { SpeakerLabels = options.SpeakerLabels && _feature == LiveFeature.Listen });
        if (_tts is not null)
        {
            // A missing synthesis key is detected only after recognition has connected, with a
            // message chosen by feature.
            if (string.IsNullOrWhiteSpace(ttsKey))
                throw new SpeechPipelineException(Loc.T(_feature == LiveFeature.Listen
                    ? "Err_NoTtsKeyListen"
                    : "Err_NoTtsKey"));
            await _tts.Connect(ttsKey, outputLanguage, voice, ct, models.Synthesis);
        }
        ct.ThrowIfCancellationRequested();
        // Playback starts before any audio arrives and plays silence from the buffer until
        // synthesis fills it.
        lock (_outputGate) _output?.Play();

        var tasks = new List<Task>
        {
            Guard(async () =>
            {
                await foreach (var bytes in _audio.ReadAllAsync(ct))
                    await _stt.SendAudio(bytes, ct);
            }),
            Guard(() => _stt.ReceiveLoop(ct)),
            Guard(async () =>
            {
                // A watchdog runs every second: it checks the capture device and fails when the
                // output device is no longer active. It ends only through cancellation, which
                // makes Task.Delay throw into Guard.
                while (!ct.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1), ct);
                    _capture.CheckDevice();
                    lock (_outputGate)
                        if (_outputDevice is { State: not DeviceState.Active })
                            throw new SpeechPipelineException(Loc.T("Err_OutputInactive"));
                }
            })
        };

        if (_tts is not null)
        {
            tasks.Add(Guard(() => _tts.ReceiveLoop(ct)));
            tasks.Add(Guard(() => _tts.KeepAliveLoop(ct)));
            tasks.Add(Guard(async () =>
            {
                // Polls every 100 ms for a due utterance and truncates text to 4000 characters
                // before queuing it.
                while (!ct.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100), ct);
                    string? text = _utterances.TakeDue(DateTime.UtcNow, false);
                    if (text is null) continue;
                    if (text.Length > 4000)
                        text = text[..4000];
                    _text.Enqueue(text);
                }
            }));
            tasks.Add(Guard(async () =>
            {
                // Speaks one text at a time, so utterances are read in the order they were queued.
                await foreach (var text in _text.ReadAllAsync(ct))
                    await _tts.SpeakAsync(text, ct);
            }));
        }

        // Stored so that shutdown can await the workers. A cancellation that arrives by this point
        // throws before capture starts.
        _workers = tasks.ToArray();
        ct.ThrowIfCancellationRequested();
        _capture.Start();
    }
}

internal static class FinalCaptionResults
{
	internal static (string Original, string Translated) Extract(JObject response)
	{

		JToken err_code = response["error_code"];
		bool error = err_code != null && err_code.Type != JTokenType.Null
			|| !string.IsNullOrWhiteSpace(response["error_message"]?.ToString());
		if (error || response["tokens"] as JArray is not JArray array)
		{

			return ("", "");
		}

		var original = new StringBuilder();
		var translation = new StringBuilder();
		foreach (JToken token in array)
		{
			if (token is not JObject item)
			{

				continue;
			}

			JToken is_final = item["is_final"];
			if (is_final == null || is_final.Type != JTokenType.Boolean || !item["is_final"].Value<bool>())
			{

				continue;
			}

			JToken text = item["text"];
			if (text == null || text.Type != JTokenType.String)
			{

				continue;
			}

			string value = item["text"].Value<string>();
			if (value == "<end>" || value == "<fin>")
			{

				continue;
			}

			string role = item["translation_status"]?.Value<string>();
			if (role == null || role == "none" || role == "original")
			{
				original.Append(value);
			}
			else if (role == "translation")
			{

				translation.Append(value);
			}
		}
		return (original.ToString(), translation.ToString());
	}
}

public sealed class SpeechPipelineException : Exception
{
	public SpeechPipelineException(string message) : base(message)
	{
	}
}

public sealed class BoundedSpeechQueue<T>
{
	public BoundedSpeechQueue(int capacity)
	{
		if (capacity <= 0)
		{
			throw new ArgumentOutOfRangeException(nameof(capacity));
		}

		_channel = System.Threading.Channels.Channel.CreateBounded<T>(new BoundedChannelOptions(capacity)
		{
			SingleReader = true,
			SingleWriter = false,
			FullMode = BoundedChannelFullMode.Wait,
			AllowSynchronousContinuations = false
		});
	}

	public void Enqueue(T value)
	{
		if (!_channel.Writer.TryWrite(value))
		{
			throw new SpeechPipelineException(Localization.Loc.T("Err_QueueFull"));
		}
	}

	public IAsyncEnumerable<T> ReadAllAsync(CancellationToken token)
	{
		return _channel.Reader.ReadAllAsync(token);
	}

	public void Complete()
	{
		_channel.Writer.TryComplete();
	}

	private readonly Channel<T> _channel;
}

public sealed class UtteranceAssembler
{
	public static readonly TimeSpan SentenceDelay = TimeSpan.FromMilliseconds(150);

	public static readonly TimeSpan EndpointDelay = TimeSpan.FromMilliseconds(500);

	public static readonly TimeSpan IdleDelay = TimeSpan.FromMilliseconds(1500);

	public void Add(string delta, DateTime now)
	{
		if (string.IsNullOrEmpty(delta))
		{

			return;
		}
		lock (_gate)
		{
			_pending.Append(delta);
			string text = _pending.ToString().TrimEnd();
			bool punctuationComplete = text.Length > 0 && ".?!。？！…".Contains(text[text.Length - 1]);
			_flushAt = now + (punctuationComplete ? SentenceDelay : IdleDelay);
		}
	}

	public void Endpoint(DateTime now)
	{
		lock (_gate)
		{
			if (_pending.Length == 0)
			{

				return;
			}

			DateTime flushAt = now + EndpointDelay;
			if (flushAt < _flushAt)
			{

				_flushAt = flushAt;
			}
		}
	}

	public string TakeDue(DateTime now, bool force = false)
	{
		lock (_gate)
		{
			if (_pending.Length == 0 || !force && now < _flushAt)
			{

				return null;
			}

			string text = _pending.ToString().Trim();
			_pending.Clear();
			_flushAt = DateTime.MaxValue;
			if (text.Length != 0)
			{

				return text;
			}

			return null;
		}
	}

	private readonly object _gate = new object();

	private readonly StringBuilder _pending = new StringBuilder();

	private DateTime _flushAt = DateTime.MaxValue;
}
