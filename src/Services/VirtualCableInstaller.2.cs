/*
 * Defines install outcomes for the virtual cable and the two live features.
 */
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
namespace MineTec.Services;
public enum VirtualCableInstallResult { AlreadyInstalled, Installed, RebootRequired, Canceled, OpenedDownloadPage }
public enum LiveFeature { Listen, Speak }
