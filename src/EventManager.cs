using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventManager : MonoBehaviour {

    /// <summary>
    /// Invokes the callback with an instance of <see cref="EventInfo"/>
    /// when the event has been fetched or generated.
    /// </summary>
    public delegate void EventInfoDelegate(EventInfo info);

    /// <summary>
    /// Encapsulates all required data for a custom event.
    /// </summary>
    public class EventInfo
    {
        public int eventId;
        public string customImageUrl;
        private Texture2D image;

        public Level map;
        public GameType gameType;
        public TimeSpan timeRemaining;
        private bool isCustomEvent;
        public int maxCoins = 50;

        public EventInfo()
        {
        }

        public bool IsCustomEvent()
        {
            return isCustomEvent;
        }

        public void SetCustom()
        {
            isCustomEvent = true;
        }

        /// <summary>
        /// Creates an instance of <see cref="EventInfo"/> from an encoded JSON string.
        /// </summary>
        /// <param name="json">a well-formed string encoding an <see cref="EventInfo"/></param>
        /// <returns>an instance of <see cref="EventInfo"/> with fields populated according to <paramref name="json"/></returns>
        public static EventInfo FromJson(string json)
        {
            return JsonUtility.FromJson<EventInfo>(json);
        }

        /// <summary>
        /// Encodes the <see cref="EventInfo"/> as a JSON string.
        /// </summary>
        /// <returns>a properly formatted string encoding all fields</returns>
        public string ToJson()
        {
            return JsonUtility.ToJson(this, true);
        }

        /// <summary>
        /// Gets the event's image.
        /// </summary>
        /// <returns>the event's image</returns>
        public Texture2D GetImage()
        {
            return image;
        }

        /// <summary>
        /// Sets the event's image.
        /// </summary>
        /// <param name="img">image to set for the event</param>
        public void SetImage(Texture2D img)
        {
            image = img;
        }
    }

    [SerializeField]
    private Texture2D defaultEventImage;
    [SerializeField]
    private Texture2D[] map1EventImages;

    /// <summary>
    /// Metadata about the current event.
    /// </summary>
    [HideInInspector]
    public EventInfo currentEventInfo;

    /// <summary>
    /// A global singleton event instance.
    /// </summary>
    private static EventManager _instance = null;
    public static EventManager Instance
    {
        get
        {
            return _instance;
        }
    }
     
    /// <summary>
    /// Shared anchor point for all events.
    /// 
    /// Event IDs are generated relative to this reference.
    /// </summary>
    private DateTime startReferenceUTC = new DateTime(2018, 7, 19, 5, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The amount of hours every event lasts.
    /// </summary>
    private const int hoursPerEvent = 6;

    /// <summary>
    /// Base URL for custom event definitions.
    /// </summary>
    private const string eventsUrl = "https://events.example/DinosRoyale/events/event";

    /// <summary>
    /// Current event image produced by a call to WWW.
    /// 
    /// Note that custom events are allowed to have null images.
    /// </summary>
    private Texture2D customImage;

    /// <summary>
    /// An array of possible maps for any given event.
    /// </summary>
    private Level[] possibleMaps = new Level[]{Level.BigIsland};
 
    /// <summary>
    /// An array of game types which may be selected for any given event.
    /// </summary>
    private GameType[] possibleGameTypes = new GameType[]{GameType.SOLO, GameType.DUO, GameType.SQUAD};

    /// <summary>
    /// The amount of bonus coins from every event during the weekend.
    /// </summary>
    private const int weekendBonusCoins = 25;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _instance = this;
    }

    public void FetchCurrentEventInfo(EventInfoDelegate callback)
    {
        StartCoroutine(fetchCurrentEventInfo(callback));
    }

    private IEnumerator fetchCurrentEventInfo(EventInfoDelegate callback)
    {
        if (callback == null)
        {
            throw new ArgumentNullException("callback", "null callback for fetchCurrentEventInfo!");
        }

        int eventId;
        var remainingTime = EventTimeRemaining(out eventId);

        var fetchStartTime = DateTime.UtcNow;

        // First, send the procedurally generated event.
        var info = GenerateEvent(eventId);
        info.timeRemaining = remainingTime;
        currentEventInfo = info;
        callback(info);

        using (WWW www = new WWW(eventsUrl + eventId + ".json"))
        {
            Debug.LogFormat("Fetching {0}", www.url);
            yield return www;

            var fetchEndTime = DateTime.UtcNow;
            var fetchTime = fetchEndTime - fetchStartTime;

            Debug.LogFormat("Fetch took {0} seconds", fetchTime.TotalSeconds);

            remainingTime -= fetchTime;

            if (string.IsNullOrEmpty(www.error))
            {
                info = EventInfo.FromJson(www.text);

                if (info != null)
                {
                    info.SetCustom();
                    info.eventId = eventId;

                    yield return StartCoroutine(ResolveCustomImage(info));

                    // Fallback to event art when the custom image does not exist
                    if (info.GetImage() == null)
                    {
                        SetEventImage(info);   
                    }

                    info.timeRemaining = remainingTime;

                    currentEventInfo = info;
                    callback(info);
                }
            }
        }
    }

    private EventInfo GenerateEvent(int forEventId)
    {
        // Generate the current time relative to the reference time
        DateTime relativeTimeStamp = startReferenceUTC + new TimeSpan(hoursPerEvent * forEventId + hoursPerEvent/2, 0, 0);
        DayOfWeek eventDayOfWeek = relativeTimeStamp.DayOfWeek;
        bool isWeekend = (eventDayOfWeek == DayOfWeek.Saturday || eventDayOfWeek == DayOfWeek.Sunday);

        Level thisMap;
        GameType thisGameType;

        var mapPool = new List<Level>();
        var gameTypePool = new List<GameType>();

        // Copy possible maps into pool, excluding the first map
        for (int i = 1; i < possibleMaps.Length; i++)
        {
            mapPool.Add(possibleMaps[i]);
        }

        // Copy possible game types into pool, excluding the first game type
        for (int i = 1; i < possibleGameTypes.Length; i++)
        {
            gameTypePool.Add(possibleGameTypes[i]);
        }

        // Seed random instance with this event ID so we always get the same result when
        // shuffling the maps
        UnityEngine.Random.InitState(forEventId / possibleMaps.Length);
        Util.Shuffle(mapPool);

        // Insert the first map as the first element, this prevents the first element from
        // getting sucked into the shuffling operation
        mapPool.Insert(0, possibleMaps[0]);
        thisMap = mapPool[forEventId % mapPool.Count];

        // Seed random instance with this event ID so we always get the same result when
        // shuffling the game types
        UnityEngine.Random.InitState(forEventId / possibleGameTypes.Length);
        Util.Shuffle(gameTypePool);

        // Insert the first game type as the first element, this prevents the first element from
        // getting sucked into the shuffling operation
        gameTypePool.Insert(0, possibleGameTypes[0]);
        thisGameType = gameTypePool[forEventId % gameTypePool.Count];

        if (thisGameType == GameType.SQUAD)
        {
            // For squad events, pick one of the first two game types at random
            thisGameType = UnityEngine.Random.Range(0, 2) == 0 ? GameType.SOLO : GameType.DUO;
        }

        EventInfo evt = new EventInfo();
        evt.eventId = forEventId;
        evt.gameType = thisGameType;
        evt.map = thisMap;

        if (isWeekend)
        {
            // Bonus coins during weekend only
            evt.maxCoins += weekendBonusCoins;
        }

        // Convert the event map+gametype pair into an image
        SetEventImage(evt);

        return evt;
    }
     
    /// <summary>
    /// Performs a WWW call to resolve the custom image for the event provided.
    /// 
    /// Sets the event image for 'forInfo' either to the downloaded texture or null.
    /// </summary>
    private IEnumerator ResolveCustomImage(EventInfo forInfo)
    {
        if (customImage != null)
        {
            Destroy(customImage);
            customImage = null;
        }

        if (forInfo == null)
        {
            yield break;
        }

        if (string.IsNullOrEmpty(forInfo.customImageUrl))
        {
            yield break;
        }

        using (WWW www = new WWW(forInfo.customImageUrl))
        {
            yield return www;

            if (www.texture != null)
            {
                customImage = www.texture;

                // Adjust thumbnail mipmap bias
#if UNITY_ANDROID
                customImage.mipMapBias = -.5f;
#else
                customImage.mipMapBias = -1;
#endif

                forInfo.SetImage(customImage);

                yield break;
            }
        }

        forInfo.SetImage(null);
    }
     
    /// <summary>
    /// Generates a map+gametype image for this event.
    /// </summary>
    private void SetEventImage(EventInfo forInfo)
    {
        Texture2D[] images = null;

        switch(forInfo.map)
        {
            case Level.BigIsland:
                images = map1EventImages;
                break;
        }

        if (images != null)
        {
            if ((int)forInfo.gameType < images.Length)
            {
                // attempt to get proper event image based on map and game type
                forInfo.SetImage(images[(int)forInfo.gameType]);
            }
            else if (images.Length > 0)
            {
                // no proper event image, use the first image we can find
                forInfo.SetImage(images[0]);
            }
            else
            {
                // fallback to default image
                forInfo.SetImage(defaultEventImage);
            }
        }
        else
        {
            // fallback to default image
            forInfo.SetImage(defaultEventImage);
        }
    }

    /// <summary>
    /// Returns the amount of time remaining in the current event.
    /// 
    /// Also returns the ID of the current event.
    /// </summary>
    /// <returns>the amount of time remaining in the current event</returns>
    private TimeSpan EventTimeRemaining(out int eventId)
    {
        var now = UnbiasedTime.Instance.Now().ToUniversalTime();
        var sinceReference = now - startReferenceUTC;
        
        // Generate the current event's ID for a custom event
        eventId = (int)Math.Floor(sinceReference.TotalHours / hoursPerEvent);
        if (eventId < 0)
        {
            // This isn't possible when the user's clock is set properly
            eventId = -eventId;
        }

        var nextEventSinceReference = new TimeSpan((eventId + 1) * hoursPerEvent, 0, 0);

        // Difference between the next start time and now gives us the current event's display time
        return nextEventSinceReference - sinceReference;
    }
}
