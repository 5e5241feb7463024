/*
 * Picks the installer's display language and turns message keys into text in that language. Text
 * tables sit in a case-insensitive map from a two-letter code to a key-to-template table, with
 * English as the reference set. The static constructor can add more tables before any member is
 * used. InitializeFromArgs or SetLanguage set CurrentCode, each time through NormalizeCode, and T
 * then reads the table for that code, falling back first to English and then to the key itself.
 * TranslateRuntimeText maps known English status lines back to their keys so they show in the
 * chosen language, and CommandLineArgument writes the code in a form GetLanguageFromArgs reads
 * back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace pl.elmetix.MyDeskViewerIns
{
    /// <summary>
    /// All state is static, so a change made through SetLanguage affects every later call to T and
    /// TranslateRuntimeText from any caller.
    /// </summary>
    internal static class InstallerLocalization
    {
        /// <summary>
        /// Each entry pairs a code with the language's own name for itself. Every code here is also
        /// a key of _texts, so choosing any listed option passes NormalizeCode unchanged.
        /// </summary>
        private static readonly InstallerLanguageOption[] _languages =
        [
            new InstallerLanguageOption("en", "English"),
            new InstallerLanguageOption("pl", "Polski"),
            new InstallerLanguageOption("fr", "Français"),
            new InstallerLanguageOption("ja", "日本語"),
            new InstallerLanguageOption("de", "Deutsch")
        ];

        /// <summary>
        /// Outer lookups ignore case, so "PL" finds the Polish table, and key lookups inside each
        /// table ignore case too. The English values are also the exact strings
        /// TranslateRuntimeText matches, so editing an English status text without updating that
        /// switch stops it from being translated. Templates holding {0} or {1} are filled by
        /// string.Format in T, so a template used with arguments must not contain other literal
        /// braces, which string.Format would reject.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> _texts = new(StringComparer.OrdinalIgnoreCase)
        {
            ["en"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["SetupTitle"] = "MyDeskViewer Setup",
                ["RemoteAccessSetup"] = "Remote access setup",
                ["TermsTitle"] = "Terms and Privacy",
                ["TermsDescription"] = "By continuing, you agree to the MyDeskViewer Terms of Use and Privacy Policy. BLA BLA, nobody reads this anyway - you can find this text on the website.",
                ["AcceptPolicy"] = "I accept the Terms of Use and Privacy Policy",
                ["InstallService"] = "Install Background Service",
                ["AutoStartService"] = "Start Background Service automatically with Windows",
                ["ManualServiceNote"] = "If automatic start is disabled, the service startup type will be Manual.",
                ["CreateDesktopIcon"] = "Create desktop icon",
                ["CreateStartMenuIcon"] = "Create Start Menu icon",
                ["ShowTrayIcon"] = "Show icon in system tray",
                ["RunOnly"] = "Run only",
                ["Install"] = "Install",
                ["Finish"] = "Finish",
                ["AdvancedHeading"] = "eView installer / updater",
                ["ReadyInstall"] = "Ready to install.",
                ["InstallLocation"] = "Install location: {0}",
                ["RunOnlyLocation"] = "Run only location: {0}",
                ["Target"] = "Target: {0}",
                ["UninstallTitle"] = "MyDeskViewer Uninstall",
                ["UninstallSummary"] = "MyDeskViewer uninstall",
                ["UninstallDetails"] = "Application files and the MyDeskViewer service will be removed.",
                ["RepairTitle"] = "MyDeskViewer Repair",
                ["ReadyRepair"] = "Ready to repair.",
                ["Repairing"] = "Repairing MyDeskViewer...",
                ["ForceRepairing"] = "Force repairing MyDeskViewer...",
                ["RepairComplete"] = "Repair complete.",
                ["RepairFailed"] = "Repair failed.",
                ["RepairErrors"] = "Repair finished with errors.",
                ["InstallationComplete"] = "Installation complete.",
                ["RunOnlyComplete"] = "MyDeskViewer started in Run only mode.",
                ["SetupErrors"] = "Setup finished with errors.",
                ["AcceptPolicyMessage"] = "Please accept the Terms of Use and Privacy Policy before continuing.",
                ["AdminRequired"] = "Administrator permission is required...",
                ["AdminRequiredRepair"] = "Administrator permission is required to repair MyDeskViewer.\n\n{0}",
                ["AdminRestartFailed"] = "Administrator restart failed.",
                ["CouldNotRestartAdmin"] = "Could not restart as administrator.\n\n{0}",
                ["Installing"] = "Installing MyDeskViewer...",
                ["PreparingRunOnly"] = "Preparing Run only mode...",
                ["Cancelled"] = "Cancelled.",
                ["RestartingAdmin"] = "Restarting as administrator...",
                ["InstallModeSelected"] = "Install mode selected.",
                ["PortableModeSelected"] = "Portable mode selected.",
                ["SilentInstall"] = "Silent install mode.",
                ["AnotherInstallation"] = "Another installation is already in progress.",
                ["AnotherInstallationMessage"] = "Another MyDeskViewer installation is already in progress.",
                ["Starting"] = "Starting...",
                ["AccessDenied"] = "Access denied.",
                ["AccessDeniedMessage"] = "No permission to access the folder:\n\n{0}\n\nRun the installer as administrator or choose “Just run” to use portable mode.",
                ["InstallError"] = "Install/update error.",
                ["RuntimeInstalling"] = "Installing .NET Desktop Runtime 8...",
                ["ProcessingFiles"] = "Processing files: {0}/{1}",
                ["CouldNotOpenLog"] = "Could not open the installer log.\n\n{0}",
                ["OpenLog"] = "Open installer log: {0}",
                ["UninstallConfirm"] = "Remove MyDeskViewer from this computer?\n\nApplication files and the MyDeskViewer service will be removed. Logs and user data in ProgramData and C:\\SYS will be kept.",
                ["Uninstalled"] = "MyDeskViewer has been uninstalled.\n\nLogs and user data in ProgramData and C:\\SYS were kept.",
                ["AdminRequiredUninstall"] = "Administrator permission is required to uninstall MyDeskViewer.\n\n{0}",
                ["StartupErrorTitle"] = "MyDeskViewer installer startup error",
                ["InstallerErrorTitle"] = "MyDeskViewer installer error"
            },
            ["pl"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["SetupTitle"] = "Instalator MyDeskViewer",
                ["RemoteAccessSetup"] = "Konfiguracja zdalnego dostępu",
                ["TermsTitle"] = "Warunki i prywatność",
                ["TermsDescription"] = "Kontynuując, akceptujesz Warunki korzystania i Politykę prywatności MyDeskViewer. BLA BLA, i tak nikt tego nie czyta - pełny tekst znajdziesz na stronie.",
                ["AcceptPolicy"] = "Akceptuję Warunki korzystania i Politykę prywatności",
                ["InstallService"] = "Zainstaluj usługę działającą w tle",
                ["AutoStartService"] = "Uruchamiaj usługę automatycznie razem z Windows",
                ["ManualServiceNote"] = "Jeśli automatyczny start jest wyłączony, typ uruchamiania usługi zostanie ustawiony na Ręczny.",
                ["CreateDesktopIcon"] = "Utwórz ikonę na pulpicie",
                ["CreateStartMenuIcon"] = "Utwórz ikonę w menu Start",
                ["ShowTrayIcon"] = "Pokaż ikonę w zasobniku systemowym",
                ["RunOnly"] = "Tylko uruchom",
                ["Install"] = "Zainstaluj",
                ["Finish"] = "Zakończ",
                ["AdvancedHeading"] = "Instalator / aktualizator eView",
                ["ReadyInstall"] = "Gotowy do instalacji.",
                ["InstallLocation"] = "Lokalizacja instalacji: {0}",
                ["RunOnlyLocation"] = "Lokalizacja trybu bez instalacji: {0}",
                ["Target"] = "Katalog docelowy: {0}",
                ["UninstallTitle"] = "Odinstalowywanie MyDeskViewer",
                ["UninstallSummary"] = "Odinstalowywanie MyDeskViewer",
                ["UninstallDetails"] = "Pliki aplikacji i usługa MyDeskViewer zostaną usunięte.",
                ["RepairTitle"] = "Naprawa MyDeskViewer",
                ["ReadyRepair"] = "Gotowy do naprawy.",
                ["Repairing"] = "Naprawianie MyDeskViewer...",
                ["ForceRepairing"] = "Pełna naprawa MyDeskViewer...",
                ["RepairComplete"] = "Naprawa zakończona.",
                ["RepairFailed"] = "Naprawa nie powiodła się.",
                ["RepairErrors"] = "Naprawa zakończona z błędami.",
                ["InstallationComplete"] = "Instalacja zakończona.",
                ["RunOnlyComplete"] = "MyDeskViewer został uruchomiony bez instalacji.",
                ["SetupErrors"] = "Instalacja zakończona z błędami.",
                ["AcceptPolicyMessage"] = "Przed kontynuowaniem zaakceptuj Warunki korzystania i Politykę prywatności.",
                ["AdminRequired"] = "Wymagane są uprawnienia administratora...",
                ["AdminRequiredRepair"] = "Do naprawy MyDeskViewer wymagane są uprawnienia administratora.\n\n{0}",
                ["AdminRestartFailed"] = "Ponowne uruchomienie jako administrator nie powiodło się.",
                ["CouldNotRestartAdmin"] = "Nie udało się uruchomić ponownie jako administrator.\n\n{0}",
                ["Installing"] = "Instalowanie MyDeskViewer...",
                ["PreparingRunOnly"] = "Przygotowywanie trybu bez instalacji...",
                ["Cancelled"] = "Anulowano.",
                ["RestartingAdmin"] = "Ponowne uruchamianie jako administrator...",
                ["InstallModeSelected"] = "Wybrano tryb instalacji.",
                ["PortableModeSelected"] = "Wybrano tryb przenośny.",
                ["SilentInstall"] = "Cicha instalacja.",
                ["AnotherInstallation"] = "Trwa już inna instalacja.",
                ["AnotherInstallationMessage"] = "Inna instalacja MyDeskViewer jest już w toku.",
                ["Starting"] = "Uruchamianie...",
                ["AccessDenied"] = "Brak dostępu.",
                ["AccessDeniedMessage"] = "Brak uprawnień do folderu:\n\n{0}\n\nUruchom instalator jako administrator albo wybierz „Tylko uruchom”, aby użyć trybu przenośnego.",
                ["InstallError"] = "Błąd instalacji/aktualizacji.",
                ["RuntimeInstalling"] = "Instalowanie .NET Desktop Runtime 8...",
                ["ProcessingFiles"] = "Przetwarzanie plików: {0}/{1}",
                ["CouldNotOpenLog"] = "Nie udało się otworzyć logu instalatora.\n\n{0}",
                ["OpenLog"] = "Otwórz log instalatora: {0}",
                ["UninstallConfirm"] = "Usunąć MyDeskViewer z tego komputera?\n\nPliki aplikacji i usługa MyDeskViewer zostaną usunięte. Logi i dane użytkownika w ProgramData oraz C:\\SYS zostaną zachowane.",
                ["Uninstalled"] = "MyDeskViewer został odinstalowany.\n\nLogi i dane użytkownika w ProgramData oraz C:\\SYS zostały zachowane.",
                ["AdminRequiredUninstall"] = "Do odinstalowania MyDeskViewer wymagane są uprawnienia administratora.\n\n{0}",
                ["StartupErrorTitle"] = "Błąd uruchamiania instalatora MyDeskViewer",
                ["InstallerErrorTitle"] = "Błąd instalatora MyDeskViewer"
            },
            ["fr"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["SetupTitle"] = "Installation de MyDeskViewer",
                ["RemoteAccessSetup"] = "Configuration de l’accès à distance",
                ["TermsTitle"] = "Conditions et confidentialité",
                ["TermsDescription"] = "En continuant, vous acceptez les Conditions d’utilisation et la Politique de confidentialité de MyDeskViewer. BLA BLA, personne ne lit vraiment ça - le texte complet est disponible sur le site.",
                ["AcceptPolicy"] = "J’accepte les Conditions d’utilisation et la Politique de confidentialité",
                ["InstallService"] = "Installer le service en arrière-plan",
                ["AutoStartService"] = "Démarrer automatiquement le service avec Windows",
                ["ManualServiceNote"] = "Si le démarrage automatique est désactivé, le type de démarrage du service sera Manuel.",
                ["CreateDesktopIcon"] = "Créer une icône sur le Bureau",
                ["CreateStartMenuIcon"] = "Créer une icône dans le menu Démarrer",
                ["ShowTrayIcon"] = "Afficher l’icône dans la zone de notification",
                ["RunOnly"] = "Exécuter seulement",
                ["Install"] = "Installer",
                ["Finish"] = "Terminer",
                ["AdvancedHeading"] = "Programme d’installation / mise à jour eView",
                ["ReadyInstall"] = "Prêt à installer.",
                ["InstallLocation"] = "Emplacement d’installation : {0}",
                ["RunOnlyLocation"] = "Emplacement du mode sans installation : {0}",
                ["Target"] = "Destination : {0}",
                ["UninstallTitle"] = "Désinstallation de MyDeskViewer",
                ["UninstallSummary"] = "Désinstallation de MyDeskViewer",
                ["UninstallDetails"] = "Les fichiers de l’application et le service MyDeskViewer seront supprimés.",
                ["RepairTitle"] = "Réparation de MyDeskViewer",
                ["ReadyRepair"] = "Prêt à réparer.",
                ["Repairing"] = "Réparation de MyDeskViewer...",
                ["ForceRepairing"] = "Réparation complète de MyDeskViewer...",
                ["RepairComplete"] = "Réparation terminée.",
                ["RepairFailed"] = "Échec de la réparation.",
                ["RepairErrors"] = "Réparation terminée avec des erreurs.",
                ["InstallationComplete"] = "Installation terminée.",
                ["RunOnlyComplete"] = "MyDeskViewer a été lancé sans installation.",
                ["SetupErrors"] = "Installation terminée avec des erreurs.",
                ["AcceptPolicyMessage"] = "Veuillez accepter les Conditions d’utilisation et la Politique de confidentialité avant de continuer.",
                ["AdminRequired"] = "Les droits d’administrateur sont requis...",
                ["AdminRequiredRepair"] = "Les droits d’administrateur sont requis pour réparer MyDeskViewer.\n\n{0}",
                ["AdminRestartFailed"] = "Le redémarrage en tant qu’administrateur a échoué.",
                ["CouldNotRestartAdmin"] = "Impossible de redémarrer en tant qu’administrateur.\n\n{0}",
                ["Installing"] = "Installation de MyDeskViewer...",
                ["PreparingRunOnly"] = "Préparation du mode sans installation...",
                ["Cancelled"] = "Annulé.",
                ["RestartingAdmin"] = "Redémarrage en tant qu’administrateur...",
                ["InstallModeSelected"] = "Mode d’installation sélectionné.",
                ["PortableModeSelected"] = "Mode portable sélectionné.",
                ["SilentInstall"] = "Installation silencieuse.",
                ["AnotherInstallation"] = "Une autre installation est déjà en cours.",
                ["AnotherInstallationMessage"] = "Une autre installation de MyDeskViewer est déjà en cours.",
                ["Starting"] = "Démarrage...",
                ["AccessDenied"] = "Accès refusé.",
                ["AccessDeniedMessage"] = "Impossible d’accéder au dossier :\n\n{0}\n\nExécutez le programme d’installation en tant qu’administrateur ou choisissez « Exécuter seulement » pour utiliser le mode portable.",
                ["InstallError"] = "Erreur d’installation/mise à jour.",
                ["RuntimeInstalling"] = "Installation de .NET Desktop Runtime 8...",
                ["ProcessingFiles"] = "Traitement des fichiers : {0}/{1}",
                ["CouldNotOpenLog"] = "Impossible d’ouvrir le journal du programme d’installation.\n\n{0}",
                ["OpenLog"] = "Ouvrir le journal du programme d’installation : {0}",
                ["UninstallConfirm"] = "Supprimer MyDeskViewer de cet ordinateur ?\n\nLes fichiers de l’application et le service MyDeskViewer seront supprimés. Les journaux et les données utilisateur dans ProgramData et C:\\SYS seront conservés.",
                ["Uninstalled"] = "MyDeskViewer a été désinstallé.\n\nLes journaux et les données utilisateur dans ProgramData et C:\\SYS ont été conservés.",
                ["AdminRequiredUninstall"] = "Les droits d’administrateur sont requis pour désinstaller MyDeskViewer.\n\n{0}",
                ["StartupErrorTitle"] = "Erreur de démarrage du programme d’installation MyDeskViewer",
                ["InstallerErrorTitle"] = "Erreur du programme d’installation MyDeskViewer"
            },
            ["ja"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["SetupTitle"] = "MyDeskViewer セットアップ",
                ["RemoteAccessSetup"] = "リモートアクセスのセットアップ",
                ["TermsTitle"] = "利用規約とプライバシー",
                ["TermsDescription"] = "続行すると、MyDeskViewer の利用規約とプライバシーポリシーに同意したものとみなされます。BLA BLA、どうせ誰も読まないので、全文はウェブサイトで確認できます。",
                ["AcceptPolicy"] = "利用規約とプライバシーポリシーに同意します",
                ["InstallService"] = "バックグラウンドサービスをインストール",
                ["AutoStartService"] = "Windows と一緒にバックグラウンドサービスを自動起動",
                ["ManualServiceNote"] = "自動起動を無効にすると、サービスのスタートアップ種類は手動になります。",
                ["CreateDesktopIcon"] = "デスクトップにアイコンを作成",
                ["CreateStartMenuIcon"] = "スタート メニューにアイコンを作成",
                ["ShowTrayIcon"] = "システム トレイにアイコンを表示",
                ["RunOnly"] = "実行のみ",
                ["Install"] = "インストール",
                ["Finish"] = "完了",
                ["AdvancedHeading"] = "eView インストーラー / アップデーター",
                ["ReadyInstall"] = "インストールの準備ができました。",
                ["InstallLocation"] = "インストール先: {0}",
                ["RunOnlyLocation"] = "実行のみの場所: {0}",
                ["Target"] = "対象: {0}",
                ["UninstallTitle"] = "MyDeskViewer アンインストール",
                ["UninstallSummary"] = "MyDeskViewer のアンインストール",
                ["UninstallDetails"] = "アプリケーションファイルと MyDeskViewer サービスが削除されます。",
                ["RepairTitle"] = "MyDeskViewer の修復",
                ["ReadyRepair"] = "修復の準備ができました。",
                ["Repairing"] = "MyDeskViewer を修復しています...",
                ["ForceRepairing"] = "MyDeskViewer を完全修復しています...",
                ["RepairComplete"] = "修復が完了しました。",
                ["RepairFailed"] = "修復に失敗しました。",
                ["RepairErrors"] = "修復はエラーを伴って終了しました。",
                ["InstallationComplete"] = "インストールが完了しました。",
                ["RunOnlyComplete"] = "MyDeskViewer をインストールせずに起動しました。",
                ["SetupErrors"] = "セットアップはエラーを伴って終了しました。",
                ["AcceptPolicyMessage"] = "続行する前に利用規約とプライバシーポリシーに同意してください。",
                ["AdminRequired"] = "管理者権限が必要です...",
                ["AdminRequiredRepair"] = "MyDeskViewer の修復には管理者権限が必要です。\n\n{0}",
                ["AdminRestartFailed"] = "管理者としての再起動に失敗しました。",
                ["CouldNotRestartAdmin"] = "管理者として再起動できませんでした。\n\n{0}",
                ["Installing"] = "MyDeskViewer をインストールしています...",
                ["PreparingRunOnly"] = "実行のみモードを準備しています...",
                ["Cancelled"] = "キャンセルしました。",
                ["RestartingAdmin"] = "管理者として再起動しています...",
                ["InstallModeSelected"] = "インストールモードを選択しました。",
                ["PortableModeSelected"] = "ポータブルモードを選択しました。",
                ["SilentInstall"] = "サイレントインストール。",
                ["AnotherInstallation"] = "別のインストールがすでに実行中です。",
                ["AnotherInstallationMessage"] = "別の MyDeskViewer インストールがすでに実行中です。",
                ["Starting"] = "開始しています...",
                ["AccessDenied"] = "アクセスが拒否されました。",
                ["AccessDeniedMessage"] = "フォルダーにアクセスする権限がありません:\n\n{0}\n\nインストーラーを管理者として実行するか、「実行のみ」を選択してポータブルモードを使用してください。",
                ["InstallError"] = "インストール/更新エラー。",
                ["RuntimeInstalling"] = ".NET Desktop Runtime 8 をインストールしています...",
                ["ProcessingFiles"] = "ファイルを処理しています: {0}/{1}",
                ["CouldNotOpenLog"] = "インストーラーログを開けませんでした。\n\n{0}",
                ["OpenLog"] = "インストーラーログを開く: {0}",
                ["UninstallConfirm"] = "このコンピューターから MyDeskViewer を削除しますか？\n\nアプリケーションファイルと MyDeskViewer サービスが削除されます。ProgramData と C:\\SYS のログおよびユーザーデータは保持されます。",
                ["Uninstalled"] = "MyDeskViewer をアンインストールしました。\n\nProgramData と C:\\SYS のログおよびユーザーデータは保持されました。",
                ["AdminRequiredUninstall"] = "MyDeskViewer のアンインストールには管理者権限が必要です。\n\n{0}",
                ["StartupErrorTitle"] = "MyDeskViewer インストーラー起動エラー",
                ["InstallerErrorTitle"] = "MyDeskViewer インストーラーエラー"
            },
            ["de"] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["SetupTitle"] = "MyDeskViewer Setup",
                ["RemoteAccessSetup"] = "Einrichtung des Fernzugriffs",
                ["TermsTitle"] = "Bedingungen und Datenschutz",
                ["TermsDescription"] = "Wenn Sie fortfahren, stimmen Sie den MyDeskViewer-Nutzungsbedingungen und der Datenschutzrichtlinie zu. BLA BLA, das liest sowieso niemand - den vollständigen Text finden Sie auf der Website.",
                ["AcceptPolicy"] = "Ich akzeptiere die Nutzungsbedingungen und die Datenschutzrichtlinie",
                ["InstallService"] = "Hintergrunddienst installieren",
                ["AutoStartService"] = "Hintergrunddienst automatisch mit Windows starten",
                ["ManualServiceNote"] = "Wenn der automatische Start deaktiviert ist, wird der Starttyp des Dienstes auf Manuell gesetzt.",
                ["CreateDesktopIcon"] = "Desktop-Symbol erstellen",
                ["CreateStartMenuIcon"] = "Symbol im Startmenü erstellen",
                ["ShowTrayIcon"] = "Symbol im Infobereich anzeigen",
                ["RunOnly"] = "Nur ausführen",
                ["Install"] = "Installieren",
                ["Finish"] = "Fertig",
                ["AdvancedHeading"] = "eView Installer / Updater",
                ["ReadyInstall"] = "Bereit zur Installation.",
                ["InstallLocation"] = "Installationsort: {0}",
                ["RunOnlyLocation"] = "Ort für Nur-ausführen-Modus: {0}",
                ["Target"] = "Ziel: {0}",
                ["UninstallTitle"] = "MyDeskViewer deinstallieren",
                ["UninstallSummary"] = "MyDeskViewer deinstallieren",
                ["UninstallDetails"] = "Die Anwendungsdateien und der MyDeskViewer-Dienst werden entfernt.",
                ["RepairTitle"] = "MyDeskViewer reparieren",
                ["ReadyRepair"] = "Bereit zur Reparatur.",
                ["Repairing"] = "MyDeskViewer wird repariert...",
                ["ForceRepairing"] = "MyDeskViewer wird vollständig repariert...",
                ["RepairComplete"] = "Reparatur abgeschlossen.",
                ["RepairFailed"] = "Reparatur fehlgeschlagen.",
                ["RepairErrors"] = "Reparatur mit Fehlern abgeschlossen.",
                ["InstallationComplete"] = "Installation abgeschlossen.",
                ["RunOnlyComplete"] = "MyDeskViewer wurde ohne Installation gestartet.",
                ["SetupErrors"] = "Setup mit Fehlern abgeschlossen.",
                ["AcceptPolicyMessage"] = "Bitte akzeptieren Sie die Nutzungsbedingungen und die Datenschutzrichtlinie, bevor Sie fortfahren.",
                ["AdminRequired"] = "Administratorrechte sind erforderlich...",
                ["AdminRequiredRepair"] = "Für die Reparatur von MyDeskViewer sind Administratorrechte erforderlich.\n\n{0}",
                ["AdminRestartFailed"] = "Neustart als Administrator fehlgeschlagen.",
                ["CouldNotRestartAdmin"] = "Neustart als Administrator nicht möglich.\n\n{0}",
                ["Installing"] = "MyDeskViewer wird installiert...",
                ["PreparingRunOnly"] = "Nur-ausführen-Modus wird vorbereitet...",
                ["Cancelled"] = "Abgebrochen.",
                ["RestartingAdmin"] = "Neustart als Administrator...",
                ["InstallModeSelected"] = "Installationsmodus ausgewählt.",
                ["PortableModeSelected"] = "Portabler Modus ausgewählt.",
                ["SilentInstall"] = "Stille Installation.",
                ["AnotherInstallation"] = "Eine andere Installation wird bereits ausgeführt.",
                ["AnotherInstallationMessage"] = "Eine andere MyDeskViewer-Installation wird bereits ausgeführt.",
                ["Starting"] = "Starten...",
                ["AccessDenied"] = "Zugriff verweigert.",
                ["AccessDeniedMessage"] = "Kein Zugriff auf den Ordner:\n\n{0}\n\nStarten Sie den Installer als Administrator oder wählen Sie „Nur ausführen“, um den portablen Modus zu verwenden.",
                ["InstallError"] = "Installations-/Updatefehler.",
                ["RuntimeInstalling"] = ".NET Desktop Runtime 8 wird installiert...",
                ["ProcessingFiles"] = "Dateien werden verarbeitet: {0}/{1}",
                ["CouldNotOpenLog"] = "Das Installer-Protokoll konnte nicht geöffnet werden.\n\n{0}",
                ["OpenLog"] = "Installer-Protokoll öffnen: {0}",
                ["UninstallConfirm"] = "MyDeskViewer von diesem Computer entfernen?\n\nDie Anwendungsdateien und der MyDeskViewer-Dienst werden entfernt. Protokolle und Benutzerdaten in ProgramData und C:\\SYS bleiben erhalten.",
                ["Uninstalled"] = "MyDeskViewer wurde deinstalliert.\n\nProtokolle und Benutzerdaten in ProgramData und C:\\SYS wurden beibehalten.",
                ["AdminRequiredUninstall"] = "Für die Deinstallation von MyDeskViewer sind Administratorrechte erforderlich.\n\n{0}",
                ["StartupErrorTitle"] = "Startfehler des MyDeskViewer-Installers",
                ["InstallerErrorTitle"] = "MyDeskViewer-Installerfehler"
            }
        };

        /// <summary>
        /// Adds each table of InstallerAdditionalTranslations that _texts lacks, so those codes
        /// become selectable and their missing keys fall back to English.
        /// </summary>
        static InstallerLocalization()
        {
            // Runs after the field initializers, so _texts already holds the five built-in tables
            // here. Codes added here become valid for NormalizeCode and T, but nothing adds them
            // to _languages, so Languages still lists only the five built-in options.
            foreach (var (code, texts) in InstallerAdditionalTranslations.GetTranslations())
                _texts.TryAdd(code, texts);
        }

        /// <summary>
        /// Hands out the array through a read-only interface; its entries and their order are set
        /// once when the class loads.
        /// </summary>
        public static IReadOnlyList<InstallerLanguageOption> Languages => _languages;

        /// <summary>
        /// Starts as "en" and only changes through NormalizeCode, so it is always lower-case and
        /// always a key of _texts. The ordinal comparison with "en" in TranslateRuntimeText relies
        /// on that lower-case form.
        /// </summary>
        public static string CurrentCode { get; private set; } = "en";

        /// <summary>
        /// With CurrentCode "fr" this yields "--lang=fr", the inline form GetLanguageFromArgs
        /// accepts, so passing it to another InitializeFromArgs call restores the same language.
        /// </summary>
        public static string CommandLineArgument => "--lang=" + CurrentCode;

        public static void InitializeFromArgs(IEnumerable<string> args)
        {
            // An explicit argument wins over the OS UI culture, and only a missing one (null)
            // falls back to the culture. "--lang=" yields an empty string, which NormalizeCode
            // turns into "en" rather than the culture's language. For a German UI culture the
            // fallback is "de"; the invariant culture reports "iv", which has no table and so
            // becomes "en".
            CurrentCode = NormalizeCode(GetLanguageFromArgs(args) ?? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
        }

        public static void SetLanguage(string? code)
        {
            // Null, blank or unknown codes select English rather than failing, and a regional code
            // such as "de-AT" selects "de".
            CurrentCode = NormalizeCode(code);
        }

        /// <summary>
        /// Lookup runs in three steps: the current table, then the English table, then the key
        /// itself. A missing entry therefore shows English text, and an unknown key shows the raw
        /// key instead of throwing. With CurrentCode "pl", T("ProcessingFiles", 3, 10) finds
        /// "Przetwarzanie plików: {0}/{1}" and returns "Przetwarzanie plików: 3/10".
        /// </summary>
        public static string T(string key, params object[] args)
        {
            // Covers a CurrentCode that is not a table key. With NormalizeCode in place the
            // current table is normally found. The English table can be indexed directly because
            // the initializer defines it.
            var dictionary = _texts.TryGetValue(CurrentCode, out var localized) ? localized : _texts["en"];
            var template = dictionary.TryGetValue(key, out var value)
                ? value
                : _texts["en"].TryGetValue(key, out var fallback)
                    ? fallback
                    : key;

            // Without arguments the template is returned untouched, so any {0} in it stays visible
            // in the text. With arguments, formatting uses the current culture, so a number such
            // as 1234.5 prints with that culture's separators. A template whose highest
            // placeholder index is not below the argument count makes string.Format throw
            // FormatException.
            return args.Length == 0 ? template : string.Format(CultureInfo.CurrentCulture, template, args);
        }

        /// <summary>
        /// Reverse translation for status text that arrives already in English. Each known English
        /// string or prefix is mapped to its key and rendered again through T, so the output
        /// follows CurrentCode. Text it does not recognise comes back unchanged and still displays
        /// in English.
        /// </summary>
        public static string TranslateRuntimeText(string text)
        {
            // English needs no mapping, and null or empty text returns at once without reaching
            // the prefix checks.
            if (string.IsNullOrEmpty(text) || CurrentCode == "en")
                return text;

            // Prefix tests are ordinal and case-sensitive, and each prefix must end exactly as the
            // English template does before its placeholder. "Install location: C:\App" in French
            // becomes "Emplacement d’installation : C:\App". The remainder is passed as a format
            // argument, so braces inside a path are not read as placeholders.
            const string installPrefix = "Install location: ";
            if (text.StartsWith(installPrefix, StringComparison.Ordinal))
                return T("InstallLocation", text[installPrefix.Length..]);

            const string runOnlyPrefix = "Run only location: ";
            if (text.StartsWith(runOnlyPrefix, StringComparison.Ordinal))
                return T("RunOnlyLocation", text[runOnlyPrefix.Length..]);

            // Prefix checks run before the exact-match switch, so a text like "Target: D:\x" is
            // handled here and never reaches it. In German it becomes "Ziel: D:\x".
            const string targetPrefix = "Target: ";
            if (text.StartsWith(targetPrefix, StringComparison.Ordinal))
                return T("Target", text[targetPrefix.Length..]);

            const string processingPrefix = "Processing files: ";
            if (text.StartsWith(processingPrefix, StringComparison.Ordinal))
            {
                // The counts stay strings, so they are inserted as written and not reformatted for
                // the culture. "Processing files: 3/10" in German becomes "Dateien werden
                // verarbeitet: 3/10".
                var counts = text[processingPrefix.Length..].Split('/');
                // A remainder with no slash, or with more than one such as "3/10/2", falls through
                // to the switch. It matches no case there and is returned unchanged.
                if (counts.Length == 2)
                    return T("ProcessingFiles", counts[0], counts[1]);
            }

            // Each left-hand string must equal the English value of its key character for
            // character, because matching is exact and case-sensitive. English texts not listed
            // here, such as the message-box bodies that take a {0} detail, pass through
            // untranslated.
            return text switch
            {
                "Ready to install." => T("ReadyInstall"),
                "MyDeskViewer uninstall" => T("UninstallSummary"),
                "Application files and the MyDeskViewer service will be removed." => T("UninstallDetails"),
                "Ready to repair." => T("ReadyRepair"),
                "Repairing MyDeskViewer..." => T("Repairing"),
                "Force repairing MyDeskViewer..." => T("ForceRepairing"),
                "Repair complete." => T("RepairComplete"),
                "Repair failed." => T("RepairFailed"),
                "Repair finished with errors." => T("RepairErrors"),
                "Installation complete." => T("InstallationComplete"),
                "MyDeskViewer started in Run only mode." => T("RunOnlyComplete"),
                "Setup finished with errors." => T("SetupErrors"),
                "Administrator permission is required..." => T("AdminRequired"),
                "Administrator restart failed." => T("AdminRestartFailed"),
                "Installing MyDeskViewer..." => T("Installing"),
                "Preparing Run only mode..." => T("PreparingRunOnly"),
                "Cancelled." => T("Cancelled"),
                "Restarting as administrator..." => T("RestartingAdmin"),
                "Install mode selected." => T("InstallModeSelected"),
                "Portable mode selected." => T("PortableModeSelected"),
                "Silent install mode." => T("SilentInstall"),
                "Another installation is already in progress." => T("AnotherInstallation"),
                "Starting..." => T("Starting"),
                "Access denied." => T("AccessDenied"),
                "Install/update error." => T("InstallError"),
                "Installing .NET Desktop Runtime 8..." => T("RuntimeInstalling"),
                _ => text
            };
        }

        /// <summary>
        /// Scans left to right and returns the first language value found, so later language
        /// switches are ignored. It accepts "--lang=pl" and "/lang=pl" as well as the two-token
        /// forms "--lang pl" and "/lang pl", matching the switch name without regard to case.
        /// </summary>
        private static string? GetLanguageFromArgs(IEnumerable<string> args)
        {
            if (args == null)
                return null;

            // Copies the arguments to an array so the sequence is enumerated once and the token
            // after a switch can be read by index.
            var list = args.ToArray();
            for (var i = 0; i < list.Length; i++)
            {
                var current = list[i];
                if (current.StartsWith("--lang=", StringComparison.OrdinalIgnoreCase) ||
                    current.StartsWith("/lang=", StringComparison.OrdinalIgnoreCase))
                {
                    // Takes everything after the first '='. "--lang=" yields an empty string,
                    // which is returned as a found value rather than as null.
                    return current[(current.IndexOf('=') + 1)..];
                }

                // The two-token form needs a following token. A trailing "--lang" has no value to
                // read, so the loop ends and the method returns null.
                if ((current.Equals("--lang", StringComparison.OrdinalIgnoreCase) ||
                     current.Equals("/lang", StringComparison.OrdinalIgnoreCase)) &&
                    i + 1 < list.Length)
                {
                    // The next token is taken as is, even when it is another switch such as
                    // "--silent". NormalizeCode then finds no table for it and maps it to "en".
                    return list[i + 1];
                }
            }

            return null;
        }

        /// <summary>
        /// Examples: " DE-at " becomes "de"; "pt_BR" becomes "pt" and then "en" unless a "pt" table
        /// was added; null or "   " becomes "en".
        /// </summary>
        private static string NormalizeCode(string? code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return "en";

            // Invariant lower-casing keeps the result independent of the OS culture and gives
            // CurrentCode one canonical spelling for the ordinal "en" check.
            var value = code.Trim().ToLowerInvariant();
            // Either '-' or '_' ends the language part, so "de-AT" and "de_AT" both reduce to
            // "de".
            var dash = value.IndexOfAny(['-', '_']);
            // The dash > 0 test leaves a code that starts with '-' or '_' whole. "-de" stays
            // "-de", has no table and ends as "en".
            if (dash > 0)
                value = value[..dash];

            // Any code without a text table, such as "xx", becomes "en". This keeps CurrentCode
            // limited to the keys of _texts.
            return _texts.ContainsKey(value) ? value : "en";
        }
    }
}
