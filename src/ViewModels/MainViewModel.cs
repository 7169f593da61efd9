/*
 * Drives both live features of the main window and keeps the paid-minutes balance, voice catalog,
 * device lists and saved settings in step with the UI. Listen captions a chosen audio source, and
 * Speak translates the microphone toward an output device. Each feature is a FeatureRun: Start
 * builds a pipeline, asks the server for a session, then starts the pipeline and a heartbeat,
 * while StopFeatureAsync tears them down and settles the session. Pipeline and heartbeat callbacks
 * are posted to the dispatcher and dropped unless their run still owns the same pipeline and
 * cancellation source. The shown balance is the last server figure minus the time billed since
 * then, redrawn every second, with a one-shot low-minutes warning and a forced stop at zero.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json.Linq;
using MineTec.com.Models;
using MineTec.com.Services;
using MineTec.Localization;
using MineTec.Services;

namespace MineTec.ViewModels
{
    public partial class MainViewModel : ObservableObject, IAsyncDisposable
    {
        private readonly AuthSession _authSession;
        /// <summary>
        /// Supplies the provider key, the synthesis key and the models from a start response; the
        /// constructor uses ExistingTemporaryKeyMapping when the caller passes none.
        /// </summary>
        private readonly ILiveCaptionStartMapping _startMapping;
        private readonly ISpeechSynthesisProtocol _synthesisProtocol;
        private readonly DiagnosticLogger _diagnostics;

        /// A run of one feature that is starting, listening, or stopping. Every
        /// async completion re-checks run identity, so a stale callback can
        /// never write to whichever session runs now.
        private sealed class FeatureRun
        {
            public FeatureRun(LiveFeature feature) => Feature = feature;

            public LiveFeature Feature { get; }
            public string Name => Loc.T(Feature == LiveFeature.Listen ? "Feature_Listen" : "Feature_Speak");
            /// <summary>
            /// StopLocalAsync nulls this before disposing, and PostFor compares against it, so
            /// events from a torn-down pipeline find a mismatch and are dropped.
            /// </summary>
            public MineTec.Services.LiveSpeechPipeline? Pipeline;
            public MineTec.com.Services.HeartbeatService? Heartbeat;
            /// <summary>
            /// A fresh source for every start. Stopping cancels it, and callbacks check both its
            /// identity and its cancellation, so a restarted run cannot receive the old run's
            /// updates.
            /// </summary>
            public CancellationTokenSource? RunCts;
            public Task? StartTask;
            public Task? StopTask;
            /// <summary>
            /// Positive while a server session exists that is not confirmed settled; TrySettleAsync
            /// resets it to 0 only on a confirmed stop, and Start refuses a new session until then.
            /// </summary>
            public int SessionId;
            /// <summary>
            /// Set only after the pipeline and heartbeat have both started; stop and failure paths
            /// clear it first.
            /// </summary>
            public bool Running;
            /// <summary>
            /// A mid-session fault message; when a start fails, it wins over the cancel or generic
            /// text in the status.
            /// </summary>
            public string? PipelineFailure;

            /// When this run's balance started counting down (its server start).
            /// Both features count the same balance.
            public DateTime? BilledSinceUtc;

            /// <summary>
            /// Counts a start that is still in flight, so a second toggle during start routes to
            /// stop, and CanEditAudio locks the device choices as soon as Start is called.
            /// </summary>
            public bool Active => Running || StartTask is { IsCompleted: false };
        }

        private readonly FeatureRun _listen = new(LiveFeature.Listen);
        private readonly FeatureRun _speak = new(LiveFeature.Speak);
        /// <summary>
        /// Ticks once a second, but ShowLiveBalance starts it only while some run has
        /// BilledSinceUtc set and stops it otherwise.
        /// </summary>
        private readonly DispatcherTimer _minuteTimer = new() { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Counts overlapping starts and stops; IsBusy stays true until the last of them calls
        /// EndBusy.
        /// </summary>
        private int _busy;
        private decimal _serverRemaining;       // authoritative, from the last server response
        private bool _disposed;

        public string UserId => _authSession.UserId;

        // ----- per-feature state, observed by both panels -----

        [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusVisible))]
        private bool isListening;       // "listen" running on the server
        [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusVisible))]
        private bool isSpeaking;        // "speak" running on the server
        [ObservableProperty]
        private bool isInstallingVirtualCable;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(CanEditAudio))]
        private bool isBusy;            // a start or settlement is in flight

        /// Progress text ("Starting Listen...") belongs to the active work only;
        /// once it finishes, the last real result stays and this hides again.
        public bool StatusVisible => !string.IsNullOrEmpty(Status) && (!_statusIsProgress || (!IsListening && !IsSpeaking));

        /// <summary>
        /// Raises _nextStatusIsProgress before assigning, because OnStatusChanged copies that flag
        /// into _statusIsProgress. The flag is also set directly afterwards, because assigning the
        /// text already shown raises no change and the hook would not run. Any plain Status
        /// assignment elsewhere clears the flag, so that result text stays visible even while a
        /// feature runs.
        /// </summary>
        private void ShowProgress(string text)
        {
            _nextStatusIsProgress = true;
            Status = text;
            _statusIsProgress = true;
            _nextStatusIsProgress = false;
            OnPropertyChanged(nameof(StatusVisible));
        }

        /// <summary>
        /// RefreshDevices returns early while this is false, so device lists are never rebuilt
        /// under a starting, running or settling pipeline.
        /// </summary>
        public bool CanEditAudio => !_listen.Active && !_speak.Active && !IsBusy;
        public event Action? VirtualCableRequired;

        /// <summary>
        /// Compares extracted codes rather than raw strings, so "English (en)" and "en" count as
        /// the same language and hide the translation line.
        /// </summary>
        public bool ShowTranslation => GetLanguageCode(ListenSourceLanguage) != GetLanguageCode(ListenTargetLanguage);

        public Brush TranscriptFontBrush => ConvertToBrush(TranscriptFontColor);
        public Brush TranslationFontBrush => ConvertToBrush(TranslationFontColor);
        public Brush BackgroundBrush => ConvertToBrush(BackgroundColor);
        public IReadOnlyList<string> BackgroundPresets => CaptionColors.BackgroundPresets;

        /// <summary>
        /// The percentage is derived from the alpha of BackgroundColor, and
        /// OnBackgroundColorChanged raises this property whenever the color changes.
        /// </summary>
        public double BackgroundOpacity
        {
            get => CaptionColors.OpacityPercent(BackgroundColor);
            set
            {
                // Writes back only when CaptionColors.WithOpacity returns a different non-null
                // string, so a rejected value or an unchanged color raises no change notification.
                var updated = CaptionColors.WithOpacity(BackgroundColor, value);
                if (updated != null && updated != BackgroundColor)
                    BackgroundColor = updated;
            }
        }

        [ObservableProperty]
        private string transcript = "";
        [ObservableProperty]
        private string translation = "";
        [ObservableProperty]
        private string speakTranscript = "";
        [ObservableProperty]
        private string speakTranslation = "";
        [ObservableProperty]
        private string remainingMinutes = "0";

        [ObservableProperty]
        private string status = Loc.T("St_Ready");
        /// <summary>
        /// Starts true, so the initial ready text counts as progress and hides while a feature
        /// runs, like other progress text.
        /// </summary>
        private bool _statusIsProgress = true;
        private bool _nextStatusIsProgress;
        [ObservableProperty]
        private string uiLanguage = "en";
        [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowTranslation))]
        private string listenSourceLanguage = "en";
        [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowTranslation))]
        private string listenTargetLanguage = "vi";
        [ObservableProperty]
        private string speakSourceLanguage = "vi";
        [ObservableProperty]
        private string speakTargetLanguage = "en";
        [ObservableProperty]
        private bool listenReadAloud;
        [ObservableProperty]
        private bool isLoadingVoices;

        /// The user's own voice from voices.php, or null to hide the choice.
        /// Speak and Listen-read-aloud can each use it.
        private MyVoiceInfo? _myVoice;
        /// <summary>
        /// The catalog fetch in flight; RefreshVoicesAsync hands it to concurrent callers instead
        /// of starting a second request.
        /// </summary>
        private Task? _voicesRefresh;
        [ObservableProperty]
        private string selectedVoice = "Adrian";

        [ObservableProperty]
        private string? speakVoiceId;

        [ObservableProperty]
        private string? listenVoiceId;

        [ObservableProperty]
        private string listenDeviceId = "";
        [ObservableProperty]
        private string listenVoice = "Emma";
        private bool _ready;            // gates the cable warning to runtime changes
        private bool _restoring;        // restoring settings, not a user choice
        private bool _emailNotAllowed;  // latched after EMAIL_NOT_ALLOWED; new sessions stay blocked
        private bool _quotaStopping;    // the zero-balance stop may settle only the first run

        [ObservableProperty]
        private string listenVoiceOutputId = "";
        [ObservableProperty]
        private string inputDeviceId = "";
        [ObservableProperty]
        private string outputDeviceId = "";
        [ObservableProperty]
        private double windowWidth = 700;
        [ObservableProperty]
        private double windowHeight = 150;
        [ObservableProperty]
        private string transcriptFontFamily = "Segoe UI";
        [ObservableProperty]
        private double transcriptFontSize = 24;
        [ObservableProperty]
        private string transcriptFontColor = "White";
        [ObservableProperty]
        private string translationFontFamily = "Segoe UI";
        [ObservableProperty]
        private double translationFontSize = 24;
        [ObservableProperty]
        private string translationFontColor = "Yellow";
        [ObservableProperty]
        private string backgroundColor = "#CC000000";
        [ObservableProperty]
        private IReadOnlyList<LanguageOption> languages = BuildLanguages(Array.Empty<string>());

        /// Most recently used first; drives the language lists' sort order.
        private List<string> _recentLanguages = new();

        [ObservableProperty]
        private IReadOnlyList<VoiceOption> voiceOptions = BuildVoiceOptions(null);

        /// <summary>
        /// Captured on the constructing thread, so ApplyVoicesResult runs on that thread even when
        /// the fetch resumes elsewhere.
        /// </summary>
        private readonly Dispatcher _uiDispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// MinValue makes the first unforced refresh pass the RefreshInterval check.
        /// </summary>
        private DateTime _voicesFetchedUtc = DateTime.MinValue;

        /// <summary>
        /// Every plain assignment counts as a result unless ShowProgress raised
        /// _nextStatusIsProgress just before; the flag is consumed here so the next assignment
        /// starts from false.
        /// </summary>
        partial void OnStatusChanged(string value)
        {
            _statusIsProgress = _nextStatusIsProgress;
            _nextStatusIsProgress = false;
            OnPropertyChanged(nameof(StatusVisible));
        }

        partial void OnUiLanguageChanged(string value) => Loc.Instance.SetLanguage(value);

        partial void OnListenSourceLanguageChanged(string value) => RememberLanguage(value);

        partial void OnListenTargetLanguageChanged(string value) => RememberLanguage(value);

        partial void OnSpeakSourceLanguageChanged(string value) => RememberLanguage(value);

        partial void OnSpeakTargetLanguageChanged(string value) => RememberLanguage(value);

        partial void OnSelectedVoiceChanged(string value) => OnPropertyChanged(nameof(SpeakVoiceChoice));

        /// <summary>
        /// Warns only about a user toggling read-aloud on at runtime without a cable; the restored
        /// value and the constructor's own setup stay silent because of _restoring and _ready.
        /// </summary>
        partial void OnListenReadAloudChanged(bool value)
        {
            if (value && _ready && !_restoring && !HasVirtualCable)
                Status = Loc.T("St_NoCableReadAloud");
        }

        partial void OnListenVoiceChanged(string value) => OnPropertyChanged(nameof(ListenVoiceChoice));

        partial void OnTranscriptFontColorChanged(string value) => OnPropertyChanged(nameof(TranscriptFontBrush));

        partial void OnTranslationFontColorChanged(string value) => OnPropertyChanged(nameof(TranslationFontBrush));

        /// <summary>
        /// Both the brush and the opacity slider are derived from this one string, so both must be
        /// re-read.
        /// </summary>
        partial void OnBackgroundColorChanged(string value)
        {
            OnPropertyChanged(nameof(BackgroundBrush));
            OnPropertyChanged(nameof(BackgroundOpacity));
        }

        partial void OnSpeakVoiceIdChanged(string? value) => OnPropertyChanged(nameof(SpeakVoiceChoice));

        partial void OnListenVoiceIdChanged(string? value) => OnPropertyChanged(nameof(ListenVoiceChoice));

        private static LanguageOption[] BuildLanguages(IEnumerable<string> recent) =>
            Strings.OrderSpeechLanguages(recent).Select(c => new LanguageOption(c)).ToArray();

        /// <summary>
        /// Compares the expected order with the current codes and replaces Languages only when they
        /// differ, so bound lists are not reset by a call that changes nothing.
        /// </summary>
        public void RefreshLanguageOrder()
        {
            if (!Strings.OrderSpeechLanguages(_recentLanguages).SequenceEqual(Languages.Select(l => l.Code)))
                Languages = BuildLanguages(_recentLanguages);
        }

        /// <summary>
        /// Restored values are not user choices, and an empty code has nothing to rank.
        /// </summary>
        private void RememberLanguage(string code)
        {
            if (_restoring || string.IsNullOrEmpty(code)) return;
            _recentLanguages = Strings.RememberLanguage(_recentLanguages, code);
        }

        /// The saved choice, else the user's own voice when enabled, else the named voice.
        public string SpeakVoiceChoice
        {
            // Example: with SpeakVoiceId null, an available own voice enabled in app gives
            // "my-voice", otherwise SelectedVoice such as "Adrian".
            get => SpeakVoiceId ?? DefaultVoiceChoice(SelectedVoice);
            set
            {
                // Ids that VoiceCatalog.IsValidId rejects are ignored entirely, leaving both the
                // id and the stock name unchanged.
                if (!Choose(value)) return;

                SpeakVoiceId = value;
                // "my-voice" is kept only in SpeakVoiceId, so SelectedVoice keeps the last stock
                // voice, which StartCoreAsync passes as the fallback name when the server returns
                // no voice.
                if (value != "my-voice")
                    SelectedVoice = value;
            }
        }

        public string ListenVoiceChoice
        {
            get => ListenVoiceId ?? DefaultVoiceChoice(ListenVoice);
            set
            {
                // Same rule as the Speak choice: invalid ids are dropped, and "my-voice" leaves
                // ListenVoice as the stock fallback.
                if (!Choose(value)) return;

                ListenVoiceId = value;
                if (value != "my-voice")
                    ListenVoice = value;
            }
        }


        /// Backend validation remains authoritative; this only protects the
        /// setter from legacy display names and malformed UI callbacks.
        private static bool Choose(string value) => VoiceCatalog.IsValidId(value);

        /// <summary>
        /// Both flags must be true; an own voice that exists but is unavailable, or is not enabled
        /// for the app, falls back to the named stock voice.
        /// </summary>
        private string DefaultVoiceChoice(string fallback) =>
            _myVoice is { UseInApp: true, Available: true } ? "my-voice" : fallback;

        /// <summary>
        /// Without a catalog the list holds only the built-in ids and no own-voice entry; with one,
        /// the own voice comes first, followed by the server's stock voices in order.
        /// </summary>
        private static IReadOnlyList<VoiceOption> BuildVoiceOptions(VoicesResponse? catalog)
        {
            var options = new List<VoiceOption>();
            if (catalog is null)
            {
                options.AddRange(VoiceCatalog.BuiltInVoices.Select(id => VoiceOption.Stock(new VoiceInfo { Id = id })));
                return options;
            }

            if (catalog.MyVoice is not null)
                options.Add(VoiceOption.Mine(catalog.MyVoice));
            options.AddRange(catalog.Voices.Select(VoiceOption.Stock));
            return options;
        }

        /// <summary>
        /// Replacing _myVoice changes what both choice getters return when no id is saved, which is
        /// why both are raised at the end.
        /// </summary>
        private void ApplyVoiceCatalog(VoicesResponse catalog, DateTime fetchedUtc)
        {
            _myVoice = catalog.MyVoice;
            _voicesFetchedUtc = fetchedUtc;
            // An empty server list is replaced by the built-in ids while its MyVoice is kept, so
            // the picker never ends up empty.
            var safeCatalog = catalog.Voices.Count > 0 ? catalog : new VoicesResponse
            {
                MyVoice = catalog.MyVoice,
                Voices = VoiceCatalog.BuiltInVoices.Select(id => new VoiceInfo { Id = id }).ToList()
            };
            VoiceOptions = BuildVoiceOptions(safeCatalog);
            OnPropertyChanged(nameof(SpeakVoiceChoice));
            OnPropertyChanged(nameof(ListenVoiceChoice));
        }

        /// <summary>
        /// Skips work after disposal or without a session token, and skips an unforced call within
        /// RefreshInterval of the last fetch. A caller that arrives while a fetch is running gets
        /// that same task.
        /// </summary>
        public Task RefreshVoicesAsync(bool force)
        {
            if (_disposed || string.IsNullOrWhiteSpace(_authSession.SessionToken))
                return Task.CompletedTask;
            if (!force && DateTime.UtcNow - _voicesFetchedUtc < VoiceCatalog.RefreshInterval)
                return Task.CompletedTask;
            if (_voicesRefresh is { IsCompleted: false })
                return _voicesRefresh;
            return _voicesRefresh = RefreshVoicesCoreAsync();
        }

        /// <summary>
        /// The flag raised here is lowered only in ApplyVoicesResult's finally block, which always
        /// runs because failures are captured rather than thrown.
        /// </summary>
        private async Task RefreshVoicesCoreAsync()
        {
            IsLoadingVoices = true;
            VoicesResponse? catalog = null;
            Exception? failure = null;
            try
            {
                catalog = await new AuthService().GetVoicesAsync(_authSession);
            }
            catch (Exception ex)
            {
                // Kept as a value so the result, good or bad, is handled in one place on the UI
                // thread.
                failure = ex;
            }

            // Completes inline on the dispatcher thread, otherwise marshals there, because
            // ApplyVoicesResult writes bound properties.
            if (_uiDispatcher.CheckAccess())
                ApplyVoicesResult(catalog, failure);
            else
                await _uiDispatcher.InvokeAsync(() => ApplyVoicesResult(catalog, failure));
        }

        /// <summary>
        /// Rethrowing the captured failure lets the catch blocks below sort it by type on the UI
        /// thread.
        /// </summary>
        private void ApplyVoicesResult(VoicesResponse? catalog, Exception? failure)
        {
            try
            {
                // The voices request failed; the catch blocks below decide between a status
                // message, a sign-out and a logged warning.
                if (failure is not null)
                    throw failure;
                if (_disposed || catalog is null) return;

                // Cached per account.
                VoiceCatalog.SaveCache(catalog, _authSession.UserId);
                ApplyVoiceCatalog(catalog, DateTime.UtcNow);
            }
            catch (SessionExpiredException)
            {
                _diagnostics.Warning("VOICES_SESSION_EXPIRED", details: new { endpoint = "voices.php" });
                if (_disposed)
                    return;

                // A live run keeps going with only a status message; signing out here would cut
                // off a paid session before it settles.
                if (_listen.Active || _speak.Active)
                {
                    Status = Loc.T("Err_InvalidLogin");
                    return;
                }

                // With nothing running, the stored session is cleared and the sign-out request is
                // queued on the application dispatcher.
                try { AuthSessionStore.Clear(); }
                catch { /* Re-authentication remains the security boundary. */ }
                Application.Current?.Dispatcher.BeginInvoke(() =>
                    SignOutRequired?.Invoke(Loc.T("Err_InvalidLogin")));
            }
            catch (EmailNotAllowedException)
            {
                // The run passed is chosen so OnEmailNotAllowed defers the sign-out while either
                // run is active.
                if (!_disposed) OnEmailNotAllowed(_listen.Active ? _speak : _listen);
            }
            catch (Exception ex)
            {
                _diagnostics.Warning("VOICES_UNAVAILABLE", details: new { errorType = ex.GetType().Name });
            }
            finally
            {
                IsLoadingVoices = false;
            }
        }

        public IAsyncRelayCommand ToggleListenCommand { get; }
        public IAsyncRelayCommand ToggleSpeakCommand { get; }
        public IAsyncRelayCommand StopCommand { get; }
        public IRelayCommand RefreshDevicesCommand { get; }
        public ObservableCollection<AudioEndpoint> InputDevices { get; } = new();
        public ObservableCollection<AudioEndpoint> OutputDevices { get; } = new();
        public ObservableCollection<AudioEndpoint> ListenDevices { get; } = new();
        public IAsyncRelayCommand InstallVirtualCableCommand { get; }
        public MeetingTranscript Meeting { get; } = new(null);

        [ObservableProperty] private string customWords = "";
        [ObservableProperty] private bool showSpeakers;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(PushToTalkHint))] private string pushToTalkKey = MineTec.Services.PushToTalkKey.Default.Id;

        private readonly DispatcherTimer _pttTimer =
            new() { Interval = TimeSpan.FromMilliseconds(100) };
        private System.ComponentModel.PropertyChangedEventHandler? _locChanged;

        /// The low-minutes threshold until a start response sends its own.
        /// "Low" is always `> 0 AND <= threshold`; at 0 the alert is off:
        /// exactly-0 balances stay on the existing Out of Minutes flow.
        public const decimal DefaultLowMinutes = 10;
        private decimal _lowMinutesThreshold = DefaultLowMinutes;
        private bool _lowMinutesWarned;

        /// Shown whenever the current balance is low — on top of the message
        /// it one-shot announces in Status — so that one message cannot get lost.
        [ObservableProperty] private bool isLowMinutes;

        /// <summary>
        /// Order matters here. The balance and timer handler come first, then cached voices, so
        /// restored voice ids resolve against a catalog. Settings are restored before devices are
        /// enumerated, and _ready is raised last, so none of this setup counts as a runtime change.
        /// </summary>
        public MainViewModel(AuthSession session,
            ILiveCaptionStartMapping? startMapping = null,
            ISpeechSynthesisProtocol? synthesisProtocol = null)
        {
            _authSession = session ?? throw new ArgumentNullException(nameof(session));
            _startMapping = startMapping ?? new ExistingTemporaryKeyMapping();
            _synthesisProtocol = synthesisProtocol ?? new SonioxSynthesisProtocol();
            _diagnostics = new DiagnosticLogger(
                "https://www.livecaptions.example/livecaption/diagnostic-log.php",
                () => session.SessionToken);
            // Seeds the server figure from the login session; the minute timer stays off because
            // no run bills yet.
            SetServerBalance(session.RemainingMinutes);
            // The lambda is async void, so overlapping ticks are possible; TickMinutesAsync guards
            // its stop with _quotaStopping.
            _minuteTimer.Tick += async (_, _) => await TickMinutesAsync();
            InitTools();
            // Cached voices are kept per UserId and carry their fetch time, so the refresh at the
            // end of the constructor is throttled from that time.
            var cachedVoices = VoiceCatalog.LoadCache(session.UserId);
            if (cachedVoices is not null) ApplyVoiceCatalog(cachedVoices.Response, cachedVoices.FetchedAtUtc);
            RestoreSettings(SettingsService.Load());
            // Concurrent execution is allowed because a toggle must reach StopFeatureAsync while
            // the same command's start is still awaited.
            var options = AsyncRelayCommandOptions.AllowConcurrentExecutions;
            ToggleListenCommand = new AsyncRelayCommand(() => ToggleAsync(_listen), options);
            ToggleSpeakCommand = new AsyncRelayCommand(() => ToggleAsync(_speak), options);
            StopCommand = new AsyncRelayCommand(StopAsync, options);
            RefreshDevicesCommand = new RelayCommand(() => RefreshDevices(true));
            InstallVirtualCableCommand = new AsyncRelayCommand(InstallVirtualCableAsync);
            // Valid without a run, because CanEditAudio is true at this point; an empty saved
            // input or output is filled here from the system default capture device and the
            // virtual cable.
            RefreshDevices();
            _ready = true;
            _ = RefreshVoicesAsync(false);
        }

        /// <summary>
        /// Looks only at the current OutputDevices list, so it reflects the last RefreshDevices
        /// call, not live hardware.
        /// </summary>
        private bool HasVirtualCable => AudioCaptureService.FindVirtualCableInput(OutputDevices) is not null;

        /// <summary>
        /// Returns early while a run or settlement is active, so endpoints are never swapped under
        /// a live pipeline.
        /// </summary>
        public void RefreshDevices(bool announce = false)
        {
            if (!CanEditAudio) return;
            // The four ids are captured before the collections are cleared, so whatever the bound
            // lists do to the selection during the rebuild, the saved ids are written back
            // afterwards.
            var listenTarget = ListenDeviceId;
            var listenOutput = ListenVoiceOutputId;
            var input = InputDeviceId;
            var output = OutputDeviceId;
            try
            {
                var inputs = AudioCaptureService.Enumerate(NAudio.CoreAudioApi.DataFlow.Capture);
                var outputs = AudioCaptureService.Enumerate(NAudio.CoreAudioApi.DataFlow.Render);
                // An empty input falls back to the system default capture device, but only when
                // some capture device exists.
                if (string.IsNullOrEmpty(input) && inputs.Count > 0)
                    input = AudioCaptureService.DefaultId(NAudio.CoreAudioApi.DataFlow.Capture);
                var cable = AudioCaptureService.FindVirtualCableInput(outputs);
                // An empty Speak output is filled with the virtual cable when one is found; a
                // saved non-empty choice is kept even if a cable appears.
                if (string.IsNullOrEmpty(output) && cable is not null) output = cable.Id;
                ReplaceDevices(InputDevices, inputs, input);
                ReplaceDevices(OutputDevices, outputs, output);
                // The leading entry with id "" is the default speaker, matching ListenDeviceId's
                // empty default.
                ReplaceDevices(ListenDevices, new[] { new AudioEndpoint("", Loc.T("Dev_DefaultSpeaker")) }.Concat(outputs).ToArray(), listenTarget);
                ListenDeviceId = listenTarget;
                ListenVoiceOutputId = listenOutput;
                InputDeviceId = input;
                OutputDeviceId = output;
                // Only an explicit refresh reports a result; silent refreshes from the
                // constructor, Start and the installer leave Status alone.
                if (announce) Status = cable is null ? Loc.T("St_NoCable") : Loc.T("St_DevicesUpdated");
            }
            catch
            {
                // Enumeration failed; the prior ids are restored so the saved choices survive,
                // even though the lists may be partly rebuilt.
                ListenDeviceId = listenTarget;
                ListenVoiceOutputId = listenOutput;
                InputDeviceId = input;
                OutputDeviceId = output;
                Status = Loc.T("St_DevicesFailed");
            }
        }

        /// <summary>
        /// Example: saved id "X" that is no longer enumerated gets a "disconnected" placeholder
        /// appended, so the bound selection still has an item and the id survives a save.
        /// </summary>
        private static void ReplaceDevices(ObservableCollection<AudioEndpoint> target,
            IReadOnlyList<AudioEndpoint> devices, string? selectedId)
        {
            target.Clear();
            foreach (var device in devices) target.Add(device);
            if (!string.IsNullOrEmpty(selectedId) && devices.All(d => d.Id != selectedId))
                target.Add(new AudioEndpoint(selectedId, Loc.T("Dev_Disconnected")));
        }

        private async Task InstallVirtualCableAsync()
        {
            // Re-entry guard; the command itself runs one install at a time, and this flag also
            // drives the UI.
            if (IsInstallingVirtualCable) return;
            IsInstallingVirtualCable = true;
            // Installer messages go straight to Status as plain results, so they stay visible.
            var progress = new Progress<string>(message => Status = message);
            try
            {
                var result = await VirtualCableInstaller.InstallAsync(progress, CancellationToken.None);
                Status = result switch
                {
                    VirtualCableInstallResult.AlreadyInstalled => Loc.T("Cable_Already"),
                    VirtualCableInstallResult.Installed => Loc.T("Cable_Installed"),
                    VirtualCableInstallResult.RebootRequired => Loc.T("Cable_Reboot"),
                    VirtualCableInstallResult.Canceled => Loc.T("Cable_Canceled"),
                    _ => Loc.T("Cable_Manual"),
                };
                // Devices are re-enumerated only on a fresh install; already-installed, reboot and
                // cancel outcomes leave the lists as they are.
                if (result == VirtualCableInstallResult.Installed) RefreshDevices();
            }
            finally
            {
                IsInstallingVirtualCable = false;
            }
        }

        // ----- settings -----

        public AppSettings CaptureSettings() => new()
        {
            UiLanguage = UiLanguage,
            SelectedInputLanguage = ListenSourceLanguage,
            SelectedOutputLanguage = ListenTargetLanguage,
            ListenSourceLanguage = ListenSourceLanguage,
            ListenTargetLanguage = ListenTargetLanguage,
            SpeakSourceLanguage = SpeakSourceLanguage,
            SpeakTargetLanguage = SpeakTargetLanguage,
            RecentLanguages = _recentLanguages.ToList(),
            SelectedVoice = SelectedVoice,
            SpeakVoiceId = SpeakVoiceId,
            ListenVoiceId = ListenVoiceId,
            ListenDeviceId = ListenDeviceId,
            ListenReadAloud = ListenReadAloud,
            ListenVoice = ListenVoice,
            ListenVoiceOutputId = ListenVoiceOutputId,
            InputDeviceId = InputDeviceId,
            OutputDeviceId = OutputDeviceId,
            WindowWidth = WindowWidth,
            WindowHeight = WindowHeight,
            TranscriptFontFamily = TranscriptFontFamily,
            TranscriptFontSize = TranscriptFontSize,
            TranscriptFontColor = TranscriptFontColor,
            TranslationFontFamily = TranslationFontFamily,
            TranslationFontSize = TranslationFontSize,
            TranslationFontColor = TranslationFontColor,
            BackgroundColor = BackgroundColor,
            CustomWords = CustomWords,
            ShowSpeakers = ShowSpeakers,
            PushToTalk = PushToTalk,
            PushToTalkKey = PushToTalkKey,
        };

        /// Restoring is flagged so loaded languages and voices are not
        /// treated as new user choices.
        public void RestoreSettings(AppSettings s)
        {
            // The finally block clears the flag even if a setter throws, so later user choices are
            // still remembered.
            _restoring = true;
            try { Restore(s); }
            finally { _restoring = false; }
        }

        /// <summary>
        /// Each language falls back in steps: the per-feature value, then the older single
        /// input/output pair, then "en" or "vi". Speak defaults to the reverse of Listen, so with
        /// nothing saved Speak translates vi to en.
        /// </summary>
        private void Restore(AppSettings s)
        {
            UiLanguage = Loc.Normalize(s.UiLanguage);
            var fallbackListenSource = SpeechLanguage(s.SelectedInputLanguage, "en");
            var fallbackListenTarget = SpeechLanguage(s.SelectedOutputLanguage, "vi");
            ListenSourceLanguage = SpeechLanguage(s.ListenSourceLanguage, fallbackListenSource);
            ListenTargetLanguage = SpeechLanguage(s.ListenTargetLanguage, fallbackListenTarget);
            SpeakSourceLanguage = SpeechLanguage(s.SpeakSourceLanguage, fallbackListenTarget);
            SpeakTargetLanguage = SpeechLanguage(s.SpeakTargetLanguage, fallbackListenSource);
            // Without a stored recent list, the four active languages seed it in Listen-then-Speak
            // order.
            var recent = s.RecentLanguages is { Count: > 0 }
                ? s.RecentLanguages
                : new List<string> { ListenSourceLanguage, ListenTargetLanguage, SpeakSourceLanguage, SpeakTargetLanguage };
            // The stored list is fed through Strings.RememberLanguage from its last entry to its
            // first, so each stored code passes through the same rule that live choices use.
            _recentLanguages = recent.AsEnumerable().Reverse()
                .Aggregate(new List<string>(), (acc, c) => Strings.RememberLanguage(acc, c));

            SelectedVoice = StockVoice(s.SelectedVoice, "Adrian");
            ListenDeviceId = s.ListenDeviceId ?? "";
            ListenReadAloud = s.ListenReadAloud;
            ListenVoice = StockVoice(s.ListenVoice, "Emma");
            // An invalid saved id becomes null when the stock voice is the default "Adrian", so
            // the getter may offer the user's own voice; any other stock name is pinned as the id.
            SpeakVoiceId = VoiceCatalog.IsValidId(s.SpeakVoiceId) ? s.SpeakVoiceId : SelectedVoice == "Adrian" ? null : SelectedVoice;
            ListenVoiceId = VoiceCatalog.IsValidId(s.ListenVoiceId) ? s.ListenVoiceId : ListenVoice == "Emma" ? null : ListenVoice;
            ListenVoiceOutputId = s.ListenVoiceOutputId ?? "";
            InputDeviceId = s.InputDeviceId ?? "";
            OutputDeviceId = s.OutputDeviceId ?? "";
            WindowWidth = s.WindowWidth;
            WindowHeight = s.WindowHeight;
            TranscriptFontFamily = s.TranscriptFontFamily ?? "Segoe UI";
            TranscriptFontSize = s.TranscriptFontSize;
            TranscriptFontColor = s.TranscriptFontColor ?? "White";
            TranslationFontFamily = s.TranslationFontFamily ?? "Segoe UI";
            TranslationFontSize = s.TranslationFontSize;
            TranslationFontColor = s.TranslationFontColor ?? "Yellow";
            BackgroundColor = s.BackgroundColor ?? "#CC000000";
            CustomWords = s.CustomWords ?? "";
            ShowSpeakers = s.ShowSpeakers;
            PushToTalk = s.PushToTalk;
            // PushToTalkKey.Find resolves the stored key, and only its Id is kept, so whatever
            // Find returns for an unknown stored value becomes the saved key.
            PushToTalkKey = MineTec.Services.PushToTalkKey.Find(s.PushToTalkKey).Id;
        }

        /// <summary>
        /// "my-voice" is rejected here because the stock name must remain a real fallback voice
        /// when the user's own voice cannot be used.
        /// </summary>
        private static string StockVoice(string? id, string fallback) =>
            VoiceCatalog.IsValidId(id) && id != "my-voice" ? id! : fallback;

        /// Window size, font sizes, font families and colors all within range.
        public bool ValidateSettings() =>
            double.IsFinite(WindowWidth) && WindowWidth >= 700 &&
            double.IsFinite(WindowHeight) && WindowHeight >= 150 &&
            double.IsFinite(TranscriptFontSize) && TranscriptFontSize is >= 8 and <= 100 &&
            double.IsFinite(TranslationFontSize) && TranslationFontSize is >= 8 and <= 100 &&
            !string.IsNullOrWhiteSpace(TranscriptFontFamily) &&
            !string.IsNullOrWhiteSpace(TranslationFontFamily) &&
            IsValidColor(TranscriptFontColor) &&
            IsValidColor(TranslationFontColor) &&
            IsValidColor(BackgroundColor);

        public void SaveSettings() => SettingsService.Save(CaptureSettings());

        /// <summary>
        /// An unparseable or non-brush color draws white rather than throwing during binding.
        /// </summary>
        private static Brush ConvertToBrush(string color)
        {
            try { return new BrushConverter().ConvertFromString(color) as Brush ?? Brushes.White; }
            catch { return Brushes.White; }
        }

        /// <summary>
        /// Accepts named colors and hex strings that BrushConverter turns into a Brush, such as
        /// "Yellow" or "#CC000000"; blank text or a converter exception fails.
        /// </summary>
        private static bool IsValidColor(string color)
        {
            try { return !string.IsNullOrWhiteSpace(color) && new BrushConverter().ConvertFromString(color) is Brush; }
            catch { return false; }
        }

        // ----- per-feature start / stop -----

        private Task ToggleAsync(FeatureRun run) => run.Active ? StopFeatureAsync(run) : Start(run);

        // Latch locally and clear the stored session before invoking SignOutRequired.
        private void OnEmailNotAllowed(FeatureRun run)
        {
            _emailNotAllowed = true; // In-memory latch blocks new requests during sign-out.
            // A failure to clear the stored session is swallowed so the latch and sign-out below
            // still happen.
            try { AuthSessionStore.Clear(); }
            catch { /* Relaunch validation remains the security boundary. */ }
            // The other run is still paid and running; the sign-out request is left to a later
            // path so that run is not cut off before it settles.
            if ((ReferenceEquals(run, _listen) ? _speak : _listen).Active)
            {
                // The other run keeps running; its settlement signs out afterwards.
                Status = Loc.T("Err_EmailNotAllowed");
                return;
            }
            // Queued on the application dispatcher so the handler runs after the current call
            // returns.
            Application.Current?.Dispatcher.BeginInvoke(() =>
                SignOutRequired?.Invoke(Loc.T("Err_EmailNotAllowed")));
        }

        public event Action<string>? SignOutRequired;

        /// <summary>
        /// Guards run in order: disposal or an active or stopping run, the email latch, an
        /// exhausted balance, an unsettled earlier session, and for Speak a missing output device.
        /// Only when all pass does a new start begin.
        /// </summary>
        private Task Start(FeatureRun run)
        {
            if (_disposed || run.Active || run.StopTask is { IsCompleted: false })
                return Task.CompletedTask;
            if (_emailNotAllowed)
            {
                // Sign-out is pending; never start paid work (caption or TTS) after the 403.
                OnEmailNotAllowed(run);
                return Task.CompletedTask;
            }
            // Checked only while some run bills, since the live balance is only advancing then.
            // Example: a server figure of 2.0 with Listen billing for 2.5 minutes gives -0.5, so
            // Speak is refused.
            if ((_listen.BilledSinceUtc != null || _speak.BilledSinceUtc != null) && LiveBalance() <= 0)
            {
                Status = Loc.T("St_OutOfMinutesFor", run.Name);
                return Task.CompletedTask;
            }
            // A leftover session id means the last settlement failed; this click retries the
            // settlement through StopFeatureAsync instead of starting.
            if (run.SessionId > 0)
            {
                // An earlier settlement failed; settle and release this run first.
                Status = Loc.T("St_PrevUnsettled", run.Name);
                return StopFeatureAsync(run);
            }
            // Speak needs a cable to play into; a silent refresh may pick one up before the user
            // is told to install it.
            if (run.Feature == LiveFeature.Speak && string.IsNullOrWhiteSpace(OutputDeviceId))
            {
                RefreshDevices();
                if (string.IsNullOrWhiteSpace(OutputDeviceId))
                {
                    Status = Loc.T("St_NeedCable");
                    VirtualCableRequired?.Invoke();
                    return Task.CompletedTask;
                }
            }
            // The previous settlement consumed its own cancellation.
            run.RunCts?.Dispose();
            // Callbacks capture this exact source, so any callback still holding the old source
            // fails PostFor's identity check.
            run.RunCts = new CancellationTokenSource();
            run.PipelineFailure = null;
            // Assigned before RefreshRunState so Active already counts this start; StartCoreAsync
            // runs synchronously up to its first await.
            run.StartTask = StartCoreAsync(run, run.RunCts);
            RefreshRunState();
            return run.StartTask;
        }

        /// <summary>
        /// The steps are local pipeline setup, feedback-loop check, server session, keys and
        /// balance, pipeline start, and heartbeat. Cancellation is checked between the awaits so a
        /// concurrent stop ends the start at the next step. Every failure lands in one catch that
        /// releases the pipeline and settles any session already created.
        /// </summary>
        private async Task StartCoreAsync(FeatureRun run, CancellationTokenSource cts)
        {
            // Paired with EndBusy in the finally block, so IsBusy clears even when the start
            // fails.
            BeginBusy();
            ShowProgress(Loc.T("St_Checking", run.Name));
            var token = cts.Token;
            try
            {
                // Fails before any server call; the message becomes the status text because it is
                // a SpeechPipelineException.
                if (string.IsNullOrWhiteSpace(_authSession.SessionToken))
                    throw new SpeechPipelineException(Loc.T("Err_InvalidLogin"));

                var speak = run.Feature == LiveFeature.Speak;
                var source = GetLanguageCode(speak ? SpeakSourceLanguage : ListenSourceLanguage);
                var target = GetLanguageCode(speak ? SpeakTargetLanguage : ListenTargetLanguage);
                // Listen produces voice only with read-aloud on; without voice output, no
                // synthesis protocol is passed and no voice id is sent to the server.
                bool voiceOut = speak || ListenReadAloud;
                var voice = speak ? SelectedVoice : ListenVoice;
                // null for text-only runs; otherwise the saved id, which may be "my-voice" or
                // null.
                var pickedVoice = voiceOut ? speak ? SpeakVoiceId : ListenVoiceId : null;

                // Stored on the run immediately, so stop and failure paths can find and dispose it
                // even if the start never finishes.
                var pipeline = new LiveSpeechPipeline(voiceOut ? _synthesisProtocol : null, _diagnostics);
                run.Pipeline = pipeline;
                // Listen text gets a speaker prefix when a label is present; Speak text never
                // does.
                pipeline.Transcript += (text, speaker) =>
                    PostFor(run, pipeline, cts, () =>
                    {
                        if (speak) SpeakTranscript = text; else Transcript = Labeled(text, speaker);
                    });
                // Final segments from either feature go into the shared meeting transcript, tagged
                // with their feature.
                pipeline.FinalText += (original, translated, speaker) =>
                    PostFor(run, pipeline, cts, () => Meeting.Add(run.Feature, original, translated, speaker));
                // Options are captured once here, so later changes to custom words, speaker labels
                // or the push-to-talk setting do not reach this run.
                var speechOptions = OptionsFor(run.Feature);
                pipeline.Translation += text =>
                    PostFor(run, pipeline, cts, () =>
                    {
                        if (speak) SpeakTranslation = text; else Translation = text;
                    });

                // A mid-session fault (transport died, provider error, server-side
                // reject) stops the run and settles the server session.
                pipeline.Faulted += message =>
                    Application.Current?.Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        // A fault from a replaced pipeline or an earlier start is ignored. If it
                        // arrives during a start, the stop it triggers cancels the token, and the
                        // start's catch reports PipelineFailure.
                        if (!ReferenceEquals(run.Pipeline, pipeline) || !ReferenceEquals(run.RunCts, cts))
                            return;
                        run.PipelineFailure = message;
                        await StopFeatureAsync(run);
                        Status = Loc.T("St_FeatureMessage", run.Name, message);
                    }));
                // Speak captures the microphone and plays to OutputDeviceId; Listen captures
                // ListenDeviceId and reads aloud to ListenVoiceOutputId.
                pipeline.Prepare(run.Feature,
                    speak ? InputDeviceId : ListenDeviceId,
                    speak ? OutputDeviceId : ListenVoiceOutputId);

                // Re-selection or cable reconnection must not create a TTS -> STT loop.
                EnsureNoFeedbackLoop();

                // A stop that raced this start ends it here, before a paid session is created.
                token.ThrowIfCancellationRequested();
                ShowProgress(Loc.T("St_CreatingSession", run.Name));
                var response = await new AuthService().StartLiveCaptionAsync(_authSession, speak ? "speak" : "listen", voiceOut, pickedVoice);
                // A missing session_id yields 0 and the throw below; a positive id starts the
                // countdown even if a later step fails.
                run.SessionId = response["session_id"]?.Value<int>() ?? 0;
                // Billing time starts on the client clock when the response arrives, not from a
                // server timestamp.
                if (run.SessionId > 0) run.BilledSinceUtc = DateTime.UtcNow;
                if (run.SessionId <= 0)
                    throw new SpeechPipelineException(Loc.T("Err_NoSessionId"));
                token.ThrowIfCancellationRequested();

                // The synthesis key is only requested when this run produces voice.
                var key = _startMapping.TemporaryProviderKey(response);
                var synthesisKey = voiceOut ? _startMapping.TemporarySynthesisKey(response) : null;
                // The threshold is read before UpdateBalance so the balance check it triggers
                // compares against the new limit.
                ReadLowMinutesThreshold(response);
                UpdateBalance(response);
                ShowProgress(Loc.T(speak ? "St_ConnectingSttTts" : "St_ConnectingStt", run.Name));
                var models = _startMapping.Models(response);
                // Example: a response naming a valid stock voice yields that id; one with only a
                // tts_voice_error yields (null, text), and the run falls back to the local stock
                // name and reports it below.
                var (serverVoice, voiceError) = voiceOut ? TtsVoice(response) : (null, null);
                // The server's voice wins; otherwise the local stock name is used, never
                // "my-voice", because the stock fields never hold it.
                await pipeline.StartAsync(key, synthesisKey, run.SessionId,
                    source, target, serverVoice ?? voice,
                    token, models, speechOptions);
                // A stop during pipeline start ends the start here, before the heartbeat begins.
                token.ThrowIfCancellationRequested();
                // The heartbeat starts only once the pipeline runs, so a lost heartbeat always has
                // a running pipeline to stop.
                StartHeartbeat(run, pipeline, cts);
                run.Running = true;
                ShowProgress(speak ? Loc.T("St_SpeakRunning") : Loc.T("St_ListenRunning"));
                // The voice fallback is reported after the running text, so it replaces that
                // progress text and stays visible.
                if (voiceError is not null)
                    Status = Loc.T("St_FeatureMessage", run.Name, Loc.T("Voice_Fallback", voiceError));

                // Logs the own-voice pick as "my-voice" when the server named a voice and
                // "my-voice-fallback" when it did not; other picks log the server or local name,
                // and text-only runs log null.
                _diagnostics.Info(speak ? "START_SPEAK_SUCCESS" : "START_SUCCESS", run.SessionId,
                    new
                    {
                        sttModel = models.Recognition,
                        ttsModel = voiceOut ? models.Synthesis : null,
                        voice = voiceOut ? pickedVoice == "my-voice" ? serverVoice is not null ? "my-voice" : "my-voice-fallback" : serverVoice ?? voice : null
                    });
            }
            catch (EmailNotAllowedException ex)
            {
                // The pipeline and heartbeat are released, but no settlement is attempted on this
                // path, so any session id stays on the run.
                run.Running = false;
                await StopLocalAsync(run);
                _diagnostics.Warning("EMAIL_NOT_ALLOWED", details: new { endpoint = ex.Endpoint, error = "email_not_allowed", feature = run.Feature.ToString() });
                OnEmailNotAllowed(run);
            }
            catch (Exception ex)
            {
                // Running is cleared before teardown so Active depends only on StartTask, which is
                // finishing here.
                run.Running = false;
                await StopLocalAsync(run);
                // Settles only if a session id was obtained; with id 0 TrySettleAsync returns true
                // at once.
                var settled = await TrySettleAsync(run);
                // Precedence: a recorded pipeline fault, then cancellation, then a
                // SpeechPipelineException's own message, then the generic failure text.
                Status = Loc.T("St_FeatureMessage", run.Name, run.PipelineFailure ?? (token.IsCancellationRequested
                    ? Loc.T("St_StartCanceled")
                    : ex is SpeechPipelineException ? ex.Message : Loc.T("St_StartFailed")));
                // The unsettled note is appended to the message, and the kept id makes the next
                // Start retry the settlement.
                if (!settled) Status += Loc.T("St_ServerUnsettled");
                _diagnostics.Error("START_FAILED", run.SessionId <= 0 ? null : run.SessionId,
                    new { errorType = ex.GetType().Name, feature = run.Feature.ToString() });
            }
            finally
            {
                EndBusy();
                RefreshRunState();
            }
        }

        /// The server's voice for this session: (id, null) when it is a valid
        /// stock id, else (null, the server's tts_voice_error text, trimmed to
        /// 200 characters) or (null, null).
        internal static (string? TtsVoiceId, string? VoiceErrorMessage) TtsVoice(Newtonsoft.Json.Linq.JObject response)
        {
            // Only a JSON string counts; a number, null or missing field yields null.
            var rawVoice = response["tts_voice"]?.Type == Newtonsoft.Json.Linq.JTokenType.String
                ? response["tts_voice"]!.Value<string>()!.Trim() : null;
            // Even a valid id is refused when it is "my-voice", so this tuple's voice is always a
            // stock voice.
            var ttsVoice = VoiceCatalog.IsValidId(rawVoice) && rawVoice != "my-voice"
                ? rawVoice : null;
            var raw = response["tts_voice_error"]?.Type == Newtonsoft.Json.Linq.JTokenType.String
                    ? response["tts_voice_error"]!.Value<string>()!.Trim()
                    : null;
            // Example: a 250-character error keeps its first 200 characters plus an ellipsis; an
            // empty or whitespace-only error becomes null.
            string? message = string.IsNullOrEmpty(raw)
                ? null : raw.Length > 200 ? string.Concat(raw.AsSpan(0, 200), "…") : raw;
            // The error text is returned only when no usable voice came back.
            return (ttsVoice, ttsVoice is null ? message : null);
        }

        /// Both runs enabled on one cable is the TTS -> STT loop: the cable is
        /// my speaker into the other feature's microphone. Declared choice only.
        private void EnsureNoFeedbackLoop()
        {
            // The listen pipeline's CaptureDeviceId is read after the starting run called Prepare,
            // so the check covers whichever feature starts second.
            var listenDevice = _listen.Pipeline?.CaptureDeviceId;
            // Throwing inside StartCoreAsync lets its catch release the pipeline and report the
            // loop as the status message.
            if (_speak.Pipeline is not null && !string.IsNullOrEmpty(listenDevice) && listenDevice == OutputDeviceId)
                throw new SpeechPipelineException(Loc.T("Err_FeedbackLoop"));
        }

        /// Only the run that is still current may mutate the UI.
        private void PostFor(FeatureRun run, LiveSpeechPipeline pipeline, CancellationTokenSource cts, Action update)
        {
            // Queued rather than run inline, because pipeline events may arrive on other threads.
            Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                // All three checks are needed: a stopped run has a null pipeline, a restarted run
                // has a new source, and a canceled run must not redraw text that stop has already
                // cleared.
                if (ReferenceEquals(run.Pipeline, pipeline) && ReferenceEquals(run.RunCts, cts) && !cts.IsCancellationRequested)
                    update();
            });
        }

        /// <summary>
        /// Balance updates use PostFor and are tied to this pipeline and source; a lost heartbeat
        /// is tied to this heartbeat instance instead.
        /// </summary>
        private void StartHeartbeat(FeatureRun run, MineTec.Services.LiveSpeechPipeline pipeline, CancellationTokenSource cts)
        {
            var heartbeat = new HeartbeatService("https://www.livecaptions.example/livecaption/heartbeat.php", _authSession, run.SessionId, null);
            run.Heartbeat = heartbeat;
            // Each heartbeat figure becomes the new server balance, and the live balance then
            // subtracts billed time from it.
            heartbeat.RemainingMinutesUpdated += minutes =>
                PostFor(run, pipeline, cts, () => SetServerBalance(minutes));
            heartbeat.HeartbeatLost += _ =>
            {
                Application.Current?.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    // A loss reported by a heartbeat that StopLocalAsync already replaced or
                    // cleared is ignored.
                    if (!ReferenceEquals(run.Heartbeat, heartbeat)) return;
                    // The run stops and settles its session.
                    await StopFeatureAsync(run);
                    Status = Loc.T("St_HeartbeatLost", run.Name);
                }));
            };
            heartbeat.Start();
        }

        /// Stops both features concurrently and settles both sessions — the
        /// shutdown path.
        public async Task StopAsync() =>
            await Task.WhenAll(StopFeatureAsync(_listen), StopFeatureAsync(_speak));

        /// <summary>
        /// Callers share one stop per run: the quota stop, a heartbeat loss, a fault and a user
        /// click all await the same StopCoreAsync, so the session is settled once.
        /// </summary>
        private Task StopFeatureAsync(FeatureRun run)
        {
            if (run.StopTask is { IsCompleted: false }) return run.StopTask;
            // Nothing to release: no start in flight, no running pipeline, and no unsettled
            // session.
            if (!run.Active && run.SessionId <= 0 && run.Pipeline is null) return Task.CompletedTask;
            return run.StopTask = StopCoreAsync(run);
        }

        /// <summary>
        /// The caller's StopTask is assigned only after this returns its first incomplete task;
        /// every step before the first await runs synchronously.
        /// </summary>
        private async Task StopCoreAsync(FeatureRun run)
        {
            // Canceling first makes a racing start throw at its next check, and makes PostFor drop
            // queued text updates.
            run.RunCts?.Cancel();
            ShowProgress(Loc.T("St_Stopping", run.Name));
            // A stop can race the start; let start release its pipeline first.
            if (run.StartTask is { IsCompleted: false })
                await run.StartTask;
            // An interrupted start has already released the pipeline and tried settlement in its
            // own catch, so the steps below may find nothing left to do.
            BeginBusy();
            try
            {
                // Cleared before teardown so IsListening or IsSpeaking drops at once instead of
                // after settlement.
                run.Running = false;
                RefreshRunState();
                await StopLocalAsync(run);
                // Only this feature's text is cleared; the other feature's panel keeps its
                // captions.
                if (run.Feature == LiveFeature.Speak) { SpeakTranscript = ""; SpeakTranslation = ""; }
                else { Transcript = ""; Translation = ""; }
                // A confirmed stop shows the stopped text as progress; an unsettled stop leaves a
                // lasting result message, and the kept id makes the next Start retry it.
                if (await TrySettleAsync(run))
                    ShowProgress(Loc.T("St_Stopped", run.Name));
                else
                    Status = Loc.T("St_StoppedUnsettled", run.Name);
            }
            finally
            {
                EndBusy();
                RefreshRunState();
                // A sign-out deferred by an email rejection is requested once no run is active.
                if (_emailNotAllowed && !_disposed && !_listen.Active && !_speak.Active)
                    Application.Current?.Dispatcher.BeginInvoke(() =>
                        SignOutRequired?.Invoke(Loc.T("Err_EmailNotAllowed")));
            }
        }

        /// <summary>
        /// Pipeline teardown errors are logged and swallowed so the heartbeat below is always
        /// stopped; the heartbeat is disposed even if StopAsync throws.
        /// </summary>
        private async Task StopLocalAsync(FeatureRun run)
        {
            var pipeline = run.Pipeline;
            run.Pipeline = null; // late provider events find no pipeline
            try { if (pipeline is not null) await pipeline.DisposeAsync(); }
            catch (Exception ex) { _diagnostics.Warning("LOCAL_PIPELINE_STOP_ERROR", run.SessionId <= 0 ? null : run.SessionId, new { errorType = ex.GetType().Name }); }
            var heartbeat = run.Heartbeat;
            run.Heartbeat = null;
            // Cleared from the run before stopping, so a HeartbeatLost raised during shutdown
            // fails its identity check.
            if (heartbeat is not null) try { await heartbeat.StopAsync(); } finally { heartbeat.Dispose(); }
        }

        /// True when the server session is confirmed settled (or there was
        /// no session); the id is kept otherwise so the next stop retries.
        private async Task<bool> TrySettleAsync(FeatureRun run)
        {
            // No server session means nothing to settle, which counts as success.
            if (run.SessionId <= 0) return true;
            try
            {
                var response = await new AuthService().StopLiveCaptionAsync(_authSession, run.SessionId);
                // A reply without success true, or with success false, is treated as unsettled;
                // the id and billing start are kept.
                if (response["success"]?.Value<bool>() != true)
                    return false;
                // Remaining stays exclusively server-authored. Never add one minute.
                run.BilledSinceUtc = null; // server settled this run's minutes
                // Billing for this run is cleared first, so the new server figure is not reduced
                // again by this run's elapsed time. Example: server reports 27.5 after a
                // 2.5-minute run, and the display shows 27.5, not 25.0.
                UpdateBalance(response);
                _diagnostics.Info("SERVER_SESSION_STOPPED", run.SessionId);
                // Reset last, so a failure in the lines above still leaves the id for the next
                // retry.
                run.SessionId = 0;
                return true;
            }
            catch (Exception ex)
            {
                _diagnostics.Warning("SERVER_STOP_UNCONFIRMED", run.SessionId, new { errorType = ex.GetType().Name });
                return false;
            }
        }

        // ----- helpers -----

        private void BeginBusy()
        {
            // Each start or stop adds one, so overlapping work keeps IsBusy true until the last
            // finishes.
            _busy++;
            IsBusy = true;
        }

        private void EndBusy()
        {
            // Clamped at zero, so an extra EndBusy cannot leave a negative count that would hold
            // IsBusy after the next BeginBusy.
            if (--_busy <= 0)
            {
                _busy = 0;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Both flags are recomputed from Active, which includes starts in flight, and CanEditAudio
        /// is raised because it reads the same state.
        /// </summary>
        private void RefreshRunState()
        {
            IsListening = _listen.Active;
            IsSpeaking = _speak.Active;
            OnPropertyChanged(nameof(CanEditAudio));
        }

        /// <summary>
        /// remaining_minutes is parsed with the invariant culture and float style; a missing or
        /// unparseable value leaves the balance unchanged.
        /// </summary>
        private void UpdateBalance(Newtonsoft.Json.Linq.JObject response)
        {
            if (decimal.TryParse((response["remaining_minutes"] as JValue)?.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var minutes))
                SetServerBalance(minutes);
        }

        /// The one place the server's remaining-minutes number becomes the
        /// displayed balance: server value minus time billed since, of both
        /// features. Re-derived every second by the ticker and on every start /
        /// settle / heartbeat, so the number moves continuously between them.
        private void SetServerBalance(decimal minutes)
        {
            // Replaces rather than adjusts the figure; the time billed before this call must
            // already be reflected in it, or be cleared as TrySettleAsync does.
            _serverRemaining = minutes;
            ShowLiveBalance();
        }

        /// <summary>
        /// Example: a server figure of 30 with Listen billing for 1.5 minutes and Speak for 0.5
        /// minutes gives 28.0. Both runs draw on the same balance, so their times add up.
        /// </summary>
        private decimal LiveBalance()
        {
            var now = DateTime.UtcNow;
            var balance = _serverRemaining;
            foreach (var run in new[] { _listen, _speak })
                if (run.BilledSinceUtc is { } since)
                    balance -= (decimal)(now - since).TotalMinutes;
            // May be negative; callers clamp it for display or treat <= 0 as exhausted.
            return balance;
        }

        /// <summary>
        /// Called on every tick and every balance change, so the timer state always follows whether
        /// any run bills.
        /// </summary>
        private void ShowLiveBalance()
        {
            var billing = _listen.BilledSinceUtc != null || _speak.BilledSinceUtc != null;
            // Starting an already running DispatcherTimer keeps it running, so calling this on
            // every tick is harmless.
            if (billing) _minuteTimer.Start(); else _minuteTimer.Stop();
            // Rounded to one decimal and never shown below zero; for example, -0.3 is shown as
            // "0".
            RemainingMinutes = Math.Max(0m, Math.Round(LiveBalance(), 1))
                .ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Billing is passed along so the one-shot warning fires only during a paid session,
            // while the badge follows the balance at any time.
            CheckLowMinutes(LiveBalance(), billing);
        }

        /// Once per second while either feature bills: redraw the balance,
        /// warn near zero, and stop at zero. Settlement stays exactly-once
        /// because StopFeatureAsync reuses an in-flight StopCoreAsync.
        private async Task TickMinutesAsync()
        {
            // Redraws first, so the displayed number has reached zero before the stop starts.
            ShowLiveBalance();
            // Example: a balance of -0.01 with Listen active triggers one stop; ticks arriving
            // during its awaits see _quotaStopping and skip.
            if (!_quotaStopping && LiveBalance() <= 0 && (_listen.Active || _speak.Active))
            {
                // Cleared in the finally block, so a later exhausted balance can trigger again
                // even if the stop throws.
                _quotaStopping = true;
                try
                {
                    // Stops and settles both runs, not only the one that ran out, because they
                    // share the balance.
                    await StopAsync();
                    Status = Loc.T("St_OutOfMinutes");
                    ShowLiveBalance();
                }
                finally { _quotaStopping = false; }
            }
        }

        /// <summary>
        /// Idempotent; the second call returns at once.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            // Setting the flag first makes Start, RefreshVoicesAsync and the voice-result handler
            // ignore later calls while shutdown awaits.
            if (_disposed) return;
            _disposed = true;
            Loc.Instance.PropertyChanged -= _locChanged;
            // Stopping the timer before StopAsync prevents a quota stop from racing the shutdown
            // stop.
            _minuteTimer.Stop();
            try { await StopAsync(); }
            finally
            {
                // The sources are disposed only after both stops finish, so no start or stop still
                // uses them.
                _listen.RunCts?.Dispose();
                _speak.RunCts?.Dispose();
                _listen.RunCts = null;
                _speak.RunCts = null;
                // Runs in the finally block, so the logger shuts down even when the stop throws.
                await _diagnostics.ShutdownAsync();
            }
        }

        /// Only text with a known language code is accepted.
        private static string SpeechLanguage(string? stored, string fallback)
        {
            // Example: "Vietnamese (vi)" gives "vi", which is kept if Strings.SpeechLanguageCodes
            // contains it; "xx" or an empty value returns the fallback.
            var code = GetLanguageCode(stored);
            return Strings.SpeechLanguageCodes.Contains(code) ? code : fallback;
        }

        /// <summary>
        /// Takes the text between the last "(" and the last ")", or the whole string when that pair
        /// is missing or out of order, then trims and lowercases. Example: "English (EN)" gives
        /// "en", and "de" gives "de".
        /// </summary>
        private static string GetLanguageCode(string? language)
        {
            if (string.IsNullOrWhiteSpace(language)) return "";
            int start = language.LastIndexOf('(');
            int end = language.LastIndexOf(')');
            return (start < 0 || end <= start ? language : language[(start + 1)..end]).Trim().ToLowerInvariant();
        }

        /// The display name for an anonymous speaker label.
        public string SpeakerName(string speaker) => Loc.T("Who_Speaker", speaker);

        /// The meeting transcript as plain text, resolving speaker labels to
        /// the user's own names for previews, copy, and file export.
        public string MeetingText() =>
            Meeting.ToText(SpeakerName, Loc.T("Who_Me"));

        /// …and as timestamped SRT for export.
        public string MeetingSrt() =>
            Meeting.ToSrt(SpeakerName, Loc.T("Who_Me"));

        /// Summarizes the meeting transcript; returns the summary or a
        /// localized error.
        public async Task<(string? Summary, string? Error)> SummarizeMeetingAsync()
        {
            // An empty transcript is refused locally, so no summary request is sent.
            var text = MeetingText();
            if (string.IsNullOrWhiteSpace(text))
                return (null, Loc.T("Hist_Empty"));
            try
            {
                // The summary request goes out with the UI language as its third argument; a
                // returned balance replaces the server figure.
                var (summary, remaining) = await new AuthService().SummarizeMeetingAsync(_authSession, text, UiLanguage);
                // Active runs keep subtracting their billed time from this new figure.
                if (remaining is { } minutes)
                    SetServerBalance(minutes);
                _diagnostics.Info("SUMMARY_OK", details: new { chars = text.Length });
                return (summary, null);
            }
            catch (MeetingSummaryException ex)
            {
                _diagnostics.Warning("SUMMARY_FAILED", details: new { reason = ex.Reason });
                // Known server reasons map to their own message keys; any other reason gets the
                // generic failure text.
                var key = ex.Reason switch
                {
                    "not_available" => "Sum_NotAvailable",
                    "insufficient_minutes" => "Sum_NoMinutes",
                    "too_long" => "Sum_TooLong",
                    _ => "Sum_Failed",
                };
                return (null, Loc.T(key));
            }
            catch (SessionExpiredException)
            {
                return (null, Loc.T("Err_InvalidLogin"));
            }
            catch (EmailNotAllowedException)
            {
                return (null, Loc.T("Err_EmailNotAllowed"));
            }
            catch (Exception ex)
            {
                _diagnostics.Warning("SUMMARY_FAILED", details: new { reason = ex.GetType().Name });
                return (null, Loc.T("Sum_Failed"));
            }
        }

        /// <summary>
        /// Options are built once per start, so MicOpen keeps the key chosen at that moment even if
        /// PushToTalkKey changes during the session.
        /// </summary>
        private SpeechOptions OptionsFor(LiveFeature feature) => new()
        {
            // Speaker labels apply to Listen only.
            SpeakerLabels = feature == LiveFeature.Listen && ShowSpeakers,
            Context = SpeechContext.Parse(CustomWords),
            MicOpen = feature == LiveFeature.Speak && PushToTalk ? MicKeyDown(PushToTalkKey) : null,
        };

        /// <summary>
        /// Example: speaker "2" and text " hello" give the Who_Speaker text for "2", followed by ":
        /// hello"; with no speaker the text is returned unchanged.
        /// </summary>
        private string Labeled(string text, string? speaker) =>
            speaker is null ? text : SpeakerName(speaker) + ": " + text.TrimStart();

        // ----- push to talk -----

        public IReadOnlyList<PushToTalkKey> PushToTalkKeys => MineTec.Services.PushToTalkKey.All;

        [ObservableProperty, NotifyPropertyChangedFor(nameof(PushToTalkHint))]
        private bool pushToTalk;
        [ObservableProperty, NotifyPropertyChangedFor(nameof(PushToTalkHint))]
        private bool micHeld;

        /// <summary>
        /// Shown only while Speak runs with push-to-talk on and the key is up, so the hint
        /// disappears while the user holds the key.
        /// </summary>
        public string PushToTalkHint =>
            PushToTalk && IsSpeaking && !MicHeld
                ? Loc.T("Ptt_Hold", MineTec.Services.PushToTalkKey.Find(PushToTalkKey).Name)
                : "";

        /// <summary>
        /// The virtual key is resolved once, so the returned check keeps testing that key even if
        /// the setting changes later.
        /// </summary>
        private static Func<bool> MicKeyDown(string keyId)
        {
            var vk = MineTec.Services.PushToTalkKey.Find(keyId).VirtualKey;
            return () => NativeInput.IsKeyDown(vk);
        }

        /// <summary>
        /// Polling runs only while Speak is active with push-to-talk on; when it stops, MicHeld is
        /// reset so the hint does not show a stale held state.
        /// </summary>
        private void UpdatePushToTalkPolling()
        {
            // IsSpeaking is true from the moment a start begins, so polling already runs while the
            // session is still being created.
            bool active = PushToTalk && IsSpeaking;
            if (active && !_pttTimer.IsEnabled) _pttTimer.Start();
            if (!active)
            {
                _pttTimer.Stop();
                MicHeld = false;
            }
            OnPropertyChanged(nameof(PushToTalkHint));
        }

        private void InitTools()
        {
            // Unlike MicOpen, this looks up the current key on every tick, so the indicator
            // follows a changed setting at once.
            _pttTimer.Tick += (_, _) => MicHeld = NativeInput.IsKeyDown(MineTec.Services.PushToTalkKey.Find(PushToTalkKey).VirtualKey);
            // Watches this object's own notifications, so any change to IsSpeaking or PushToTalk,
            // from a setter or from RefreshRunState, re-evaluates the polling.
            PropertyChanged += (_, e) =>
            {
                if (e.PropertyName is nameof(IsSpeaking) or nameof(PushToTalk)) UpdatePushToTalkPolling();
            };
            // Any change that Loc.Instance reports recomputes the hint, which is built from the
            // key's display name.
            _locChanged = (_, _) => OnPropertyChanged(nameof(PushToTalkHint));
            Loc.Instance.PropertyChanged += _locChanged;
        }

        // ----- low-minutes alert -----

        /// Every start refreshes the threshold from its response's
        /// low_minutes_warning (0 to 600).
        private void ReadLowMinutesThreshold(Newtonsoft.Json.Linq.JObject response)
        {
            // Out-of-range or unparseable values keep the previous threshold. A threshold of 0
            // turns the alert off, because no balance can be both above 0 and at most 0.
            if (decimal.TryParse((response["low_minutes_warning"] as JValue)?.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var threshold)
                && threshold >= 0 && threshold <= 600)
                _lowMinutesThreshold = threshold;
        }

        /// <summary>
        /// IsLowMinutes follows the balance on every redraw, while the Status warning fires at most
        /// once per arming and only while a run bills.
        /// </summary>
        private void CheckLowMinutes(decimal balance, bool billing)
        {
            // Example with a threshold of 10: 10.0 and 0.4 are low; 0 and 10.1 are not.
            bool low = balance > 0 && balance <= _lowMinutesThreshold;
            IsLowMinutes = low;
            if (!low)
            {
                // Only a recharge above the threshold re-arms the one-shot;
                // a mid-session refresh never repeats the warning.
                if (balance > _lowMinutesThreshold) _lowMinutesWarned = false;
                return;
            }
            // A low balance seen while nothing bills, for instance after login, sets the badge but
            // leaves the warning armed for the next session.
            if (_lowMinutesWarned || !billing) return;
            _lowMinutesWarned = true;
            // Whole minutes rounded down, but never below 1; for example, 9.7 shows 9 and 0.4
            // shows 1, so a positive balance is never announced as zero.
            Status = Loc.T("St_LowMinutes", Math.Max(1, Math.Floor(balance))
                .ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // ----- update available (a badge and a menu entry, never a silent self-update) -----

        [ObservableProperty, NotifyPropertyChangedFor(nameof(HasUpdate)), NotifyPropertyChangedFor(nameof(UpdateMenuText))]
        private AppUpdate? availableUpdate;
        /// <summary>
        /// Raised along with UpdateMenuText whenever AvailableUpdate changes.
        /// </summary>
        public bool HasUpdate => AvailableUpdate != null;
        /// <summary>
        /// Empty when there is no update; otherwise the Update_Menu text for the first three
        /// components of Latest.
        /// </summary>
        public string UpdateMenuText => AvailableUpdate is { } u ? Loc.T("Update_Menu", u.Latest.ToString(3)) : "";

        /// <summary>
        /// No catch here: a failed check propagates to the caller and leaves AvailableUpdate as it
        /// was.
        /// </summary>
        public async Task<AppUpdate?> CheckForUpdateAsync()
        {
            // A null result clears any update found earlier, which hides the badge.
            var update = await new AuthService().CheckForUpdateAsync();
            AvailableUpdate = update;
            if (update != null)
                _diagnostics.Info("UPDATE_AVAILABLE", details: new { version = update.Latest.ToString(), update.Mandatory });
            return update;
        }
    }
}
