/*
 * Installs a virtual audio cable driver when none is detected among the render devices.
 * InstallAsync downloads a zip pack into a fresh temp folder, extracts it, picks the setup program
 * that matches the OS bitness, checks its signature and signer name, and launches it elevated. It
 * then polls detection to choose between Installed and RebootRequired. A rejected signature or any
 * non-cancellation failure opens the product page instead, cancellation propagates, and the temp
 * folder is deleted on every exit path. WinTrust wraps WinVerifyTrust with a verify call followed
 * by a close call.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MineTec.Localization;

namespace MineTec.Services;

public static class VirtualCableInstaller
{
    public const string DownloadUrl =
        "https://download.vb-audio.com/Download_CABLE/VBCABLE_Driver_Pack45.zip";

    public const string ProductPage = "https://vb-audio.com/Cable/";

    /// <summary>
    /// Detection enumerates the render endpoints each time it is called, so the early check and the
    /// polling loop both see the current device list.
    /// </summary>
    public static bool IsInstalled() =>
        AudioCaptureService.FindVirtualCableInput(AudioCaptureService.Enumerate(NAudio.CoreAudioApi.DataFlow.Render)) is not null;

    public static async Task<VirtualCableInstallResult> InstallAsync(
        IProgress<string> progress, CancellationToken token)
    {
        if (IsInstalled()) return VirtualCableInstallResult.AlreadyInstalled;

        // A per-call folder named with a GUID keeps separate runs from sharing files; the finally
        // block removes it.
        string dir = Path.Combine(Path.GetTempPath(), "MineTec", "vbcable-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            progress.Report(Loc.T("Cable_Downloading"));
            string zip = Path.Combine(dir, "VBCABLE_Driver_Pack.zip");
            // ResponseHeadersRead returns once the headers arrive, so the length check can run
            // before the body is streamed to disk.
            using (var http = new HttpClient { Timeout = TimeSpan.FromMinutes(3) })
            using (var response = await http.GetAsync(DownloadUrl, HttpCompletionOption.ResponseHeadersRead, token))
            {
                response.EnsureSuccessStatusCode();
                long? total = response.Content.Headers.ContentLength;
                // For example, a 60 MB Content-Length throws, while a missing header leaves total
                // null, which does not match the pattern, so the download proceeds.
                if (total is > 50L * 1024 * 1024) throw new InvalidDataException("Driver pack is unexpectedly large.");
                // The file is disposed before extraction, so the zip is fully written and closed
                // when ZipFile opens it.
                await using (var file = File.Create(zip))
                    await response.Content.CopyToAsync(file, token);
            }

            string extracted = Path.Combine(dir, "pack");
            ZipFile.ExtractToDirectory(zip, extracted);
            string setup = Path.Combine(extracted,
                Environment.Is64BitOperatingSystem ? "VBCABLE_Setup_x64.exe" : "VBCABLE_Setup.exe");
            if (!File.Exists(setup)) throw new FileNotFoundException("Setup not found in driver pack.");
            // A signature that fails here returns OpenedDownloadPage directly instead of throwing,
            // and the setup program is never started.
            if (!IsTrustedVendorSignature(setup))
            {
                OpenProductPage();
                return VirtualCableInstallResult.OpenedDownloadPage;
            }

            progress.Report(Loc.T("Cable_Installing"));
            Process? process;
            try
            {
                // Shell execution with the runas verb asks for elevation; the arguments are passed
                // to the setup program unchanged.
                process = Process.Start(new ProcessStartInfo
                {
                    FileName = setup,
                    Arguments = "-i -h",
                    WorkingDirectory = extracted,
                    UseShellExecute = true,
                    Verb = "runas"
                });
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
            {
                // Only this native error code maps to Canceled; any other Win32Exception goes to
                // the outer handler and opens the product page.
                return VirtualCableInstallResult.Canceled;
            }
            // Process.Start can return null when shell execution starts no new process.
            if (process is null) throw new InvalidOperationException("Setup did not start.");
            using (process)
                await process.WaitForExitAsync(token);

            // The device can appear after setup exits, so detection is retried up to 10 times one
            // second apart. If it shows up on the third check, the method returns after about 3 s;
            // otherwise the last check decides.
            for (int i = 0; i < 10 && !IsInstalled(); i++)
                await Task.Delay(1000, token);
            return IsInstalled() ? VirtualCableInstallResult.Installed : VirtualCableInstallResult.RebootRequired;
        }
        catch (OperationCanceledException)
        {
            // HttpClient timeouts also surface as OperationCanceledException, so they propagate
            // here instead of opening the page.
            throw;
        }
        catch (Exception) when (!token.IsCancellationRequested)
        {
            // Failures such as an HTTP error status, a bad zip or a missing setup file end here.
            OpenProductPage();
            return VirtualCableInstallResult.OpenedDownloadPage;
        }
        finally
        {
            // Cleanup errors are swallowed so they cannot replace the result being returned.
            try { Directory.Delete(dir, recursive: true); } catch { }
        }
    }

    public static void OpenProductPage()
    {
        try
        {
            // The URL is opened through the shell, the returned Process is disposed, and any start
            // failure is ignored.
            using var _ = Process.Start(new ProcessStartInfo { FileName = ProductPage, UseShellExecute = true });
        }
        catch
        {
        }
    }

    /// <summary>
    /// These are matched as case-insensitive substrings, not as exact names.
    /// </summary>
    private static readonly string[] TrustedSigners = ["Jordan Example", "VB-Audio"];

    /// <summary>
    /// Two stages: the WinVerifyTrust check, then the certificate must contain one of
    /// TrustedSigners; any exception while reading it yields false.
    /// </summary>
    private static bool IsTrustedVendorSignature(string path)
    {
        if (!WinTrust.Verify(path)) return false;
        try
        {
            using var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
            // The simple name and the full subject are joined so that a match in either one
            // counts.
            string subject = cert.GetNameInfo(X509NameType.SimpleName, false) + " " + cert.Subject;
            return TrustedSigners.Any(s => subject.Contains(s, StringComparison.OrdinalIgnoreCase));
        }
        catch
        {
            return false;
        }
    }

    // Verifies the installer's Authenticode signature via WinVerifyTrust before it
    // is ever executed (mitigates binary tampering on the distribution channel).
    private static class WinTrust
    {
        private static readonly Guid GenericVerifyV2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// LPStruct marshals the Guid by pointer, as the native signature expects.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(nint hwnd,
            [MarshalAs(UnmanagedType.LPStruct)] Guid action, ref Data data);

        /// <summary>
        /// Both structs mirror native layouts, so field order and types must stay as declared.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct FileInfo
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public nint hFile;
            public nint pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct Data
        {
            public uint cbStruct;
            public nint pPolicyCallbackData;
            public nint pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public nint pFile;
            public uint dwStateAction;
            public nint hWVTStateData;
            public nint pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public nint pSignatureSettings;
        }

        public static bool Verify(string path)
        {
            var fileInfo = new FileInfo
            {
                cbStruct = (uint)Marshal.SizeOf<FileInfo>(),
                pcwszFilePath = path
            };
            // Data holds a raw pointer, so FileInfo is copied into unmanaged memory.
            // DestroyStructure frees the marshalled path string before FreeHGlobal releases the
            // block.
            var fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf<FileInfo>());
            try
            {
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                var data = new Data
                {
                    cbStruct = (uint)Marshal.SizeOf<Data>(),
                    dwUIChoice = 2,                    // no UI
                    fdwRevocationChecks = 0,           // no revocation check
                    dwUnionChoice = 1,                 // WTD_CHOICE_FILE
                    pFile = fileInfoPtr,
                    dwStateAction = 1                  // WTD_STATEACTION_VERIFY
                };
                int hr = WinVerifyTrust(nint.Zero, GenericVerifyV2, ref data);
                // The close call releases the state handle the verify call stored in
                // hWVTStateData; its return value is ignored.
                data.dwStateAction = 2;                // WTD_STATEACTION_CLOSE
                WinVerifyTrust(nint.Zero, GenericVerifyV2, ref data);
                return hr == 0;                        // 0 = trusted
            }
            finally
            {
                Marshal.DestroyStructure<FileInfo>(fileInfoPtr);
                Marshal.FreeHGlobal(fileInfoPtr);
            }
        }
    }
}
