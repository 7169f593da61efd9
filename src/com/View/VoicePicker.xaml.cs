/*
 * Provides a filterable voice list bound through two dependency properties: Options supplies the
 * voices, and SelectedVoiceId carries the chosen Id in both directions. A new Options value
 * rebuilds the gender and accent choices and a ListCollectionView whose Matches predicate combines
 * the search text and both filters. A change to SelectedVoiceId resyncs the list selection and the
 * label. The _syncing flag marks changes the control makes itself, so the handlers ignore the
 * selection events those changes raise. A language change schedules a full rebuild on the
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using MineTec.Localization;
using MineTec.ViewModels;

namespace MineTec.com.View
{
    /// <summary>
    /// Seletor de vozes de texto para voz, com pesquisa e filtros de gênero e sotaque.
    /// As vozes indisponíveis continuam na lista, mas não podem ser escolhidas.
    /// </summary>
    public partial class VoicePicker : UserControl
    {
        /// <summary>
        /// The callback runs when the property is assigned a different list and rebuilds everything
        /// derived from it.
        /// </summary>
        public static readonly DependencyProperty OptionsProperty = DependencyProperty.Register(
            nameof(Options), typeof(IReadOnlyList<VoiceOption>), typeof(VoicePicker),
            new PropertyMetadata(null, (d, _) => ((VoicePicker)d).Rebuild()));

        /// <summary>
        /// Two-way by default, so a plain binding writes the picked Id back to its source.
        /// </summary>
        public static readonly DependencyProperty SelectedVoiceIdProperty = DependencyProperty.Register(
            nameof(SelectedVoiceId), typeof(string), typeof(VoicePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((VoicePicker)d).SyncSelection()));

        private ListCollectionView? _view;
        /// <summary>
        /// True while the control itself is replacing sources, refreshing the view or setting
        /// SelectedItem.
        /// </summary>
        private bool _syncing;

        public IReadOnlyList<VoiceOption>? Options
        {
            get => (IReadOnlyList<VoiceOption>?)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public string? SelectedVoiceId
        {
            get => (string?)GetValue(SelectedVoiceIdProperty);
            set => SetValue(SelectedVoiceIdProperty, value);
        }

        public VoicePicker()
        {
            InitializeComponent();
            // Os filtros e o texto da seleção são fixados em código; ao trocar o idioma
            // têm de ser refeitos, senão ficam no idioma em que o contrólo foi construído.
            Loaded += (_, _) => Loc.Instance.PropertyChanged += OnLanguageChanged;
            Unloaded += (_, _) => Loc.Instance.PropertyChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(object? sender, PropertyChangedEventArgs e)
            => Dispatcher.BeginInvoke(Rebuild);

        private void Rebuild()
        {
            // A null Options acts as an empty list: only the "All" entries appear, both filters
            // are disabled and the view is empty.
            IReadOnlyList<VoiceOption> options = Options ?? System.Array.Empty<VoiceOption>();
            _syncing = true;
            try
            {
                // The current filter keys are read before ItemsSource is replaced, because
                // replacing it drops the selection.
                string gender = GenderFilter.SelectedValue as string ?? "";
                string accent = AccentFilter.SelectedValue as string ?? "";

                // Só aparece na lista o que existe no catálogo atual.
                var genders = new List<KeyValuePair<string, string>> { new("", Loc.T("Voice_Gender") + ": " + Loc.T("Voice_All")) };
                // The genders keep this fixed order, and genders with no voice are left out; a
                // catalogue of only female and neutral voices gives All, female, neutral.
                foreach (string g in new[] { "male", "female", "neutral" })
                {
                    if (options.Any(o => o.Gender == g)) genders.Add(new(g, VoiceOption.GenderName(g)));
                }

                var accents = new List<KeyValuePair<string, string>> { new("", Loc.T("Voice_Accent") + ": " + Loc.T("Voice_All")) };
                // Accents are distinct and non-empty, sorted by their shown name with a
                // case-insensitive comparison in the current culture.
                accents.AddRange(options
                    .Select(o => o.Accent).Where(a => a.Length > 0).Distinct()
                    .Select(a => new KeyValuePair<string, string>(a, VoiceOption.AccentName(a)))
                    .OrderBy(a => a.Value, StringComparer.CurrentCultureIgnoreCase));

                GenderFilter.ItemsSource = genders;
                // A previous filter is kept if it is still offered; otherwise the filter falls
                // back to "" (All). For example, an accent missing from the new catalogue resets
                // to All.
                GenderFilter.SelectedValue = genders.Any(g => g.Key == gender) ? gender : "";
                AccentFilter.ItemsSource = accents;
                AccentFilter.SelectedValue = accents.Any(a => a.Key == accent) ? accent : "";
                // A count of 1 means only the "All" entry exists, so the filter is disabled.
                GenderFilter.IsEnabled = genders.Count > 1;
                AccentFilter.IsEnabled = accents.Count > 1;

                // Vista com o filtro da pesquisa, do gênero e do sotaque.
                _view = new ListCollectionView(options.ToList()) { Filter = Matches };
                List.ItemsSource = _view;
            }
            finally
            {
                _syncing = false;
            }
            // This runs after _syncing is cleared, so the list selection is actually applied.
            SyncSelection();
        }

        /// <summary>
        /// The search text is trimmed before matching, so spaces alone match like an empty search.
        /// </summary>
        private bool Matches(object item)
            => item is VoiceOption o && o.Matches(Search.Text.Trim(),
                GenderFilter.SelectedValue as string ?? "",
                AccentFilter.SelectedValue as string ?? "");

        private void Filter_Changed(object sender, RoutedEventArgs e)
        {
            // The hint is updated before the _syncing check, so it stays correct even during a
            // rebuild.
            SearchHint.Visibility = Search.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            // This ignores the SelectionChanged events raised when Rebuild assigns the filter
            // sources and values.
            if (_syncing || _view == null) return;
            _syncing = true;
            try
            {
                // The refresh can drop or move the list selection; _syncing makes
                // List_SelectionChanged ignore that, and SyncSelection then reapplies the choice.
                _view.Refresh();
            }
            finally
            {
                _syncing = false;
            }
            SyncSelection();
        }

        /// <summary>Reflete o valor de fora na lista e no texto da seleção.</summary>
        private void SyncSelection()
        {
            // The lookup searches the full Options rather than the view, so the label still names
            // a voice that is filtered out; an Id missing from the catalogue is shown raw, and no
            // Id shows a dash.
            VoiceOption? selected = Options?.FirstOrDefault(o => o.Id == SelectedVoiceId);
            SelectedText.Text = Loc.T("Voice_Selected", selected?.Title ?? SelectedVoiceId ?? "—");
            NoMatch.Visibility = _view != null && _view.IsEmpty ? Visibility.Visible : Visibility.Collapsed;

            // During an ongoing sync, only the label and the empty hint are refreshed.
            if (_syncing) return;
            _syncing = true;
            try
            {
                // The item is selected only if it passes the current filters; otherwise the list
                // shows no selection, while SelectedVoiceId is left unchanged.
                List.SelectedItem = selected != null && (_view?.Contains(selected) ?? false) ? selected : null;
                // Traz a voz escolhida à vista depois de a lista estar desenhada.
                if (List.SelectedItem != null)
                {
                    // Deferred to Loaded priority so the item containers exist; it scrolls only if
                    // the selection has not changed in the meantime.
                    Dispatcher.BeginInvoke(() =>
                    {
                        if (List.SelectedItem == selected)  // só se a seleção ainda é a mesma
                            List.ScrollIntoView(selected);
                    }, DispatcherPriority.Loaded);
                }
            }
            finally
            {
                _syncing = false;
            }
        }

        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselections and self-made changes are ignored.
            if (_syncing || e.AddedItems.Count != 1 || e.AddedItems[0] is not VoiceOption option) return;
            // SetCurrentValue keeps any binding on the property; an unavailable voice writes
            // nothing.
            if (option.IsAvailable) SetCurrentValue(SelectedVoiceIdProperty, option.Id);
            // Needed when the Id did not change (for example, an unavailable voice): no property
            // callback fires then, and this call moves the list selection back to the current
            // voice.
            SyncSelection();
        }

        /// <summary>Só a própria lista pode pedir para ser trazida à vista; os pedidos de dentro dela param aqui, para o ScrollViewer de fora não rolar a página toda ao escolher uma voz.</summary>
        private void List_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (e.TargetObject != List) e.Handled = true;
        }

        /// <summary>Abre o endereço guardado no Tag do botão.</summary>
        private void Record_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;   // o botão está dentro do item da lista: é leitura, não escolha
            // A Tag that is not a string does nothing.
            if ((sender as FrameworkElement)?.Tag is not string url) return;
            try
            {
                // UseShellExecute is required on .NET to open a URL via the shell; a launch
                // failure is swallowed without any message.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch
            {
            }
        }
    }
}
