/*
 * Supplies the Turkish text for the user interface as one lookup table that maps fixed resource
 * keys to display strings. It covers toolbar and menu labels, dialog text, status and error
 * messages, the login and guide windows, and language names. The table comes from the private
 * method Tr, which only other parts of the partial Strings class can call. Several values are
 * composite-format templates with numbered placeholders. For example, Logs_Error uses {0} to {4},
 * so any caller must pass five arguments in that order.
 */
using System.Collections.Generic;

namespace MineTec.Localization;

internal static partial class Strings
{
    /// <summary>
    /// Each call builds and returns a new dictionary, so changes a caller makes to the result do
    /// not affect later calls. StringComparer.Ordinal matches keys by exact characters and case:
    /// "Btn_Save" is found, "btn_save" is not. The entries use the indexer form ["key"] = value,
    /// not Add. A repeated key therefore overwrites the earlier value without throwing, and only
    /// the last one is kept. Some values contain embedded "\n" line breaks or are joined with "+"
    /// across source lines. St_ServerUnsettled starts with a space, so it can be appended directly
    /// after another sentence.
    /// </summary>
    private static Dictionary<string, string> Tr() => new(System.StringComparer.Ordinal)
    {
        ["App_Name"] = "Realtime Translator",

        // Toolbar / tooltips
        ["Feature_Listen"] = "Dinle ve Çevir",
        ["Feature_Speak"] = "Mikrofonla Yanıt",
        ["Btn_Save"] = "Kaydet",
        ["Btn_Cancel"] = "İptal",
        ["Btn_Close"] = "Kapat",
        ["Btn_Yes"] = "_Evet",
        ["Btn_No"] = "_Hayır",
        ["A11y_Yes"] = "Evet",
        ["A11y_No"] = "Hayır",
        ["Main_ListenTip"] = "Dinle ve Çevir: toplantı sesinin çevrilmiş altyazılarını göster (aç/kapat)",
        ["Main_SpeakTip"] = "Mikrofonla Yanıt: sesinizi çevirip toplantı için sanal cihaza çal (aç/kapat)",
        ["Main_StopTip"] = "Tümünü durdur",
        ["Main_SettingsTip"] = "Ayarlar",
        ["Main_ListenSettings"] = "🎧 Dinle ve Çevir ayarları…",
        ["Main_ListenSettingsTip"] = "Karşı tarafın dili, altyazı dili, hoparlör ve altyazı stili",
        ["Main_SpeakSettings"] = "🎤 Mikrofonla Yanıt ayarları…",
        ["Main_SpeakSettingsTip"] = "Benim dilim, toplantı dili, mikrofon, sanal cihaz ve ses",
        ["Main_MenuTip"] = "Uygulama menüsünü aç",
        ["Main_LoginTip"] = "Giriş yap",
        ["Main_CloseTip"] = "Kapat",

        // Menus
        ["Menu_Guide"] = "_Kılavuz",
        ["Menu_GuideTip"] = "Realtime Translator'ın nasıl kullanılacağını öğrenin",
        ["Menu_Logs"] = "_Günlükleri aç",
        ["Menu_LogsTip"] = "Yerel altyazı geçmişi klasörünü aç",
        ["Menu_Site"] = "_Siteyi ziyaret et",
        ["Menu_SiteTip"] = "Daha fazla dakika satın almak için siteyi ziyaret et",
        ["Menu_Language"] = "_Dil",
        ["Menu_Logout"] = "Ç_ıkış yap",
        ["Menu_LogoutTip"] = "Hesabınızdan çıkış yapın",

        ["Cable_PromptTitle"] = "Sanal cihazı yükle",
        ["Cable_Prompt"] =
            "Mikrofonla Yanıt, Zoom/Meet/Teams'in çevrilmiş sesinizi duyabilmesi için VB-CABLE sanal cihazına ihtiyaç duyar.\n\n" +
            "Şimdi yüklensin mi? Uygulama resmi paketi vb-audio.com'dan indirir ve Windows sürücüyü yüklemek için izin ister.\n\n" +
            "Yükledikten sonra: toplantı uygulamanızda \"CABLE Output (VB-Audio Virtual Cable)\" mikrofonunu seçin.",

        // Site & logs & login flows
        ["Main_StopUnconfirmedTitle"] = "Oturum durdurma uyarısı",
        ["Main_StopUnconfirmed"] = "Oturumun sona erdiği doğrulanamadı. Yerel ses durduruldu; sunucunun oturumu uzlaştırması gerekebilir.",
        ["Site_Title"] = "Siteyi ziyaret et",
        ["Site_OpenFailed"] = "Dakika satın alma sayfası açılamadı. Varsayılan tarayıcınızı kontrol edip tekrar deneyin.",
        ["Logs_Title"] = "Günlükleri aç",
        ["Logs_Op_Locate"] = "günlük klasörü bulunamadı",
        ["Logs_Op_Create"] = "günlük klasörü oluşturulamadı",
        ["Logs_Op_Open"] = "günlük klasörü Windows'ta açılamadı",
        ["Logs_Denied"] =
            "Erişim reddedildi. Uygulamayı çalıştıran ve bu klasöre erişimi olan Windows hesabını kullanın. " +
            "Erişim hâlâ reddediliyorsa yöneticinize başvurun; uygulama yetki yükseltmez veya izinleri değiştirmez.",
        ["Logs_NoProfile"] = "Windows hesabının kullanıcı profilini kontrol edin. Kurulum veya çalışma dizininde yedek bir günlük klasörü kullanılmaz.",
        ["Logs_TryPath"] = "Aşağıdaki yolu, uygulamayla aynı Windows hesabıyla Dosya Gezgini'nde aynen açmayı deneyin. Bu her zaman bir izin sorunu değildir.",
        ["Logs_Unavailable"] = "Kullanılamıyor",
        ["Logs_Error"] = "İşlem başarısız: {0}.\n\nGünlük klasörü: {1}\n\n{2}\n\nAyrıntılar ({3}): {4}",
        ["Login_SucceededTitle"] = "Giriş",
        ["Login_Succeeded"] = "Giriş başarılı. Yeni oturumu kullanmak için ana pencereyi yeniden açın.",
        ["Logout_ErrorTitle"] = "Çıkış hatası",
        ["Logout_ReopenFailed"] = "Giriş ekranı yeniden açılamadı. Uygulamayı yeniden başlatın.",
        ["Logout_Failed"] = "Çıkış yapılamadı. Bağlantıyı kontrol edip tekrar deneyin.",

        // Settings window
        ["Settings_ListenTitle"] = "Dinle ve Çevir ayarları",
        ["Settings_SpeakTitle"] = "Mikrofonla Yanıt ayarları",
        ["Settings_StopFirst"] = "Dilleri veya cihazları değiştirmeden önce özelliği kapatın. Yeni ayarlar bir sonraki açılışta geçerli olur.",
        ["Settings_UiLanguage"] = "Arayüz dili",
        ["Listen_Group"] = "🎧 Diğerlerini dinle",
        ["Listen_Source"] = "Konuştukları dil",
        ["Listen_Target"] = "Çeviriyi göster",
        ["Listen_Device"] = "Sesi şu hoparlörden al",
        ["Listen_Hint"] = "Üst satır: söyledikleri. Alt satır: çeviri.",
        ["Listen_ReadAloud"] = "🔊 Çeviriyi sesli oku",
        ["Listen_VoiceOutput"] = "Sesi şurada çal",
        ["Listen_ReadAloudHint"] =
            "Çeviriyi duymak için şu anki hoparlörünüzü/kulaklığınızı, başka bir uygulamaya göndermek için sanal cihazı (CABLE Input) seçin. " +
            "Sesli okurken uygulama kendi sesi dışındaki tüm bilgisayar seslerini alır, böylece kendini asla tekrar çevirmez.",
        ["Speak_Group"] = "🎤 Mikrofona konuşuyorum",
        ["Speak_Source"] = "Konuştuğum dil",
        ["Speak_Target"] = "Toplantının duyacağı çeviri dili",
        ["Speak_Voice"] = "Ses",
        ["Speak_Mic"] = "Mikrofon",
        ["Speak_Output"] = "Çevrilmiş sesi şurada çal (sanal cihaz)",
        ["Speak_Refresh"] = "Cihazları yenile",
        ["Speak_Install"] = "Sanal cihazı yükle (VB-CABLE)",
        ["Speak_GuideLink"] = "📖 Sanal cihaz kurulum kılavuzu",
        ["Speak_Hint"] = "Zoom/Google Meet/Teams'te \"CABLE Output (VB-Audio Virtual Cable)\" mikrofonunu seçin. CABLE Input'u Windows varsayılan hoparlörü yapmayın.",
        ["Live_Group"] = "Şu an konuşulan",
        ["Live_Off"] = "Burada görmek için araç çubuğunda 🎤 düğmesini açın.",
        ["Live_Said"] = "🎤 Söylediğim:",
        ["Live_Heard"] = "🔊 Toplantının duyduğu:",

        ["Size_Group"] = "Pencere boyutu",
        ["Size_Width"] = "Genişlik (px)",
        ["Size_Height"] = "Yükseklik (px)",
        ["Bg_Group"] = "Arka plan",
        ["Bg_Color"] = "Arka plan rengi",
        ["Bg_Presets"] = "Hazır renkler",
        ["Bg_Custom"] = "Özel renk",
        ["Bg_Pick"] = "Seç…",
        ["Bg_Opacity"] = "Opaklık",
        ["Bg_HexHint"] = "#CC1E293B gibi bir kod (ilk iki hane = opaklık) ya da Navy gibi bir ad yazıp Enter'a basın. Ya da istediğiniz rengi seçmek için Seç'e tıklayın.",
        ["Transcript_Group"] = "Transkript stili",
        ["Translation_Group"] = "Çeviri stili",
        ["Font_Family"] = "Yazı tipi",
        ["Font_Size"] = "Yazı boyutu",
        ["Font_Color"] = "Yazı rengi",
        ["Settings_InvalidTitle"] = "Geçersiz ayarlar",
        ["Settings_Invalid"] = "Boyutları (en az 700 × 150), yazı tiplerini ve renkleri kontrol edin.",
        ["Settings_SaveErrorTitle"] = "Kaydetme hatası",
        ["Settings_SaveError"] = "Ayarlar kaydedilemedi. Uygulama ayarları klasörüne erişimi kontrol edin.",

        // ViewModel status strings
        ["St_Ready"] = "Hazır. 🎧 Dinle ve Çevir toplantı altyazılarını gösterir · 🎤 Mikrofonla Yanıt çevrilmiş sesinizi konuşur.",
        ["Dev_DefaultSpeaker"] = "Windows varsayılan hoparlörü",
        ["Dev_Disconnected"] = "[Bağlantı kesildi — cihazı yeniden seçin]",
        ["St_NoCable"] = "Henüz sanal cihaz (VB-CABLE) yok. Mikrofonla Yanıt için gerekli: Mikrofonla Yanıt ayarları → Sanal cihazı yükle.",
        ["St_NoCableReadAloud"] = "Çeviri hoparlörünüzde okunacak. Sesi bunun yerine başka bir uygulamaya göndermek için sanal cihazı yükleyin: Mikrofonla Yanıt ayarları → Sanal cihazı yükle (VB-CABLE).",
        ["St_DevicesUpdated"] = "Cihazlar güncellendi. Zoom/Meet/Teams'te \"CABLE Output\" mikrofonunu seçin, böylece çevrilmiş sesi duyarlar.",
        ["St_DevicesFailed"] = "Windows ses cihazları listelenemedi. Windows Audio'yu kontrol edip Cihazları yenile'ye tıklayın.",
        ["Cable_Downloading"] = "VB-CABLE vb-audio.com'dan indiriliyor…",
        ["Cable_Installing"] = "VB-CABLE yükleniyor… Windows iletişim kutusunda Evet/Yükle'ye tıklayın.",
        ["Cable_Already"] = "VB-CABLE zaten yüklü.",
        ["Cable_Installed"] = "VB-CABLE yüklendi. Toplantı uygulamanızda \"CABLE Output\" mikrofonunu seçin.",
        ["Cable_Reboot"] = "VB-CABLE kurulumu tamamlandı. Bilgisayarı yeniden başlatın, ardından uygulamayı tekrar açın.",
        ["Cable_Canceled"] = "VB-CABLE kurulumu iptal edildi (yönetici izni verilmedi).",
        ["Cable_Manual"] = "Otomatik kurulum başarısız oldu. vb-audio.com/Cable açıldı: paketi indirin, ayıklayın ve VBCABLE_Setup_x64.exe dosyasını \"Yönetici olarak çalıştır\" ile başlatın.",
        ["St_OutOfMinutesFor"] = "Dakikanız kalmadı. {0} özelliğini açmak için dakika satın alın.",
        ["St_PrevUnsettled"] = "{0}: önceki sunucu oturumu durdurmayı onaylamadı. Yenisini başlatmadan önce tekrar tıklayın.",
        ["St_NeedCable"] = "Mikrofonla Yanıt, toplantı uygulamasının çevrilmiş sesi duyabilmesi için bir sanal cihaza (VB-CABLE) ihtiyaç duyar.",
        ["St_Checking"] = "{0}: cihazlar ve ayarlar kontrol ediliyor…",
        ["St_CreatingSession"] = "{0}: sunucu oturumu oluşturuluyor…",
        ["St_ConnectingStt"] = "{0}: konuşma tanıma ve çeviriye bağlanılıyor…",
        ["St_ConnectingSttTts"] = "{0}: konuşma tanıma, çeviri ve sese bağlanılıyor…",
        ["St_SpeakRunning"] = "🎤 Mikrofon dinleniyor, çevriliyor ve ses sanal cihaza çalınıyor. Toplantı uygulamasında \"CABLE Output\" mikrofonunu seçin.",
        ["St_ListenRunning"] = "🎧 Toplantı sesi dinleniyor ve çevrilmiş altyazılar gösteriliyor.",
        ["St_FeatureMessage"] = "{0}: {1}",
        ["St_StartCanceled"] = "Başlatma iptal edildi.",
        ["St_StartFailed"] = "Başlatılamadı. Ağı, sağlayıcı erişimini, dakikaları ve cihazları kontrol edin; oturum isteği otomatik olarak tekrarlanmaz.",
        ["St_ServerUnsettled"] = " Sunucu durdurmayı onaylamadı; tekrar tıklayın.",
        ["St_HeartbeatLost"] = "{0}: art arda 3 sinyal kaybından sonra durduruldu. Ağı ve sunucu oturumunu kontrol edin.",
        ["St_Stopping"] = "{0}: durduruluyor…",
        ["St_Stopped"] = "{0}: durduruldu",
        ["St_StoppedUnsettled"] = "{0}: yerel ses durdu ama sunucu durdurmayı onaylamadı. Tekrar tıklayın; yeni oturum başlatmayın.",
        ["St_OutOfMinutes"] = "Dakikanız kalmadı (🎧 ve 🎤 birlikte açıkken her özellik dakika kullanır). Devam etmek için dakika satın alın.",

        ["Err_StartMapping"] = "Başlatma yanıtı mevcut anahtar sözleşmesiyle eşleşmiyor. Bağdaştırıcı doğrulanıp değiştirilmeli; yanıt metin veya ses olarak yorumlanmaz.",
        ["Err_EmailNotAllowed"] = "Bu e-posta adresi Live Caption için kullanılamaz. Lütfen başka bir e-postayla giriş yapın (örneğin Gmail veya Outlook). Bunun bir hata olduğunu düşünüyorsanız support@contoso.example adresine yazın.",
        ["Err_InvalidLogin"] = "Giriş oturumu geçersiz. Lütfen tekrar giriş yapın.",
        ["Err_NoSessionId"] = "Başlatma geçerli bir session_id döndürmedi. Otomatik tekrar yok: bir oturum oluşturulduysa sunucunun uzlaştırması gerekir.",
        ["Err_FeedbackLoop"] = "Dinle ve Çevir, Mikrofonla Yanıt'ın çaldığı cihazın aynısını alıyor (geri besleme). Windows varsayılan hoparlörünü \"CABLE Input\" dışında bir cihaz yapın veya Dinle ve Çevir için başka bir hoparlör seçin.",
        ["Err_NoOutput"] = "Oynatma cihazı seçilmedi. Gerekirse sanal cihaz yükleyin, ardından Cihazları yenile'ye tıklayın.",
        ["Err_NoMic"] = "Mikrofon seçilmedi. Bir cihaz bağlayın, ardından Cihazları yenile'ye tıklayın.",
        ["Err_OutputGone"] = "Seçilen oynatma cihazı artık etkin değil. Sanal cihazsa sürücüsünü kontrol edip yeniden seçin; uygulama asla varsayılan hoparlöre geçmez.",
        ["Err_MicGone"] = "Seçilen mikrofon artık etkin değil. Özelliği açmadan önce yeniden bağlayıp seçin.",
        ["Err_CaptureLost"] = "Kayıt cihazı kayboldu veya devre dışı bırakıldı. Oturum durdu; cihazı yeniden seçip özelliği açın.",
        ["Err_CaptureStopped"] = "Kayıt cihazı durdu veya bağlantısı kesildi. Cihazı yeniden seçin.",
        ["Err_QueueFull"] = "Konuşma kuyruğu dolu veya kapalı. Geciken çevirileri çalmamak için oturum durduruldu; ağı kontrol edip yeniden açın.",
        ["Err_ChunkTooLarge"] = "Alınan ses blok sınırını aştı.",
        ["Err_PlaybackStopped"] = "Oynatma cihazı durdu veya kayboldu. Uygulama varsayılan hoparlöre geçmez; çıkışı yeniden seçin.",
        ["Err_NoTtsKey"] = "Sunucu ses anahtarı vermedi (tts_api_key, usage_type \"tts_rt\"). Mikrofonla Yanıt için gerekli; Dinle ve Çevir çalışmaya devam eder.",
        ["Err_NoTtsKeyListen"] = "Sunucu sesli okuma için ses anahtarı vermedi (tts_api_key, usage_type \"tts_rt\"). \"Çeviriyi sesli oku\" seçeneğini kapatın veya destekten etkinleştirmesini isteyin.",
        ["Err_ReadAloudLoop"] = "Sesli okuma, sesi alınan hoparlörün aynısında çalacak ve bu Windows sürümü uygulamanın kendi sesini hariç tutamıyor (Windows 10 sürüm 2004 veya üstü gerekir). \"Sesi şurada çal\" alanında kulaklık gibi başka bir cihaz seçin.",
        ["Err_OutputInactive"] = "Seçilen çıkış artık etkin değil. Sanal cihazsa sürücüsünü kontrol edip cihazları yenileyin; çıkış asla otomatik değiştirilmez.",
        ["Err_PlaybackBuffer"] = "Oynatma arabelleği 120 saniyeyi aştı. Ses atmak veya çok gecikmiş çeviri çalmak yerine oturum durduruldu.",
        ["Err_PipelineGeneric"] = "Konuşma akışında ağ, biçim veya cihaz hatası oluştu. Oturum durdu; yeniden açmadan önce ayarları ve bağlantıyı kontrol edin.",
        ["Err_CaptureFormat"] = "Kayıt cihazının biçimi desteklenmiyor. 16 bit PCM veya 32 bit kayan nokta gerekir.",
        ["Err_LogFile"] = "Konuşma geçmişi dosyası oluşturulamadı. Özelliği yeniden açmadan önce günlük klasörünü kontrol edin.",
        ["Err_SttContract"] = "Konuşma tanıma beklenmeyen bir ileti türü döndürdü.",
        ["Err_SttRejected"] = "Konuşma tanıma isteği reddetti. Erişimi, dakikaları ve sağlayıcı ayarlarını kontrol edin.",
        ["Err_TtsContract"] = "Ses hizmeti beklenmeyen bir ileti türü döndürdü (JSON metin bekleniyordu).",
        ["Err_TtsKeyRejected"] = "Ses hizmeti anahtarı reddetti ({0}). Mikrofonla Yanıt için sunucunun usage_type \"tts_rt\" olan bir Soniox anahtarı vermesi gerekir.",
        ["Err_TtsRejected"] = "Ses hizmeti isteği reddetti ({0}). Sesi, dili ve dakikaları kontrol edin.",
        ["Err_TtsPcm"] = "Ses verisi yapılandırılan 16 bit PCM ile eşleşmiyor. Oynatma durduruldu.",
        ["Err_TtsTimeout"] = "Ses hizmeti cümleyi zamanında bitiremedi. Ağı kontrol edip özelliği yeniden açın.",
        ["Err_ProviderClosed"] = "Sağlayıcı bağlantıyı kapattı. Oturum durdu; ağı ve erişimi kontrol edip yeniden açın.",
        ["Err_ProviderFraming"] = "Sağlayıcı yanıtı sınırı aştı veya bozuktu. Oturum durdu.",

        // Login window
        ["Login_Title"] = "MineTec Girişi",
        ["Login_Subtitle"] = "E-postanızla giriş yapın",
        ["Login_Email"] = "E-posta",
        ["Login_Send"] = "Doğrulama kodu gönder",
        ["Login_Code"] = "E-postadaki doğrulama kodu",
        ["Login_Verify"] = "Doğrula ve giriş yap",
        ["Login_InvalidEmail"] = "Lütfen geçerli bir e-posta adresi girin.",
        ["Login_CodeSent"] = "Bu e-posta uygunsa bir doğrulama kodu gönderildi. Gelen kutunuzu ve istenmeyen klasörünü kontrol edin.",
        ["Login_SendFailed"] = "Kod gönderilemedi: {0}",
        ["Login_EnterCode"] = "Lütfen doğrulama kodunu girin.",
        ["Login_InvalidSession"] = "Giriş başarısız: sunucu geçersiz bir oturum döndürdü.",
        ["Login_VerifyFailed"] = "Doğrulama başarısız: {0}",
        ["Login_Timeout"] = "Sunucu yanıt vermekte çok gecikiyor. Lütfen biraz sonra tekrar deneyin.",
        ["Login_Network"] = "Sunucuya ulaşılamıyor. İnternet bağlantınızı kontrol edip tekrar deneyin.",
        ["Login_Wait"] = "Lütfen bekleyin...",

        // Logout dialog
        ["Logout_Title"] = "Çıkış",
        ["Logout_Question"] = "Çıkış yapmak istediğinizden emin misiniz?",

        // Out-of-minutes alert
        ["Oom_Title"] = "Çeviri dakikası kalmadı",
        ["Oom_Body"] = "Çeviri dakikanız kalmadı. Live Caption'ı kullanmaya devam etmek için dakika satın alın.",
        ["Oom_Buy"] = "Dakika satın al",

        // Application startup
        ["App_StartupErrorTitle"] = "Başlatma hatası",
        ["App_ValidateFailed"] = "Giriş oturumu doğrulanamadı. İnternet bağlantınızı kontrol edip tekrar deneyin.\n\n{0}",

        // Guide window
        ["Guide_Title"] = "Realtime Translator Kılavuzu",
        ["Guide_Subtitle"] = "Live Caption kullanım kılavuzu",
        ["Guide_CloseTip"] = "Bu kılavuzu kapat",
        ["Guide_Intro"] = "Başkalarının söylediklerinin çevrilmiş altyazılarını gösterin ve çevrilmiş bir sesle onların dilinde yanıt verin. İnternet bağlantısı ve oturum açmış olmak gerekir; işleme çevrim içi hizmetlerle yapılır.",
        ["Guide_H3"] = "4. Sanal cihazı yükleyin (🎤 Mikrofonla Yanıt için)",
        ["Guide_S1"] = "Adım 1. ⚙ → Mikrofonla Yanıt ayarları → \"Sanal cihazı yükle (VB-CABLE)\" seçeneğine tıklayın (veya yoksa 🎤'ye tıklayıp Evet'i seçin). Uygulama VB-CABLE'ı resmi vb-audio.com sitesinden indirir.",
        ["Guide_S2"] = "Adım 2. Windows yönetici izni ve \"VB-Audio\" sürücüsünün yüklenmesi için onay ister: Evet / Yükle'ye tıklayın. Windows isterse bilgisayarı yeniden başlatın.",
        ["Guide_S3"] = "Adım 3. Mikrofonla Yanıt ayarlarını yeniden açın, Cihazları yenile'ye tıklayın ve \"Çevrilmiş sesi şurada çal\" alanında \"CABLE Input (VB-Audio Virtual Cable)\" seçin.",
        ["Guide_S4"] = "Adım 4. Zoom / Google Meet / Microsoft Teams'te mikrofonu \"CABLE Output (VB-Audio Virtual Cable)\" yapın. Toplantı uygulamasının hoparlörünü gerçek kulaklığınızda/hoparlörünüzde bırakın.",
        ["Guide_S5"] = "Adım 5 (kendinizi dinleyin). Windows Ayarları → Ses → Diğer ses ayarları → Kayıt sekmesi → CABLE Output → Özellikler → Dinle → \"Bu aygıtı dinle\" seçeneğini işaretleyip kulaklığınızı seçin. 🎤'yi açıp bir cümle söyleyin.",
        ["Guide_Note"] = "Not: CABLE Input'u Windows varsayılan hoparlörü yapmayın, yoksa 🎧 kendi çevrilmiş sesinizi alır (uygulama hata gösterir). Otomatik kurulum başarısız olursa uygulama vb-audio.com/Cable'ı açar: Driver Pack'i indirin, ayıklayın, VBCABLE_Setup_x64.exe'ye sağ tıklayın → Yönetici olarak çalıştır → Install Driver.",
        ["Guide_Link"] = "Resmi VB-CABLE sayfasını aç (vb-audio.com/Cable)",
        ["Guide_P4a"] = "💰 yanındaki sayı kalan dakikalarınızdır ve bir özellik açıkken canlı olarak azalır. Açık olan her özellik dakika kullanır: 🎧 ve 🎤 birlikte 10 dakika açık kalırsa 20 dakika harcanır. Dakikalar bitince uygulama ikisini de durdurur ve Dakika satın al / Kapat'ı gösterir; uyarıyı kapatmak dakika eklemez.",
        ["Guide_P4b"] = "Şu işlemler için uygulama menüsünü (üç çizgili simge) açın:",
        ["Guide_P4c"] =
            "• Kılavuz bu pencereyi açar. Kapat, Esc veya başlık çubuğundaki kapatma düğmesiyle kapatın.\n" +
            "• Günlükleri aç gerekirse yerel günlük klasörünü oluşturur ve Dosya Gezgini'nde açar.\n" +
            "• Siteyi ziyaret et varsayılan tarayıcıda MineTec Live Transcribe sayfasını açar; burada dakika satın alabilirsiniz. Otomatik satın alma yapılmaz.\n" +
            "• Dil uygulamanın dilini değiştirir.\n" +
            "• Çıkış yap onay ister, oturumu durdurur, çıkış yapar, kayıtlı girişi siler ve giriş penceresini açar. Bu girişi iptal etmek uygulamayı kapatır.",
        ["Gd_H1"] = "1. Başlarken",
        ["Gd_Start"] = "E-postanızla giriş yapın: yazın, \"Doğrulama kodu gönder\"e tıklayın ve gelen kodu girin (istenmeyen klasörüne de bakın). Araç çubuğunu görmek için fareyi altyazı penceresinin üzerine getirin: 🎧 altyazı, 🎤 sesli yanıt, ⏹ tümünü durdur, ⚙ ayarlar, ☰ menü. Taşımak için pencereyi sürükleyin, boyutunu değiştirmek için köşesinden çekin. Uygulamanın dilini ☰ → Dil ile değiştirebilirsiniz.",
        ["Gd_H2"] = "2. 🎧 Çevrilmiş altyazıları okuyun",
        ["Gd_ListenSteps"] = "① ⚙ → \"Dinle ve Çevir ayarları\"na tıklayın. ② \"Konuştukları dil\" alanında toplantının veya videonun dilini, \"Çeviriyi göster\" alanında kendi dilinizi seçin. ③ Kaydet'e tıklayın. ④ 🎧'ye tıklayın (yeşil olur). Toplantınızı veya videonuzu her zamanki gibi açın: Zoom, Meet ve Teams için ek ayar gerekmez.",
        ["Gd_ListenRead"] = "Üst satır söyleneni, alt satır çeviriyi gösterir. Metin konuşulurken belirir ve bir an kendini düzeltebilir. Durdurmak için 🎧'ye tekrar tıklayın.",
        ["Gd_ListenAloud"] = "Okumak yerine dinlemeyi mi tercih edersiniz? Aynı ayarlarda \"🔊 Çeviriyi sesli oku\" seçeneğini işaretleyin, bir ses ve çalınacağı yeri seçin (hoparlör veya kulaklık). Uygulama kendi sesini asla almaz, bu yüzden kendini çevirmez.",
        ["Gd_H3"] = "3. 🎤 Toplantıya onların dilinde konuşun",
        ["Gd_SpeakSteps"] = "Yalnızca ilk sefer: sanal cihazı yükleyin (bölüm 4). Sonra: ① ⚙ → \"Mikrofonla Yanıt ayarları\"na tıklayın. ② \"Konuştuğum dil\", \"Toplantının duyacağı çeviri dili\", bir ses ve mikrofonunuzu seçin. ③ \"Çevrilmiş sesi şurada çal\" alanında \"CABLE Input (VB-Audio Virtual Cable)\" seçin. ④ Kaydet'e, ardından 🎤'ye tıklayın (kırmızı olur).",
        ["Gd_SpeakMeeting"] = "Zoom, Google Meet veya Microsoft Teams'te ses ayarlarını açıp \"CABLE Output (VB-Audio Virtual Cable)\" mikrofonunu seçin; hoparlörünüz veya kulaklığınız aynı kalsın. Kısa cümlelerle ve kısa duraklamalarla konuşun: çevrilmiş ses hemen ardından gelir. Mikrofonla Yanıt ayarlarındaki \"Şu an konuşulan\" kutusu ne söylediğinizi ve toplantının ne duyduğunu gösterir. Yanıtları okumak için aynı anda 🎧'yi açın.",
        ["Gd_H5"] = "5. En iyi sonuç için ipuçları",
        ["Gd_Tips"] =
            "• Toplantı sesi mikrofona girmesin diye kulaklık kullanın.\n" +
            "• Net konuşun, her cümlede tek fikir, cümleler arasında duraklayın.\n" +
            "• Doğru dilleri seçin: \"Konuştukları dil\" ile \"Çeviriyi göster\" aynıysa çevirisiz altyazı alırsınız.\n" +
            "• Dillerini veya cihazlarını değiştirmeden önce özelliği kapatın.\n" +
            "• \"CABLE Input\"u asla Windows varsayılan hoparlörü yapmayın.\n" +
            "• Dakika tasarrufu için işiniz bitince özellikleri kapatın.",
        ["Gd_H6"] = "6. Dakikalar ve hesap",
        ["Gd_H7"] = "7. Sık karşılaşılan sorunlar",
        ["Gd_Faq"] =
            "• Altyazı yok: İnternet bağlantınızı ve gerçekten ses çalıp çalmadığını kontrol edin; Dinle ve Çevir ayarlarında dinlediğiniz hoparlörü seçin.\n" +
            "• Altyazı var ama çeviri yok: \"Konuştukları dil\" ile \"Çeviriyi göster\" aynı dilde.\n" +
            "• Toplantı beni duymuyor: Toplantı uygulamasında mikrofon \"CABLE Output\", Mikrofonla Yanıt ayarlarında çıkış \"CABLE Input\" olmalı.\n" +
            "• CABLE Input/Output bulunamıyor: Sanal cihazı yükleyin (bölüm 4), istenirse yeniden başlatın, ardından Cihazları yenile'ye tıklayın.\n" +
            "• Ses anahtarı eksik mesajı: \"Çeviriyi sesli oku\"yu kapatın ve destekle iletişime geçin.\n" +
            "• Uygulama kendiliğinden durdu: Dakikalarınız bitmiş veya bağlantı kopmuş olabilir. 💰 yanındaki sayıya bakın ve özelliği yeniden açın.\n" +
            "• Diğer durumlar: Altyazı penceresinin üstündeki mesajı okuyun; neyi kontrol edeceğinizi söyler.",
        ["Gd_H8"] = "8. Gizlilik ve altyazı geçmişi",
        ["Gd_Privacy"] = "Ses yalnızca bir özellik açıkken çevrim içi hizmetlere gönderilir. Kesin altyazılar ve çeviriler yalnızca bilgisayarınıza, her gün için bir klasöre kaydedilir: ☰ → Günlükleri aç ile açın. Özel konuşmalar içerebilir; yalnızca uygun olduğunda paylaşın ve artık gerekmediğinde kendiniz silin. Doğrulama kodunuzu destek ekibi dahil hiç kimseyle paylaşmayın.",

        // Language names
        ["Lang_en"] = "İngilizce",
        ["Lang_vi"] = "Vietnamca",
        ["Lang_ja"] = "Japonca",
        ["Lang_ko"] = "Korece",
        ["Lang_zh"] = "Çince",
        ["Lang_fr"] = "Fransızca",
        ["Lang_de"] = "Almanca",
        ["Lang_es"] = "İspanyolca",
        ["Lang_it"] = "İtalyanca",
        ["Lang_pt"] = "Portekizce",
        ["Lang_ru"] = "Rusça",
        ["Lang_tr"] = "Türkçe",
        ["Lang_ar"] = "Arapça",
        ["Lang_hi"] = "Hintçe",
        ["Lang_th"] = "Tayca",
        ["Lang_id"] = "Endonezce",
        ["Lang_ms"] = "Malayca",
        ["Lang_nl"] = "Felemenkçe",
        ["Lang_pl"] = "Lehçe",
        ["Lang_uk"] = "Ukraynaca",
        ["Lang_sv"] = "İsveççe",
        ["Lang_da"] = "Danca",
        ["Lang_fi"] = "Fince",
        ["Lang_no"] = "Norveççe",
        ["Lang_cs"] = "Çekçe",
        ["Lang_ro"] = "Rumence",
        ["Lang_hu"] = "Macarca",
        ["Lang_el"] = "Yunanca",
        ["Lang_he"] = "İbranice",
        ["Lang_lt"] = "Litvanca",
    };
}
