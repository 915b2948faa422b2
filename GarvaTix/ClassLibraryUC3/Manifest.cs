using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ClassLibraryUC3
{
    public class AppManifesSteam
    {
        public AppState AppState { get; set; }
    }

    public class AppState
    {
        public string appid { get; set; }
        public string Universe { get; set; }
        public string LauncherPath { get; set; }
        public string name { get; set; }
        public string StateFlags { get; set; }
        public string installdir { get; set; }
        public string LastUpdated { get; set; }
        public string SizeOnDisk { get; set; }
        public string StagingSize { get; set; }
        public string buildid { get; set; }
        public string LastOwner { get; set; }
        public string AutoUpdateBehavior { get; set; }
        public string AllowOtherDownloadsWhileRunning { get; set; }
        public string ScheduledAutoUpdate { get; set; }
        public string DownloadType { get; set; }
    }
    #region ConfigSteamLocal
    ///config/loginusers.vdf
    public class ConfigSteamLocal
    {
        public MachineUserConfigStore MachineUserConfigStore { get; set; } = new MachineUserConfigStore();
    }
    /// <summary>
    /// Класс MachineUserConfigStore представляет хранилище конфигурации для пользовательского интерфейса, включая программное обеспечение.
    /// <para>Этот класс инкапсулирует объект SoftwareLocal, который управляет конфигурацией для различных программных приложений. Он предназначен для использования в качестве верхнего уровня для структуры данных конфигурации в системе.</para>
    /// </summary>
    public class MachineUserConfigStore
    {
        public SoftwareLocal Software { get; set; } = new SoftwareLocal();
    }
    /// <summary>
    /// Класс SoftwareLocal представляет конфигурацию локального программного обеспечения с информацией о версии.
    /// <para>Этот класс инкапсулирует объект ValveLocal, который предоставляет подробную информацию о версии программного обеспечения. Он предназначен для использования в качестве части более крупной системы конфигурации программного обеспечения.</para>
    /// </summary>
    public class SoftwareLocal
    {
        public ValveLocal Valve { get; set; } = new ValveLocal();
    }
    /// <summary>
    /// Класс ValveLocal представляет конфигурацию локального программного обеспечения Valve с информацией об учетной записи Steam.
    /// <para>Этот класс инкапсулирует объект SteamLocal, который предоставляет подробную информацию об учетной записи Steam, связанной с программным обеспечением Valve. Он предназначен для использования в качестве части более крупной системы конфигурации программного обеспечения.</para>
    /// </summary>
    public class ValveLocal
    {
        public SteamLocal Steam { get; set; } = new SteamLocal();
    }
    /// <summary>
    /// Класс SteamLocal представляет учетную запись Steam с информацией о подключении.
    /// <para>Этот класс инкапсулирует словарь, который сопоставляет строки с конечными точками сервера Steam с строками, представляющими IP-адреса. Он предназначен для использования в качестве части более крупной структуры данных учетной записи Steam.</para>
    /// </summary>
    public class SteamLocal
    {
        public Dictionary<string, string> ConnectCache { get; set; } = new Dictionary<string, string>();
    }

    #endregion

    #region ConfigSteam
    //config/config.vdf
    public class ConfigSteam
    {
        public InstallConfigStore InstallConfigStore { get; set; } = new InstallConfigStore();
    }
    //config/config.vdf
    public class ConfigSteamOld
    {
        public InstallConfigStoreOld InstallConfigStore { get; set; } = new InstallConfigStoreOld();
    }
    /// <summary>
    /// Класс InstallConfigStore представляет конфигурацию установки с информацией о программном обеспечении и подлинности.
    /// <para>Этот класс инкапсулирует объект Software, который предоставляет подробную информацию о программном обеспечении, и словарь, который сопоставляет строки с строками, представляющими информацию о подлинности. Он является важной частью конфигурации установки для приложения или услуги.</para>
    /// </summary>
    public class InstallConfigStore
    {
        public Software Software { get; set; } = new Software();
        public Authentication Authentication { get; set; } = new Authentication();
        public streaming streaming { get; set; } = new streaming();
        public Music Music { get; set; } = new Music();
        public string SDL_GamepadBind { get; set; } = "";
    }
    /// <summary>
    /// Класс InstallConfigStoreOld представляет старую версию конфигурации установки с информацией о текущей версии программного обеспечения и подлинности.
    /// <para>Этот класс инкапсулирует объект SoftwareOld, который предоставляет подробную информацию о текущей версии программного обеспечения, и словарь, который сопоставляет строки с строками, представляющими информацию о подлинности. Он является устаревшей частью конфигурации установки для приложения или услуги.</para>
    /// </summary>
    public class InstallConfigStoreOld
    {
        public SoftwareOld Software { get; set; } = new SoftwareOld();
        public Authentication Authentication { get; set; } = new Authentication();
        public streaming streaming { get; set; } = new streaming();
        public Music Music { get; set; } = new Music();
        public string SDL_GamepadBind { get; set; } = "";
    }
    /// <summary>
    /// Класс Software представляет конфигурацию программного обеспечения с информацией о версии.
    /// <para>Этот класс инкапсулирует объект Valve, который предоставляет подробную информацию о версии программного обеспечения. Он является важной частью конфигурации установки для приложения или услуги.</para>
    /// </summary>
    public class Software
    {
        public Valve Valve { get; set; } = new Valve();
    }
    /// <summary>
    /// Класс SoftwareOld представляет старую версию конфигурации программного обеспечения с информацией о текущей версии.
    /// <para>Этот класс инкапсулирует объект ValveOld, который предоставляет подробную информацию о текущей версии программного обеспечения. Он является устаревшей частью конфигурации установки для приложения или услуги.</para>
    /// </summary>
    public class SoftwareOld
    {
        public ValveOld Valve { get; set; } = new ValveOld();
    }
    /// <summary>
    /// Класс Valve представляет конфигурацию программного обеспечения Valve с информацией об учетной записи Steam.
    /// <para>Этот класс инкапсулирует объект Steam, который предоставляет подробную информацию об учетной записи Steam, связанной с программным обеспечением Valve. Он является важной частью конфигурации установки для приложения или услуги.</para>
    /// </summary>
    public class Valve
    {
        public Steam Steam { get; set; } = new Steam();
    }
    /// <summary>
    /// Класс ValveOld представляет старую версию конфигурации программного обеспечения Valve с информацией об учетной записи Steam.
    /// <para>Этот класс инкапсулирует объект SteamOld, который предоставляет подробную информацию об учетной записи Steam, связанной с программным обеспечением Valve. Он является устаревшей частью конфигурации установки для приложения или услуги.</para>
    /// </summary>
    public class ValveOld
    {
        public SteamOld Steam { get; set; } = new SteamOld();
    }
    /// <summary>
    /// Класс Steam представляет учетную запись Steam с различной информацией, включая состояния обновления и настройки безопасности.
    /// <para>Этот класс инкапсулирует информацию, такую как обновление окна, состояния подключения и настройки безопасности. Он является важной частью учетной записи Steam.</para>
    /// </summary>
    public class Steam
    {
        public string AutoUpdateWindowEnabled { get; set; } = "";
        public string ipv6check_http_state { get; set; } = "";
        public string ipv6check_udp_state { get; set; } = "";
        public string RecentWebSocket443Failures { get; set; } = "";
        public string RecentWebSocketNon443Failures { get; set; } = "";
        public string RecentUDPFailures { get; set; } = "";
        public string RecentTCPFailures { get; set; } = "";
        public string NoSavePersonalInfo { get; set; } = "";
        public ShaderCacheManager ShaderCacheManager { get; set; } = new ShaderCacheManager();
        public Dictionary<string, CMWebSocket> CMWebSocket { get; set; } = new Dictionary<string, CMWebSocket>();
        public string CellIDServerOverride { get; set; } = "";
        public string MTBF { get; set; } = "";
        public string cip { get; set; } = "";
        public string SurveyDate { get; set; } = "";
        public string SurveyDateVersion { get; set; } = "";
        public string SurveyDateType { get; set; } = "";
        public Dictionary<string, depots> depots { get; set; } = new Dictionary<string, depots>();
        public string Rate { get; set; } = "";
        public string LastConfigstoreUploadTime { get; set; } = "";
        public string RecentDownloadRate { get; set; } = "";
        public Dictionary<string, SteamIDConfig> Accounts { get; set; } = new Dictionary<string, SteamIDConfig>();
    }
    /// <summary>
    /// Класс SteamOld представляет старую версию учетной записи Steam с различной информацией, включая состояния обновления и настройки безопасности.
    /// <para>Этот класс инкапсулирует информацию, такую как обновление окна, состояния подключения и настройки безопасности. Он является устаревшей частью учетной записи Steam.</para>
    /// </summary>
    public class SteamOld
    {
        public string AutoUpdateWindowEnabled { get; set; } = "";
        public string ipv6check_http_state { get; set; } = "";
        public string ipv6check_udp_state { get; set; } = "";
        public string RecentWebSocket443Failures { get; set; } = "";
        public string RecentWebSocketNon443Failures { get; set; } = "";
        public string RecentUDPFailures { get; set; } = "";
        public string RecentTCPFailures { get; set; } = "";
        public string NoSavePersonalInfo { get; set; } = "";
        public ShaderCacheManager ShaderCacheManager { get; set; } = new ShaderCacheManager();
        public Dictionary<string, CMWebSocket> CMWebSocket { get; set; } = new Dictionary<string, CMWebSocket>();
        public string CellIDServerOverride { get; set; } = "";
        public string MTBF { get; set; } = "";
        public string cip { get; set; } = "";
        public string SurveyDate { get; set; } = "";
        public string SurveyDateVersion { get; set; } = "";
        public string SurveyDateType { get; set; } = "";
        public Dictionary<string, depots> depots { get; set; } = new Dictionary<string, depots>();
        public string Rate { get; set; } = "";
        public string LastConfigstoreUploadTime { get; set; } = "";
        public string RecentDownloadRate { get; set; } = "";
        public string Accounts { get; set; } = "";
    }
    /// <summary>
    /// Класс SteamIDConfig представляет конфигурацию учетной записи Steam с информацией о SteamID.
    /// <para>Этот класс инкапсулирует информацию, такую как SteamID. Он является важной частью конфигурации учетной записи Steam.</para>
    /// </summary>
    public class SteamIDConfig
    {
        public string SteamID { get; set; } = "";
    }
    /// <summary>
    /// Класс CMWebSocket представляет данные веб-сокета с информацией о последнем таймstamp.
    /// <para>Этот класс инкапсулирует информацию, такую как последний таймstamp. Он является важной частью данных веб-сокета.</para>
    /// </summary>
    public class CMWebSocket
    {
        public string LastPingTimestamp { get; set; } = "0";
    }
    /// <summary>
    /// Класс depots представляет депо с информацией о ключе дешифрования.
    /// <para>Этот класс инкапсулирует информацию, такую как ключ дешифрования. Он является важной частью информации о депо.</para>
    /// </summary>
    public class depots
    {
        public string decryptionKey { get; set; } = "";
    }
    /// <summary>
    /// Класс ShaderCacheManager представляет менеджер кэша шейдеров с информацией о ведре.
    /// <para>Этот класс инкапсулирует информацию, такую как есть ли текущее ведро, GPU и драйвер. Он является важной частью управления кэшем шейдеров.</para>
    /// </summary>
    public class ShaderCacheManager
    {
        public string HasCurrentBucket { get; set; } = "";
        public string CurrentBucketGPU { get; set; } = "";
        public string CurrentBucketDriver { get; set; } = "";
    }
    /// <summary>
    /// Класс Authentication представляет информацию аутентификации с запомненными ID машин.
    /// <para>Этот класс инкапсулирует словарь запомненных ID машин. Он является важной частью информации аутентификации.</para>
    /// </summary>
    public class Authentication
    {
        public Dictionary<string, string> RememberedMachineID { get; set; } = new Dictionary<string, string>();
    }
    /// <summary>
    /// Класс streaming представляет информацию о потоке с ClientID.
    /// <para>Этот класс инкапсулирует информацию, такую как ClientID. Он является важной частью информации о потоке.</para>
    /// </summary>
    public class streaming
    {
        public string ClientID { get; set; } = "";
    }
    /// <summary>
    /// Класс Music представляет информацию о музыке с библиотекой LocalLibrary.
    /// <para>Этот класс инкапсулирует информацию, такую как библиотека LocalLibrary. Он является важной частью информации о музыке.</para>
    /// </summary>
    public class Music
    {
        public LocalLibrary LocalLibrary { get; set; } = new LocalLibrary();
    }
    /// <summary>
    /// Класс LocalLibrary представляет информацию о локальной библиотеке с каталогами.
    /// <para>Этот класс инкапсулирует словарь каталогов. Он является важной частью информации о локальной библиотеке.</para>
    /// </summary>
    public class LocalLibrary
    {
        public Dictionary<string, string> Directories { get; set; } = new Dictionary<string, string>();
    }
    /// <summary>
    /// Класс Directories представляет информацию о каталогах с списком directory.
    /// <para>Этот класс инкапсулирует список directory. Он является важной частью информации о каталогах.</para>
    /// </summary>
    public class Directories
    {
        public List<string> directory = new List<string>();
    }
    #endregion

    //database/settings/database.json
    //не точный класс. данными смог заполнить только productInstall.
    [ProtoBuf.ProtoContract]
    public class Database
    {
        [ProtoBuf.ProtoMember(1)]
        public string productInstall { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public string activeInstalls { get; set; }
        [ProtoBuf.ProtoMember(3)]
        public string activeProcesses { get; set; }
        [ProtoBuf.ProtoMember(4)]
        public string productConfigs { get; set; }
        [ProtoBuf.ProtoMember(5)]
        public string downloadSettings { get; set; }
    }

    [ProtoBuf.ProtoContract]
    public class Fields
    {
        [ProtoBuf.ProtoMember(1)]
        public List<Database> database { get; set; }
    }

    public class LocalBattlenet
    {
        public string buildid { get; set; }
        public string pathProduct { get; set; }
        public bool state_flags { get; set; }
    }

    public class LocalSteam
    {
        public string id { get; set; }
        public string buildid { get; set; }
        public long data_unix { get; set; }
        public bool state_flags { get; set; }
        public bool? workshop { get; set; }
        public int DownloadType { get; set; }
        public int UpdateResult { get; set; }
        public bool is_betta { get; set; }
    }

    //Manifest b1/3 game/name_game.json (name-id)
    public class ManifestGame
    {
        public string id_game { get; set; }
        public string platform { get; set; }
        //0x1 - 0x80000
        public long version { get; set; }
        public List<string> registry = new List<string>();
        public List<string> service = new List<string>();
        public List<string> path = new List<string>();
        public List<string> pathPortable = new List<string>();
    }

    public class Game
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Platform { get; set; }
        public string Path { get; set; }

        public override bool Equals(object obj)
        {
            Game m = obj as Game;
            if (m != null && Id == m.Id)
                return true;
            else
                return false;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }

    //инфо об установке игры в библиоте. нужно для восстановления папки
    public class InstallGame
    {
        public string PathLiberty { get; set; }
        public string PathGame { get; set; }
    }

    //main/lib/Api/SettingClass.cs
    public class ManifestSettingClass
    {
        public string pathBat { get; set; } 
        public string pathLink { get; set; }
        public string pathPortable { get; set; }
        public bool steam_update { get; set; }
        public bool no_workshop_update { get; set; }
        public bool updatePrefill { get; set; }
        public int max_time = 0;
        public string userName { get; set; }
        public bool Notification_complict = true;
        public bool Notification_error = true;
    }

    public class MyTableComps
    {
        public MyTableComps(int id, string name_comp, string ip_comp, string status)
        {
            this.id = id;
            this.name_comp = name_comp;
            this.ip_comp = ip_comp;
            this.status = status;
        }

        public int id { get; set; }
        public string name_comp { get; set; }
        public string ip_comp { get; set; }
        public string status { get; set; }
    }

    public class MyVersion
    {
        public List<long> version { get; set; } = new List<long>();//1.7.15 [1, 7, 15]
        public static async Task<int> VerCompare(string ver)
        {
            Version ver_new = new Version(ver);
            Version ver_local = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            return await Task.FromResult(ver_new.CompareTo(ver_local));
        }

        public static async Task<long> ComparisonVer(string ver, string ver2)
        {
            long result = 0;
            MyVersion ver_local = await MyVersion.ConvertVer(ver);
            MyVersion ver_server = await MyVersion.ConvertVer(ver2);
            int count = 0;
            if (ver_local.version.Count() >= ver_server.version.Count())
            {
                count = ver_local.version.Count();
            } else
            {
                count = ver_server.version.Count();
            }
            for (int i = 0; i < count; i++)
            {
                long local_version = 0;
                long server_version = 0;

                local_version = ver_local.version.ElementAtOrDefault(i);
                server_version = ver_server.version.ElementAtOrDefault(i);
                result = local_version - server_version;
                if (result != 0)
                {
                    break;
                }
            }
            return await Task.FromResult(result);
        }
        public static async Task<MyVersion> ConvertVer(string ver)
        {
            if (string.IsNullOrEmpty(ver)) { ver = "0"; }
            MyVersion result = new MyVersion();
            result.version = new List<long>();
            foreach (string num in ver.Split('.'))
            {
                if(long.TryParse(num, out long number))
                {
                    result.version.Add(number);
                }else
                {
                    result.version.Add(0);
                }
            }
            return await Task.FromResult(result);
        }
        public static async Task<string> VersionReplase(string ver_str)
        {
            //1.0.4.0-7$1.9.1.1-7$30.0.1.0-42$0.8.1-1
            ver_str = ver_str.Replace('-', '.');
            var match_ver = System.Text.RegularExpressions.Regex.Matches(ver_str,
              @"[0-9]|[.]")
              .Select(m => m.Value).ToArray();
            bool digit_found = false;
            bool dot_pending = false;
            List<char> charlist_ver = new List<char>();
            foreach (string match in match_ver)
            {
                char symbol = char.Parse(match);
                if (!digit_found)
                {
                    if (Char.IsDigit(symbol))
                    {
                        charlist_ver.Add(symbol); digit_found = true;
                    }
                }
                else if (symbol == '.')
                {
                    dot_pending = true;
                }
                else
                {
                    if (dot_pending)
                    {
                        charlist_ver.Add('.'); dot_pending = false;
                    }
                    charlist_ver.Add(symbol);
                }
            }

            return await Task.FromResult(String.Join("", charlist_ver));
        }
    }
    public class ProcessList
    {
        public string name { get; set; }
        public string hash { get; set; }
    }

    #region SteamLibraryfolders

    //steamapps/Library.vd
    public class SteamLibraryFolders
    {
        public Dictionary<string, libraryfolders> libraryfolders { get; set; }
    }
    //steamapps/Library.vdf
    public class libraryfolders
    {
        public string path { get; set; } = string.Empty;
        public string label { get; set; } = string.Empty;
        public string contentid { get; set; } = string.Empty;
        public string totalsize { get; set; } = string.Empty;
        public string update_clean_bytes_tally { get; set; } = string.Empty;
        public string time_last_update_corruption { get; set; } = string.Empty;
        public Dictionary<string, string> apps { get; set; }
    }
    #endregion
    #region SteamWorkshop
    //steamapps/workshop/appworkshop_490170.acf
    public class WorkShop
    {
        public Appworkshop AppWorkshop { get; set; }
    }
    //steamapps/workshop/appworkshop_490170.acf
    public class Appworkshop
    {
        public string appid { get; set; } = "";
        public string SizeOnDisk { get; set; } = "";
        public string NeedsUpdate { get; set; } = "";
        public string NeedsDownload { get; set; } = "";
        public string TimeLastUpdated { get; set; } = "";
        public string TimeLastAppRan { get; set; } = "";
        public string LastBuildID { get; set; } = "";
        public Dictionary<string, ItemDetails> WorkshopItemsInstalled { get; set; } = new Dictionary<string, ItemDetails>();
        public Dictionary<string, ItemDetails> WorkshopItemDetails { get; set; } = new Dictionary<string, ItemDetails>();
    }

    public class WorkshopItemDetails
    {
    }
    //steamapps/workshop/appworkshop_490170.acf
    public class ItemDetails
    {
        public string manifest { get; set; } = "";//"manifest"		"7041289720179210934"
        public string ugchandle { get; set; } = "";//invalid handle - > "ugchandle"		"18446744073709551615"
        public string timeupdated { get; set; } = "";//"timeupdated"	"1657569614" time update WorkHSop File
        public string timetouched { get; set; } = "";//"timetouched"	"1509013805"
        public string subscribedby { get; set; } = "";
        public string latest_timeupdated { get; set; } = "";//"latest_timeupdated"	"0"
        public string latest_manifest { get; set; } = "";//"latest_manifest"		"0"
    }
    #endregion
}
