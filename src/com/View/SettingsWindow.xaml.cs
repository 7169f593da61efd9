/*
 * Shows one shared settings dialog for either the listen page (with caption appearance) or the
 * speak page, using the MainViewModel found in DataContext. Edits go straight into the view model,
 * so they preview live. On Loaded the window takes a snapshot with CaptureSettings and starts a
 * cached voice refresh. Save validates and saves, then sets _saved before closing. Every close
 * path raises Closing, and RestoreOnCancel puts the snapshot back unless the save succeeded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using MineTec.com.Services;
using MineTec.Localization;
using MineTec.Services;
using MineTec.ViewModels;
using AvalonMedia = System.Windows.Media;
using WinColor = System.Drawing.Color;
using WinFormsDialog = System.Windows.Forms.ColorDialog;
using WinFormsResult = System.Windows.Forms.DialogResult;

namespace MineTec.com.View
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Stays null until Loaded, and stays null if DataContext is not a MainViewModel; every
        /// handler then returns early, so nothing is saved, edited or restored.
        /// </summary>
        private MainViewModel? _vm;
        /// <summary>
        /// Taken before any edit is possible, because edits apply immediately; it is the only
        /// source RestoreOnCancel uses.
        /// </summary>
        private AppSettings? _original;
        /// <summary>
        /// Becomes true only after SaveSettings returns without throwing.
        /// </summary>
        private bool _saved;

        /// <summary>
        /// The parameterless form opens the listen page.
        /// </summary>
        public SettingsWindow() : this(SettingsPage.Listen)
        {
        }

        /// <param name="page">Seções mostradas: <see cref="SettingsPage.Listen"/> ou <see cref="SettingsPage.Speak"/>.</param>
        public SettingsWindow(SettingsPage page)
        {
            InitializeComponent();
            WindowAppearance.Apply(this, "\uE713");
            Page = page;

            bool speak = page == SettingsPage.Speak;
            // The "[key]" path goes through Loc.Instance's indexer, so the title and heading
            // follow a language change; one binding object serves both targets.
            var heading = new System.Windows.Data.Binding(
                "[" + (speak ? "Settings_SpeakTitle" : "Settings_ListenTitle") + "]")
            { Source = Loc.Instance };
            SetBinding(TitleProperty, heading);
            Heading.SetBinding(TextBlock.TextProperty, heading);

            // A janela é uma só; mostra apenas a secção da página em causa.
            ListenPage.Visibility = CaptionAppearance.Visibility =
                speak ? Visibility.Collapsed : Visibility.Visible;
            SpeakPage.Visibility = speak ? Visibility.Visible : Visibility.Collapsed;

            HeaderIcon.Text = speak ? "\uE720" : "\uE7F6";   // microfone / auriculares

            Loaded += (_, _) =>
            {
                // Read on Loaded rather than in the constructor, so a DataContext assigned after
                // construction is picked up.
                _vm = DataContext as MainViewModel;
                _original = _vm?.CaptureSettings();

                // A lista de vozes é atualizada ao abrir, começando pela cache.
                _vm?.RefreshVoicesAsync(force: false);
            };
            // "Cancelar", o X e Alt+F4 desfazem as alterações em direto (cor de fundo, tamanho da janela, …).
            Closing += RestoreOnCancel;
        }

        /// <summary>O que esta janela mostra em primeiro: as falas (<see cref="SettingsPage.Listen"/>) ou a voz e o microfone (<see cref="SettingsPage.Speak"/>).</summary>
        public SettingsPage Page { get; }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (_vm == null) return;
            // When validation fails, the window warns and stays open with nothing saved and _saved
            // still false.
            if (!_vm.ValidateSettings())
            {
                MessageBox.Show(this, Loc.T("Settings_Invalid"), Loc.T("Settings_InvalidTitle"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                _vm.SaveSettings();
                // This flag must be set before Close, because Close raises Closing and
                // RestoreOnCancel reads it there.
                _saved = true;
                Close();
            }
            catch
            {
                // A failed save keeps the window open; if the user then cancels, the snapshot is
                // restored.
                MessageBox.Show(this, Loc.T("Settings_SaveError"), Loc.T("Settings_SaveErrorTitle"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>Escolher uma amostra aplica-a como cor de fundo; se já for a cor atual, nada muda.</summary>
        private void BackgroundPreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a single newly selected string counts; skipping an equal value avoids a
            // redundant property write when the selection matches the current colour.
            if (_vm != null && e.AddedItems.Count == 1 &&
                e.AddedItems[0] is string hex && hex != _vm.BackgroundColor)
            {
                _vm.BackgroundColor = hex;
            }
        }

        // O hex só é passado ao perder o foco; o Enter confirma-o à mão.
        private void BackgroundHex_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter) return;
            BackgroundHex.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            // Marks Enter as handled once the text has been pushed to the source.
            e.Handled = true;
        }

        /// <summary>Paleta do sistema. Mantém a opacidade escolhida por baixo: escolher a cor não desliga a transparência.</summary>
        private void PickBackground_Click(object sender, RoutedEventArgs e)
        {
            if (_vm == null) return;

            using var dialog = new WinFormsDialog
            {
                FullOpen = true,   // abre já no editor de cores personalizadas
                AnyColor = true    // permite cores fora da paleta básica
            };
            // If the current value does not parse, the dialog opens on its own default colour;
            // only R, G and B are handed over.
            if (CaptionColors.TryParse(_vm.BackgroundColor, out AvalonMedia.Color current))
            {
                dialog.Color = WinColor.FromArgb(current.R, current.G, current.B);
            }

            // O diálogo nativo fica com esta janela como dono.
            IntPtr owner = new WindowInteropHelper(this).Handle;
            // Any result other than OK leaves the colour untouched.
            if (dialog.ShowDialog(new Win32Owner(owner)) != WinFormsResult.OK) return;

            // The dialog yields only RGB, so the current colour string is passed as the source of
            // the opacity to keep.
            _vm.BackgroundColor = CaptionColors.FromRgbKeepingOpacity(
                dialog.Color.R, dialog.Color.G, dialog.Color.B, _vm.BackgroundColor);
        }

        /// <summary>Guia dedicado do dispositivo virtual, aberto na secção respetiva.</summary>
        private void VirtualCableGuide_Click(object sender, RoutedEventArgs e)
            => new GuideWindow(GuideSection.VirtualDevice) { Owner = this }.ShowDialog();

        private void RestoreOnCancel(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // This handler never sets e.Cancel, so the close always proceeds; it only decides
            // whether to undo.
            if (!_saved && _vm != null && _original != null)
            {
                _vm.RestoreSettings(_original);
            }
        }

        /// <summary>Janela-dono do Win32 para o diálogo nativo de cores.</summary>
        private sealed class Win32Owner(IntPtr handle) : System.Windows.Forms.IWin32Window
        {
            /// <summary>
            /// Wraps the WPF window's HWND so the WinForms ShowDialog accepts it as owner.
            /// </summary>
            public IntPtr Handle { get; } = handle;
        }
    }
}
