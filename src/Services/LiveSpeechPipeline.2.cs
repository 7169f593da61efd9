/*
 * Captures audio, streams it to a speech-to-text service and raises transcript and translation
 * events. When a synthesis protocol is supplied, it also reads finished utterances aloud on an
 * output device. Prepare must run exactly once, before StartAsync: Prepare opens capture and
 * playback, and StartAsync connects the services, launches guarded worker loops and starts
 * capture. Audio chunks go through a queue to the recognizer, and final results pass through an
 * utterance assembler and a text queue to the synthesizer, whose audio fills the playback buffer.
 * All workers share one cancellation source, which the first failure cancels while raising
 * Faulted.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text;
using System.Threading.Channels;

namespace MineTec.Services;

public sealed class LiveSpeechPipeline : IAsyncDisposable
{
	public event Action<string> Transcript;
	public event Action<string> Translation;
	public event Action<string> Faulted;

	/// <summary>
	/// Without a synthesis protocol, _tts stays null and every read-aloud step is skipped. The
	/// handlers check _cts, so events arriving after cancellation or failure are dropped.
	/// </summary>
	public LiveSpeechPipeline(ISpeechSynthesisProtocol synthesisProtocol, DiagnosticLogger diagnostics)
	{
		if (synthesisProtocol != null)
		{
			_tts = new SonioxTtsService(synthesisProtocol);
		}
		_stt.SetDiagnostics(diagnostics);
		_capture.AudioChunkReceived += delegate (byte[] bytes)
		{
			if (_cts.IsCancellationRequested)
			{

				return;
			}
			try
			{
				// Chunks larger than 1 MiB (1048576 bytes) fault the whole pipeline instead of
				// being queued.
				if (bytes.Length > 1048576)
				{
					throw new SpeechPipelineException(Localization.Loc.T("Err_ChunkTooLarge"));
				}
				_audio.Enqueue(bytes);
			}
			catch (Exception error)
			{
				Fail(error);
			}
		};
		_capture.DeviceLost += delegate
		{
			Fail(new SpeechPipelineException(Localization.Loc.T("Err_CaptureStopped")));
		};
		_stt.PartialTranscript += delegate (string text)
		{
			if (!_cts.IsCancellationRequested)
			{
				this.Transcript?.Invoke(text);
			}
		};
		_stt.TranslationReceived += delegate (string text)
		{
			if (!_cts.IsCancellationRequested)
			{
				this.Translation?.Invoke(text);
			}
		};
		_stt.FinalResults += delegate (string original, string translated)
		{
			if (_tts != null && !_cts.IsCancellationRequested)
			{
				// When the input and output languages match, the original text is spoken instead
				// of the translation.
				_utterances.Add(_sameLanguage ? original : translated, DateTime.UtcNow);
			}
		};
		_stt.EndpointDetected += delegate
		{
			if (_tts != null)
			{
				// Passes the endpoint time to the assembler, which TakeDue polls later.
				_utterances.Endpoint(DateTime.UtcNow);
			}
		};
		if (_tts != null)
		{
			_tts.AudioReceived += new Action<byte[]>(AddAudio);
		}
	}

	public string CaptureDeviceId => _capture.DeviceId;

	public void Prepare(LiveFeature feature, string captureDeviceId, string outputId)
	{
		if (_prepared)
		{

			throw new InvalidOperationException("A pipeline can only be prepared once.");
		}

		_feature = feature;
		_capture.Prepare(feature, captureDeviceId, _tts != null);
		SonioxSttService.GetAudioEncoding(_capture.Format);
		if (_tts != null)
		{
			// In Listen mode with no output id, the default multimedia render device is used;
			// otherwise the given id is opened.
			_outputDevice = ((feature == LiveFeature.Listen && string.IsNullOrWhiteSpace(outputId)) ? DefaultRenderDevice() : AudioCaptureService.Open(outputId, DataFlow.Render));
			// Rejects Listen when capture cannot exclude its own audio and records the same device
			// it plays on, because the spoken output would be recognized again.
			if (feature == LiveFeature.Listen && !_capture.ExcludesOwnAudio && _capture.DeviceId == _outputDevice.ID)
			{

				throw new SpeechPipelineException(Localization.Loc.T("Err_ReadAloudLoop"));
			}

			// Overflow is not discarded, so AddAudio checks free space itself and faults rather
			// than lose speech; ReadFully keeps playback running on silence while the buffer is
			// empty.
			_buffer = new BufferedWaveProvider(_tts.OutputFormat)
			{
				BufferDuration = TimeSpan.FromSeconds(120.0),
				ReadFully = true,
				DiscardOnBufferOverflow = false
			};
			_output = new WasapiOut(_outputDevice, AudioClientShareMode.Shared, true, 100);
			_output.PlaybackStopped += delegate (object _, StoppedEventArgs _)
			{
				// _stopping separates a deliberate stop from the device ending playback on its
				// own.
				if (Volatile.Read(in _stopping) == 0 && !_cts.IsCancellationRequested)
				{
					Fail(new SpeechPipelineException(Localization.Loc.T("Err_PlaybackStopped")));
				}
			};
			_output.Init(_buffer);
		}
		_prepared = true;
	}

	public async Task StartAsync(string sttKey, string ttsKey, int sessionId, string inputLanguage, string outputLanguage, string voice, CancellationToken token, SpeechModels models = null)
	{
		if (models == null)
		{

			models = SpeechModels.Default;
		}

		if (!_prepared)
		{
			throw new InvalidOperationException("Prepare must precede Start.");
		}

		// Links the caller's token to the internal source; the registration is disposed in
		// StopCoreAsync.
		_registration = token.Register(delegate
		{
			_cts.Cancel();
		});
		_sameLanguage = inputLanguage == outputLanguage;
		CancellationToken ct = _cts.Token;
		_stt.SetSessionId(sessionId);
		await _stt.Connect(sttKey, inputLanguage, outputLanguage, _capture.Format, ct, _tts != null, _feature == LiveFeature.Listen, models.Recognition);
		if (_tts != null)
		{
			// The synthesis key is checked only after recognition has connected.
			if (string.IsNullOrWhiteSpace(ttsKey))
			{
				throw new SpeechPipelineException(Localization.Loc.T(_feature == LiveFeature.Listen ? "Err_NoTtsKeyListen" : "Err_NoTtsKey"));
			}
			await _tts.Connect(ttsKey, outputLanguage, voice, ct, models.Synthesis);
		}
		ct.ThrowIfCancellationRequested();
		object outputGate = _outputGate;
		// Locked because StopCoreAsync may be disposing _output at the same time.
		lock (outputGate)
		{
			_output?.Play();
		}
		var workerTasks = new List<Task>
		{
			Guard(async delegate
			{
				await foreach (byte[] bytes in _audio.ReadAllAsync(ct))
				{
					await _stt.SendAudio(bytes, ct);
				}
			}),
			Guard(() => _stt.ReceiveLoop(ct)),
			Guard(async delegate
			{
				while (true)
				{
					// Polls both devices once per second; Task.Delay throws on cancellation, and
					// Guard swallows that.
					await Task.Delay(TimeSpan.FromSeconds(1.0), ct);
					_capture.CheckDevice();
					object obj = _outputGate;
					lock (obj)
					{
						if (_outputDevice != null && _outputDevice.State != DeviceState.Active)
						{
							throw new SpeechPipelineException(Localization.Loc.T("Err_OutputInactive"));
						}
					}
				}
			})
		};
		SonioxTtsService tts;
		if ((tts = _tts) != null)
		{
			workerTasks.Add(Guard(delegate
			{
				return tts.ReceiveLoop(ct);
			}));
			workerTasks.Add(Guard(delegate
			{
				return tts.KeepAliveLoop(ct);
			}));
			workerTasks.Add(Guard(async delegate
			{
				while (true)
				{
					// Checks the assembler every 100 ms and trims any due text to at most 4000
					// characters before queueing it.
					await Task.Delay(TimeSpan.FromMilliseconds(100.0), ct);
					string text;
					text = _utterances.TakeDue(DateTime.UtcNow);
					if (text == null)
					{
						continue;
					}
					if (text.Length > 4000)
					{

						text = text.Substring(0, 4000);
					}

					_text.Enqueue(text);
				}
			}));
			workerTasks.Add(Guard(async delegate
			{
				IAsyncEnumerator<string> enumerator = _text.ReadAllAsync(ct).GetAsyncEnumerator();
				try
				{
					string utterance;
					while (await enumerator.MoveNextAsync())
					{
						utterance = enumerator.Current;
						await tts.SpeakAsync(utterance, ct);
					}
				}
				finally
				{
					if (enumerator != null)
					{
						await enumerator.DisposeAsync();
					}
				}
			}));
		}
		// Kept so StopCoreAsync can await every worker.
		_workers = workerTasks.ToArray();
		ct.ThrowIfCancellationRequested();
		// Capture starts last, so no chunk is queued before the recognizer and workers exist.
		_capture.Start();
	}

	private static MMDevice DefaultRenderDevice()
	{
		try
		{
			using var enumerator = new MMDeviceEnumerator();
			return enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
		}
		catch
		{
			throw new SpeechPipelineException(Localization.Loc.T("Err_NoOutput"));
		}
	}

	/// <summary>
	/// A worker that returns before cancellation counts as a failure; any exception thrown once
	/// cancellation has begun is swallowed.
	/// </summary>
	private async Task Guard(Func<Task> run)
	{
		try
		{
			await run();
			if (!_cts.IsCancellationRequested)
			{
				throw new IOException("Speech worker ended unexpectedly.");
			}
		}
		catch when (_cts.IsCancellationRequested)
		{
		}
		catch (Exception error)
		{
			Fail(error);
		}
	}

	private void AddAudio(byte[] bytes)
	{
		if (_cts.IsCancellationRequested)
		{

			return;
		}
		try
		{
			lock (_outputGate)
			{
				if (!_cts.IsCancellationRequested && _buffer != null)
				{
					// Faults instead of calling AddSamples when the chunk exceeds the remaining
					// space, because the buffer would throw on overflow.
					if (bytes.Length > _buffer.BufferLength - _buffer.BufferedBytes)
					{
						throw new SpeechPipelineException(Localization.Loc.T("Err_PlaybackBuffer"));
					}

					_buffer.AddSamples(bytes, 0, bytes.Length);
				}
			}
		}
		catch (Exception error)
		{
			Fail(error);
		}
	}

	/// <summary>
	/// The Interlocked exchange lets only the first failure report. Pipeline exceptions keep their
	/// localized message; any other error becomes the generic message.
	/// </summary>
	private void Fail(Exception error)
	{
		if (Interlocked.Exchange(ref _failed, 1) != 0 || _cts.IsCancellationRequested)
		{

			return;
		}
		_cts.Cancel();
		string message = error is SpeechPipelineException ex ? ex.Message : Localization.Loc.T("Err_PipelineGeneric");
		this.Faulted?.Invoke(message);
	}

	public ValueTask DisposeAsync()
	{
		// Later calls reuse the stored stop task, so shutdown runs once.
		return new ValueTask(_stopTask ?? (_stopTask = StopCoreAsync()));
	}

	private async Task StopCoreAsync()
	{
		// Set before stopping the output, so the PlaybackStopped handler does not report the
		// shutdown as a fault.
		Interlocked.Exchange(ref _stopping, 1);
		_cts.Cancel();
		// Completing both queues ends the readers' loops.
		_audio.Complete();
		_text.Complete();
		try
		{
			_capture.Dispose();
		}
		catch
		{
		}
		// Under the lock, so AddAudio and the device check never touch disposed output objects.
		lock (_outputGate)
		{
			try
			{
				_output?.Stop();
			}
			catch
			{
			}
			try
			{
				_output?.Dispose();
			}
			catch
			{
			}
			_output = null;
			_buffer?.ClearBuffer();
			_buffer = null;
			try
			{
				_outputDevice?.Dispose();
			}
			catch
			{
			}
			_outputDevice = null;
		}
		try
		{
			_tts?.Stop();
			await _stt.Stop();
			await Task.WhenAll(_workers);
		}
		finally
		{
			_registration.Dispose();
			_cts.Dispose();
		}
	}

	private readonly SonioxTtsService _tts;

	private readonly AudioCaptureService _capture = new AudioCaptureService();

	private readonly SonioxSttService _stt = new SonioxSttService();

	/// <summary>
	/// Created with capacity 64 audio chunks.
	/// </summary>
	private readonly BoundedSpeechQueue<byte[]> _audio = new BoundedSpeechQueue<byte[]>(64);

	/// <summary>
	/// Created with capacity 32 utterances.
	/// </summary>
	private readonly BoundedSpeechQueue<string> _text = new BoundedSpeechQueue<string>(32);

	private readonly UtteranceAssembler _utterances = new UtteranceAssembler();

	private readonly CancellationTokenSource _cts = new CancellationTokenSource();

	private readonly object _outputGate = new object();

	private Task[] _workers = Array.Empty<Task>();

	private CancellationTokenRegistration _registration;

	private MMDevice _outputDevice;

	private WasapiOut _output;

	private BufferedWaveProvider _buffer;

	private Task _stopTask;

	/// <summary>
	/// Kept as ints for Interlocked and Volatile access across threads.
	/// </summary>
	private int _failed;

	private int _stopping;

	private bool _sameLanguage;

	private bool _prepared;

	private LiveFeature _feature;
}
