/*
 * Runs the caption window's two live features, Listen and Speak, each tracked by its own
 * FeatureRun record. Starting a feature builds a speech pipeline, opens a billed server session,
 * starts the pipeline with keys from the server's reply, and then starts a heartbeat. Stopping
 * cancels the run's token, waits for any start still in flight, tears down the pipeline and
 * heartbeat locally, and then settles the server session. Pipeline and heartbeat events are posted
 * to the dispatcher and dropped once the run has moved on to another pipeline or token. A
 * one-second timer counts billed time down from the last server balance and stops both features
 * when it reaches zero.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json.Linq;
using NAudio.CoreAudioApi;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MineTec.com.Models;
using MineTec.com.Services;
using MineTec.Localization;
using MineTec.Services;

namespace MineTec.ViewModels;

public partial class MainViewModel : ObservableObject, IAsyncDisposable
{
    private readonly AuthSession _authSession;
    private readonly ILiveCaptionStartMapping _startMapping;
    private readonly ISpeechSynthesisProtocol _synthesisProtocol;
    private readonly DiagnosticLogger _diagnostics;
    /// <summary>
    /// Count of overlapping start and stop operations; IsBusy stays true until the count falls back
    /// to zero.
    /// </summary>
    private int _busy;
    private readonly FeatureRun _listen = new(LiveFeature.Listen);
    private readonly FeatureRun _speak = new(LiveFeature.Speak);
    /// <summary>
    /// Last balance the server reported. LiveBalance subtracts the minutes elapsed locally for each
    /// billed run from this value.
    /// </summary>
    private decimal _serverRemaining;
    /// <summary>
    /// ShowLiveBalance starts this timer only while some run has BilledSinceUtc set, and stops it
    /// otherwise.
    /// </summary>
    private readonly DispatcherTimer _minuteTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private bool _disposed;

    public IReadOnlyList<LanguageOption> Languages { get; } =
        Strings.SpeechLanguageCodes.Select(c => new LanguageOption(c)).ToArray();
    /// <summary>
    /// Restore accepts a stored voice only if it appears in this list; otherwise it falls back to
    /// Adrian or Emma.
    /// </summary>
    public ObservableCollection<string> Voices { get; } = new(
        ["Adrian", "Daniel", "Noah", "Jack", "Owen", "Kenji", "Rafael", "Mateo", "Oliver", "Arthur", "Cooper", "Mason", "Arjun", "Rohan", "Maya", "Nina", "Emma", "Claire", "Grace", "Mina", "Lucia", "Sofia", "Isla", "Victoria", "Ruby", "Elise", "Priya", "Meera"]);
    public ObservableCollection<AudioEndpoint> InputDevices { get; } = [];
    public ObservableCollection<AudioEndpoint> OutputDevices { get; } = [];
    public ObservableCollection<AudioEndpoint> ListenDevices { get; } = [];

    /// <summary>
    /// The order matters: settings are restored before RefreshDevices so that the stored device ids
    /// are the ones kept or defaulted, and _ready is set last so the read-aloud warning cannot fire
    /// during construction. Toggle and stop commands allow concurrent execution so that a stop can
    /// run while a start is still awaiting.
    /// </summary>
    public MainViewModel(
        AuthSession session,
        ILiveCaptionStartMapping? startMapping = null,
        ISpeechSynthesisProtocol? synthesisProtocol = null)
    {
        _authSession = session ?? throw new ArgumentNullException(nameof(session));
        _startMapping = startMapping ?? new ExistingTemporaryKeyMapping();
        _synthesisProtocol = synthesisProtocol ?? new SonioxSynthesisProtocol();
        _diagnostics = new DiagnosticLogger(
            "https://captions.example/livecaption/diagnostic-log.php",
            () => session.SessionToken);
        SetServerBalance(session.RemainingMinutes);
        _minuteTimer.Tick += async (_, _) => await TickMinutesAsync();
        RestoreSettings(SettingsService.Load());
        var concurrent = AsyncRelayCommandOptions.AllowConcurrentExecutions;
        ToggleListenCommand = new AsyncRelayCommand(() => ToggleAsync(_listen), concurrent);
        ToggleSpeakCommand = new AsyncRelayCommand(() => ToggleAsync(_speak), concurrent);
        StopCommand = new AsyncRelayCommand(StopAsync, concurrent);
        RefreshDevicesCommand = new RelayCommand(() => RefreshDevices(true));
        InstallVirtualCableCommand = new AsyncRelayCommand(InstallVirtualCableAsync);
        RefreshDevices();
        _ready = true;
    }

    public string UserId => _authSession.UserId;
    /// <summary>
    /// A progress message is hidden while a feature is running, but any other message stays
    /// visible. For example, the "running" progress text is hidden once IsListening is true, while
    /// an error assigned through Status still shows.
    /// </summary>
    public bool StatusVisible
    {
        get => !string.IsNullOrEmpty(Status) && (!_statusIsProgress || (!IsListening && !IsSpeaking));
    }

    /// <summary>
    /// The flag is set before the assignment so OnStatusChanged records the text as progress. It is
    /// set again afterwards because assigning the same text again raises no change, and then
    /// OnStatusChanged never runs.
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
    /// Active also counts a start that has not finished, so devices stay locked from the first
    /// click onward.
    /// </summary>
    public bool CanEditAudio => !_listen.Active && !_speak.Active && !IsBusy;

    public event Action? VirtualCableRequired;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusVisible))] private bool isListening;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusVisible))] private bool isSpeaking;
    private bool _nextStatusIsProgress;
    /// <summary>
    /// The generated Status setter runs OnStatusChanged, which marks any text assigned directly as
    /// non-progress.
    /// </summary>
    [ObservableProperty] private string transcript = "", translation = "", speakTranscript = "", speakTranslation = "", remainingMinutes = "0", status = Loc.T("St_Ready"), uiLanguage = "en";
    /// <summary>
    /// Starts as true, so the initial Ready text counts as progress.
    /// </summary>
    private bool _statusIsProgress = true;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowTranslation))]
    private string listenSourceLanguage = "en";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowTranslation))]
    private string listenTargetLanguage = "vi";
    [ObservableProperty]
    private string speakSourceLanguage = "vi";
    [ObservableProperty]
    private string speakTargetLanguage = "en";
    [ObservableProperty]
    private string selectedVoice = "Adrian";
    [ObservableProperty]
    private string listenDeviceId = "";
    [ObservableProperty] private bool isInstallingVirtualCable;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanEditAudio))] private bool isBusy;
    [ObservableProperty]
    private bool listenReadAloud;
    [ObservableProperty]
    private string listenVoice = "Emma";
    [ObservableProperty]
    private string listenVoiceOutputId = "";
    [ObservableProperty]
    private string inputDeviceId = "";
    [ObservableProperty]
    private string outputDeviceId = "";
    [ObservableProperty]
    private double windowWidth = 700, windowHeight = 150;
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

    /// <summary>
    /// Consumes the one-shot flag, so only ShowProgress produces progress text.
    /// </summary>
    partial void OnStatusChanged(string value)
    {
        _statusIsProgress = _nextStatusIsProgress;
        _nextStatusIsProgress = false;
        OnPropertyChanged(nameof(StatusVisible));
    }

    partial void OnUiLanguageChanged(string value) => Loc.Instance.SetLanguage(value);

    partial void OnListenReadAloudChanged(bool value)
    {
        // This warning is skipped during construction and Restore, so loading a saved setting does
        // not overwrite the status.
        if (value && _ready && !_restoring && !HasVirtualCable) Status = Loc.T("St_NoCableReadAloud");
    }

    partial void OnTranscriptFontColorChanged(string value) => OnPropertyChanged(nameof(TranscriptFontBrush));

    partial void OnTranslationFontColorChanged(string value) => OnPropertyChanged(nameof(TranslationFontBrush));

    partial void OnBackgroundColorChanged(string value)
    {
        OnPropertyChanged(nameof(BackgroundBrush));
        OnPropertyChanged(nameof(BackgroundOpacity));
    }

    /// <summary>
    /// Compares extracted codes, so "English (en)" and "en" count as the same language and the
    /// translation line is hidden.
    /// </summary>
    public bool ShowTranslation => GetLanguageCode(ListenSourceLanguage) != GetLanguageCode(ListenTargetLanguage);
    public Brush TranscriptFontBrush => ConvertToBrush(TranscriptFontColor);
    public Brush TranslationFontBrush => ConvertToBrush(TranslationFontColor);
    public Brush BackgroundBrush => ConvertToBrush(BackgroundColor);
    public IReadOnlyList<string> BackgroundPresets => CaptionColors.BackgroundPresets;
    public double BackgroundOpacity
    {
        get => CaptionColors.OpacityPercent(BackgroundColor);
        // CaptionColors returns null when the color cannot be adjusted, and that result is
        // ignored. The inequality check keeps an unchanged value from raising another change
        // notification.
        set
        {
            var color = CaptionColors.WithOpacity(BackgroundColor, value);
            if (color != null && color != BackgroundColor) BackgroundColor = color;
        }
    }
    public IAsyncRelayCommand ToggleListenCommand { get; }
    public IAsyncRelayCommand ToggleSpeakCommand { get; }
    public IAsyncRelayCommand StopCommand { get; }
    public IRelayCommand RefreshDevicesCommand { get; }
    public IAsyncRelayCommand InstallVirtualCableCommand { get; }
    private bool HasVirtualCable => AudioCaptureService.FindVirtualCableInput(OutputDevices) != null;

    /// <summary>
    /// Does nothing while a feature is active or busy. The selected ids are copied first because
    /// clearing a bound collection can reset its selection; they are written back afterwards, on
    /// success and on failure alike.
    /// </summary>
    public void RefreshDevices(bool announce = false)
    {
        if (!CanEditAudio) return;
        var listenId = ListenDeviceId;
        var voiceId = ListenVoiceOutputId;
        var inputId = InputDeviceId;
        var outputId = OutputDeviceId;
        try
        {
            var inputs = AudioCaptureService.Enumerate(DataFlow.Capture);
            var outputs = AudioCaptureService.Enumerate(DataFlow.Render);
            // An empty input selection takes the system default capture device, but only when at
            // least one capture device exists.
            if (string.IsNullOrEmpty(inputId) && inputs.Count > 0) inputId = AudioCaptureService.DefaultId(DataFlow.Capture);
            var cable = AudioCaptureService.FindVirtualCableInput(outputs);
            // An empty output selection takes the virtual cable if one is found, which is the
            // device that Speak writes into.
            if (string.IsNullOrEmpty(outputId) && cable != null) outputId = cable.Id;
            ReplaceDevices(InputDevices, inputs, inputId);
            ReplaceDevices(OutputDevices, outputs, outputId);
            // The entry with an empty id stands for the default speaker and is always placed
            // first.
            ReplaceDevices(ListenDevices, [new AudioEndpoint("", Loc.T("Dev_DefaultSpeaker")), .. outputs], listenId);
            ListenDeviceId = listenId;
            ListenVoiceOutputId = voiceId;
            InputDeviceId = inputId;
            OutputDeviceId = outputId;
            if (announce) Status = cable == null ? Loc.T("St_NoCable") : Loc.T("St_DevicesUpdated");
        }
        catch
        {
            ListenDeviceId = listenId;
            ListenVoiceOutputId = voiceId;
            InputDeviceId = inputId;
            OutputDeviceId = outputId;
            Status = Loc.T("St_DevicesFailed");
        }
    }

    /// <summary>
    /// Keeps a selected device visible after it goes missing. If "X" is selected but not
    /// enumerated, an extra entry with id "X" and the disconnected label is added, so the binding
    /// still has a match.
    /// </summary>
    private static void ReplaceDevices(
        ObservableCollection<AudioEndpoint> target,
        IReadOnlyList<AudioEndpoint> devices,
        string selectedId)
    {
        target.Clear();
        foreach (var device in devices) target.Add(device);
        if (!string.IsNullOrEmpty(selectedId) && devices.All(d => d.Id != selectedId))
            target.Add(new AudioEndpoint(selectedId, Loc.T("Dev_Disconnected")));
    }

    private async Task InstallVirtualCableAsync()
    {
        // Prevents a second install while one is running; the command also disallows concurrent
        // runs.
        if (IsInstallingVirtualCable) return;
        IsInstallingVirtualCable = true;
        try
        {
            // Progress<string> posts each report to the context it was created on, here the UI
            // thread, so Status can be set safely.
            var progress = new Progress<string>(m => Status = m);
            var result = await VirtualCableInstaller.InstallAsync(progress);
            Status = result switch
            {
                VirtualCableInstallResult.AlreadyInstalled => Loc.T("Cable_Already"),
                VirtualCableInstallResult.Installed => Loc.T("Cable_Installed"),
                VirtualCableInstallResult.RebootRequired => Loc.T("Cable_Reboot"),
                VirtualCableInstallResult.Canceled => Loc.T("Cable_Canceled"),
                _ => Loc.T("Cable_Manual")
            };
            // Devices are re-enumerated only after a successful install; a reboot result leaves
            // the lists as they were.
            if (result == VirtualCableInstallResult.Installed)
                RefreshDevices();
        }
        finally
        {
            IsInstallingVirtualCable = false;
        }
    }

    /// <summary>
    /// SelectedInputLanguage and SelectedOutputLanguage mirror the Listen pair, and Restore reads
    /// them as fallbacks.
    /// </summary>
    public AppSettings CaptureSettings() => new()
    {
        UiLanguage = UiLanguage,
        SelectedInputLanguage = ListenSourceLanguage,
        SelectedOutputLanguage = ListenTargetLanguage,
        ListenSourceLanguage = ListenSourceLanguage,
        ListenTargetLanguage = ListenTargetLanguage,
        SpeakSourceLanguage = SpeakSourceLanguage,
        SpeakTargetLanguage = SpeakTargetLanguage,
        SelectedVoice = SelectedVoice,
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
        BackgroundColor = BackgroundColor
    };

    /// <summary>
    /// _restoring is reset in finally, so a Restore that throws cannot leave the read-aloud warning
    /// switched off.
    /// </summary>
    public void RestoreSettings(AppSettings s)
    {
        _restoring = true;
        try
        {
            Restore(s);
        }
        finally
        {
            _restoring = false;
        }
    }

    private void Restore(AppSettings s)
    {
        UiLanguage = Loc.Normalize(s.UiLanguage);
        // Fallback chain: a stored ListenSourceLanguage is used if it is a valid code, otherwise
        // SelectedInputLanguage, otherwise "en". Speak falls back to the reverse pair, so its
        // source defaults to the old output language.
        var oldIn = SpeechLanguage(s.SelectedInputLanguage, "en");
        var oldOut = SpeechLanguage(s.SelectedOutputLanguage, "vi");
        ListenSourceLanguage = SpeechLanguage(s.ListenSourceLanguage, oldIn);
        ListenTargetLanguage = SpeechLanguage(s.ListenTargetLanguage, oldOut);
        SpeakSourceLanguage = SpeechLanguage(s.SpeakSourceLanguage, oldOut);
        SpeakTargetLanguage = SpeechLanguage(s.SpeakTargetLanguage, oldIn);
        SelectedVoice = Voices.Contains(s.SelectedVoice ?? "") ? s.SelectedVoice! : "Adrian";
        ListenDeviceId = s.ListenDeviceId ?? "";
        ListenReadAloud = s.ListenReadAloud;
        ListenVoice = Voices.Contains(s.ListenVoice ?? "") ? s.ListenVoice! : "Emma";
        ListenVoiceOutputId = s.ListenVoiceOutputId ?? "";
        InputDeviceId = s.InputDeviceId ?? "";
        OutputDeviceId = s.OutputDeviceId ?? "";
        // Sizes are copied without range checks; ValidateSettings is the place that enforces
        // limits.
        WindowWidth = s.WindowWidth; WindowHeight = s.WindowHeight;
        TranscriptFontFamily = s.TranscriptFontFamily ?? "Segoe UI";
        TranscriptFontSize = s.TranscriptFontSize;
        TranscriptFontColor = s.TranscriptFontColor ?? "White";
        TranslationFontFamily = s.TranslationFontFamily ?? "Segoe UI";
        TranslationFontSize = s.TranslationFontSize;
        TranslationFontColor = s.TranslationFontColor ?? "Yellow";
        BackgroundColor = s.BackgroundColor ?? "#CC000000";
    }

    /// <summary>
    /// Bounds are a window of at least 700 by 150, which is the default size, font sizes from 8 to
    /// 100, and colors that BrushConverter can parse. A NaN width fails the IsFinite test before
    /// any comparison is made.
    /// </summary>
    public bool ValidateSettings() =>
        double.IsFinite(WindowWidth) && WindowWidth >= 700 &&
        double.IsFinite(WindowHeight) && WindowHeight >= 150 &&
        double.IsFinite(TranscriptFontSize) && TranscriptFontSize is >= 8 and <= 100 &&
        double.IsFinite(TranslationFontSize) && TranslationFontSize is >= 8 and <= 100 &&
        !string.IsNullOrWhiteSpace(TranscriptFontFamily) && !string.IsNullOrWhiteSpace(TranslationFontFamily) &&
        IsValidColor(TranscriptFontColor) && IsValidColor(TranslationFontColor) && IsValidColor(BackgroundColor);

    public void SaveSettings() => SettingsService.Save(CaptureSettings());

    /// <summary>
    /// Any color that cannot be parsed renders as white instead of throwing inside a binding.
    /// </summary>
    private static Brush ConvertToBrush(string color)
    {
        try { return new BrushConverter().ConvertFromString(color) as Brush ?? Brushes.White; }
        catch { return Brushes.White; }
    }

    private static bool IsValidColor(string color)
    {
        try { return !string.IsNullOrWhiteSpace(color) && new BrushConverter().ConvertFromString(color) is Brush; }
        catch { return false; }
    }

    private bool _ready, _restoring;
    /// <summary>
    /// A toggle during a pending start counts as active, so it cancels the start.
    /// </summary>
    private Task ToggleAsync(FeatureRun run) => run.Active ? StopFeatureAsync(run) : Start(run);
    /// <summary>
    /// Once set, this flag is never cleared. Every later Start goes to OnEmailNotAllowed instead of
    /// starting.
    /// </summary>
    private bool _emailNotAllowed;
    /// <summary>
    /// Clears the stored session and ignores any error while doing so. If the other feature is
    /// still active, only a message is shown; StopCoreAsync raises the sign-out once both features
    /// are inactive.
    /// </summary>
    private void OnEmailNotAllowed(FeatureRun run)
    {
        _emailNotAllowed = true;
        try { AuthSessionStore.Clear(); } catch { }
        if ((run == _listen ? _speak : _listen).Active) { Status = Loc.T("Err_EmailNotAllowed"); return; }
        Application.Current?.Dispatcher.BeginInvoke(
            () => SignOutRequired?.Invoke(Loc.T("Err_EmailNotAllowed")));
    }
    public event Action<string>? SignOutRequired;
    /// <summary>
    /// Guards run in this order: disposed, already active, or still stopping; then the sign-out
    /// flag; then a local quota check, which applies only while some run is already billing. A run
    /// with an unsettled session is stopped instead of started. Speak needs an output device, and a
    /// refresh may select the cable automatically.
    /// </summary>
    private Task Start(FeatureRun run)
    {
        if (_disposed || run.Active || run.StopTask is { IsCompleted: false }) return Task.CompletedTask;
        if (_emailNotAllowed) { OnEmailNotAllowed(run); return Task.CompletedTask; }
        if ((_listen.BilledSinceUtc.HasValue || _speak.BilledSinceUtc.HasValue) && LiveBalance() <= 0m)
        { Status = Loc.T("St_OutOfMinutesFor", run.Name); return Task.CompletedTask; }
        if (run.SessionId > 0)
        {
            Status = Loc.T("St_PrevUnsettled", run.Name);
            return StopFeatureAsync(run);
        }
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

        // A new token source per run lets PostFor and the Faulted handler tell this run's events
        // apart from those of an earlier run.
        run.RunCts?.Dispose();
        run.RunCts = new CancellationTokenSource();
        run.PipelineFailure = null;
        // StartTask is assigned before RefreshRunState so that Active is already true when
        // IsListening or IsSpeaking is published.
        run.StartTask = StartCoreAsync(run, run.RunCts);
        RefreshRunState();
        return run.StartTask;
    }

    private async Task StartCoreAsync(FeatureRun run, CancellationTokenSource cts)
    {
        BeginBusy();
        ShowProgress(Loc.T("St_Checking", run.Name));
        var token = cts.Token;
        try
        {
            // Throws before any server call is made, so the catch below has no session to settle.
            if (string.IsNullOrWhiteSpace(_authSession.SessionToken))
                throw new SpeechPipelineException(Loc.T("Err_InvalidLogin"));
            var speak = run.Feature == LiveFeature.Speak;
            var source = GetLanguageCode(speak ? SpeakSourceLanguage : ListenSourceLanguage);
            var target = GetLanguageCode(speak ? SpeakTargetLanguage : ListenTargetLanguage);
            // Speak always synthesizes speech; Listen does so only with read-aloud turned on.
            var voiceOut = speak || ListenReadAloud;
            var voice = speak ? SelectedVoice : ListenVoice;
            var pipeline = new LiveSpeechPipeline(
                voiceOut ? _synthesisProtocol : null, _diagnostics);
            // Assigned before the handlers are attached, so their reference checks match this
            // pipeline.
            run.Pipeline = pipeline;
            pipeline.Transcript += text => PostFor(run, pipeline, cts, () =>
            {
                if (speak) SpeakTranscript = text; else Transcript = text;
            });
            pipeline.Translation += text => PostFor(run, pipeline, cts, () =>
            {
                if (speak) SpeakTranslation = text; else Translation = text;
            });
            // The failure message is stored before stopping, so a start that is still in flight
            // reports it instead of a generic message. Status is set after the stop so it replaces
            // the Stopped progress text.
            pipeline.Faulted += message =>
                Application.Current?.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    if (!ReferenceEquals(run.Pipeline, pipeline) || !ReferenceEquals(run.RunCts, cts)) return;
                    run.PipelineFailure = message;
                    await StopFeatureAsync(run);
                    Status = Loc.T("St_FeatureMessage", run.Name, message);
                }));
            pipeline.Prepare(run.Feature, speak ? InputDeviceId : ListenDeviceId,
                speak ? OutputDeviceId : ListenVoiceOutputId);
            // Checked after Prepare so that, when Listen starts, the device of its new pipeline is
            // compared.
            EnsureNoFeedbackLoop();
            token.ThrowIfCancellationRequested();
            ShowProgress(Loc.T("St_CreatingSession", run.Name));
            var auth = new AuthService();
            var start = await auth.StartLiveCaptionAsync(_authSession, speak ? "speak" : "listen", voiceOut);
            // Billing time starts as soon as a session id exists. If a later step fails, the catch
            // settles the session through TrySettleAsync.
            run.SessionId = start["session_id"]?.Value<int>() ?? 0;
            if (run.SessionId > 0) run.BilledSinceUtc = DateTime.UtcNow;
            if (run.SessionId <= 0) throw new SpeechPipelineException(Loc.T("Err_NoSessionId"));
            token.ThrowIfCancellationRequested();
            var providerKey = _startMapping.TemporaryProviderKey(start);
            var synthesisKey = voiceOut ? _startMapping.TemporarySynthesisKey(start) : null;
            UpdateBalance(start);
            ShowProgress(Loc.T(speak ? "St_ConnectingSttTts" : "St_ConnectingStt", run.Name));
            var models = _startMapping.Models(start);
            await pipeline.StartAsync(providerKey, synthesisKey,
                run.SessionId, source, target, voice, token, models);
            token.ThrowIfCancellationRequested();
            // The heartbeat starts only after the pipeline is running, and Running is set last, so
            // Active stays true through StartTask until then.
            StartHeartbeat(run, pipeline, cts);
            run.Running = true;
            ShowProgress(speak ? Loc.T("St_SpeakRunning") : Loc.T("St_ListenRunning"));
            _diagnostics.Info(
                speak ? "START_SPEAK_SUCCESS" : "START_SUCCESS",
                run.SessionId, new { recognitionModel = models.Recognition,
                synthesisModel = voiceOut ? models.Synthesis : null });
        }
        catch (EmailNotAllowedException ex)
        {
            // Stops local resources only, then defers sign-out to OnEmailNotAllowed.
            run.Running = false;
            await StopLocalAsync(run);
            _diagnostics.Warning("EMAIL_NOT_ALLOWED", null, new { endpoint = ex.Endpoint,
                reason = "email_not_allowed", detail = run.Feature.ToString() });
            OnEmailNotAllowed(run);
        }
        catch (Exception ex)
        {
            run.Running = false;
            await StopLocalAsync(run);
            var stopped = await TrySettleAsync(run);
            // The message is chosen in this order: the pipeline's own failure, cancellation, the
            // text of a SpeechPipelineException, and finally the generic start-failed text. A
            // notice is appended if the session could not be settled.
            Status = Loc.T("St_FeatureMessage", run.Name,
                run.PipelineFailure ?? (token.IsCancellationRequested ? Loc.T("St_StartCanceled") :
                (ex as SpeechPipelineException)?.Message ?? Loc.T("St_StartFailed")));
            if (!stopped) Status += Loc.T("St_ServerUnsettled");
            _diagnostics.Error("START_FAILED", run.SessionId > 0 ? run.SessionId : (int?)null,
                new { exception = ex.GetType().Name, feature = run.Feature.ToString() });
        }
        finally
        {
            // Ends the busy count on every path, matching the BeginBusy at the top of this method.
            EndBusy();
            RefreshRunState();
        }
    }

    /// <summary>
    /// Refuses to run when Speak writes to the same device that Listen captures from, because
    /// synthesized speech would then be transcribed again.
    /// </summary>
    private void EnsureNoFeedbackLoop()
    {
        var captured = _listen.Pipeline?.CaptureDeviceId;
        if (_speak.Pipeline != null && !string.IsNullOrEmpty(captured) && captured == OutputDeviceId)
            throw new SpeechPipelineException(Loc.T("Err_FeedbackLoop"));
    }

    /// <summary>
    /// Drops updates from a superseded pipeline or token, and any that arrive after cancellation.
    /// </summary>
    private void PostFor(
        FeatureRun run, LiveSpeechPipeline pipeline, CancellationTokenSource cts, Action update) =>
        Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            if (ReferenceEquals(run.Pipeline, pipeline) && ReferenceEquals(run.RunCts, cts)
                && !cts.IsCancellationRequested)
                update();
        });

    private void StartHeartbeat(
        FeatureRun run, LiveSpeechPipeline pipeline, CancellationTokenSource cts)
    {
        var heartbeat = new HeartbeatService(
            "https://captions.example/livecaption/heartbeat.php",
            _authSession, run.SessionId);
        run.Heartbeat = heartbeat;
        heartbeat.RemainingMinutesUpdated += minutes => PostFor(run, pipeline, cts, () => SetServerBalance(minutes));
        heartbeat.HeartbeatLost += _ =>
            Application.Current?.Dispatcher.BeginInvoke(new Action(async () =>
            {
                // Ignores a loss reported by a heartbeat that has already been replaced or
                // detached.
                if (!ReferenceEquals(run.Heartbeat, heartbeat)) return;
                await StopFeatureAsync(run);
                Status = Loc.T("St_HeartbeatLost", run.Name);
            }));
        heartbeat.Start();
    }

    /// <summary>
    /// Stops both features in parallel; each feature shares its own stop task.
    /// </summary>
    public async Task StopAsync() => await Task.WhenAll(StopFeatureAsync(_listen), StopFeatureAsync(_speak));
    /// <summary>
    /// Repeated calls return the stop already in progress. A run with no activity, no session and
    /// no pipeline needs no stop.
    /// </summary>
    private Task StopFeatureAsync(FeatureRun run)
    {
        if (run.StopTask is { IsCompleted: false }) return run.StopTask;
        if (!run.Active && run.SessionId <= 0 && run.Pipeline == null) return Task.CompletedTask;
        run.StopTask = StopCoreAsync(run);
        return run.StopTask;
    }

    /// <summary>
    /// Cancelling first lets a pending start abort at its next checkpoint. Awaiting it means its
    /// catch has already disposed and settled before local teardown runs again, which is harmless
    /// because Pipeline and Heartbeat are nulled.
    /// </summary>
    private async Task StopCoreAsync(FeatureRun run)
    {
        run.RunCts?.Cancel();
        ShowProgress(Loc.T("St_Stopping", run.Name));
        if (run.StartTask is { IsCompleted: false } starting) await starting;
        BeginBusy();
        try
        {
            run.Running = false;
            RefreshRunState();
            await StopLocalAsync(run);
            // Only the stopped feature's text is cleared.
            if (run.Feature == LiveFeature.Speak) { SpeakTranscript = ""; SpeakTranslation = ""; }
            else { Transcript = ""; Translation = ""; }
            if (await TrySettleAsync(run)) ShowProgress(Loc.T("St_Stopped", run.Name));
            else Status = Loc.T("St_StoppedUnsettled", run.Name);
        }
        finally
        {
            EndBusy();
            RefreshRunState();
            // Completes a deferred sign-out once no feature remains active.
            if (_emailNotAllowed && !_disposed && !_listen.Active && !_speak.Active)
                Application.Current?.Dispatcher.BeginInvoke(
                    () => SignOutRequired?.Invoke(Loc.T("Err_EmailNotAllowed")));
        }
    }

    /// <summary>
    /// Both fields are nulled before disposal, so late events fail their reference checks. Pipeline
    /// disposal errors are logged and swallowed; errors from heartbeat.StopAsync propagate, but
    /// Dispose still runs.
    /// </summary>
    private async Task StopLocalAsync(FeatureRun run)
    {
        var pipeline = run.Pipeline;
        run.Pipeline = null;
        try
        {
            if (pipeline != null) await pipeline.DisposeAsync();
        }
        catch (Exception ex)
        {
            _diagnostics.Warning("LOCAL_PIPELINE_STOP_ERROR", run.SessionId > 0 ? run.SessionId : (int?)null,
                new { exception = ex.GetType().Name });
        }
        var heartbeat = run.Heartbeat;
        run.Heartbeat = null;
        if (heartbeat != null)
        {
            try { await heartbeat.StopAsync(); }
            finally { heartbeat.Dispose(); }
        }
    }

    /// <summary>
    /// Returns true when there is nothing to settle. On failure SessionId and BilledSinceUtc are
    /// kept, so the countdown continues and the next Start stops the session instead of opening a
    /// new one.
    /// </summary>
    private async Task<bool> TrySettleAsync(FeatureRun run)
    {
        if (run.SessionId <= 0) return true;
        try
        {
            var response = await new AuthService().StopLiveCaptionAsync(_authSession, run.SessionId);
            if (!(response["success"]?.Value<bool>() ?? false)) return false;
            run.BilledSinceUtc = null;
            UpdateBalance(response);
            _diagnostics.Info("SERVER_SESSION_STOPPED", run.SessionId);
            run.SessionId = 0;
            return true;
        }
        catch (Exception ex)
        {
            _diagnostics.Warning("SERVER_STOP_UNCONFIRMED", run.SessionId,
                new { exception = ex.GetType().Name });
            return false;
        }
    }

    private void BeginBusy() { _busy++; IsBusy = true; }
    private void EndBusy() { if (--_busy <= 0) { _busy = 0; IsBusy = false; } }

    private void RefreshRunState()
    {
        IsListening = _listen.Active;
        IsSpeaking = _speak.Active;
        OnPropertyChanged(nameof(CanEditAudio));
    }

    /// <summary>
    /// Parses with invariant culture, so "12.5" becomes 12.5. A missing or non-numeric value leaves
    /// the balance unchanged.
    /// </summary>
    private void UpdateBalance(JObject response)
    {
        if (decimal.TryParse((response["remaining_minutes"] as JValue)?.ToString(CultureInfo.InvariantCulture),
            NumberStyles.Float, CultureInfo.InvariantCulture, out var m)) SetServerBalance(m);
    }

    private void SetServerBalance(decimal minutes)
    {
        _serverRemaining = minutes;
        ShowLiveBalance();
    }

    /// <summary>
    /// Example: a server balance of 10, Listen billed for 3 minutes and Speak for 1.5 minutes gives
    /// 5.5.
    /// </summary>
    private decimal LiveBalance()
    {
        var now = DateTime.UtcNow;
        var used = 0m;
        foreach (var run in new[] { _listen, _speak })
            if (run.BilledSinceUtc is { } since) used += (decimal)(now - since).TotalMinutes;
        return _serverRemaining - used;
    }

    /// <summary>
    /// Rounds to one decimal and clamps at zero, so a live balance of -0.24 shows as "0".
    /// </summary>
    private void ShowLiveBalance()
    {
        if (_listen.BilledSinceUtc.HasValue || _speak.BilledSinceUtc.HasValue) _minuteTimer.Start();
        else _minuteTimer.Stop();
        RemainingMinutes = Math.Max(0m, Math.Round(LiveBalance(), 1))
            .ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Prevents overlapping quota stops when ticks arrive during an await.
    /// </summary>
    private bool _quotaStopping;
    private async Task TickMinutesAsync()
    {
        ShowLiveBalance();
        // Stops only when the balance is exhausted and some feature is active.
        if (_quotaStopping || LiveBalance() > 0m || (!_listen.Active && !_speak.Active)) return;
        _quotaStopping = true;
        try
        {
            await StopAsync();
            Status = Loc.T("St_OutOfMinutes");
            ShowLiveBalance();
        }
        finally
        {
            _quotaStopping = false;
        }
    }

    /// <summary>
    /// Stops both features before their token sources are disposed. The diagnostic logger is shut
    /// down last so that stop events can still be logged.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;
        _disposed = true;
        _minuteTimer.Stop();
        try { await StopAsync(); }
        finally
        {
            _listen.RunCts?.Dispose(); _speak.RunCts?.Dispose();
            _listen.RunCts = null; _speak.RunCts = null;
            await _diagnostics.ShutdownAsync();
        }
    }

    /// <summary>
    /// Returns the stored code only if it is a supported speech language, otherwise the fallback.
    /// </summary>
    private static string SpeechLanguage(string? stored, string fallback)
    {
        var code = GetLanguageCode(stored);
        return Strings.SpeechLanguageCodes.Contains(code) ? code : fallback;
    }

    /// <summary>
    /// Takes the text inside the last pair of parentheses, if there is one, then trims and
    /// lowercases it. "English (EN)" gives "en", "fr" stays "fr", and null gives an empty string.
    /// </summary>
    private static string GetLanguageCode(string? language)
    {
        if (string.IsNullOrWhiteSpace(language)) return "";
        var start = language.LastIndexOf('(');
        var end = language.LastIndexOf(')');
        return (start >= 0 && end > start ? language[(start + 1)..end] : language).Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Mutable state for a single feature, shared by the start, stop, billing and event-filter
    /// paths.
    /// </summary>
    private sealed class FeatureRun
    {
        public FeatureRun(LiveFeature feature) => Feature = feature;
        public LiveFeature Feature { get; }
        public string Name => Loc.T(Feature == LiveFeature.Listen ? "Feature_Listen" : "Feature_Speak");
        /// <summary>
        /// True while running or while a start is still pending.
        /// </summary>
        public bool Active => Running || StartTask is { IsCompleted: false };
        public LiveSpeechPipeline? Pipeline;
        public HeartbeatService? Heartbeat;
        public CancellationTokenSource? RunCts;
        public Task? StartTask, StopTask;
        /// <summary>
        /// A value above zero means a server session exists that has not been settled yet.
        /// </summary>
        public int SessionId;
        public bool Running;
        public string? PipelineFailure;
        /// <summary>
        /// Set when a session opens and cleared only by a successful settle; LiveBalance uses it to
        /// count down.
        /// </summary>
        public DateTime? BilledSinceUtc;
    }
}
