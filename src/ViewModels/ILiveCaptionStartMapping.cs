/*
 * Reads a start response's JSON into a temporary provider key; the synthesis key defaults to null
 * and the models to SpeechModels.Default.
 */
using Newtonsoft.Json.Linq;
using MineTec.Services;

namespace MineTec.ViewModels;

/// <summary>Live caption start mapping.</summary>
public interface ILiveCaptionStartMapping
{
    string? TemporaryProviderKey(JObject response);

    string? TemporarySynthesisKey(JObject response) => null;

    SpeechModels Models(JObject response) => SpeechModels.Default;
}
