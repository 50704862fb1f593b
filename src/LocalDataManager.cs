/*
 * Keeps the player's saved progress and settings as a string-to-string dictionary mirrored in
 * data.dat under Application.persistentDataPath. Instance creates the component on first use on a
 * GameObject that persists across scenes, and Awake loads the file, so Data is filled before any
 * property reads it. Each typed property stores its value as text, and every setter rewrites the
 * whole file. Per-car state is an int array stored as JSON under the cars key, where -1 means
 * locked and 0 or more is the open car's upgrade level.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class LocalDataManager : MonoBehaviour
{
    private const string CURRENT_CAR_KEY = "car";
    private const string CURRENT_CAR_COST_KEY = "carcost";
    private const string COINS_KEY = "coins";
    private const string CURRENT_LEVEL = "currentlevel";
    private const string GDPR_KEY = "gdpr_asked";
    private const string SOUND_KEY = "sound_on";
    private const string MUSIC_KEY = "music_on";
    private const string HAPTIC_KEY = "haptic_on";
    private const string SHADOWSANDROID_KEY = "shadowsandroid_on";
    private const string ADS_REMOVED_KEY = "adsRemoved";
    private const string CARS_KEY = "cars";
    private const string RATEME_KEY = "ratemeclicked";
    private const string RATEMEASKED_KEY = "ratemeasked";
    private const string REWARDED_LIFETIME_KEY = "rewardedshown";

    static LocalDataManager mInstance;
    /// <summary>
    /// Lazy singleton: AddComponent runs Awake at once, so the returned instance already has its
    /// data loaded.
    /// </summary>
    public static LocalDataManager Instance
    {
        get
        {
            if (mInstance == null)
            {
                var obj = new GameObject("LocalDataManager");
                mInstance = obj.AddComponent<LocalDataManager>();
                DontDestroyOnLoad(obj);
            }
            return mInstance;
        }
    }

    /// <summary>
    /// JsonUtility cannot serialize a Dictionary, so the data is written as two parallel arrays in
    /// matching order.
    /// </summary>
    [System.Serializable]
    private class SerializableData
    {
        [SerializeField]
        string[] Keys;
        [SerializeField]
        string[] Values;

        public SerializableData()
        {
        }

        public SerializableData(Dictionary<string, string> dictionary)
        {
            int count = dictionary.Keys.Count;
            Keys = new string[count];
            Values = new string[count];

            int k = 0;
            foreach (string key in dictionary.Keys)
            {
                Keys[k] = key;
                Values[k] = dictionary[key];
                k++;
            }
        }

        public Dictionary<string, string> Dictionary
        {
            get
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();

                // A file parsed without a Keys array yields an empty dictionary.
                if (Keys == null)
                {
                    return dict;
                }

                for (int i = 0; i < Keys.Length; i++)
                {
                    dict.Add(Keys[i], Values[i]);
                }

                return dict;
            }
        }
    }

    /// <summary>
    /// JsonUtility only serializes objects at top level, so arrays are wrapped in this single-field
    /// class.
    /// </summary>
    [System.Serializable]
    private class ArrayHelper<T>
    {
        public T[] array;
    }

    private int NumberOfCars
    {
        get
        {
            return GameData.NumberOfCars;
        }
    }

    /// <summary>
    /// Counts the indices from 0 to NumberOfCars - 1 whose level is 0 or more.
    /// </summary>
    public int NumberOfCarsOpen
    {
        get
        {
            int theCount = 0;
            for( int i = 0 ; i < NumberOfCars; i++)
            {
                if(IsCarOpen(i))
                {
                    theCount++;
                }
            }
            return theCount;
        }
    }

    public int CurrentCar
    {
        get
        {
            return GetIntFromData(CURRENT_CAR_KEY);
        }
        set
        {
            SaveIntToData(CURRENT_CAR_KEY, value);
        }
    }

    public int CurrentCarCost
    {
        get
        {
            // With nothing saved, a car costs 250.
            return GetIntFromData(CURRENT_CAR_COST_KEY, 250);
        }
        set
        {
            SaveIntToData(CURRENT_CAR_COST_KEY, value);
        }
    }

    public int Coins
    {
        get
        {
            return GetIntFromData(COINS_KEY);
        }
        set
        {
            SaveIntToData(COINS_KEY, value);
        }
    }

    public int RewardedShownLifetime
    {
        get
        {
            return GetIntFromData(REWARDED_LIFETIME_KEY);
        }
        set
        {
            SaveIntToData(REWARDED_LIFETIME_KEY, value);
        }
    }

    public int CurrentLevel
    {
        get
        {
            return GetIntFromData(CURRENT_LEVEL);
        }
        set
        {
            SaveIntToData(CURRENT_LEVEL, value);
        }
    }

    public bool GDPRAsked
    {
        get
        {
            return GetBoolFromData(GDPR_KEY);
        }
        set
        {
            SaveBoolToData(GDPR_KEY, value);
        }
    }

    public bool MusicOn
    {
        get
        {
            return GetBoolFromData(MUSIC_KEY, true);
        }
        set
        {
            SaveBoolToData(MUSIC_KEY, value);
        }
    }

    public bool SoundOn
    {
        get
        {
            return GetBoolFromData(SOUND_KEY, true);
        }
        set
        {
            SaveBoolToData(SOUND_KEY, value);
        }
    }

    public bool HapticOn
    {
        get
        {
            return GetBoolFromData(HAPTIC_KEY, true);
        }
        set
        {
            SaveBoolToData(HAPTIC_KEY, value);
        }
    }

    public bool ShadowsAndroidOn
    {
        get
        {
            return GetBoolFromData(SHADOWSANDROID_KEY, false);
        }
        set
        {
            SaveBoolToData(SHADOWSANDROID_KEY, value);
        }
    }

    public bool RateMeClicked
    {
        get
        {
            return GetBoolFromData(RATEME_KEY, false);
        }
        set
        {
            SaveBoolToData(RATEME_KEY, value);
        }
    }

    public int RateMeAsked
    {
        get
        {
            return GetIntFromData(RATEMEASKED_KEY);
        }
        set
        {
            SaveIntToData(RATEMEASKED_KEY, value);
        }
    }

    public bool AdsRemoved
    {
        get
        {
            return GetBoolFromData(ADS_REMOVED_KEY, false);
        }
        set
        {
            SaveBoolToData(ADS_REMOVED_KEY, value);
        }
    }

    /// <summary>
    /// True as soon as any locked car index is found; false when every car is open or there are no
    /// cars.
    /// </summary>
    public bool AreThereCarLeftToOpen
    {
        get
        {
            for (int i = 0; i < NumberOfCars; i++)
            {
                if(!IsCarOpen(i))
                {
                    return true;
                }
            }
            return false;
        }
    }

    private int[] cars = null;


    /// <summary>
    /// Every typed property reads and writes this dictionary; Load fills it in Awake.
    /// </summary>
    private Dictionary<string, string> Data { get; set; }

    private string FolderPath
    {
        get
        {
            return Application.persistentDataPath;
        }
    }

    private string FileName
    {
        get
        {
            return "/data.dat";
        }
    }

    private T[] ArrayFromString<T>(string json)
    {
        var wrapper = JsonUtility.FromJson<ArrayHelper<T>>(json);
        return wrapper.array;
    }

    private string ArrayToString<T>(T[] array)
    {
        var wrapper = new ArrayHelper<T>();
        wrapper.array = array;
        return JsonUtility.ToJson(wrapper);
    }

    /// <summary>
    /// Stored values are the strings written by bool.ToString, which Convert.ToBoolean reads back;
    /// a missing key gives defaultValue.
    /// </summary>
    private bool GetBoolFromData(string key, bool defaultValue = false)
    {
        if (Data.ContainsKey(key))
        {
            return System.Convert.ToBoolean(Data[key]);
        }
        return defaultValue;
    }

    private void SaveBoolToData(string key, bool value)
    {
        Data[key] = value.ToString();
        Save();
    }

    private int GetIntFromData(string key, int defaultValue = 0)
    {
        if (Data.ContainsKey(key))
        {
            return System.Convert.ToInt32(Data[key]);
        }
        return defaultValue;
    }

    private void SaveIntToData(string key, int value)
    {
        Data[key] = value.ToString();
        Save();
    }

    private T[] GetArrayFromData<T>(string key, T[] defaultArray = null)
    {
        if (Data.ContainsKey(key))
        {
            return ArrayFromString<T>(Data[key]);
        }
        return (defaultArray != null) ? defaultArray : new T[0];
    }

    private void SaveArrayToData<T>(string key, T[] value)
    {
        Data[key] = ArrayToString<T>(value);
        Save();
    }

    /// <summary>
    /// Rewrites the whole file on every call and creates the folder first if needed.
    /// </summary>
    private void Save()
    {
        if (!Directory.Exists(FolderPath))
        {
            Directory.CreateDirectory(FolderPath);
        }

        string saveFilePath = FolderPath + FileName;

        SerializableData serializableData = new SerializableData(Data);
        File.WriteAllText(saveFilePath, JsonUtility.ToJson(serializableData));
    }

    private void Load()
    {
        string saveFilePath = FolderPath + FileName;

        // A missing file, or JSON that JsonUtility rejects with an ArgumentException, both start
        // from an empty dictionary; other read errors propagate.
        if (!File.Exists(saveFilePath))
        {
            Data = new Dictionary<string, string>();
        }
        else
        {
            SerializableData serializableData = null;
            try
            {
                serializableData = JsonUtility.FromJson<SerializableData>(File.ReadAllText(saveFilePath));
            }
            catch (System.ArgumentException)
            {
            }
            Data = serializableData != null ? serializableData.Dictionary : new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Open means a level of 0 or more; SetCarOpen stores 0 to open a car and -1 to lock it.
    /// </summary>
    public bool IsCarOpen(int carIndex)
    {
        return GetCarLevel(carIndex) >= 0;
    }

    public void SetCarOpen(int carIndex, bool open = true)
    {
        SetCarLevel(carIndex, open ? 0 : -1);
    }

    public int GetCarLevel(int carIndex)
    {
        // Indexes past the end of the car array are logged and read as level 0, which IsCarOpen
        // treats as open.
        if (carIndex >= carLevels.Length)
        {
            Debug.LogError("What car is this??");
            return 0;
        }
        return carLevels[carIndex];
    }

    public void SetCarLevel(int carIndex, int level)
    {
        if (carIndex >= carLevels.Length)
        {
            Debug.LogError("What car is this??");
            return;
        }

        // This is the cached array itself; assigning it back through carLevels is what writes it
        // to the file.
        int[] newLevels = carLevels;
        newLevels[carIndex] = level;

        carLevels = newLevels;
    }

    /// <summary>
    /// Draws from a limited pool while few cars are open. With 3 or fewer open, only indices 0 to 8
    /// are searched; with fewer than 12 open, indices 0 to 11; otherwise all cars. For example,
    /// with 5 open cars the search covers 0 to 11. If that range holds no locked car, the error is
    /// logged and 0 is returned.
    /// </summary>
    public int GetRandomLockedCarIndex()
    {
        List<int> lockedCars = new List<int>();
        int howMany = NumberOfCars;
        if (NumberOfCarsOpen <= 3)
        {
            howMany = 9;
        }
        else if (NumberOfCarsOpen < 12)
        {
            howMany = 12;
        }

        for (int i = 0; i < howMany; i++)
        {
            if (!IsCarOpen(i))
            {
                lockedCars.Add(i);
            }
        }

        if (lockedCars.Count == 0)
        {
            Debug.LogError("No locked cars left");
            return 0;
        }
        return lockedCars[Random.Range(0, lockedCars.Count)];
    }
    /// <summary>
    /// Reads the saved levels once and caches them in cars. The defaults leave car 0 open at level
    /// 0 and all others locked. If the saved array is shorter than the current car count, its
    /// values are copied over the defaults so added cars start locked. For example, 10 saved levels
    /// with 12 cars give the 10 saved values plus two -1 entries. The padded array stays in memory
    /// and is written on the next set.
    /// </summary>
    private int[] carLevels
    {
        get
        {
            if (cars != null)
            {
                return cars;
            }

            int carCount = NumberOfCars;
            int[] defaultCars = new int[carCount];
            defaultCars[0] = 0;
            for (int i = 1; i < carCount; i++)
            {
                defaultCars[i] = -1;
            }
            cars = GetArrayFromData(CARS_KEY, defaultCars);

            if (cars.Length < carCount)
            {
                int[] newCars = defaultCars;
                for (int i = 0; i < cars.Length; i++)
                {
                    newCars[i] = cars[i];
                }
                cars = newCars;
            }
            return cars;
        }
        set
        {
            cars = value;
            SaveArrayToData(CARS_KEY, cars);
        }
    }

    /// <summary>
    /// Clearing cars makes the next carLevels read rebuild the defaults; the file is rewritten
    /// empty.
    /// </summary>
    public void ClearData()
    {
        cars = null;
        Data = new Dictionary<string, string>();
        Save();
    }

    // Use this for initialization
    void Awake()
    {
        Load();
    }
}
