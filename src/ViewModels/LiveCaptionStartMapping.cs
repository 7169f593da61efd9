/*
 * Turns the JSON reply to a live-caption start request into the temporary provider key, an
 * optional synthesis key and the speech models to use. Implementations must supply
 * TemporaryProviderKey; the interface gives the other two default bodies returning null and
 * SpeechModels.Default. ExistingTemporaryKeyMapping reads the success, api_key, tts_api_key,
 * stt_model and tts_model fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MineTec.Localization;

using MineTec.Services;

using System;

namespace MineTec.ViewModels
{
    /// <summary>
    /// Maps the live-caption start response to the temporary provider keys and speech models.
    /// </summary>
    public interface ILiveCaptionStartMapping
    {
        string TemporaryProviderKey(JObject response);

        /// <summary>
        /// Default members let an implementation omit synthesis keys and model selection.
        /// </summary>
        string? TemporarySynthesisKey(JObject response) => null;
        SpeechModels Models(JObject response) => SpeechModels.Default;
    }

    public sealed class ExistingTemporaryKeyMapping : ILiveCaptionStartMapping
    {
        /// <summary>
        /// {"success":true,"api_key":"k"} returns "k"; a false or missing success, a non-string key
        /// or a blank key throws a SpeechPipelineException with a localized message.
        /// </summary>
        public string TemporaryProviderKey(JObject response)
        {
            // The start response must report success and carry a non-empty string key.
            if (response["success"]?.Value<bool>() is true
                && response["api_key"]?.Type is JTokenType.String
                && !string.IsNullOrWhiteSpace(response["api_key"]!.Value<string>()))
            {
                return response["api_key"]!.Value<string>()!;
            }

            throw new SpeechPipelineException(Loc.T("Err_StartMapping"));
        }

        public string? TemporarySynthesisKey(JObject response)
        {
            // A missing, non-string or blank tts_api_key gives null, meaning no synthesis key.
            return response["tts_api_key"] is { Type: JTokenType.String } key
                && !string.IsNullOrWhiteSpace(key.Value<string>())
                ? key.Value<string>()!
                : null;
        }

        /// <summary>
        /// Either model may be null when its field is missing or not a string.
        /// </summary>
        public SpeechModels Models(JObject response) =>
            SpeechModels.From(Text(response, "stt_model"), Text(response, "tts_model"));

        /// <summary>
        /// Only string tokens are read and trimmed, so "  m1 " becomes "m1" and a blank string
        /// becomes empty rather than null.
        /// </summary>
        private static string? Text(JObject response, string field) =>
            response[field] is { Type: JTokenType.String } v
                ? v.Value<string>()!.Trim()
                : null;
    }
}
