/*
 * Captures the audio that all but this process tree play and raises it as 16-bit 48 kHz stereo PCM
 * byte arrays. Create starts a background MTA thread whose Run activates an audio client,
 * initializes it, fetches the capture service and then completes _ready. Create blocks on that
 * signal and rethrows any activation failure. Capture begins only after Start sets _start; the
 * thread then drains packets each time the event fires or 200 ms pass, raising DataAvailable on
 * that thread. Dispose sets _stop and releases _start so a waiting thread exits, and Stopped is
 * raised only for failures after activation that Dispose did not cause.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;

namespace MineTec.Services;

/// <summary>
/// Captures what every process except this one and its child processes is playing.
///
/// WASAPI process loopback is exposed through ActivateAudioInterfaceAsync, not the
/// ordinary IMMDevice path used by Windows Core Audio. The async path needs a raw COM
/// completion callback on a multithreaded apartment. Its buffers are 16-bit PCM,
/// 48 kHz stereo.
/// </summary>
public sealed partial class ProcessLoopbackCapture : IDisposable
{
    /// <summary>
    /// Virtual device path that ActivateAudioInterfaceAsync accepts for process loopback, used in
    /// place of an endpoint id.
    /// </summary>
    private const string ProcessLoopbackPath = @"VAD\Process_Loopback";
    private const uint StreamFlags = 0x00040000u | 0x00020000u | 0x80000000u | 0x08000000u;
    /// <summary>
    /// Bit in GetBuffer's flags that marks a packet as silence; such packets are sent as
    /// zero-filled arrays instead of being copied.
    /// </summary>
    private const uint BufferFlagSilent = 2;

    private readonly Thread _thread;
    /// <summary>
    /// Written by Dispose on another thread and read by the capture loop, so it is volatile for the
    /// loop to see the change.
    /// </summary>
    private volatile bool _stop;
    /// <summary>
    /// Completed by Run once the capture client is ready, or faulted with the setup error;
    /// continuations run asynchronously so completing it does not run waiters on the capture
    /// thread.
    /// </summary>
    private readonly TaskCompletionSource _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Holds Run after setup until Start or Dispose sets it.
    /// </summary>
    private readonly ManualResetEventSlim _start = new();

    [DllImport("Mmdevapi.dll", ExactSpelling = true)]
    private static extern int ActivateAudioInterfaceAsync(
        [MarshalAs(UnmanagedType.LPWStr)] string deviceInterfacePath,
        ref Guid riid,
        nint activationParams,
        IActivateAudioInterfaceCompletionHandler completionHandler,
        out IActivateAudioInterfaceAsyncOperation operation);

    public WaveFormat Format { get; } = new(48000, 16, 2);
    /// <summary>
    /// Raised on the capture thread with a new array per packet.
    /// </summary>
    public event Action<byte[]>? DataAvailable;
    public event Action? Stopped;

    private ProcessLoopbackCapture()
    {
        _thread = new Thread(Run)
        {
            IsBackground = true,
            Name = "Process loopback capture",
        };
        // The apartment must be set before the thread starts; this thread creates and uses the COM
        // objects and receives the activation callback's result.
        _thread.SetApartmentState(ApartmentState.MTA);
    }

    public static ProcessLoopbackCapture Create(TimeSpan timeout)
    {
        var capture = new ProcessLoopbackCapture();
        capture._thread.Start();
        try
        {
            // If activation failed, Wait itself throws an AggregateException wrapping the error,
            // which the catch below rethrows after disposing.
            if (!capture._ready.Task.Wait(timeout))
                throw new TimeoutException("Process loopback activation timed out.");
            capture._ready.Task.GetAwaiter().GetResult();
            return capture;
        }
        catch
        {
            // Disposing signals the thread, which may still be activating after a timeout, and
            // waits briefly for it.
            capture.Dispose();
            throw;
        }
    }

    /// <summary>
    /// The event stays set, so repeated calls have no further effect.
    /// </summary>
    public void Start() => _start.Set();

    private void Run()
    {
        IAudioClient? client = null;
        IAudioCaptureClient? capture = null;
        // Auto-reset event the audio client signals when a buffer is ready; disposed when Run
        // returns.
        using var captureEvent = new AutoResetEvent(false);
        var started = false;

        try
        {
            client = Activate();
            var format = new WaveFormatEx(Format);
            // Shared mode with a buffer of 2,000,000 units of 100 ns, which is 200 ms, in the
            // fixed PCM format built from Format.
            Marshal.ThrowExceptionForHR(client.Initialize(
                0 /* shared */, StreamFlags, 2_000_000L, 0L, ref format, IntPtr.Zero));
            // Event-driven capture needs the handle registered after Initialize and before Start.
            Marshal.ThrowExceptionForHR(client.SetEventHandle(captureEvent.SafeWaitHandle.DangerousGetHandle()));

            var captureGuid = typeof(IAudioCaptureClient).GUID;
            Marshal.ThrowExceptionForHR(client.GetService(ref captureGuid, out var serviceObject));
            capture = (IAudioCaptureClient)serviceObject;
            _ready.TrySetResult();

            // Blocks until Start or Dispose; Dispose sets _stop first, so a disposed capture
            // returns here without ever starting the client.
            _start.Wait();
            if (_stop)
                return;

            Marshal.ThrowExceptionForHR(client.Start());
            started = true;
            var blockAlign = Format.BlockAlign;

            while (!_stop)
            {
                // The 200 ms timeout lets the loop notice _stop even when no event arrives.
                captureEvent.WaitOne(200);
                // Drains every queued packet before waiting again; a packet size of zero means the
                // queue is empty.
                while (!_stop)
                {
                    Marshal.ThrowExceptionForHR(capture.GetNextPacketSize(out var packetFrames));
                    if (packetFrames == 0)
                        break;

                    var hr = capture.GetBuffer(out var data, out var frames, out var flags, out _, out _);
                    Marshal.ThrowExceptionForHR(hr);
                    // Example: 480 frames times a BlockAlign of 4 (2 channels of 2 bytes) gives
                    // 1920 bytes, which is 10 ms at 48 kHz.
                    var bytes = new byte[(long)frames * blockAlign];
                    // Silent packets are not copied, which leaves the array zero-filled, and zero
                    // samples are silence in 16-bit PCM.
                    if ((flags & BufferFlagSilent) == 0 && bytes.Length > 0)
                        Marshal.Copy(data, bytes, 0, bytes.Length);
                    // The buffer goes back to the client before handlers run, so a slow handler
                    // does not hold it.
                    Marshal.ThrowExceptionForHR(capture.ReleaseBuffer(frames));
                    if (bytes.Length > 0) DataAvailable?.Invoke(bytes);
                }
            }
        }
        catch (Exception ex)
        {
            // If _ready was still pending, the error goes to Create; otherwise a failure during
            // capture raises Stopped unless Dispose asked to stop.
            if (!_ready.TrySetException(ex) && !_stop)
                Stopped?.Invoke();
        }
        finally
        {
            // Errors from Stop are swallowed so the COM references below are still released.
            try { if (started) client?.Stop(); } catch { }
            if (capture != null) Marshal.ReleaseComObject(capture);
            if (client != null) Marshal.ReleaseComObject(client);
        }
    }

    /// <summary>
    /// Builds the process-loopback parameters in unmanaged memory, starts the async activation, and
    /// waits up to five seconds for the completion handler to deliver the IAudioClient or its
    /// error.
    /// </summary>
    private static IAudioClient Activate()
    {
        var parameters = new ActivationParams
        {
            ActivationType = 1, // AUDIOCLIENT_ACTIVATION_TYPE_PROCESS_LOOPBACK
            TargetProcessId = (uint)Environment.ProcessId,
            ProcessLoopbackMode = 1, // every process except this one and its children
        };
        var paramSize = Marshal.SizeOf<ActivationParams>();
        var paramPtr = Marshal.AllocHGlobal(paramSize);
        var propPtr = Marshal.AllocHGlobal(Marshal.SizeOf<PropVariantBlob>());
        try
        {
            Marshal.StructureToPtr(parameters, paramPtr, false);
            // The parameters are passed wrapped in a PROPVARIANT whose blob points at paramPtr;
            // finally frees both blocks once the wait has ended.
            Marshal.StructureToPtr(new PropVariantBlob { Type = 65, Size = (uint)paramSize, Data = paramPtr }, propPtr, false);
            var handler = new CompletionHandler();
            var iid = typeof(IAudioClient).GUID;
            Marshal.ThrowExceptionForHR(ActivateAudioInterfaceAsync(ProcessLoopbackPath, ref iid, propPtr, handler, out _));
            // Waits on the handler's event, which ActivateCompleted sets in every outcome.
            if (!handler.Done.Wait(TimeSpan.FromSeconds(5)))
                throw new TimeoutException("Process loopback activation did not complete.");
            if (handler.Error != null) throw handler.Error;
            return handler.Result ?? throw new InvalidOperationException("Process loopback returned no audio client.");
        }
        finally
        {
            Marshal.FreeHGlobal(propPtr);
            Marshal.FreeHGlobal(paramPtr);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct ActivationParams
    {
        public int ActivationType;
        public uint TargetProcessId;
        public int ProcessLoopbackMode;
    }

    /// <summary>
    /// Explicit offsets lay out the PROPVARIANT with the type tag first, then the blob size and
    /// data pointer.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct PropVariantBlob
    {
        [FieldOffset(0)] public ushort Type;
        [FieldOffset(8)] public uint Size;
        [FieldOffset(16)] public IntPtr Data;
    }

    /// <summary>
    /// Pack = 2 keeps the struct at the native WAVEFORMATEX size of 18 bytes, with no trailing
    /// padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    private struct WaveFormatEx
    {
        public ushort FormatTag, Channels;
        public uint SamplesPerSec, AvgBytesPerSec;
        public ushort BlockAlign, BitsPerSample, ExtraSize;

        public WaveFormatEx(WaveFormat format)
        {
            FormatTag = 1; // PCM
            Channels = (ushort)format.Channels;
            SamplesPerSec = (uint)format.SampleRate;
            AvgBytesPerSec = (uint)format.AverageBytesPerSecond;
            BlockAlign = (ushort)format.BlockAlign;
            BitsPerSample = (ushort)format.BitsPerSample;
            ExtraSize = 0;
        }
    }

    [ComImport, Guid("41D949AB-9862-444A-80F6-C261334DA5EB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IActivateAudioInterfaceCompletionHandler
    {
        void ActivateCompleted(IActivateAudioInterfaceAsyncOperation operation);
    }

    /// <summary>
    /// No class interface is generated, so COM sees only the handler interface, and IAgileObject
    /// lets the callback be invoked from any thread without marshaling.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    private sealed class CompletionHandler : IActivateAudioInterfaceCompletionHandler, IAgileObject
    {
        public readonly ManualResetEventSlim Done = new();
        public IAudioClient? Result;
        public Exception? Error;

        /// <summary>
        /// Runs on a thread the system picks; exceptions are stored in Error instead of escaping
        /// into native code, and Done is always set so Activate stops waiting.
        /// </summary>
        public void ActivateCompleted(IActivateAudioInterfaceAsyncOperation operation)
        {
            try
            {
                // Two results are checked: the call's own HRESULT, then the activation's result,
                // and a failure in either becomes Error.
                Marshal.ThrowExceptionForHR(operation.GetActivateResult(out var result, out var activated));
                Marshal.ThrowExceptionForHR(result);
                Result = (IAudioClient)activated;
            }
            catch (Exception ex) { Error = ex; }
            finally { Done.Set(); }
        }
    }

    /// <summary>COM marker interface: the object may be called from any apartment.</summary>
    [ComImport, Guid("94ea2b94-e9cc-49e0-c0ff-ee64ca8f5b90"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IAgileObject
    {
    }

    [ComImport, Guid("72A22D78-CDE4-431D-B8CC-843A71199B6D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IActivateAudioInterfaceAsyncOperation
    {
        [PreserveSig]
        int GetActivateResult(out int activateResult, [MarshalAs(UnmanagedType.IUnknown)] out object activatedInterface);
    }

    /// <summary>
    /// Methods are declared in vtable order, so unused ones stay in place to keep Start, Stop,
    /// SetEventHandle and GetService at their slots.
    /// </summary>
    [ComImport, Guid("1CB9AD4C-DBFA-4c32-B178-C2F568A703B2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IAudioClient
    {
        [PreserveSig] int Initialize(int shareMode, uint streamFlags, long bufferDuration, long periodicity,
            ref WaveFormatEx format, IntPtr sessionGuid);
        [PreserveSig] int GetBufferSize(out uint frames);
        [PreserveSig] int GetStreamLatency(out long latency);
        [PreserveSig] int GetCurrentPadding(out uint frames);
        [PreserveSig] int IsFormatSupported(int shareMode, IntPtr format, out IntPtr closest);
        [PreserveSig] int GetMixFormat(out IntPtr format);
        [PreserveSig] int GetDevicePeriod(out long defaultPeriod, out long minimumPeriod);
        [PreserveSig] int Start();
        [PreserveSig] int Stop();
        [PreserveSig] int Reset();
        [PreserveSig] int SetEventHandle(IntPtr eventHandle);
        [PreserveSig] int GetService(ref Guid iid, [MarshalAs(UnmanagedType.IUnknown)] out object service);
    }

    [ComImport, Guid("C8ADBD64-E71E-48a0-A4DE-185C395CD317"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IAudioCaptureClient
    {
        [PreserveSig] int GetBuffer(out IntPtr data, out uint frames, out uint flags, out ulong devicePosition, out ulong qpcPosition);
        [PreserveSig] int ReleaseBuffer(uint frames);
        [PreserveSig] int GetNextPacketSize(out uint frames);
    }

    public void Dispose()
    {
        _stop = true;
        _start.Set();
        // Join is skipped when Dispose runs on the capture thread itself, such as from a
        // DataAvailable handler, because that thread would wait on itself; otherwise the wait
        // lasts at most two seconds.
        if (_thread.IsAlive && Thread.CurrentThread != _thread)
            _thread.Join(TimeSpan.FromSeconds(2));
        _start.Dispose();
    }
}
