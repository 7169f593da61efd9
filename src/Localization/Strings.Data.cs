/*
 * Holds every interface text and the set of interface languages, and builds the lookup tables from
 * them once per process. Each row of Rows is a key followed by its English and then its Vietnamese
 * sentence. The static constructor registers fifteen more interface languages, each paired with a
 * function that yields its table. It then builds the ordered language list with English and
 * Vietnamese first, marks the right-to-left languages, and finally fills Tables from Build.
 * SpeechLanguageCodes is a separate list of thirty codes for speech and translation, and each of
 * them has a matching "Lang_" + code row in Rows, such as "Lang_th" for "th".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MineTec.Localization
{
    /// <summary>
    /// Every user-visible text of the app. English and Vietnamese are kept in
    /// <see cref="Rows"/>; every other interface language has its own table.
    /// </summary>
    internal static partial class Strings
    {
        /// <summary>
        /// The runtime runs this constructor once, before any static member of Strings is first
        /// used. The field initializers for Rows and SpeechLanguageCodes run before this body, so
        /// both arrays are already filled when Build is called at the end. If any statement here
        /// throws, the type fails to initialize, and every later access to Strings throws
        /// TypeInitializationException. The app then cannot show any text, so a faulty entry here
        /// breaks the whole interface, not just one language.
        /// </summary>
        static Strings()
        {
            // Each entry pairs the language shown in the language picker with the method that
            // supplies its sentences. Zh, Es and the others are passed as method groups, so this
            // line only stores delegates and produces no dictionary. The array order is the picker
            // order that follows English and Vietnamese. With fifteen entries here, Languages ends
            // up with seventeen items. To add an interface language, add one pair here with its
            // own table method; English and Vietnamese do not belong here, because their sentences
            // come from Rows.
            Translations = new (UiLanguage, Func<Dictionary<string, string>>)[]
            {
                (new UiLanguage("zh", "中文（简体）"), Zh),
                (new UiLanguage("es", "Español"), Es),
                (new UiLanguage("hi", "हिन्दी"), Hi),
                (new UiLanguage("ar", "العربية"), Ar),
                (new UiLanguage("fr", "Français"), Fr),
                (new UiLanguage("pt", "Português"), Pt),
                (new UiLanguage("ru", "Русский"), Ru),
                (new UiLanguage("ja", "日本語"), Ja),
                (new UiLanguage("de", "Deutsch"), De),
                (new UiLanguage("ko", "한국어"), Ko),
                (new UiLanguage("it", "Italiano"), It),
                (new UiLanguage("id", "Bahasa Indonesia"), Id),
                (new UiLanguage("tr", "Türkçe"), Tr),
                (new UiLanguage("pl", "Polski"), Pl),
                (new UiLanguage("lt", "Lietuvių"), Lt)
            };

            // English and Vietnamese are placed at the front by hand because they are not in
            // Translations. This keeps them at indexes 0 and 1 of Languages whatever order
            // Translations has.
            var list = new List<UiLanguage>
            {
                new("en", "English"),
                new("vi", "Tiếng Việt"),
            };
            // The tuple elements have no names, so Item1 is the UiLanguage and Item2 the table
            // function. Only the UiLanguage half is copied into the list. Select keeps the array
            // order, so "zh" lands at index 2 and "lt" at index 16.
            list.AddRange(Translations.Select(t => t.Item1));
            // Languages receives an array copy of the list, so changes to the local list after
            // this line would not reach it. It is assigned before Build runs, so Build may read
            // the full list of seventeen languages.
            Languages = list.ToArray();

            // Interface languages written right to left.
            RightToLeft = new HashSet<string> { "ar" };

            // Build runs last, after Translations, Languages and RightToLeft are all assigned, and
            // after the Rows initializer has run. Moving this line above any of those assignments
            // would let Build see a null field. Tables is a readonly field, so this static
            // constructor is the only place that can assign it.
            Tables = Build();
        }

        /// <summary>
        /// Sentences shown to the user, in <c>{ key, English, Vietnamese }</c>
        /// order.
        /// </summary>
        private static readonly string[][] Rows =
        {
            // ---- Common --------------------------------------------------
            new[] { "App_Name", "Realtime Translator", "Realtime Translator" },
            new[] { "Feature_Listen", "Listen & Translate", "Nghe & dịch" },
            new[] { "Feature_Speak", "Mic Reply", "Mic trả lời" },
            new[] { "Btn_Save", "Save", "Lưu" },
            new[] { "Btn_Cancel", "Cancel", "Hủy" },
            new[] { "Btn_Close", "Close", "Đóng" },
            new[] { "Btn_Yes", "_Yes", "_Có" },
            new[] { "Btn_No", "_No", "_Không" },
            new[] { "A11y_Yes", "Yes", "Có" },
            new[] { "A11y_No", "No", "Không" },

            // ---- Main window ---------------------------------------------
            new[] { "Main_ListenTip", "Listen & Translate: show translated captions of the meeting audio (on/off)",
                                      "Nghe & dịch: hiện phụ đề dịch âm thanh cuộc họp (bật/tắt)" },
            new[] { "Main_SpeakTip", "Mic Reply: translate your voice and play it into the virtual device for the meeting (on/off)",
                                     "Mic trả lời: dịch giọng bạn và phát vào virtual device cho cuộc họp (bật/tắt)" },
            new[] { "Main_StopTip", "Stop all", "Dừng tất cả" },
            new[] { "Main_SettingsTip", "Settings", "Cài đặt" },
            new[] { "Main_ListenSettings", "🎧 Listen & Translate settings…", "🎧 Cài đặt Nghe & dịch…" },
            new[] { "Main_ListenSettingsTip", "Language people speak, caption language, speaker and caption style",
                                              "Ngôn ngữ người ta nói, ngôn ngữ bản dịch, loa và kiểu chữ phụ đề" },
            new[] { "Main_SpeakSettings", "🎤 Mic Reply settings…", "🎤 Cài đặt Mic trả lời…" },
            new[] { "Main_SpeakSettingsTip", "Language I speak, language the meeting hears, microphone, virtual device and voice",
                                              "Ngôn ngữ tôi nói, ngôn ngữ người họp nghe, mic, virtual device và giọng đọc" },
            new[] { "Main_MenuTip", "Open application menu", "Mở menu ứng dụng" },
            new[] { "Main_LoginTip", "Login", "Đăng nhập" },
            new[] { "Main_MinimizeTip", "Minimize (🎧 and 🎤 keep running; click the taskbar icon to show it again)",
                                        "Thu nhỏ (🎧 và 🎤 vẫn chạy; bấm biểu tượng dưới thanh tác vụ để hiện lại)" },
            new[] { "Main_CloseTip", "Close", "Đóng" },

            // ---- Menu ----------------------------------------------------
            new[] { "Menu_Guide", "_Guide", "_Hướng dẫn" },
            new[] { "Menu_GuideTip", "Learn how to use Realtime Translator", "Cách sử dụng Realtime Translator" },
            new[] { "Menu_Logs", "Open _Logs", "Mở thư mục _log" },
            new[] { "Menu_LogsTip", "Open the local caption log folder", "Mở thư mục lịch sử phụ đề trên máy" },
            new[] { "Menu_Site", "Visit _Site", "Mở _website" },
            new[] { "Menu_SiteTip", "Visit the website to buy more minutes", "Mở website để mua thêm phút" },
            new[] { "Menu_Language", "_Language", "_Ngôn ngữ" },
            new[] { "Menu_Logout", "Log _out", "Đăng _xuất" },
            new[] { "Menu_LogoutTip", "Log out of your account", "Đăng xuất khỏi tài khoản" },

            // ---- Virtual device prompt -----------------------------------
            new[] { "Cable_PromptTitle", "Install virtual device", "Cài virtual device" },
            new[] { "Cable_Prompt",
                "Mic Reply needs the VB-CABLE virtual device so Zoom/Meet/Teams can hear your translated voice.\n\n" +
                "Install it now? The app downloads the official package from vb-audio.com and Windows will ask for permission to install the driver.\n\n" +
                "After installing: in your meeting app select the microphone \"CABLE Output (VB-Audio Virtual Cable)\".",
                "Mic trả lời cần virtual device VB-CABLE để Zoom/Meet/Teams nghe được giọng đã dịch.\n\n" +
                "Cài ngay? Ứng dụng sẽ tải gói chính thức từ vb-audio.com và Windows sẽ hỏi quyền cài driver.\n\n" +
                "Sau khi cài: trong ứng dụng họp chọn microphone \"CABLE Output (VB-Audio Virtual Cable)\"." },

            // ---- Stop / site / logs --------------------------------------
            new[] { "Main_StopUnconfirmedTitle", "Stop Session Warning", "Cảnh báo dừng phiên" },
            new[] { "Main_StopUnconfirmed", "Could not confirm that the session ended. Local audio was asked to stop; the server may need to reconcile the session.",
                                            "Không xác nhận được việc kết thúc phiên. Audio trên máy đã được yêu cầu dừng; server có thể cần đối soát lại phiên." },
            new[] { "Site_Title", "Visit Site", "Mở website" },
            new[] { "Site_OpenFailed", "Could not open the page to buy more minutes. Check your default browser and try again.",
                                       "Không mở được trang mua thêm phút. Kiểm tra trình duyệt mặc định rồi thử lại." },
            new[] { "Logs_Title", "Open Logs", "Mở thư mục log" },
            new[] { "Logs_Op_Locate", "locate the log folder", "xác định thư mục log" },
            new[] { "Logs_Op_Create", "create the log folder", "tạo thư mục log" },
            new[] { "Logs_Op_Open", "open the log folder in Windows", "mở thư mục log trong Windows" },
            new[] { "Logs_Denied", "Access was denied. Use the Windows account that runs the application and has access to this folder. Contact your administrator if access is still denied; the application will not elevate or change permissions.",
                                   "Bị từ chối truy cập. Dùng tài khoản Windows đang chạy ứng dụng và có quyền với thư mục này. Liên hệ quản trị viên nếu vẫn bị từ chối; ứng dụng không tự nâng quyền hay đổi quyền." },
            new[] { "Logs_NoProfile", "Check the Windows account's user profile. No fallback log folder in the installation or working directory is used.",
                                      "Kiểm tra hồ sơ người dùng của tài khoản Windows. Ứng dụng không dùng thư mục log dự phòng trong thư mục cài đặt hay thư mục làm việc." },
            new[] { "Logs_TryPath", "Try the exact path below in File Explorer under the same Windows account as the application. This is not necessarily a permissions problem.",
                                    "Thử đúng đường dẫn bên dưới trong File Explorer bằng cùng tài khoản Windows với ứng dụng. Đây không nhất thiết là lỗi quyền." },
            new[] { "Logs_Unavailable", "Unavailable", "Không xác định được" },
            new[] { "Logs_Error", "Could not {0}.\n\nLog folder: {1}\n\n{2}\n\nDetails ({3}): {4}",
                                  "Không thể {0}.\n\nThư mục log: {1}\n\n{2}\n\nChi tiết ({3}): {4}" },

            // ---- Login / logout ------------------------------------------
            new[] { "Login_SucceededTitle", "Login", "Đăng nhập" },
            new[] { "Login_Succeeded", "Login succeeded. Restart the main window to apply the new session.",
                                       "Đăng nhập thành công. Mở lại cửa sổ chính để dùng phiên mới." },
            new[] { "Logout_ErrorTitle", "Logout Error", "Lỗi đăng xuất" },
            new[] { "Logout_ReopenFailed", "Could not reopen the sign-in session. Please restart the application.",
                                           "Không thể mở lại phiên đăng nhập. Hãy khởi động lại ứng dụng." },
            new[] { "Logout_Failed", "Logout failed. Check the connection and try again.",
                                     "Đăng xuất thất bại. Kiểm tra kết nối rồi thử lại." },

            // ---- Settings ------------------------------------------------
            new[] { "Settings_ListenTitle", "Listen & Translate settings", "Cài đặt Nghe & dịch" },
            new[] { "Settings_SpeakTitle", "Mic Reply settings", "Cài đặt Mic trả lời" },
            new[] { "Settings_StopFirst", "Turn the feature off before changing languages or devices. New settings apply the next time you turn it on.",
                                          "Tắt tính năng trước khi đổi ngôn ngữ/thiết bị. Cấu hình mới áp dụng ở lần bật tiếp theo." },
            new[] { "Settings_UiLanguage", "Display language", "Ngôn ngữ hiển thị" },
            new[] { "Listen_Group", "🎧 Hear other people", "🎧 Nghe người khác nói" },
            new[] { "Listen_Source", "They speak", "Người ta nói tiếng" },
            new[] { "Listen_Target", "Show translation in", "Hiện bản dịch bằng tiếng" },
            new[] { "Listen_Device", "Capture audio from speaker", "Thu âm thanh từ loa" },
            new[] { "Listen_Hint", "Top line: what they say. Bottom line: the translation.",
                                   "Dòng trên: lời người ta nói. Dòng dưới: bản dịch." },
            new[] { "Listen_ReadAloud", "🔊 Read the translation aloud", "🔊 Đọc to bản dịch" },
            new[] { "Listen_VoiceOutput", "Play the voice on", "Phát giọng đọc ra" },
            new[] { "Listen_ReadAloudHint", "Choose your current speaker/headphones to hear the translation, or a virtual device (CABLE Input) to send it to another app. While reading aloud, the app captures all computer sound except its own voice, so it never translates itself.",
                                            "Chọn loa/tai nghe đang dùng để nghe bản dịch, hoặc virtual device (CABLE Input) để đưa sang ứng dụng khác. Khi đọc to, ứng dụng thu mọi âm thanh của máy trừ giọng của chính nó, nên không tự dịch lại." },
            new[] { "Speak_Group", "🎤 I speak into the mic", "🎤 Tôi nói vào mic" },
            new[] { "Speak_Source", "I speak", "Tôi nói tiếng" },
            new[] { "Speak_Target", "Meeting hears the translated voice in", "Người họp nghe giọng dịch tiếng" },
            new[] { "Speak_Voice", "Voice", "Giọng đọc" },

            // ---- Voice browser -------------------------------------------
            new[] { "Voice_MyVoice", "My voice", "Giọng của tôi" },
            new[] { "Voice_MyVoiceHint", "Your own voice, recorded on captions.example",
                                         "Giọng riêng của bạn, ghi âm trên captions.example" },
            new[] { "Voice_NotRecorded", "Not recorded yet", "Chưa ghi âm" },
            new[] { "Voice_Record", "Record your voice", "Ghi âm giọng của bạn" },
            new[] { "Voice_Search", "Search voices", "Tìm giọng" },
            new[] { "Voice_Gender", "Gender", "Giới tính" },
            new[] { "Voice_Accent", "Accent", "Giọng vùng" },
            new[] { "Voice_All", "All", "Tất cả" },
            new[] { "Voice_Male", "Male", "Nam" },
            new[] { "Voice_Female", "Female", "Nữ" },
            new[] { "Voice_Neutral", "Neutral", "Trung tính" },
            new[] { "Voice_Selected", "Selected: {0}", "Đang chọn: {0}" },
            new[] { "Voice_NoMatch", "No voice matches", "Không có giọng phù hợp" },
            new[] { "Voice_Fallback", "{0} Reading with the default voice instead.",
                                      "{0} Đang đọc bằng giọng mặc định." },
            new[] { "Speak_Mic", "Microphone", "Microphone" },
            new[] { "Speak_Output", "Play translated voice into (virtual device)", "Phát giọng dịch vào (virtual device)" },
            new[] { "Speak_Refresh", "Refresh devices", "Làm mới thiết bị" },
            new[] { "Speak_Install", "Install virtual device (VB-CABLE)", "Cài virtual device (VB-CABLE)" },
            new[] { "Speak_GuideLink", "📖 Virtual device setup guide", "📖 Hướng dẫn cài virtual device" },
            new[] { "Speak_Hint", "In Zoom/Google Meet/Teams select the microphone \"CABLE Output (VB-Audio Virtual Cable)\". Do not make CABLE Input the Windows default speaker.",
                                  "Trong Zoom/Google Meet/Teams chọn microphone \"CABLE Output (VB-Audio Virtual Cable)\". Không đặt CABLE Input làm loa mặc định của Windows." },
            new[] { "Live_Group", "Now speaking", "Đang nói" },
            new[] { "Live_Off", "Turn on 🎤 in the toolbar to see it here.", "Bật 🎤 trên thanh công cụ để xem ở đây." },
            new[] { "Live_Said", "🎤 I said:", "🎤 Tôi nói:" },
            new[] { "Live_Heard", "🔊 Meeting hears:", "🔊 Người họp nghe:" },
            new[] { "Size_Group", "Window Size", "Kích thước cửa sổ" },
            new[] { "Size_Width", "Width (px)", "Chiều rộng (px)" },
            new[] { "Size_Height", "Height (px)", "Chiều cao (px)" },
            new[] { "Bg_Group", "Background Style", "Nền" },
            new[] { "Bg_Color", "Background Color", "Màu nền" },
            new[] { "Bg_Presets", "Quick colors", "Màu có sẵn" },
            new[] { "Bg_Custom", "Custom color", "Màu tùy chọn" },
            new[] { "Bg_Pick", "Pick…", "Chọn…" },
            new[] { "Bg_HexHint", "Type a code like #CC1E293B (first two digits = opacity) or a name like Navy, then press Enter. Or click Pick to choose any color.",
                                  "Nhập mã như #CC1E293B (hai số đầu = độ trong suốt) hoặc tên như Navy rồi nhấn Enter. Hoặc bấm Chọn để chọn màu bất kỳ." },
            new[] { "Bg_Opacity", "Opacity", "Độ đậm" },
            new[] { "Transcript_Group", "Transcript Style", "Kiểu chữ lời nói" },
            new[] { "Translation_Group", "Translation Style", "Kiểu chữ bản dịch" },
            new[] { "Font_Family", "Font Family", "Phông chữ" },
            new[] { "Font_Size", "Font Size", "Cỡ chữ" },
            new[] { "Font_Color", "Font Color", "Màu chữ" },
            new[] { "Settings_InvalidTitle", "Invalid Settings", "Cài đặt không hợp lệ" },
            new[] { "Settings_Invalid", "Please check dimensions (minimum 700 × 150), fonts and colors.",
                                        "Kiểm tra kích thước (tối thiểu 700 × 150), phông chữ và màu." },
            new[] { "Settings_SaveErrorTitle", "Save Error", "Lỗi lưu" },
            new[] { "Settings_SaveError", "Unable to save settings. Check access to the application settings folder.",
                                          "Không lưu được cài đặt. Kiểm tra quyền truy cập thư mục cài đặt của ứng dụng." },

            // ---- Status --------------------------------------------------
            new[] { "St_Ready", "Ready. 🎧 Listen & Translate shows meeting captions · 🎤 Mic Reply speaks your translated voice.",
                                "Sẵn sàng. 🎧 Nghe & dịch phụ đề cuộc họp · 🎤 Mic trả lời bằng giọng dịch." },
            new[] { "Dev_DefaultSpeaker", "Windows default speaker", "Loa mặc định của Windows" },
            new[] { "Dev_Disconnected", "[Disconnected — select the device again]", "[Mất kết nối — chọn lại thiết bị]" },
            new[] { "St_NoCable", "No virtual device (VB-CABLE) yet. Mic Reply needs it: Mic Reply settings → Install virtual device.",
                                  "Chưa có virtual device (VB-CABLE). Mic trả lời cần cài: Cài đặt Mic trả lời → Cài virtual device." },
            new[] { "St_NoCableReadAloud", "The translation will be read on your speaker. To send the voice to another app instead, install the virtual device: Mic Reply settings → Install virtual device (VB-CABLE).",
                                           "Bản dịch sẽ được đọc ra loa. Muốn đưa giọng đọc sang ứng dụng khác, hãy cài virtual device: Cài đặt Mic trả lời → Cài virtual device (VB-CABLE)." },
            new[] { "St_DevicesUpdated", "Devices updated. In Zoom/Meet/Teams select the \"CABLE Output\" microphone so they hear the translated voice.",
                                         "Đã cập nhật thiết bị. Trong Zoom/Meet/Teams chọn microphone \"CABLE Output\" để họ nghe giọng dịch." },
            new[] { "St_DevicesFailed", "Could not list Windows audio devices. Check Windows Audio and try Refresh devices.",
                                        "Không liệt kê được thiết bị Windows. Kiểm tra Windows Audio rồi bấm Làm mới thiết bị." },

            // ---- VB-CABLE install ----------------------------------------
            new[] { "Cable_Downloading", "Downloading VB-CABLE from vb-audio.com…", "Đang tải VB-CABLE từ vb-audio.com…" },
            new[] { "Cable_Installing", "Installing VB-CABLE… Click Yes/Install in the Windows dialog.",
                                        "Đang cài VB-CABLE… Hãy bấm Yes/Install trên hộp thoại của Windows." },
            new[] { "Cable_Already", "VB-CABLE is already installed.", "VB-CABLE đã được cài." },
            new[] { "Cable_Installed", "VB-CABLE installed. In your meeting app select the \"CABLE Output\" microphone.",
                                       "Đã cài VB-CABLE. Trong ứng dụng họp chọn microphone \"CABLE Output\"." },
            new[] { "Cable_Reboot", "VB-CABLE setup finished. Restart the computer, then open the app again.",
                                    "Đã chạy cài VB-CABLE. Hãy khởi động lại máy rồi mở lại ứng dụng." },
            new[] { "Cable_Canceled", "VB-CABLE installation canceled (administrator permission was not granted).",
                                      "Đã hủy cài VB-CABLE (chưa cấp quyền quản trị)." },
            new[] { "Cable_Manual", "Automatic install failed. Opened vb-audio.com/Cable: download the pack, extract it and run VBCABLE_Setup_x64.exe with Run as administrator.",
                                    "Không tự cài được. Đã mở trang vb-audio.com/Cable: tải gói, giải nén, chạy VBCABLE_Setup_x64.exe bằng Run as administrator." },

            // ---- Start / stop --------------------------------------------
            new[] { "St_OutOfMinutesFor", "Out of minutes. Buy more minutes to turn on {0}.",
                                          "Đã hết phút. Mua thêm phút để bật {0}." },
            new[] { "St_PrevUnsettled", "{0}: the previous server session has not confirmed Stop. Click again to retry before starting a new one.",
                                        "{0}: phiên server trước chưa xác nhận Stop. Bấm lại để thử kết thúc trước khi bật mới." },
            new[] { "St_NeedCable", "Mic Reply needs a virtual device (VB-CABLE) so the meeting app can hear the translated voice.",
                                    "Mic trả lời cần virtual device (VB-CABLE) để ứng dụng họp nghe được giọng dịch." },
            new[] { "St_Checking", "{0}: checking devices and settings…", "{0}: đang kiểm tra thiết bị và cấu hình…" },
            new[] { "St_CreatingSession", "{0}: creating server session…", "{0}: đang tạo phiên server…" },
            new[] { "St_ConnectingStt", "{0}: connecting speech recognition and translation…",
                                        "{0}: đang kết nối nhận giọng nói và dịch…" },
            new[] { "St_ConnectingSttTts", "{0}: connecting speech recognition, translation and voice…",
                                           "{0}: đang kết nối nhận giọng nói, dịch và giọng đọc…" },
            new[] { "St_SpeakRunning", "🎤 Listening to the mic, translating and playing the voice into the virtual device. In the meeting app select the \"CABLE Output\" microphone.",
                                       "🎤 Đang nghe mic, dịch và phát giọng vào virtual device. Trong ứng dụng họp chọn mic \"CABLE Output\"." },
            new[] { "St_ListenRunning", "🎧 Listening to the meeting audio and showing translated captions.",
                                        "🎧 Đang nghe âm thanh cuộc họp và hiện phụ đề dịch." },
            new[] { "St_FeatureMessage", "{0}: {1}", "{0}: {1}" },
            new[] { "St_StartCanceled", "Start canceled.", "Đã hủy bật." },
            new[] { "St_StartFailed", "Could not start. Check the network, provider access, minutes and devices; the session request is not retried automatically.",
                                      "Không bật được. Kiểm tra mạng, quyền provider, số phút và thiết bị; ứng dụng không tự thử lại yêu cầu tạo phiên." },
            new[] { "St_ServerUnsettled", " The server has not confirmed Stop; click again to retry.",
                                          " Server chưa xác nhận Stop; bấm lại để thử." },
            new[] { "St_HeartbeatLost", "{0}: stopped after 3 consecutive missed heartbeats. Check the network and the server session.",
                                        "{0}: đã dừng sau 3 lần mất heartbeat liên tiếp. Kiểm tra mạng và trạng thái phiên server." },
            new[] { "St_Stopping", "{0}: stopping…", "{0}: đang dừng…" },
            new[] { "St_Stopped", "{0}: stopped", "{0}: đã dừng" },
            new[] { "St_StoppedUnsettled", "{0}: local audio stopped but the server has not confirmed Stop. Click again to retry; do not start a new session.",
                                           "{0}: đã dừng audio trên máy nhưng server chưa xác nhận Stop. Bấm lại để thử; không bật phiên mới." },
            new[] { "St_OutOfMinutes", "Out of minutes (with 🎧 and 🎤 both on, each feature uses minutes). Buy more minutes to continue.",
                                       "Đã hết phút (🎧 và 🎤 bật cùng lúc thì mỗi tính năng đều trừ phút). Mua thêm phút để tiếp tục." },

            // ---- Errors --------------------------------------------------
            new[] { "Err_StartMapping", "The Start response does not match the current key contract. The adapter must be confirmed and replaced; the response is not interpreted as text or audio.",
                                        "Phản hồi Start không khớp hợp đồng cấp key hiện tại. Cần xác nhận và thay adapter; không diễn giải phản hồi thành văn bản hoặc audio." },
            new[] { "Err_EmailNotAllowed", "This email address can't be used for Live Caption. Please sign in with a different email (for example Gmail or Outlook). If you think this is a mistake, contact admin@captions.example.",
                                           "Không thể dùng địa chỉ email này cho Live Caption. Vui lòng đăng nhập bằng email khác (ví dụ Gmail hoặc Outlook). Nếu bạn cho rằng đây là nhầm lẫn, hãy liên hệ admin@captions.example." },
            new[] { "Err_InvalidLogin", "The sign-in session is invalid. Please sign in again.", "Phiên đăng nhập không hợp lệ. Vui lòng đăng nhập lại." },
            new[] { "Err_NoSessionId", "Start did not return a valid session_id. Not retried automatically: the server must reconcile it if a session was created.",
                                       "Start không trả session_id hợp lệ. Không tự thử lại: server cần đối soát nếu phiên đã được tạo." },
            new[] { "Err_FeedbackLoop", "Listen & Translate is capturing the same device Mic Reply plays into (feedback loop). Change the Windows default speaker away from \"CABLE Input\" or pick another speaker for Listen & Translate.",
                                        "Nghe & dịch đang thu đúng thiết bị mà Mic trả lời phát giọng vào (vòng lặp). Đổi loa mặc định khỏi \"CABLE Input\" hoặc chọn loa khác cho Nghe & dịch." },
            new[] { "Err_NoOutput", "No playback device selected. Install a virtual device if needed, then Refresh devices.", "Chưa chọn thiết bị phát. Nếu cần virtual device, hãy cài rồi bấm Làm mới thiết bị." },
            new[] { "Err_NoMic", "No microphone selected. Connect a device, then Refresh devices.", "Chưa chọn microphone. Hãy kết nối thiết bị rồi bấm Làm mới thiết bị." },
            new[] { "Err_OutputGone", "The selected playback device is no longer active. If it is a virtual device, check its driver and select it again; the app never switches to the default speaker.",
                                      "Thiết bị phát đã chọn không còn hoạt động. Nếu là virtual device, kiểm tra driver rồi chọn lại; ứng dụng không tự chuyển sang loa mặc định." },
            new[] { "Err_MicGone", "The selected microphone is no longer active. Reconnect it and select it before turning the feature on.",
                                   "Microphone đã chọn không còn hoạt động. Kết nối lại và chọn thiết bị trước khi bật." },
            new[] { "Err_CaptureLost", "The capture device was lost or disabled. The session stopped; select the device again, then turn the feature on.",
                                       "Thiết bị thu âm đã mất hoặc bị vô hiệu hóa. Phiên đã dừng; chọn lại thiết bị rồi bật lại." },
            new[] { "Err_CaptureStopped", "The capture device stopped or was disconnected. Select the device again.",
                                          "Thiết bị thu âm đã dừng hoặc bị ngắt kết nối. Hãy chọn lại thiết bị." },
            new[] { "Err_QueueFull", "The speech queue is full or closed. The session stopped to avoid playing late translations; check the network and turn it on again.",
                                     "Hàng đợi giọng nói đã đầy hoặc đã đóng. Phiên dừng để tránh phát bản dịch trễ; kiểm tra mạng rồi bật lại." },
            new[] { "Err_ChunkTooLarge", "Captured audio exceeded the chunk limit.", "Audio thu được vượt giới hạn chunk." },
            new[] { "Err_PlaybackStopped", "The playback device stopped or was lost. The app does not switch to the default speaker; select the output again.",
                                           "Thiết bị phát đã dừng hoặc bị mất. Không chuyển sang loa mặc định; hãy chọn lại output." },
            new[] { "Err_NoTtsKey", "The server did not issue a voice key (tts_api_key, usage_type \"tts_rt\"). Mic Reply needs it; Listen & Translate still works.",
                                    "Server chưa cấp key giọng đọc (tts_api_key, usage_type \"tts_rt\"). Mic trả lời cần key này; Nghe & dịch vẫn dùng được." },
            new[] { "Err_NoTtsKeyListen", "The server did not issue a voice key (tts_api_key, usage_type \"tts_rt\") for reading aloud. Turn off \"Read the translation aloud\" or ask support to enable it.",
                                          "Server chưa cấp key giọng đọc (tts_api_key, usage_type \"tts_rt\") cho chức năng đọc to. Tắt \"Đọc to bản dịch\" hoặc nhờ hỗ trợ bật." },
            new[] { "Err_ReadAloudLoop", "Read-aloud would play into the same speaker being captured, and this Windows version cannot exclude the app's own voice (Windows 10 version 2004 or later is needed). Choose another device in \"Play the voice on\", for example headphones.",
                                         "Giọng đọc sẽ phát vào đúng loa đang được thu, và bản Windows này không loại trừ được giọng của ứng dụng (cần Windows 10 bản 2004 trở lên). Chọn thiết bị khác ở \"Phát giọng đọc ra\", ví dụ tai nghe." },
            new[] { "Err_OutputInactive", "The selected output is no longer active. If it is a virtual device, check its driver and Refresh devices; the output is never changed automatically.",
                                          "Output đã chọn không còn hoạt động. Nếu là virtual device, kiểm tra driver rồi bấm Làm mới thiết bị; không tự đổi output." },
            new[] { "Err_PlaybackBuffer", "The playback buffer exceeded 120 seconds. The session stopped instead of dropping audio or playing a very late translation.",
                                          "Bộ đệm phát vượt 120 giây. Phiên dừng thay vì bỏ audio hoặc phát bản dịch quá trễ." },
            new[] { "Err_PipelineGeneric", "The speech stream hit a network, format or device error. The session stopped; check settings and connection before turning it on again.",
                                           "Luồng giọng nói bị lỗi mạng, định dạng hoặc thiết bị. Phiên đã dừng; kiểm tra cấu hình và kết nối trước khi bật lại." },
            new[] { "Err_CaptureFormat", "The capture device format is not supported. 16-bit PCM or 32-bit float is required.",
                                         "Định dạng thiết bị thu chưa được hỗ trợ. Cần PCM 16-bit hoặc float 32-bit." },
            new[] { "Err_LogFile", "Could not create the conversation history file. Check the log folder before turning the feature on again.",
                                   "Không tạo được file lịch sử hội thoại. Kiểm tra thư mục log trước khi bật lại." },
            new[] { "Err_SttContract", "Speech recognition returned an unexpected message type.", "Nhận giọng nói trả về loại thông điệp không đúng hợp đồng." },
            new[] { "Err_SttRejected", "Speech recognition rejected the request. Check access, minutes and provider settings.",
                                       "Nhận giọng nói từ chối yêu cầu. Kiểm tra quyền truy cập, số phút và cấu hình provider." },
            new[] { "Err_TtsContract", "The voice service returned an unexpected message type (JSON text expected).",
                                       "Dịch vụ giọng đọc trả về loại thông điệp không đúng hợp đồng (cần JSON text)." },
            new[] { "Err_TtsKeyRejected", "The voice service rejected the key ({0}). The server must issue a Soniox key with usage_type \"tts_rt\" for Mic Reply.",
                                          "Dịch vụ giọng đọc từ chối key ({0}). Server cần cấp key Soniox với usage_type \"tts_rt\" cho Mic trả lời." },
            new[] { "Err_TtsRejected", "The voice service rejected the request ({0}). Check the voice, language and minutes.",
                                       "Dịch vụ giọng đọc từ chối yêu cầu ({0}). Kiểm tra giọng đọc, ngôn ngữ và số phút." },
            new[] { "Err_TtsPcm", "Voice audio does not match the configured 16-bit PCM. Playback stopped.",
                                  "Audio giọng đọc không khớp PCM 16-bit đã cấu hình. Dừng phát." },
            new[] { "Err_TtsTimeout", "The voice service did not finish the sentence in time. Check the network and turn the feature on again.",
                                      "Dịch vụ giọng đọc không hoàn tất câu trong thời gian cho phép. Kiểm tra mạng rồi bật lại." },
            new[] { "Err_ProviderClosed", "The provider closed the connection. The session stopped; check the network and access, then turn it on again.",
                                          "Provider đã đóng kết nối. Phiên đã dừng; kiểm tra mạng/quyền truy cập rồi bật lại." },
            new[] { "Err_ProviderFraming", "The provider response exceeded the limit or was malformed. The session stopped.",
                                           "Phản hồi provider vượt giới hạn hoặc sai định dạng. Phiên đã dừng." },

            // ---- LoginWindow ---------------------------------------------
            new[] { "Login_Title", "MineTec Login", "Đăng nhập MineTec" },
            new[] { "Login_Subtitle", "Sign in with your email", "Đăng nhập bằng email" },
            new[] { "Login_Email", "Email", "Email" },
            new[] { "Login_Send", "Send verification code", "Gửi mã xác minh" },
            new[] { "Login_Code", "Email verification code", "Mã xác minh trong email" },
            new[] { "Login_Verify", "Verify and sign in", "Xác minh và đăng nhập" },
            new[] { "Login_InvalidEmail", "Please enter a valid email address.", "Vui lòng nhập email hợp lệ." },
            new[] { "Login_CodeSent", "If this email is eligible, a verification code has been sent. Check your inbox and spam folder.",
                                      "Nếu email hợp lệ, mã xác minh đã được gửi. Kiểm tra hộp thư đến và thư rác." },
            new[] { "Login_SendFailed", "Could not send the code: {0}", "Không gửi được mã: {0}" },
            new[] { "Login_EnterCode", "Please enter the verification code.", "Vui lòng nhập mã xác minh." },
            new[] { "Login_InvalidSession", "Login failed: server returned an invalid session.", "Đăng nhập thất bại: server trả về phiên không hợp lệ." },
            new[] { "Login_VerifyFailed", "Verification failed: {0}", "Xác minh thất bại: {0}" },
            new[] { "Login_Timeout", "The server is taking too long to respond. Please try again in a moment.",
                                     "Server phản hồi quá lâu. Vui lòng thử lại sau ít phút." },
            new[] { "Login_Network", "Can't reach the server. Check your internet connection and try again.",
                                     "Không kết nối được tới server. Kiểm tra kết nối internet rồi thử lại." },
            new[] { "Login_Wait", "Please wait...", "Vui lòng chờ..." },

            // ---- Logout --------------------------------------------------
            new[] { "Logout_Title", "Logout", "Đăng xuất" },
            new[] { "Logout_Question", "Are you sure you want to log out?", "Bạn có chắc muốn đăng xuất?" },

            // ---- Out of minutes ------------------------------------------
            new[] { "Oom_Title", "No Translation Minutes Remaining", "Đã hết phút dịch" },
            new[] { "Oom_Body", "You have no translation minutes remaining. Buy more minutes to continue using Live Caption.",
                                "Bạn đã hết phút dịch. Mua thêm phút để tiếp tục dùng Live Caption." },
            new[] { "Oom_Buy", "Buy More Minutes", "Mua thêm phút" },

            // ---- Startup -------------------------------------------------
            new[] { "App_StartupErrorTitle", "Startup Error", "Lỗi khởi động" },
            new[] { "App_ValidateFailed", "Could not validate the login session. Please check your internet connection and try again.\n\n{0}",
                                          "Không kiểm tra được phiên đăng nhập. Kiểm tra kết nối internet rồi thử lại.\n\n{0}" },

            // ---- Guide ---------------------------------------------------
            new[] { "Guide_Title", "Realtime Translator Guide", "Hướng dẫn Realtime Translator" },
            new[] { "Guide_Subtitle", "Live Caption usage guide", "Hướng dẫn sử dụng Live Caption" },
            new[] { "Guide_CloseTip", "Close this guide", "Đóng hướng dẫn" },
            new[] { "Guide_Intro", "Show translated captions of what other people say, and reply in their language with a translated voice. An internet connection and a signed-in session are required; processing uses online services.",
                                   "Hiện phụ đề dịch lời người khác nói, và trả lời bằng giọng đã dịch sang ngôn ngữ của họ. Cần kết nối internet và đã đăng nhập; xử lý dùng dịch vụ trực tuyến." },
            new[] { "Gd_H1", "1. Get started", "1. Bắt đầu" },
            new[] { "Gd_Start", "Sign in with your email: type it, click \"Send verification code\", then enter the code from your inbox (check spam too). Move the mouse over the caption window to show the toolbar: 🎧 captions, 🎤 voice reply, ⏹ stop all, ⚙ settings, ☰ menu. Drag the window to move it and pull its corner to resize it. To change the language of the app, use ☰ → Language.",
                                   "Đăng nhập bằng email: nhập email, bấm \"Gửi mã xác minh\", rồi nhập mã trong hộp thư (xem cả thư rác). Rê chuột lên cửa sổ phụ đề để hiện thanh công cụ: 🎧 phụ đề, 🎤 trả lời bằng giọng, ⏹ dừng tất cả, ⚙ cài đặt, ☰ menu. Kéo cửa sổ để di chuyển, kéo góc để đổi kích thước. Muốn đổi ngôn ngữ của ứng dụng, chọn ☰ → Ngôn ngữ." },
            new[] { "Gd_H2", "2. 🎧 Read translated captions", "2. 🎧 Đọc phụ đề dịch" },
            new[] { "Gd_ListenSteps", "① Click ⚙ → \"Listen & Translate settings\". ② In \"They speak\" choose the language of the meeting or video, and in \"Show translation in\" choose your language. ③ Click Save. ④ Click 🎧 (it turns green). Play your meeting or video as usual: Zoom, Meet and Teams need no extra setup.",
                                   "① Bấm ⚙ → \"Cài đặt Nghe & dịch\". ② Ở \"Người ta nói tiếng\" chọn ngôn ngữ của cuộc họp hoặc video, ở \"Hiện bản dịch bằng tiếng\" chọn ngôn ngữ của bạn. ③ Bấm Lưu. ④ Bấm 🎧 (nút chuyển xanh). Mở cuộc họp hoặc video như bình thường: Zoom, Meet, Teams không cần cài thêm gì." },
            new[] { "Gd_ListenRead", "The top line shows what is said and the bottom line shows the translation. Text appears while people speak and may correct itself for a moment. Click 🎧 again to stop.",
                                     "Dòng trên là lời người ta nói, dòng dưới là bản dịch. Chữ hiện ngay khi người ta nói và có thể tự sửa lại trong giây lát. Bấm 🎧 lần nữa để dừng." },
            new[] { "Gd_ListenAloud", "Rather listen than read? Tick \"🔊 Read the translation aloud\" in the same settings, then choose a voice and where to play it (your speakers or headphones). The app never captures its own voice, so it does not translate itself.",
                                      "Muốn nghe thay vì đọc? Tích \"🔊 Đọc to bản dịch\" trong cùng cài đặt đó, rồi chọn giọng đọc và nơi phát (loa hoặc tai nghe). Ứng dụng không thu lại giọng của chính nó nên không tự dịch lại." },
            new[] { "Gd_H3", "3. 🎤 Speak to the meeting in their language", "3. 🎤 Nói với cuộc họp bằng ngôn ngữ của họ" },
            new[] { "Gd_SpeakSteps", "First time only: install the virtual device (section 4). Then: ① Click ⚙ → \"Mic Reply settings\". ② Choose \"I speak\", \"Meeting hears the translated voice in\", a voice and your microphone. ③ In \"Play translated voice into\" choose \"CABLE Input (VB-Audio Virtual Cable)\". ④ Click Save, then click 🎤 (it turns red).",
                                   "Chỉ lần đầu: cài virtual device (mục 4). Sau đó: ① Bấm ⚙ → \"Cài đặt Mic trả lời\". ② Chọn \"Tôi nói tiếng\", \"Người họp nghe giọng dịch tiếng\", giọng đọc và micro. ③ Ở \"Phát giọng dịch vào\" chọn \"CABLE Input (VB-Audio Virtual Cable)\". ④ Bấm Lưu, rồi bấm 🎤 (nút chuyển đỏ)." },
            new[] { "Gd_SpeakMeeting", "In Zoom, Google Meet or Microsoft Teams, open the audio settings and choose the microphone \"CABLE Output (VB-Audio Virtual Cable)\"; keep your usual speakers or headphones. Speak in short sentences and pause briefly: the translated voice follows a moment later. The \"Now speaking\" box in Mic Reply settings shows what you said and what the meeting hears. Turn on 🎧 at the same time to read the answers.",
                                   "Trong Zoom, Google Meet hoặc Microsoft Teams, mở cài đặt âm thanh và chọn micro \"CABLE Output (VB-Audio Virtual Cable)\"; loa hoặc tai nghe vẫn giữ như cũ. Nói câu ngắn và ngừng một chút: giọng dịch sẽ phát ngay sau đó. Ô \"Đang nói\" trong Cài đặt Mic trả lời hiện bạn vừa nói gì và người họp nghe gì. Bật thêm 🎧 để đọc câu trả lời của họ." },
            new[] { "Guide_H3", "4. Install the virtual device (for 🎤 Mic Reply)", "4. Cài virtual device (cho 🎤 Mic trả lời)" },
            new[] { "Guide_S1", "Step 1. Open ⚙ → Mic Reply settings → click \"Install virtual device (VB-CABLE)\" (or click 🎤 when it is missing, then choose Yes). The app downloads VB-CABLE from the official vb-audio.com site.",
                                "Bước 1. Mở ⚙ → Cài đặt Mic trả lời → bấm \"Cài virtual device (VB-CABLE)\" (hoặc bấm 🎤 khi máy chưa có, rồi chọn Yes). Ứng dụng tải VB-CABLE từ trang chính thức vb-audio.com." },
            new[] { "Guide_S2", "Step 2. Windows asks for administrator permission and to install the \"VB-Audio\" driver: click Yes / Install. Restart the computer if Windows asks.",
                                "Bước 2. Windows hỏi quyền quản trị và hỏi cài driver \"VB-Audio\": bấm Yes / Install. Nếu Windows yêu cầu, khởi động lại máy." },
            new[] { "Guide_S3", "Step 3. Open Mic Reply settings again, click Refresh devices and select \"CABLE Input (VB-Audio Virtual Cable)\" in \"Play translated voice into\".",
                                "Bước 3. Mở lại Cài đặt Mic trả lời, bấm Làm mới thiết bị, chọn \"CABLE Input (VB-Audio Virtual Cable)\" ở ô Phát giọng dịch vào." },
            new[] { "Guide_S4", "Step 4. In Zoom / Google Meet / Microsoft Teams, set Microphone to \"CABLE Output (VB-Audio Virtual Cable)\". Keep the meeting app's speaker on your real headphones/speaker.",
                                "Bước 4. Trong Zoom / Google Meet / Microsoft Teams, mục Microphone chọn \"CABLE Output (VB-Audio Virtual Cable)\". Loa của ứng dụng họp giữ nguyên tai nghe/loa thật." },
            new[] { "Guide_S5", "Step 5 (hear it yourself). Windows Settings → Sound → More sound settings → Recording tab → CABLE Output → Properties → Listen → tick \"Listen to this device\" and choose your headphones. Turn on 🎤 and say a sentence.",
                                "Bước 5 (tự nghe thử). Windows Settings → Sound → More sound settings → tab Recording → CABLE Output → Properties → Listen → tích \"Listen to this device\", chọn tai nghe. Bật 🎤 và nói một câu." },
            new[] { "Guide_Note", "Note: do not make CABLE Input the Windows default speaker, or 🎧 will capture your own translated voice (the app reports an error). If automatic install fails, the app opens vb-audio.com/Cable: download the Driver Pack, extract it, right-click VBCABLE_Setup_x64.exe → Run as administrator → Install Driver.",
                                  "Lưu ý: không đặt CABLE Input làm loa mặc định của Windows, nếu không 🎧 sẽ thu lại chính giọng dịch (ứng dụng sẽ báo lỗi). Nếu tự cài thất bại, ứng dụng mở trang vb-audio.com/Cable: tải gói Driver Pack, giải nén, chuột phải VBCABLE_Setup_x64.exe → Run as administrator → Install Driver." },
            new[] { "Guide_Link", "Open the official VB-CABLE page (vb-audio.com/Cable)", "Mở trang VB-CABLE chính thức (vb-audio.com/Cable)" },
            new[] { "Gd_H5", "5. Tips for best results", "5. Mẹo để dùng tốt nhất" },
            new[] { "Gd_Tips", "• Use headphones so the meeting sound does not get into your microphone.\n• Speak clearly, one idea per sentence, and pause between sentences.\n• Choose the right languages: if \"They speak\" and \"Show translation in\" are the same, you get captions without translation.\n• Turn a feature off before changing its languages or devices.\n• Never set \"CABLE Input\" as your Windows default speaker.\n• Turn features off when you are done to save minutes.",
                             "• Dùng tai nghe để âm thanh cuộc họp không lọt vào micro.\n• Nói rõ ràng, mỗi câu một ý, ngừng giữa các câu.\n• Chọn đúng ngôn ngữ: nếu \"Người ta nói tiếng\" và \"Hiện bản dịch bằng tiếng\" giống nhau thì chỉ có phụ đề, không có bản dịch.\n• Tắt tính năng trước khi đổi ngôn ngữ hoặc thiết bị của nó.\n• Không bao giờ đặt \"CABLE Input\" làm loa mặc định của Windows.\n• Dùng xong thì tắt tính năng để tiết kiệm phút." },
            new[] { "Gd_H6", "6. Minutes and account", "6. Số phút và tài khoản" },
            new[] { "Guide_P4a",
                "The number beside 💰 is your remaining minutes and counts down live while a feature is on. Every feature that is on uses minutes: 🎧 and 🎤 together for 10 minutes uses 20 minutes. When minutes run out the app stops both and shows Buy More Minutes / Close; closing the warning does not add minutes.",
                "Số cạnh biểu tượng 💰 là số phút còn lại, giảm theo thời gian thực khi đang chạy. Mỗi tính năng đang bật đều trừ phút: bật cả 🎧 và 🎤 trong 10 phút sẽ trừ 20 phút. Khi hết phút, ứng dụng tự dừng cả hai và hiện cảnh báo Mua thêm phút / Đóng; đóng cảnh báo không cộng thêm phút." },
            new[] { "Guide_P4b",
                "Open the application menu (the three-line icon) for these actions:",
                "Mở menu ứng dụng (biểu tượng ba gạch) để dùng các chức năng:" },
            new[] { "Guide_P4c",
                "• Guide opens this window. Close it with Close, Escape, or the title-bar close button.\n• Open Logs creates the local log root if needed and opens it in File Explorer.\n• Visit Site opens the MineTec Live Transcribe page in your default browser, where you can buy more minutes. It does not purchase minutes automatically.\n• Language switches the language of this app.\n• Log out asks for confirmation, attempts to stop the session, logs out and clears the saved login, then opens the sign-in window. Cancelling that sign-in closes the application.",
                "• Hướng dẫn mở cửa sổ này. Đóng bằng nút Đóng, phím Escape hoặc nút đóng trên thanh tiêu đề.\n• Mở thư mục log tạo thư mục log nếu chưa có và mở trong File Explorer.\n• Mở website mở trang MineTec Live Transcribe trong trình duyệt để mua thêm phút. Ứng dụng không tự mua.\n• Ngôn ngữ đổi ngôn ngữ của ứng dụng.\n• Đăng xuất hỏi xác nhận, dừng phiên, đăng xuất, xóa đăng nhập đã lưu rồi mở cửa sổ đăng nhập. Hủy đăng nhập sẽ đóng ứng dụng." },
            new[] { "Gd_H7", "7. Common problems", "7. Lỗi thường gặp" },
            new[] { "Gd_Faq", "• No captions: check your internet connection and that sound is really playing; in Listen & Translate settings choose the speaker you are listening on.\n• Captions but no translation: \"They speak\" and \"Show translation in\" are set to the same language.\n• The meeting cannot hear me: in the meeting app the microphone must be \"CABLE Output\", and in Mic Reply settings the output must be \"CABLE Input\".\n• I cannot find CABLE Input/Output: install the virtual device (section 4), restart the computer if asked, then click Refresh devices.\n• A message says the voice key is missing: turn off \"Read the translation aloud\" and contact support.\n• The app stopped by itself: you may be out of minutes or the connection dropped. Check the number next to 💰, then turn the feature on again.\n• Anything else: read the message at the top of the caption window; it tells you what to check.",
                      "• Không có phụ đề: kiểm tra kết nối internet và âm thanh có đang phát thật không; trong Cài đặt Nghe & dịch chọn đúng loa bạn đang nghe.\n• Có phụ đề nhưng không có bản dịch: \"Người ta nói tiếng\" và \"Hiện bản dịch bằng tiếng\" đang chọn cùng một ngôn ngữ.\n• Người họp không nghe thấy tôi: trong ứng dụng họp, micro phải là \"CABLE Output\"; trong Cài đặt Mic trả lời, ô phát phải là \"CABLE Input\".\n• Không thấy CABLE Input/Output: cài virtual device (mục 4), khởi động lại máy nếu được yêu cầu, rồi bấm Làm mới thiết bị.\n• Thông báo thiếu key giọng đọc: tắt \"Đọc to bản dịch\" và liên hệ hỗ trợ.\n• Ứng dụng tự dừng: có thể đã hết phút hoặc mất kết nối. Xem số cạnh 💰, rồi bật lại tính năng.\n• Lỗi khác: đọc dòng thông báo ở đầu cửa sổ phụ đề, nó cho biết cần kiểm tra gì." },
            new[] { "Gd_H8", "8. Privacy and caption history", "8. Riêng tư và lịch sử phụ đề" },
            new[] { "Gd_Privacy", "Speech is sent to online services only while a feature is on. Final captions and translations are saved on your computer only, one folder per day: open them with ☰ → Open Logs. They may contain private conversations, so share them only when appropriate and delete them yourself when no longer needed. Never share your verification code with anyone, including support.",
                                   "Giọng nói chỉ được gửi tới dịch vụ trực tuyến khi tính năng đang bật. Phụ đề và bản dịch đã chốt chỉ lưu trên máy của bạn, mỗi ngày một thư mục: mở bằng ☰ → Mở thư mục log. Chúng có thể chứa nội dung riêng tư, nên chỉ chia sẻ khi phù hợp và tự xóa khi không cần nữa. Không bao giờ đưa mã xác minh cho bất kỳ ai, kể cả bộ phận hỗ trợ." },
            // Language names.
            new[] { "Lang_en", "English", "Tiếng Anh" },
            new[] { "Lang_vi", "Vietnamese", "Tiếng Việt" },
            new[] { "Lang_ja", "Japanese", "Tiếng Nhật" },
            new[] { "Lang_ko", "Korean", "Tiếng Hàn" },
            new[] { "Lang_zh", "Chinese", "Tiếng Trung" },
            new[] { "Lang_fr", "French", "Tiếng Pháp" },
            new[] { "Lang_de", "German", "Tiếng Đức" },
            new[] { "Lang_es", "Spanish", "Tiếng Tây Ban Nha" },
            new[] { "Lang_it", "Italian", "Tiếng Ý" },
            new[] { "Lang_pt", "Portuguese", "Tiếng Bồ Đào Nha" },
            new[] { "Lang_ru", "Russian", "Tiếng Nga" },
            new[] { "Lang_tr", "Turkish", "Tiếng Thổ Nhĩ Kỳ" },
            new[] { "Lang_ar", "Arabic", "Tiếng Ả Rập" },
            new[] { "Lang_hi", "Hindi", "Tiếng Hindi" },
            new[] { "Lang_th", "Thai", "Tiếng Thái" },
            new[] { "Lang_id", "Indonesian", "Tiếng Indonesia" },
            new[] { "Lang_ms", "Malay", "Tiếng Mã Lai" },
            new[] { "Lang_nl", "Dutch", "Tiếng Hà Lan" },
            new[] { "Lang_pl", "Polish", "Tiếng Ba Lan" },
            new[] { "Lang_uk", "Ukrainian", "Tiếng Ukraina" },
            new[] { "Lang_sv", "Swedish", "Tiếng Thụy Điển" },
            new[] { "Lang_da", "Danish", "Tiếng Đan Mạch" },
            new[] { "Lang_fi", "Finnish", "Tiếng Phần Lan" },
            new[] { "Lang_no", "Norwegian", "Tiếng Na Uy" },
            new[] { "Lang_cs", "Czech", "Tiếng Séc" },
            new[] { "Lang_ro", "Romanian", "Tiếng Romania" },
            new[] { "Lang_hu", "Hungarian", "Tiếng Hungary" },
            new[] { "Lang_el", "Greek", "Tiếng Hy Lạp" },
            new[] { "Lang_he", "Hebrew", "Tiếng Do Thái" },
            new[] { "Lang_lt", "Lithuanian", "Tiếng Litva" },
            new[] { "Menu_History", "Meeting _transcript…", "_Biên bản cuộc họp…" },
            new[] { "Menu_HistoryTip", "Read back, save or summarize everything said in the meeting",
                                       "Xem lại, lưu hoặc tóm tắt mọi điều đã nói trong cuộc họp" },
            new[] { "Menu_Lock", "_Lock captions (click through)", "_Khóa phụ đề (bấm xuyên qua)" },
            new[] { "Menu_LockTip", "Captions stay on top but clicks go to the app behind. Ctrl+Alt+F5 unlocks.",
                                    "Phụ đề vẫn nằm trên cùng nhưng chuột bấm xuyên xuống app phía sau. Ctrl+Alt+F5 để mở khóa." },
            new[] { "Menu_Shortcuts", "_Keyboard shortcuts", "_Phím tắt" },
            new[] { "Keys_List",
                    "Ctrl+Alt+F1   🎧 Listen & Translate on/off\n" +
                    "Ctrl+Alt+F2   🎤 Mic Reply on/off\n" +
                    "Ctrl+Alt+F3   Stop all\n" +
                    "Ctrl+Alt+F5   Lock / unlock captions\n" +
                    "Ctrl+Alt+F6   Meeting transcript\n\n" +
                    "They work even while the meeting app is in front.",
                    "Ctrl+Alt+F1   Bật/tắt 🎧 Nghe & dịch\n" +
                    "Ctrl+Alt+F2   Bật/tắt 🎤 Mic trả lời\n" +
                    "Ctrl+Alt+F3   Dừng tất cả\n" +
                    "Ctrl+Alt+F5   Khóa / mở khóa phụ đề\n" +
                    "Ctrl+Alt+F6   Biên bản cuộc họp\n\n" +
                    "Dùng được cả khi đang mở app họp phía trước." },
            new[] { "Lock_NoShortcut", "Ctrl+Alt+F5 is used by another app, so locked captions could not be unlocked. Close that app or keep the captions unlocked.",
                                       "Ctrl+Alt+F5 đang bị app khác dùng nên nếu khóa sẽ không mở lại được. Hãy tắt app đó hoặc để phụ đề ở chế độ thường." },
            new[] { "St_Locked", "🔒 Captions locked: clicks go to the app behind. Press Ctrl+Alt+F5 to unlock.",
                                 "🔒 Đã khóa phụ đề: chuột bấm xuyên xuống app phía sau. Bấm Ctrl+Alt+F5 để mở khóa." },
            new[] { "St_Unlocked", "🔓 Captions unlocked.", "🔓 Đã mở khóa phụ đề." },
            new[] { "Main_Buy", "Buy", "Mua" },
            new[] { "St_LowMinutes", "⚠ Only {0} minutes left. Buy more so the meeting is not cut off.",
                                     "⚠ Chỉ còn {0} phút. Mua thêm để cuộc họp không bị ngắt giữa chừng." },

            // ---- Meeting transcript window -------------------------------
            new[] { "Hist_Title", "Meeting transcript", "Biên bản cuộc họp" },
            new[] { "Hist_Subtitle", "Everything said while 🎧 or 🎤 was on. Kept until you close the app.",
                                     "Mọi điều đã nói khi bật 🎧 hoặc 🎤. Giữ đến khi tắt app." },
            new[] { "Hist_Empty", "Nothing yet. Turn on 🎧 or 🎤 and the meeting appears here line by line.",
                                  "Chưa có gì. Bật 🎧 hoặc 🎤, nội dung cuộc họp sẽ hiện ở đây từng dòng." },
            new[] { "Hist_Copy", "Copy", "Sao chép" },
            new[] { "Hist_Save", "Save…", "Lưu…" },
            new[] { "Hist_Clear", "Clear", "Xóa" },
            new[] { "Hist_Summarize", "AI summary", "Tóm tắt AI" },
            new[] { "Hist_ClearConfirm", "Clear the whole transcript? This cannot be undone.",
                                         "Xóa toàn bộ biên bản? Không khôi phục được." },
            new[] { "Hist_Copied", "Copied to the clipboard.", "Đã sao chép." },
            new[] { "Hist_CopyFailed", "Could not copy. Please try again.", "Không sao chép được. Vui lòng thử lại." },
            new[] { "Hist_Saved", "Saved: {0}", "Đã lưu: {0}" },
            new[] { "Hist_SaveFailed", "Could not save the file. Choose another folder and try again.",
                                       "Không lưu được file. Hãy chọn thư mục khác rồi thử lại." },
            new[] { "Hist_FilterTxt", "Text file (*.txt)", "File văn bản (*.txt)" },
            new[] { "Hist_FilterSrt", "Subtitles (*.srt)", "Phụ đề (*.srt)" },
            new[] { "Sum_Title", "AI summary", "Tóm tắt AI" },
            new[] { "Sum_Working", "Making the summary… this can take up to a minute.",
                                   "Đang tóm tắt… có thể mất tới một phút." },
            new[] { "Sum_NotAvailable", "AI summary is not available yet. Please try again later.",
                                        "Tính năng tóm tắt AI chưa sẵn sàng. Vui lòng thử lại sau." },
            new[] { "Sum_NoMinutes", "Not enough minutes for an AI summary. Buy more minutes to use it.",
                                     "Không đủ phút để tóm tắt AI. Mua thêm phút để dùng." },
            new[] { "Sum_TooLong", "The transcript is too long to summarize. Clear it and summarize a shorter meeting.",
                                   "Biên bản quá dài để tóm tắt. Hãy xóa đi và tóm tắt cuộc họp ngắn hơn." },
            new[] { "Sum_Failed", "Could not make the summary. Check your connection and try again.",
                                  "Không tóm tắt được. Kiểm tra kết nối mạng rồi thử lại." },
            new[] { "Who_Me", "Me", "Tôi" },
            new[] { "Who_Speaker", "Speaker {0}", "Người {0}" },

            new[] { "Words_Group", "Your words (names, products, terms)", "Từ của bạn (tên, sản phẩm, thuật ngữ)" },
            new[] { "Words_Hint", "One per line: names, company, product and industry words, so they are recognized correctly. To fix a translation write word = translation (for example: hợp đồng = contract). Used by both 🎧 and 🎤.",
                                  "Mỗi dòng một từ: tên người, tên công ty, sản phẩm, thuật ngữ ngành để nhận đúng. Muốn cố định bản dịch thì ghi từ = bản dịch (ví dụ: hợp đồng = contract). Dùng cho cả 🎧 và 🎤." },
            new[] { "Speakers_Label", "Show who is speaking", "Hiện ai đang nói" },
            new[] { "Speakers_Hint", "When several people talk, captions start with Speaker 1, Speaker 2… The meeting transcript keeps the labels.",
                                     "Khi nhiều người cùng nói, phụ đề có thêm Người 1, Người 2… ở đầu. Biên bản cuộc họp cũng giữ nhãn này." },
            new[] { "Ptt_Label", "Talk only while holding a key", "Chỉ nói khi giữ phím" },
            new[] { "Ptt_Key", "Key to hold", "Phím cần giữ" },
            new[] { "Ptt_Hint", "🎤 sends your voice only while you hold this key, so noise and side talk stay out of the meeting. The caption window reminds you while the mic is muted.",
                                "🎤 chỉ gửi giọng bạn khi đang giữ phím này, tiếng ồn và chuyện riêng không lọt vào cuộc họp. Cửa sổ phụ đề sẽ nhắc khi mic đang tắt." },
            // {0} is the key's name.
            new[] { "Ptt_Hold", "🔇 Hold {0} to talk", "🔇 Giữ {0} để nói" },
            new[] { "Update_Menu", "Update to version {0}", "Cập nhật lên bản {0}" },
            new[] { "Update_Title", "Update available", "Có bản mới" },
            // {0} is the new version, {1} the one the user has installed.
            new[] { "Update_Prompt", "Version {0} is available (you have {1}).\n\nOpen the download page?",
                                     "Đã có bản {0} (bạn đang dùng {1}).\n\nMở trang tải về?" }
        };

        /// <summary>
        /// Codes of the languages offered for speech and translation.
        /// </summary>
        internal static readonly string[] SpeechLanguageCodes =
            { "en", "zh", "hi", "es", "ar", "fr", "pt", "ru", "id", "de", "ja", "tr", "vi", "ko", "it", "th",
              "ms", "pl", "uk", "nl", "ro", "el", "cs", "hu", "sv", "he", "da", "fi", "no", "lt" };
    }
}
