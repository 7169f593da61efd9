/*
 * Provides UI translations through a single Loc instance whose string indexer WPF bindings read.
 * Lookups fall back from the active language table to the default table and finally to the key
 * itself. SetLanguage normalizes the code, then raises Language and "Item[]" changes, which
 * refresh every indexer binding at once. ApplyFlowDirection and LanguageOption listen to the same
 * event to update window direction and language names, and TExtension is the XAML shorthand that
 * builds those bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace MineTec.Localization;

public sealed record UiLanguage(string Code, string Name)
{
    /// <summary>Nombre mostrado.</summary>
    public override string ToString() => Name;
}

/// <summary>Gestor de idioma de la UI: Loc.Instance.Language / SetLanguage.
/// Las vistas enlazan {Binding [Key], Source={x:Static loc:Loc.Instance}} vía TExtension.</summary>
public sealed class Loc : INotifyPropertyChanged
{
    /// <summary>
    /// Single shared instance; all bindings and the static T helpers read its Language.
    /// </summary>
    public static Loc Instance { get; } = new();
    public const string DefaultLanguage = "en";

    /// <summary>Idiomas disponibles.</summary>
    public static IReadOnlyList<UiLanguage> Languages { get; } = Strings.Languages;

    /// <summary>
    /// Only SetLanguage changes it, and Normalize keeps it a key of Strings.Tables, so Get can
    /// index the table directly.
    /// </summary>
    public string Language { get; private set; } = DefaultLanguage;

    // Indexador estándar de Binding.Path: [Key] resuelve aquí.
    public string this[string key] => Get(key);

    /// <summary>
    /// Right-to-left only when the active code is listed in Strings.RightToLeft.
    /// </summary>
    public System.Windows.FlowDirection FlowDirection =>
        Strings.RightToLeft.Contains(Language) ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;

    /// <summary>Propaga el FlowDirection de cada ventana al abrirse (y al cambiar
    /// el idioma en caliente) para todos los controles hijos.</summary>
    public static void ApplyFlowDirection()
    {
        // The class handler fires on Loaded for every Window, so each window loaded afterwards
        // takes the current direction.
        EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent,
            new RoutedEventHandler((sender, _) => { ((Window)sender).FlowDirection = Instance.FlowDirection; }));
        Instance.PropertyChanged += (_, e) =>
        {
            // Only Language changes matter here; the "Item[]" notification is ignored.
            if (e.PropertyName != nameof(Language)) return;
            if (Application.Current is not { } app) return;
            foreach (Window w in app.Windows) w.FlowDirection = Instance.FlowDirection;
        };
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Traduce una clave.</summary>
    public static string T(string key) => Instance.Get(key);
    /// <summary>Traduce una clave (string.Format con la cultura actual).</summary>
    public static string T(string key, params object[] args) =>
        string.Format(CultureInfo.CurrentCulture, Instance.Get(key), args);

    /// <summary>Normaliza un código de idioma arbitrario al default si no existe.</summary>
    public static string Normalize(string? code) =>
        code is not null && Strings.Tables.ContainsKey(code) ? code : DefaultLanguage;

    public void SetLanguage(string code)
    {
        code = Normalize(code);
        // No events are raised for the same code after normalization. Example: unknown "xx"
        // normalizes to "en", and nothing happens if "en" is already active.
        if (code == Language) return;
        Language = code;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Language)));
        // "Item[]" tells WPF that every indexer value changed, so all [Key] bindings re-read.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]")); // todas las claves
    }

    /// <summary>
    /// Example: a key missing from the current table but present in "en" returns the English text;
    /// a key missing from both returns the key itself.
    /// </summary>
    private string Get(string key) =>
        Strings.Tables[Language].TryGetValue(key, out var v) ? v
        : Strings.Tables[DefaultLanguage].TryGetValue(key, out v) ? v
        : key; // fallback: la propia clave (visible = se nota la omisión)
}

/// <summary>Extensión de marcado {loc:T Key=Foo}: Binding a Loc.Instance["Foo"].</summary>
[MarkupExtensionReturnType(typeof(object))]
public sealed class TExtension : MarkupExtension
{
    public TExtension() { }
    public TExtension(string key) => Key = key;

    [ConstructorArgument("key")]
    public string Key { get; set; } = "";

    /// <summary>
    /// Builds a one-way binding with path "[Key]" on Loc.Instance. For example, Key "Save" binds to
    /// Loc.Instance["Save"] and updates when the language changes.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider) =>
        new Binding($"[{Key}]") { Source = Loc.Instance, Mode = BindingMode.OneWay }
            .ProvideValue(serviceProvider);
}

/// <summary>Item del ComboBox de idiomas de la interfaz: muestra "Nombre (código)"
/// y reenvía el cambio de idioma global.</summary>
public sealed class LanguageOption : INotifyPropertyChanged
{
    public LanguageOption(string code)
    {
        Code = code;
        // Any Loc property change re-raises Name, so the combo box text is re-translated.
        Loc.Instance.PropertyChanged += (_, _) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
    }

    public string Code { get; }
    /// <summary>
    /// Example: code "fr" looks up key "Lang_fr" and shows that translation followed by " (fr)".
    /// </summary>
    public string Name => $"{Loc.T("Lang_" + Code)} ({Code})";
    public event PropertyChangedEventHandler? PropertyChanged;

    public override string ToString() => Name;
}
