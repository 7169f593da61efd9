/*
 * Returns the text prefixed with the target language in brackets after a 50 ms delay, without
 * translating it.
 */
using System.Threading.Tasks;

namespace MineTec.Services
{
    public class TranslationService
    {
        public async Task<string> Translate(string text, string targetLanguage)
        {
            await Task.Delay(50);
            return $"[{targetLanguage}] {text}";
        }
    }
}
