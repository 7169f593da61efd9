/*
 * Supplies the Indonesian text for the app's user interface as a table from fixed resource keys to
 * display strings. The keys cover the main window, the menus, the settings dialogs, the status
 * lines, the error messages, the login window, the guide and the language names. The method builds
 * the table on request and keeps no state between calls. Some values are composite format strings
 * with numbered placeholders that callers fill in, such as "Logs_Error" with five slots from {0}
 * to {4}. An underscore before a letter, as in "_Ya" or "_Panduan", follows the WPF access-key
 * convention. The "A11y_" entries hold the same words without that marker.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace MineTec.Localization;

internal static partial class Strings
{
    /// <summary>
    /// Each call allocates and fills a new dictionary, so every caller gets its own mutable copy,
    /// and editing one copy never changes another. The StringComparer.Ordinal comparer makes
    /// lookups exact and case-sensitive, so "Lang_en" matches but "lang_en" or "LANG_EN" do not.
    /// The entries use indexer initializers rather than Add, so a key written twice does not throw;
    /// the later value replaces the earlier one. Placeholder values depend on the caller passing
    /// the right arguments. For example, "St_Stopped" with the argument "🎧" formats to "🎧:
    /// dihentikan".
    /// </summary>
    private static Dictionary<string, string> Id() => new(StringComparer.Ordinal)
    {
        // App / main window
        ["App_Name"] = "Realtime Translator", ["Feature_Listen"] = "Dengar & Terjemahkan",
        ["Feature_Speak"] = "Balas via Mikrofon",
        ["Btn_Save"] = "Simpan", ["Btn_Cancel"] = "Batal", ["Btn_Close"] = "Tutup",
        ["Btn_Yes"] = "_Ya", ["Btn_No"] = "_Tidak", ["A11y_Yes"] = "Ya", ["A11y_No"] = "Tidak",
        ["Main_ListenTip"] = "Dengar & Terjemahkan: tampilkan subtitel terjemahan audio rapat (aktif/nonaktif)",
        ["Main_SpeakTip"] = "Balas via Mikrofon: terjemahkan suara Anda dan putar ke perangkat virtual untuk rapat " +
                            "(aktif/nonaktif)",
        ["Main_StopTip"] = "Hentikan semua",
        ["Main_SettingsTip"] = "Pengaturan",
        ["Main_ListenSettings"] = "🎧 Pengaturan Dengar & Terjemahkan…",
        ["Main_ListenSettingsTip"] = "Bahasa lawan bicara, bahasa subtitel, speaker, dan gaya subtitel",
        ["Main_SpeakSettings"] = "🎤 Pengaturan Balas via Mikrofon…",
        ["Main_SpeakSettingsTip"] = "Bahasa saya, bahasa rapat, mikrofon, perangkat virtual, dan suara",
        ["Main_MenuTip"] = "Buka menu aplikasi",
        ["Main_LoginTip"] = "Masuk",
        ["Main_CloseTip"] = "Tutup",
        ["Menu_Guide"] = "_Panduan", ["Menu_GuideTip"] = "Pelajari cara memakai Realtime Translator",
        ["Menu_Logs"] = "Buka _log", ["Menu_LogsTip"] = "Buka folder lokal riwayat subtitel",
        ["Menu_Site"] = "Kunjungi _situs", ["Menu_SiteTip"] = "Kunjungi situs untuk membeli menit tambahan",
        ["Menu_Language"] = "_Bahasa", ["Menu_Logout"] = "_Keluar", ["Menu_LogoutTip"] = "Keluar dari akun Anda",
        // Main window messages
        ["Cable_PromptTitle"] = "Pasang perangkat virtual",
        ["Cable_Prompt"] = "Balas via Mikrofon memerlukan perangkat virtual VB-CABLE agar Zoom/Meet/Teams dapat " +
                           "mendengar suara terjemahan Anda.\n\nPasang sekarang? Aplikasi mengunduh paket resmi dari " +
                           "vb-audio.com dan Windows akan meminta izin untuk memasang driver.\n\nSetelah dipasang: di " +
                           "aplikasi rapat pilih mikrofon \"CABLE Output (VB-Audio Virtual Cable)\".",
        ["Main_StopUnconfirmedTitle"] = "Peringatan saat menghentikan sesi",
        ["Main_StopUnconfirmed"] =
            "Tidak dapat memastikan sesi telah berakhir. Audio lokal sudah dihentikan; server mungkin perlu " +
            "merekonsiliasi sesi.",
        ["Site_Title"] = "Kunjungi situs",
        ["Site_OpenFailed"] = "Tidak dapat membuka halaman pembelian menit. Periksa browser default lalu coba lagi.",
        ["Logs_Title"] = "Buka log",
        ["Logs_Op_Locate"] = "menemukan folder log",
        ["Logs_Op_Create"] = "membuat folder log",
        ["Logs_Op_Open"] = "membuka folder log di Windows",
        ["Logs_Denied"] = "Akses ditolak. Gunakan akun Windows yang menjalankan aplikasi dan memiliki akses ke " +
                          "folder ini. Hubungi administrator jika akses tetap ditolak; aplikasi tidak menaikkan " +
                          "hak akses atau mengubah izin.",
        ["Logs_NoProfile"] = "Periksa profil pengguna akun Windows. Tidak ada folder log cadangan di direktori " +
                             "instalasi atau direktori kerja yang digunakan.",
        ["Logs_TryPath"] = "Coba jalur persis di bawah ini di File Explorer dengan akun Windows yang sama dengan " +
                           "aplikasi. Ini belum tentu masalah izin.",
        ["Logs_Unavailable"] = "Tidak tersedia",
        ["Logs_Error"] = "Tidak dapat {0}.\n\nFolder log: {1}\n\n{2}\n\nDetail ({3}): {4}",
        ["Login_SucceededTitle"] = "Masuk",
        ["Login_Succeeded"] = "Berhasil masuk. Buka kembali jendela utama untuk memakai sesi baru.",
        ["Logout_ErrorTitle"] = "Kesalahan saat keluar",
        ["Logout_ReopenFailed"] = "Tidak dapat membuka kembali jendela masuk. Mulai ulang aplikasi.",
        ["Logout_Failed"] = "Gagal keluar. Periksa koneksi lalu coba lagi.",
        // Settings dialogs
        ["Settings_ListenTitle"] = "Pengaturan Dengar & Terjemahkan", ["Settings_SpeakTitle"] = "Pengaturan Balas via Mikrofon",
        ["Settings_StopFirst"] =
            "Nonaktifkan fitur sebelum mengubah bahasa atau perangkat. " +
            "Pengaturan baru berlaku saat fitur diaktifkan berikutnya.",
        ["Settings_UiLanguage"] = "Bahasa tampilan",
        ["Listen_Group"] = "🎧 Dengarkan orang lain",
        ["Listen_Source"] = "Mereka berbicara", ["Listen_Target"] = "Tampilkan terjemahan dalam",
        ["Listen_Device"] = "Ambil audio dari speaker",
        ["Listen_Hint"] = "Baris atas: yang mereka ucapkan. Baris bawah: terjemahannya.",
        ["Listen_ReadAloud"] = "🔊 Bacakan terjemahan",
        ["Listen_VoiceOutput"] = "Putar suara di",
        ["Listen_ReadAloudHint"] =
            "Pilih speaker/headphone yang sedang dipakai untuk mendengar terjemahan, atau perangkat virtual " +
            "(CABLE Input) untuk mengirimnya ke aplikasi lain. Saat membacakan, aplikasi mengambil semua suara " +
            "komputer kecuali suaranya sendiri, sehingga tidak pernah menerjemahkan dirinya sendiri.",
        ["Speak_Group"] = "🎤 Saya berbicara ke mikrofon",
        ["Speak_Source"] = "Saya berbicara", ["Speak_Target"] = "Peserta rapat mendengar suara terjemahan dalam",
        ["Speak_Voice"] = "Suara",
        ["Speak_Mic"] = "Mikrofon", ["Speak_Output"] = "Putar suara terjemahan di (perangkat virtual)",
        ["Speak_Refresh"] = "Muat ulang perangkat", ["Speak_Install"] = "Pasang perangkat virtual (VB-CABLE)",
        ["Speak_GuideLink"] = "📖 Panduan pemasangan perangkat virtual",
        ["Speak_Hint"] =
            "Di Zoom/Google Meet/Teams pilih mikrofon \"CABLE Output (VB-Audio Virtual Cable)\". Jangan jadikan CABLE " +
            "Input sebagai speaker default Windows.",
        ["Live_Group"] = "Sedang berbicara", ["Live_Off"] = "Aktifkan 🎤 di bilah alat untuk melihatnya di sini.",
        ["Live_Said"] = "🎤 Saya berkata:", ["Live_Heard"] = "🔊 Rapat mendengar:",
        ["Size_Group"] = "Ukuran jendela", ["Size_Width"] = "Lebar (px)", ["Size_Height"] = "Tinggi (px)",
        ["Bg_Group"] = "Latar belakang", ["Bg_Color"] = "Warna latar", ["Bg_Presets"] = "Warna cepat",
        ["Bg_Custom"] = "Warna kustom", ["Bg_Pick"] = "Pilih…", ["Bg_Opacity"] = "Opasitas",
        ["Bg_HexHint"] = "Ketik kode seperti #CC1E293B (dua digit pertama = opasitas) atau nama seperti " +
                         "Navy, lalu tekan Enter. Atau klik Pilih untuk memilih warna apa saja.",
        ["Transcript_Group"] = "Gaya transkrip", ["Translation_Group"] = "Gaya terjemahan",
        ["Font_Family"] = "Jenis huruf", ["Font_Size"] = "Ukuran huruf", ["Font_Color"] = "Warna huruf",
        ["Settings_InvalidTitle"] = "Pengaturan tidak valid",
        ["Settings_Invalid"] = "Periksa ukuran (minimal 700 × 150), jenis huruf, dan warna.",
        ["Settings_SaveErrorTitle"] = "Kesalahan menyimpan",
        ["Settings_SaveError"] = "Tidak dapat menyimpan pengaturan. Periksa akses ke folder pengaturan aplikasi.",
        // Status lines
        ["St_Ready"] = "Siap. 🎧 Dengar & Terjemahkan menampilkan subtitel rapat · 🎤 Balas via Mikrofon " +
                       "mengucapkan suara terjemahan Anda.",
        ["Dev_DefaultSpeaker"] = "Speaker default Windows", ["Dev_Disconnected"] = "[Terputus — pilih ulang perangkat]",
        ["St_NoCable"] = "Belum ada perangkat virtual (VB-CABLE). Balas via Mikrofon memerlukannya: Pengaturan " +
                         "Balas via Mikrofon → Pasang perangkat virtual.",
        ["St_NoCableReadAloud"] = "Terjemahan akan dibacakan di speaker. Untuk mengirim suara ke aplikasi lain, " +
                                  "pasang perangkat virtual: Pengaturan Balas via Mikrofon → Pasang perangkat virtual " +
                                  "(VB-CABLE).",
        ["St_DevicesUpdated"] = "Perangkat diperbarui. Di Zoom/Meet/Teams pilih mikrofon \"CABLE Output\" agar mereka " +
                                "mendengar suara terjemahan.",
        ["St_DevicesFailed"] =
            "Tidak dapat menampilkan daftar perangkat audio Windows. Periksa Windows Audio lalu klik Muat ulang " +
            "perangkat.",
        ["Cable_Downloading"] = "Mengunduh VB-CABLE dari vb-audio.com…",
        ["Cable_Installing"] = "Memasang VB-CABLE… Klik Ya/Pasang di dialog Windows.",
        ["Cable_Already"] = "VB-CABLE sudah terpasang.",
        ["Cable_Installed"] = "VB-CABLE terpasang. Di aplikasi rapat pilih mikrofon \"CABLE Output\".",
        ["Cable_Reboot"] = "Pemasangan VB-CABLE selesai. Mulai ulang komputer, lalu buka aplikasi lagi.",
        ["Cable_Canceled"] = "Pemasangan VB-CABLE dibatalkan (izin administrator tidak diberikan).",
        ["Cable_Manual"] = "Pemasangan otomatis gagal. vb-audio.com/Cable telah dibuka: unduh paketnya, ekstrak, " +
                           "lalu jalankan VBCABLE_Setup_x64.exe dengan \"Run as administrator\".",
        ["St_OutOfMinutesFor"] = "Menit habis. Beli menit tambahan untuk mengaktifkan {0}.",
        ["St_PrevUnsettled"] = "{0}: sesi server sebelumnya belum mengonfirmasi penghentian. Klik sekali lagi " +
                               "sebelum memulai yang baru.",
        ["St_NeedCable"] = "Balas via Mikrofon memerlukan perangkat virtual (VB-CABLE) agar aplikasi rapat dapat " +
                           "mendengar suara terjemahan.",
        ["St_Checking"] = "{0}: memeriksa perangkat dan pengaturan…",
        ["St_CreatingSession"] = "{0}: membuat sesi server…",
        ["St_ConnectingStt"] = "{0}: menghubungkan pengenalan suara dan terjemahan…",
        ["St_ConnectingSttTts"] = "{0}: menghubungkan pengenalan suara, terjemahan, dan suara…",
        ["St_SpeakRunning"] = "🎤 Mendengarkan mikrofon, menerjemahkan, dan memutar suara ke perangkat virtual. Di " +
                              "aplikasi rapat pilih mikrofon \"CABLE Output\".",
        ["St_ListenRunning"] = "🎧 Mendengarkan audio rapat dan menampilkan subtitel terjemahan.",
        ["St_FeatureMessage"] = "{0}: {1}", ["St_StartCanceled"] = "Pengaktifan dibatalkan.",
        ["St_StartFailed"] =
            "Tidak dapat memulai. Periksa jaringan, akses penyedia, menit, dan perangkat; permintaan sesi tidak " +
            "diulang otomatis.",
        ["St_ServerUnsettled"] = " Server belum mengonfirmasi penghentian; klik lagi.",
        ["St_HeartbeatLost"] = "{0}: dihentikan setelah 3 sinyal berturut-turut hilang. Periksa jaringan dan sesi " +
                               "server.",
        ["St_Stopping"] = "{0}: menghentikan…", ["St_Stopped"] = "{0}: dihentikan",
        ["St_StoppedUnsettled"] = "{0}: audio lokal dihentikan, tetapi server belum mengonfirmasi penghentian. Klik " +
                                  "lagi; jangan mulai sesi baru.",
        ["St_OutOfMinutes"] =
            "Menit habis (jika 🎧 dan 🎤 aktif bersamaan, setiap fitur memakai menit). Beli menit tambahan untuk " +
            "melanjutkan.",
        ["Err_StartMapping"] = "Respons mulai tidak cocok dengan kontrak kunci saat ini. Adapter harus dikonfirmasi " +
                               "dan diganti; respons tidak ditafsirkan sebagai teks atau audio.",
        ["Err_EmailNotAllowed"] = "Alamat email ini tidak dapat digunakan untuk Live Caption. Silakan masuk dengan " +
                                  "email lain (misalnya Gmail atau Outlook). Jika menurut Anda ini keliru, hubungi " +
                                  "admin@helpdesk.example.",
        ["Err_InvalidLogin"] = "Sesi masuk tidak valid. Silakan masuk lagi.",
        ["Err_NoSessionId"] = "Mulai tidak mengembalikan session_id yang valid. Tidak diulang otomatis: server harus " +
                              "merekonsiliasinya jika sesi sudah dibuat.",
        ["Err_FeedbackLoop"] =
            "Dengar & Terjemahkan sedang mengambil perangkat yang sama dengan tempat Balas via Mikrofon diputar " +
            "(umpan balik). Ubah speaker default Windows agar bukan \"CABLE Input\" atau pilih speaker lain untuk " +
            "Dengar & Terjemahkan.",
        ["Err_NoOutput"] = "Belum ada perangkat pemutar yang dipilih. Pasang perangkat virtual bila perlu, lalu " +
                           "Muat ulang perangkat.",
        ["Err_NoMic"] = "Belum ada mikrofon yang dipilih. Sambungkan perangkat, lalu Muat ulang perangkat.",
        ["Err_OutputGone"] = "Perangkat pemutar yang dipilih tidak aktif lagi. Jika virtual, periksa driver-nya dan " +
                             "pilih lagi; aplikasi tidak pernah beralih ke speaker default.",
        ["Err_MicGone"] = "Mikrofon yang dipilih tidak aktif lagi. Sambungkan ulang dan pilih sebelum mengaktifkan fitur.",
        ["Err_CaptureLost"] = "Perangkat perekam hilang atau dinonaktifkan. Sesi dihentikan; pilih ulang perangkat " +
                              "lalu aktifkan fitur.",
        ["Err_CaptureStopped"] = "Perangkat perekam berhenti atau terputus. Pilih ulang perangkat.",
        ["Err_QueueFull"] =
            "Antrean suara penuh atau tertutup. Sesi dihentikan agar tidak memutar terjemahan yang terlambat; " +
            "periksa jaringan lalu aktifkan lagi.",
        ["Err_ChunkTooLarge"] = "Audio yang direkam melebihi batas ukuran blok.",
        ["Err_PlaybackStopped"] = "Perangkat pemutar berhenti atau hilang. Aplikasi tidak beralih ke speaker default; " +
                                  "pilih ulang output.",
        ["Err_NoTtsKey"] = "Server tidak menerbitkan kunci suara (tts_api_key, usage_type \"tts_rt\"). Balas via " +
                           "Mikrofon memerlukannya; Dengar & Terjemahkan tetap berfungsi.",
        ["Err_NoTtsKeyListen"] = "Server tidak menerbitkan kunci suara (tts_api_key, usage_type \"tts_rt\") untuk " +
                                 "membacakan. Matikan \"Bacakan terjemahan\" atau minta dukungan untuk mengaktifkannya.",
        ["Err_ReadAloudLoop"] =
            "Bacaan akan diputar di speaker yang sama yang sedang diambil, dan versi Windows ini tidak dapat " +
            "mengecualikan suara aplikasi (perlu Windows 10 versi 2004 atau lebih baru). Pilih perangkat lain di " +
            "\"Putar suara di\", misalnya headphone.",
        ["Err_OutputInactive"] = "Output yang dipilih tidak aktif lagi. Jika perangkat virtual, periksa driver-nya " +
                                 "dan muat ulang perangkat; output tidak pernah diubah otomatis.",
        ["Err_PlaybackBuffer"] =
            "Buffer pemutaran melebihi 120 detik. Sesi dihentikan alih-alih membuang audio atau memutar terjemahan " +
            "yang sangat terlambat.",
        ["Err_PipelineGeneric"] =
            "Aliran suara mengalami kesalahan jaringan, format, atau perangkat. Sesi dihentikan; periksa pengaturan " +
            "dan koneksi sebelum mengaktifkannya lagi.",
        ["Err_CaptureFormat"] = "Format perangkat perekam tidak didukung. Diperlukan PCM 16-bit atau float 32-bit.",
        ["Err_LogFile"] = "Tidak dapat membuat file riwayat percakapan. Periksa folder log sebelum mengaktifkan " +
                          "fitur lagi.",
        ["Err_SttContract"] = "Pengenalan suara mengembalikan jenis pesan yang tidak terduga.",
        ["Err_SttRejected"] = "Pengenalan suara menolak permintaan. Periksa akses, menit, dan pengaturan penyedia.",
        ["Err_TtsContract"] = "Layanan suara mengembalikan jenis pesan yang tidak terduga (seharusnya teks JSON).",
        ["Err_TtsKeyRejected"] = "Layanan suara menolak kunci ({0}). Server harus menerbitkan kunci Soniox dengan " +
                                 "usage_type \"tts_rt\" untuk Balas via Mikrofon.",
        ["Err_TtsRejected"] = "Layanan suara menolak permintaan ({0}). Periksa suara, bahasa, dan menit.",
        ["Err_TtsPcm"] = "Audio suara tidak cocok dengan PCM 16-bit yang dikonfigurasi. Pemutaran dihentikan.",
        ["Err_TtsTimeout"] = "Layanan suara tidak menyelesaikan kalimat tepat waktu. Periksa jaringan lalu aktifkan " +
                             "fitur lagi.",
        ["Err_ProviderClosed"] = "Penyedia menutup koneksi. Sesi dihentikan; periksa jaringan dan akses, lalu " +
                                 "aktifkan lagi.",
        ["Err_ProviderFraming"] = "Respons penyedia melebihi batas atau rusak. Sesi dihentikan.",
        // Login window
        ["Login_Title"] = "Masuk ke MineTec", ["Login_Subtitle"] = "Masuk dengan email Anda",
        ["Login_Email"] = "Email", ["Login_Send"] = "Kirim kode verifikasi",
        ["Login_Code"] = "Kode verifikasi dari email", ["Login_Verify"] = "Verifikasi dan masuk",
        ["Login_InvalidEmail"] = "Masukkan alamat email yang valid.",
        ["Login_CodeSent"] = "Jika email ini memenuhi syarat, kode verifikasi telah dikirim. Periksa kotak masuk dan folder spam.",
        ["Login_SendFailed"] = "Tidak dapat mengirim kode: {0}",
        ["Login_EnterCode"] = "Masukkan kode verifikasi.",
        ["Login_InvalidSession"] = "Gagal masuk: server mengembalikan sesi yang tidak valid.",
        ["Login_VerifyFailed"] = "Verifikasi gagal: {0}",
        ["Login_Timeout"] = "Server terlalu lama merespons. Silakan coba lagi sebentar lagi.",
        ["Login_Network"] = "Tidak dapat terhubung ke server. Periksa koneksi internet lalu coba lagi.",
        ["Login_Wait"] = "Mohon tunggu...",
        // Main-window dialogs
        ["Logout_Title"] = "Keluar", ["Logout_Question"] = "Yakin ingin keluar?",
        ["Oom_Title"] = "Menit terjemahan habis",
        ["Oom_Body"] = "Menit terjemahan Anda sudah habis. Beli menit tambahan untuk terus memakai Live Caption.",
        ["Oom_Buy"] = "Beli menit tambahan",
        ["App_StartupErrorTitle"] = "Kesalahan saat memulai",
        ["App_ValidateFailed"] = "Tidak dapat memvalidasi sesi masuk. Periksa koneksi internet lalu coba lagi.\n\n{0}",
        // Guide window
        ["Guide_Title"] = "Panduan Realtime Translator",
        ["Guide_Subtitle"] = "Panduan penggunaan Live Caption", ["Guide_CloseTip"] = "Tutup panduan ini",
        ["Guide_Intro"] = "Tampilkan subtitel terjemahan dari ucapan orang lain, dan balas dalam bahasa mereka " +
                          "dengan suara terjemahan. Diperlukan koneksi internet dan sesi masuk; pemrosesan menggunakan " +
                          "layanan daring.",
        ["Guide_H3"] = "4. Pasang perangkat virtual (untuk 🎤 Balas via Mikrofon)",
        ["Guide_S1"] = "Langkah 1. Buka ⚙ → Pengaturan Balas via Mikrofon → klik \"Pasang perangkat virtual " +
                       "(VB-CABLE)\" (atau klik 🎤 jika belum ada, lalu pilih Ya). Aplikasi mengunduh VB-CABLE " +
                       "dari situs resmi vb-audio.com.",
        ["Guide_S2"] = "Langkah 2. Windows meminta izin administrator dan pemasangan driver \"VB-Audio\": klik Ya / " +
                       "Pasang. Mulai ulang komputer jika Windows memintanya.",
        ["Guide_S3"] = "Langkah 3. Buka lagi Pengaturan Balas via Mikrofon, klik Muat ulang perangkat, lalu pilih " +
                       "\"CABLE Input (VB-Audio Virtual Cable)\" di \"Putar suara terjemahan di\".",
        ["Guide_S4"] = "Langkah 4. Di Zoom / Google Meet / Microsoft Teams, atur mikrofon ke \"CABLE Output (VB-Audio " +
                       "Virtual Cable)\". Biarkan speaker aplikasi rapat tetap di headphone/speaker asli Anda.",
        ["Guide_S5"] = "Langkah 5 (dengarkan sendiri). Pengaturan Windows → Suara → Pengaturan suara lainnya → tab " +
                       "Perekaman → CABLE Output → Properti → Dengarkan → centang \"Dengarkan perangkat ini\" dan pilih " +
                       "headphone. Aktifkan 🎤 dan ucapkan satu kalimat.",
        ["Guide_Note"] = "Catatan: jangan jadikan CABLE Input sebagai speaker default Windows, karena 🎧 akan " +
                         "mengambil suara terjemahan Anda sendiri (aplikasi menampilkan kesalahan). Jika pemasangan " +
                         "otomatis gagal, aplikasi membuka vb-audio.com/Cable: unduh Driver Pack, ekstrak, klik kanan " +
                         "VBCABLE_Setup_x64.exe → Run as administrator → Install Driver.",
        ["Guide_Link"] = "Buka halaman resmi VB-CABLE (vb-audio.com/Cable)",
        ["Guide_P4a"] = "Angka di samping 💰 adalah sisa menit Anda dan berkurang secara langsung saat fitur aktif. Setiap fitur yang aktif memakai menit: 🎧 dan 🎤 bersamaan selama 10 menit memakai 20 menit. Saat menit habis, aplikasi menghentikan keduanya dan menampilkan Beli menit tambahan / Tutup; menutup peringatan tidak menambah menit.",
        ["Guide_P4b"] = "Buka menu aplikasi (ikon tiga garis) untuk tindakan berikut:",
        ["Guide_P4c"] = "• Panduan membuka jendela ini. Tutup dengan Tutup, Esc, atau tombol tutup di bilah judul.\n" +
                        "• Buka log membuat folder log lokal bila perlu dan membukanya di File Explorer.\n" +
                        "• Kunjungi situs membuka halaman MineTec Live Transcribe di browser, tempat Anda " +
                        "dapat membeli menit. Tidak ada pembelian otomatis.\n" +
                        "• Bahasa mengubah bahasa aplikasi.\n" +
                        "• Keluar meminta konfirmasi, menghentikan sesi, keluar, menghapus data masuk tersimpan, " +
                        "lalu membuka jendela masuk. Membatalkan masuk akan menutup aplikasi.",
        ["Gd_H1"] = "1. Memulai",
        ["Gd_Start"] = "Masuk dengan email Anda: ketik email, klik \"Kirim kode verifikasi\", lalu masukkan kode " +
                       "dari kotak masuk (periksa juga folder spam). Arahkan mouse ke jendela subtitel untuk " +
                       "menampilkan bilah alat: 🎧 subtitel, 🎤 balas dengan suara, ⏹ hentikan semua, ⚙ pengaturan, " +
                       "☰ menu. Seret jendela untuk memindahkannya dan tarik sudutnya untuk mengubah ukuran. Untuk " +
                       "mengganti bahasa aplikasi, gunakan ☰ → Bahasa.",
        ["Gd_H2"] = "2. 🎧 Membaca subtitel terjemahan",
        ["Gd_ListenSteps"] = "① Klik ⚙ → \"Pengaturan Dengar & Terjemahkan\". ② Di \"Mereka berbicara\" pilih bahasa " +
                             "rapat atau video, dan di \"Tampilkan terjemahan dalam\" pilih bahasa Anda. ③ Klik " +
                             "Simpan. ④ Klik 🎧 (menjadi hijau). Jalankan rapat atau video seperti biasa: Zoom, " +
                             "Meet, dan Teams tidak perlu pengaturan tambahan.",
        ["Gd_ListenRead"] = "Baris atas menampilkan ucapan, baris bawah menampilkan terjemahannya. Teks muncul " +
                            "saat orang berbicara dan bisa membetulkan diri sebentar. Klik 🎧 lagi untuk berhenti.",
        ["Gd_ListenAloud"] = "Lebih suka mendengar daripada membaca? Centang \"🔊 Bacakan terjemahan\" di " +
                             "pengaturan yang sama, lalu pilih suara dan tempat memutarnya (speaker atau headphone). " +
                             "Aplikasi tidak pernah merekam suaranya sendiri, jadi tidak menerjemahkan dirinya " +
                             "sendiri.",
        ["Gd_H3"] = "3. 🎤 Berbicara ke rapat dalam bahasa mereka",
        ["Gd_SpeakSteps"] = "Hanya pertama kali: pasang perangkat virtual (bagian 4). Kemudian: ① Klik ⚙ → \"" +
                            "Pengaturan Balas via Mikrofon\". ② Pilih \"Saya berbicara\", \"Peserta rapat mendengar " +
                            "suara terjemahan dalam\", suara, dan mikrofon. ③ Di \"Putar suara terjemahan di\" pilih " +
                            "\"CABLE Input (VB-Audio Virtual Cable)\". ④ Klik Simpan, lalu klik 🎤 (menjadi merah).",
        ["Gd_SpeakMeeting"] = "Di Zoom, Google Meet, atau Microsoft Teams, buka pengaturan audio dan pilih " +
                              "mikrofon \"CABLE Output (VB-Audio Virtual Cable)\"; speaker atau headphone tetap " +
                              "seperti biasa. Bicaralah dengan kalimat pendek dan jeda sebentar: suara terjemahan " +
                              "menyusul sesaat kemudian. Kotak \"Sedang berbicara\" di Pengaturan Balas via " +
                              "Mikrofon menunjukkan apa yang Anda ucapkan dan apa yang didengar rapat. Aktifkan " +
                              "juga 🎧 untuk membaca jawaban mereka.",
        ["Gd_H5"] = "5. Tips agar hasil terbaik",
        ["Gd_Tips"] = "• Gunakan headphone agar suara rapat tidak masuk ke mikrofon.\n" +
                      "• Bicaralah dengan jelas, satu gagasan per kalimat, dan beri jeda antarkalimat.\n" +
                      "• Pilih bahasa yang benar: jika \"Mereka berbicara\" dan \"Tampilkan terjemahan dalam\" sama, " +
                      "Anda hanya mendapat subtitel tanpa terjemahan.\n" +
                      "• Nonaktifkan fitur sebelum mengubah bahasa atau perangkatnya.\n" +
                      "• Jangan pernah menjadikan \"CABLE Input\" sebagai speaker default Windows.\n" +
                      "• Matikan fitur setelah selesai untuk menghemat menit.",
        ["Gd_H6"] = "6. Menit dan akun",
        ["Gd_H7"] = "7. Masalah umum",
        ["Gd_Faq"] = "• Subtitel tidak muncul: periksa koneksi internet dan pastikan suara benar-benar diputar; " +
                     "di Pengaturan Dengar & Terjemahkan pilih speaker yang sedang Anda dengarkan.\n" +
                     "• Ada subtitel tetapi tidak ada terjemahan: \"Mereka berbicara\" dan \"Tampilkan " +
                     "terjemahan dalam\" memakai bahasa yang sama.\n" +
                     "• Rapat tidak mendengar saya: di aplikasi rapat mikrofon harus \"CABLE Output\", dan di " +
                     "Pengaturan Balas via Mikrofon output harus \"CABLE Input\".\n" +
                     "• CABLE Input/Output tidak ada: pasang perangkat virtual (bagian 4), mulai ulang jika " +
                     "diminta, lalu klik Muat ulang perangkat.\n" +
                     "• Pesan kunci suara tidak ada: matikan \"Bacakan terjemahan\" dan hubungi dukungan.\n" +
                     "• Aplikasi berhenti sendiri: mungkin menit habis atau koneksi terputus. Lihat angka di " +
                     "samping 💰, lalu aktifkan fitur lagi.\n" +
                     "• Masalah lain: baca pesan di bagian atas jendela subtitel; pesan itu memberi tahu apa " +
                     "yang perlu diperiksa.",
        ["Gd_H8"] = "8. Privasi dan riwayat subtitel",
        ["Gd_Privacy"] = "Suara hanya dikirim ke layanan daring saat fitur aktif. Subtitel dan terjemahan final " +
                         "hanya disimpan di komputer Anda, satu folder per hari: buka lewat ☰ → Buka log. Isinya " +
                         "bisa berupa percakapan pribadi, jadi bagikan hanya bila pantas dan hapus sendiri jika " +
                         "sudah tidak diperlukan. Jangan pernah memberikan kode verifikasi kepada siapa pun, " +
                         "termasuk tim dukungan.",
        ["Lang_en"] = "Inggris", ["Lang_vi"] = "Vietnam", ["Lang_ja"] = "Jepang", ["Lang_ko"] = "Korea",
        ["Lang_zh"] = "Tionghoa", ["Lang_fr"] = "Prancis", ["Lang_de"] = "Jerman", ["Lang_es"] = "Spanyol",
        ["Lang_it"] = "Italia", ["Lang_pt"] = "Portugis", ["Lang_ru"] = "Rusia", ["Lang_tr"] = "Turki",
        ["Lang_ar"] = "Arab", ["Lang_hi"] = "Hindi", ["Lang_th"] = "Thai", ["Lang_id"] = "Indonesia",
        ["Lang_ms"] = "Melayu", ["Lang_nl"] = "Belanda", ["Lang_pl"] = "Polandia", ["Lang_uk"] = "Ukraina",
        ["Lang_sv"] = "Swedia", ["Lang_da"] = "Denmark", ["Lang_fi"] = "Finlandia", ["Lang_no"] = "Norwegia",
        ["Lang_cs"] = "Ceko", ["Lang_ro"] = "Rumania", ["Lang_hu"] = "Hungaria", ["Lang_el"] = "Yunani",
        ["Lang_he"] = "Ibrani", ["Lang_lt"] = "Lituania"
    };
}
