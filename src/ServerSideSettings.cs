/*
 * Keeps game-tuning settings and social content that are downloaded as JSON and shared through
 * static fields. On Start it fetches both documents once. A settings download replaces the static
 * settings and applies its cross-play flag. A social download replaces social, rebuilds the news
 * panel, and then shows either an update prompt or, when none opens, the first unseen alert.
 * CurrentSettings chooses between room settings, downloaded settings and defaults, so gameplay
 * code reads one value in any connection state. Seen alerts and news are remembered across runs in
 * the PlayerPrefs keys dismissedAlertId and highestNewsId.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Networking;

public class ServerSideSettings : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one returned; Instance returns null before
    /// any has woken.
    /// </summary>
    private static ServerSideSettings _instance;

    /// <summary>
    /// settings holds the downloaded global values and roomSettings the values parsed for the
    /// current room by ParseRoomSettings; being static, every reader sees the latest assignment.
    /// </summary>
    public static Settings settings;
    public static Settings roomSettings;
    public static Social social;

    private const float fetchLimitSeconds = 5 * 60; // don't get settings more often than every 5 minutes
    private const string settingsUrl = "https://games.example/DinosRoyale/settings.json";
    private const string socialUrl = "https://games.example/DinosRoyale/social.json";

    /// <summary>
    /// Time.time when the last fetch was started, not finished; it starts at 0, so an unforced
    /// FetchSettings during the first 300 seconds of play does nothing.
    /// </summary>
    private float lastFetchTime;

    [SerializeField] private GameObject updateWindow;
    [SerializeField] private Text updateTitle;
    [SerializeField] private Text updateBody;
    /// <summary>
    /// Set only by DismissUpdatePrompt and never reset, so after one dismissal no update prompt
    /// appears again until the app restarts.
    /// </summary>
    private bool dismissedThisRun = false;

    [SerializeField] private GameObject alertWindow;
    [SerializeField] private Text alertTitle;
    [SerializeField] private Text alertBody;
    /// <summary>
    /// Id of the alert DoAlerts last opened, which DismissAlert stores as seen; it stays -1 until
    /// an alert is shown.
    /// </summary>
    private int currentAlertId = -1;

    [SerializeField] private GameObject newsNotification;
    [SerializeField] private Text notificationCount;
    [SerializeField] private Text newsBody;
    /// <summary>
    /// Largest news id known so far, combining the stored value with every downloaded id; only
    /// MarkNewsRead persists it.
    /// </summary>
    private int highestNewsId = -1;

    public static ServerSideSettings Instance()
    {
        return _instance;
    }

    void Awake()
    {
        _instance = this;

        // Defaults exist before any download completes, so CurrentSettings has values at once;
        // roomSettings starts as the very same object as settings.
        settings = new ServerSideSettings.Settings();
        roomSettings = settings;

        social = new ServerSideSettings.Social();

        // Keeps this component alive across scene loads, so lastFetchTime and the dismissal flags
        // hold for the whole run.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Shape of the social JSON: news items, alerts and an optional update prompt, with a JSON
    /// round trip that preserves news dates.
    /// </summary>
    [Serializable]
    public class Social
    {
        [Serializable]
        public class News
        {
            public int id;
            /// <summary>
            /// _date is the working value, but JsonUtility does not serialize DateTime, so date
            /// carries it as a Windows file time (100-nanosecond ticks since 1601 UTC), converted
            /// by ToJson and FromJson.
            /// </summary>
            public DateTime _date;
            public long date;
            public Localizer.Entry title;
            public Localizer.Entry body;
            /// <summary>
            /// Builds one rich-text entry: translated title, a size-12 age tag, then the body at
            /// size 20. Age is whole days since _date on UnbiasedTime's clock, so 0 days or a
            /// future date shows Today, 1 shows Yesterday, and 3 days 5 hours shows 3 days ago.
            /// </summary>
            public string Stringify()
            {
                DateTime now = UnbiasedTime.Instance.Now();
                TimeSpan elapsed = now.Subtract(_date);
                string ageTag;

                if (elapsed.Days <= 0)
                {
                    ageTag = "(Today)";
                }
                else if (elapsed.Days == 1)
                {
                    ageTag = "(Yesterday)";
                }
                else
                {
                    ageTag = string.Format("({0} days ago)", elapsed.Days);
                }

                return string.Format("{0} <size=12>{1}</size>\n\n{2}\n",
                    Localizer.Translate(title),
                    ageTag,
                    "<size=20>" + Localizer.Translate(body) + "</size>");
            }
        }

        [Serializable]
        public class Alert
        {
            /// <summary>
            /// Alerts open in ascending id order, and an id counts as seen once it is at or below
            /// the stored dismissedAlertId.
            /// </summary>
            public int id;
            public Localizer.Entry title;
            public Localizer.Entry body;
            public string[] gameVersions;
        }

        [Serializable]
        public class UpdatePrompt
        {
            /// <summary>
            /// Compared numerically with the running game version in DoUpdatePrompts; a prompt
            /// appears only when this one is higher.
            /// </summary>
            public string version;
            public Localizer.Entry title;
            public Localizer.Entry body;
        }

        public News[] news;
        public Alert[] alerts;
        public UpdatePrompt updatePrompt;

        /// <summary>
        /// Copies each _date into date first, because only the long field gets written.
        /// </summary>
        public string ToJson()
        {
            foreach (News n in news)
            {
                if (n != null) n.date = n._date.ToFileTime();
            }

            return JsonUtility.ToJson(this, true);
        }

        /// <summary>
        /// Reverses ToJson: each parsed news item's _date is rebuilt from date as local time; a
        /// missing news array or null entries are skipped.
        /// </summary>
        public static Social FromJson(string json)
        {
            var parsed = JsonUtility.FromJson<Social>(json);
            if (parsed != null)
            {
                if (parsed.news != null)
                {
                    foreach (News n in parsed.news)
                    {
                        if (n != null) n._date = DateTime.FromFileTime(n.date);
                    }
                }
            }

            return parsed;
        }
    }
        
    /// <summary>
    /// Tunable gameplay values whose field initializers are the defaults used until a download
    /// replaces them; field names are the JSON keys.
    /// </summary>
    [Serializable]
    public class Settings
    {
        public float pistolDamageMultiplier = 1f;
        public float smgDamageMultiplier = 1f;
        public float shotgunDamageMultiplier = 1f;
        public float rifleDamageMultiplier = 1f;

        public float weaponDropRate = 2.2f;
        public float clothingDropRate = 3f;
        public float consumableDropRate = 2f;

        public int extra_numDrops = 0;

        public float pistolDropRate = .7f;
        public float smgDropRate = 3f;
        public float shotgunDropRate = 2f;
        public float rifleDropRate = 1f;

        public float backpackDropRate = 1.2f;
        public float shoesDropRate = .22f;
        public float beltDropRate = .75f;
        public float legArmorDropRate = .75f;

        public float maskDropRate = .4f;
        public float headArmorDropRate = .4f;
        public float jacketDropRate = .5f;
        public float bodyArmorDropRate = .5f;

        public float glovesDropRate = .3f;

        public float ammoDropRate = 1f;
        public float healthDropRate = 2f;
        public float grenadeDropRate = 2f;

        public float extra_weaponDropRate = 1f;

        public float extra_clothingDropRate = 3f;

        public float extra_consumableDropRate = 2f;

        public float extra_commonDropRate = 3f;
        public float extra_uncommonDropRate = 2f;
        public float extra_rareDropRate = 1f;

        public string[] itemBlacklist = { };

        /// <summary>
        /// The zone arrays differ in length (7 damages, 6 start times, 5 shrink times, 8 radii), so
        /// any index into them must stay within that array's own length.
        /// </summary>
        public float[] zoneDamages = { .01f, .018f, .025f, .04f, .08f, .12f, .20f };
        public float[] zoneStartTimes = { 30f, 20f, 20f, 30f, 45f, 45f };
        public float[] zoneShrinkTimes = { 30f, 25f, 20f, 15f, 10f };
        public float[] zoneRadii = { 120f, 80f, 60f, 32f, 12f, 6f, 3f, 0f };

        public float onlineMatchmakingLength = 20f;
        public float offlineMatchmakingLength = 12f;

        public int maxPlayers = 14;
        public int maxAiPlayers = 13;

        public int maxPlayers_map1 = 16;
        public int maxAiPlayers_map1 = 15;

        public int maxPlayers_map2 = 16;
        public int maxAiPlayers_map2 = 15;

        public int maxPlayers_map3 = 16;
        public int maxAiPlayers_map3 = 15;

        public int maxPlayers_map4 = 16;
        public int maxAiPlayers_map4 = 15;

        /// <summary>
        /// Read only through UsePopupAds.
        /// </summary>
        public bool pa = false;

        public bool doJoinPrompts = true;

        public bool sm = true;
        public bool sm2 = true;
        public bool closeOnResurrect = false;
        /// <summary>
        /// Game versions for which UseStealthMode returns true, matched by exact string equality
        /// with GameVersion().
        /// </summary>
        public string[] sms = { "gr1.06" };

        public bool closeFullRooms = true;
        public bool resurrect = true;
        public bool safeResurrect = true;
        public bool forceSpawns = true;
        public bool safeForceSpawns = true;

        public bool masterLootRecovery = true;
        public bool otherLootRecovery = true;
        public bool safeLootRecovery = true;

        public float healAmount = .4f;

        public bool crossPlay = true;

        public float hitSpeedPenalty = .30f;

        public bool lootSetupRecovery = true;
        public bool lootSetupRecovery_onJoin = true;

        public bool ammoRecovery = true;

        public bool networkKeepAlive = true;
        public bool chatKeepAlive = true;

        public bool allowTeamBasedModes = true;

        public float performanceCutoff = 10000;

        public bool shouldShowXmasOffer = false;

        private static string[][] obfuscators = new string[][] { };


        /// <summary>
        /// Each pair's first string is replaced by its second in the output; with the table empty
        /// as declared, the result is plain pretty-printed JsonUtility output.
        /// </summary>
        public string ToJson()
        {
            var json = JsonUtility.ToJson(this, true);
            foreach (string[] obfuscator in obfuscators)
            {
                json = json.Replace(obfuscator[0], obfuscator[1]);
            }

            return json;
        }

        /// <summary>
        /// Applies the pairs in reverse, second back to first, before parsing, so text written by
        /// ToJson round-trips.
        /// </summary>
        public static Settings FromJson(string json)
        {
            foreach (string[] obfuscator in obfuscators)
            {
                json = json.Replace(obfuscator[1], obfuscator[0]);
            }

            return JsonUtility.FromJson<Settings>(json);
        }

        public bool UsePopupAds()
        {
            return pa;
        }

        /// <summary>
        /// Returns false for a null or empty list without asking the network manager for a version.
        /// </summary>
        public bool UseStealthMode()
        {
            if (sms == null || sms.Length == 0) return false;

            string gameVersion = NetworkManagerTorrinex.Instance().GameVersion();

            foreach (string v in sms)
            {
                if (String.Equals(v, gameVersion)) return true;
            }

            return false;
        }

        /// <summary>
        /// Takes the smallest SOLO capacity over level indexes 0 to 4, starting from a cap of 100,
        /// and reads it from CurrentSettings() rather than from this instance. Since MaxPlayers
        /// returns 20 for every level, the result is 20.
        /// </summary>
        public int MaxGameLobbyCapacity()
        {
            int capacity = 100;

            //Loop through levels, take smallest value possible per server setting
            for (int j = 0; j < 5; j++)
            {
                capacity = Mathf.Min(capacity, CurrentSettings().MaxPlayers(j, GameType.SOLO));
            }

            return capacity;
        }


        /// <summary>
        /// Picks the per-map value for the level, with maxPlayers_map1 for a level outside the four
        /// cases, then sets 20, so the result does not depend on the map fields. DUO and SQUAD
        /// round down to a multiple of the team size by integer division: 20 stays 20 for both,
        /// while 18 would give 18 for DUO and 16 for SQUAD.
        /// </summary>
        public int MaxPlayers(int forLevel, GameType andGameType)
        {
            int maxPlayers = maxPlayers_map1;
            switch ((Level)forLevel)
            {
                case Level.MAP1: maxPlayers = maxPlayers_map1; break;
                case Level.MAP2: maxPlayers = maxPlayers_map2; break;
                case Level.MAP3: maxPlayers = maxPlayers_map3; break;
                case Level.MAP4: maxPlayers = maxPlayers_map4; break;
            }

            maxPlayers = 20;

            if (andGameType == GameType.DUO)
            {
                maxPlayers = Mathf.FloorToInt(maxPlayers / 2) * 2;
            }
            else if (andGameType == GameType.SQUAD)
            {
                maxPlayers = Mathf.FloorToInt(maxPlayers / 4) * 4;
            }            

            return maxPlayers;
        }

        /// <summary>
        /// Returns 20 for every level; forLevel is not read.
        /// </summary>
        public int MaxAiPlayers(int forLevel)
        {
            return 20;
        }

        public bool ShouldShowXmasOffer()
        {
            return shouldShowXmasOffer;
        }
    }

    /// <summary>
    /// Inside a Photon room the room settings win, otherwise the downloaded settings; if both
    /// statics are null, a new default Settings is returned on each call, so changes made to it are
    /// not kept.
    /// </summary>
    public static Settings CurrentSettings()
    {
        if (PhotonNetwork.inRoom && roomSettings != null)
        {
            return roomSettings;
        }

        if (settings != null)
        {
            return settings;
        }

        return new Settings();

    }

    /// <summary>
    /// Parses with JsonUtility directly, without FromJson's reverse replacements. A null result
    /// makes the room use the current global settings object; later downloads replace settings with
    /// a new object but leave roomSettings as it is.
    /// </summary>
    public static void ParseRoomSettings(string settingsJson)
    {
        Settings parsedSettings = JsonUtility.FromJson<Settings>(settingsJson);
        if (parsedSettings != null) roomSettings = parsedSettings;
        else
        {
            roomSettings = settings;
        }
    }

    /// <summary>
    /// Start runs after every Awake in the scene, so the statics exist before the downloads; the
    /// settings fetch is forced past the 300-second limit.
    /// </summary>
    void Start()
    {
        FetchSettings(true);
        FetchSocial();
    }

    /// <summary>
    /// The time is recorded when a download starts, so a failed download still blocks unforced
    /// retries for the full window.
    /// </summary>
    public void FetchSettings(bool force = false)
    {
        if (force || Time.time > lastFetchTime + fetchLimitSeconds)
        {
            StartCoroutine(_fetchSettings());
            lastFetchTime = Time.time;
        }
    }

    /// <summary>
    /// Requests settingsUrl with a random query value and no-cache headers; the one-byte body makes
    /// WWW send a POST. On an error the previous settings stay in place.
    /// </summary>
    IEnumerator _fetchSettings()
    {
        // Pass in bogus post data to prevent caching
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Cache-Control", "no-cache, no-store, must-revalidate");
        headers.Add("Pragma", "no-cache");
        headers.Add("Expires", "0");

        WWW www = new WWW(string.Format("{0}?t={1}", settingsUrl, UnityEngine.Random.value), new byte[1], headers);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            www.Dispose();
            yield break;
        }

        // A successful parse replaces the global settings object and passes the inverse of
        // crossPlay to SplitPlay; roomSettings is left unchanged.
        Settings fetchedSettings = Settings.FromJson(www.text);

        if (fetchedSettings != null)
        {
            settings = fetchedSettings;
            NetworkManagerTorrinex.Instance().SplitPlay(!settings.crossPlay);
        }

        www.Dispose();
    }

    public void FetchSocial()
    {
        StartCoroutine(_fetchSocial());
    }

    /// <summary>
    /// Same request pattern as _fetchSettings, against socialUrl; on an error the previous social
    /// content stays.
    /// </summary>
    IEnumerator _fetchSocial()
    {
        // Pass in bogus post data to prevent caching
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Cache-Control", "no-cache, no-store, must-revalidate");
        headers.Add("Pragma", "no-cache");
        headers.Add("Expires", "0");

        WWW www = new WWW(string.Format("{0}?t={1}", socialUrl, UnityEngine.Random.value), new byte[1], headers);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            www.Dispose();
            yield break;
        }

        // News is rebuilt first. Alerts open here only when no update prompt opened; otherwise
        // DismissUpdatePrompt starts them later.
        Social fetchedSocial = Social.FromJson(www.text);

        if (fetchedSocial != null)
        {
            social = fetchedSocial;
            UpdateNews();
            if (!DoUpdatePrompts())
            {
                DoAlerts();
            }
        }

        www.Dispose();
    }

    /// <summary>
    /// Returns true only when the prompt window was opened, which _fetchSocial uses to hold back
    /// alerts.
    /// </summary>
    public bool DoUpdatePrompts()
    {
        if (dismissedThisRun) return false;
        if (social == null || social.updatePrompt == null) return false;
        Social.UpdatePrompt up = social.updatePrompt;
        // A prompt needs a version, title and body; if any is missing, nothing is shown.
        if (string.IsNullOrEmpty(up.version) || up.title == null || up.body == null) return false;
        float currentVersion;
        float updateVersion;
        // Versions compare as floats after trimming any leading 'd' or 'r' characters (and the
        // game's split-play suffix, "_AND"). For example, "r1.10" becomes 1.1, which is less than
        // 1.9. A version that does not parse shows no prompt.
        if (!float.TryParse(NetworkManagerTorrinex.Instance().GameVersion().Split('_')[0].TrimStart('d', 'r'), out currentVersion)) return false;
        if (!float.TryParse(up.version.TrimStart('d', 'r'), out updateVersion)) return false;

        // Strictly newer versions only; an equal version shows nothing.
        if (updateVersion > currentVersion)
        {
            updateTitle.text = Localizer.Translate(up.title);
            updateBody.text = "\n" + Localizer.Translate(up.body);
            updateWindow.SetActive(true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sets dismissedThisRun whichever button was chosen, so the prompt will not return this run,
    /// then queues the alert check half a second later.
    /// </summary>
    public void DismissUpdatePrompt(bool goToStore)
    {
        dismissedThisRun = true;

        SoundManager.PlaySound2D(GameSound.Menu_Forward);
        updateWindow.SetActive(false);

        if (goToStore)
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.dinosbattleroyale");
        }

        StartCoroutine(WaitThenDoAlerts());
    }

    /// <summary>
    /// Sorts a copy of the alerts by id and opens the window for the lowest id above the stored
    /// dismissedAlertId, so one alert shows at a time. For ids 3, 5 and 8 with 5 stored, alert 8
    /// opens; with 8 stored nothing opens and currentAlertId keeps its previous value.
    /// </summary>
    public void DoAlerts()
    {
        if (social == null || social.alerts == null || social.alerts.Length == 0) return;

        List<Social.Alert> alerts = new List<Social.Alert>(social.alerts);

        alerts.Sort(delegate (Social.Alert a1, Social.Alert a2)
        {
            return a1.id.CompareTo(a2.id);
        });

        int seenAlertId = PlayerPrefs.GetInt("dismissedAlertId", -1);

        foreach (Social.Alert a in alerts)
        {
            if (a.id <= seenAlertId) continue;
            currentAlertId = a.id;
            alertTitle.text = Localizer.Translate(a.title);
            alertBody.text = "\n" + Localizer.Translate(a.body);
            alertWindow.SetActive(true);
            break;
        }
    }

    /// <summary>
    /// Only raises the stored id, never lowers it, then rechecks after half a second so the next
    /// unseen alert, if any, opens. Storing 8 also marks any later-arriving lower id as seen.
    /// </summary>
    public void DismissAlert()
    {
        if (currentAlertId > PlayerPrefs.GetInt("dismissedAlertId", -1))
        {
            PlayerPrefs.SetInt("dismissedAlertId", currentAlertId);
        }

        StartCoroutine(WaitThenDoAlerts());
    }

    IEnumerator WaitThenDoAlerts()
    {
        yield return new WaitForSeconds(.5f);
        DoAlerts();
    }

    /// <summary>
    /// Sorts a copy newest first by _date and writes every entry into newsBody. The badge counts
    /// ids above the stored value: with 4 stored and ids 3, 5 and 6, it shows 2 and highestNewsId
    /// becomes 6, while the stored value changes only in MarkNewsRead.
    /// </summary>
    public void UpdateNews()
    {
        if (social == null || social.news == null || social.news.Length == 0) return;
        List<Social.News> news = new List<Social.News>(social.news);

        news.Sort(delegate (Social.News n1, Social.News n2)
        {
            return DateTime.Compare(n2._date, n1._date);
        });

        highestNewsId = PlayerPrefs.GetInt("highestNewsId", -1);
        foreach (Social.News n in news)
        {
            if (n.id > highestNewsId) highestNewsId = n.id;
        }

        // Starts with a newline and appends each Stringify result plus another newline, so entries
        // are separated by blank lines.
        string allStrings = "\n";
        foreach (Social.News n in news)
        {
            allStrings = string.Format("{0}{1}\n", allStrings, n.Stringify());
        }

        newsBody.text = allStrings;

        int totalHighestNewsId = PlayerPrefs.GetInt("highestNewsId", -1);
        int count = 0;

        foreach (Social.News n in news)
        {
            if (n.id > totalHighestNewsId) count++;
        }

        if (count > 0)
        {
            newsNotification.SetActive(true);
            notificationCount.text = count.ToString();
        }
        else
        {
            newsNotification.SetActive(false);
        }
    }

    /// <summary>
    /// Does nothing unless the badge is showing; then it hides the badge and persists highestNewsId
    /// if higher, so the next UpdateNews counts 0 until newer ids arrive.
    /// </summary>
    public void MarkNewsRead()
    {
        if (newsNotification.activeSelf)
        {
            newsNotification.SetActive(false);

            if (highestNewsId > PlayerPrefs.GetInt("highestNewsId", -1))
            {
                PlayerPrefs.SetInt("highestNewsId", highestNewsId);
            }
        }
    }
}
