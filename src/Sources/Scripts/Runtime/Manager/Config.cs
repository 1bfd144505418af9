/*
 * Serves the application's settings from two sources: a JSON file parsed lazily on first access,
 * and a separate key=value text file that Terrain.ReadTerrainData reads once into static
 * properties. Every JSON getter goes through GetValue, which builds the key from a ConfigInfos
 * entry plus an optional suffix and returns null when the key is absent. The nested static classes
 * turn those nodes into typed values, and most of them supply a fallback when the key is missing.
 * ChangeConfiguration points later reads at another JSON file and drops the cached document and
 * the cached camera limits. IsDemoMachine reads a per-user registry flag instead of the JSON file.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Microsoft.Win32;

public static class Config {
    /// <summary>
    /// Only the properties from mntDataPath through dataFilePath are filled by ReadTerrainData; the
    /// getters further down read the JSON config instead.
    /// </summary>
    public static class Terrain {
        public static string mntDataPath { get; private set; } = null;
        public static string rgbDataPath { get; private set; } = null;
        public static string tagDataPath { get; private set; } = null;
        public static string mntNodataFilePath { get; private set; } = null;
        public static string rgbNodataFilePath { get; private set; } = null;
        public static string minmaxfilepath { get; private set; } = null;
        public static string boundariesFilePath { get; private set; } = null;

        public static float maxTileNbrToLoadPerFrame { get; private set; }
        public static float rangeForFinestLOD { get; private set; }
        public static string forestFilePath { get; private set; }
        public static string forestConfigPath { get; private set; }
        public static string waterFilePath { get; private set; }
        public static string waterConfigPath { get; private set; }
        public static string dataFilePath { get; private set; }
        /// <summary>
        /// Set at the end of ReadTerrainData whether or not the read succeeded, so a failed read is
        /// not retried.
        /// </summary>
        private static bool isInit = false;


        /// <summary>
        /// Reads one setting per line as name=value and ignores names it does not know. Path values
        /// are made absolute with Path.GetFullPath, so relative paths resolve against the process
        /// working directory. A missing 'detail' or range line leaves those floats at 0.
        /// </summary>
        public static void ReadTerrainData()
        {
            // Each call after the first returns at once, even after a failed read, so the values
            // persist for the whole run.
            if(isInit){
                return;
            }
            // Only these five paths are reset to empty; the others stay null until a matching line
            // sets them.
            forestFilePath = "";
            forestConfigPath = "";
            waterFilePath = "";
            waterConfigPath = "";
            dataFilePath = "";
            string lFilePath = Path.Combine(Application.streamingAssetsPath, "config/terrainData.txt");
            try
            {
                // A missing file is only logged here; the StreamReader below then throws, the
                // catch logs the error, and every path keeps its default.
                if (!File.Exists(lFilePath))
                {
                    Debug.LogError("No terrainData.txt defined ! ");
                    Debug.Break();
                }
                using (StreamReader lReader = new StreamReader(lFilePath))
                {
                    // Splitting on '\n' keeps a trailing '\r' on Windows line endings; the Trim
                    // calls below remove it.
                    string[] lContent = lReader.ReadToEnd().Split('\n');
                    for (int lCpt = 0; lCpt < lContent.Length; ++lCpt)
                    {
                        // Only the raw first character is checked, so "#x=1" is skipped but "
                        // #x=1" is parsed as the name "#x" and ignored.
                        if (lContent[lCpt].Length > 0 && lContent[lCpt][0] != '#')
                        {
                            // A value that itself contains '=' splits into three or more parts and
                            // is reported below as a syntax error instead of being read.
                            string[] lSubstring = lContent[lCpt].Trim().Split('=');
                            if (lSubstring.Length == 2)
                            {
                                switch (lSubstring[0].Trim())
                                {
                                    case "mnt_data_path": mntDataPath = Path.GetFullPath(lSubstring[1].Trim()); break;
                                    case "rgb_data_path": rgbDataPath = Path.GetFullPath(lSubstring[1].Trim()); break;
                                    case "tag_data_path": tagDataPath = Path.GetFullPath(lSubstring[1].Trim()); break;
                                    case "mnt_nodata_file_path": mntNodataFilePath = Path.GetFullPath(lSubstring[1].Trim()); break;
                                    case "rgb_nodata_file_path": rgbNodataFilePath = Path.GetFullPath(lSubstring[1].Trim()); break;
                                    case "minmax_file_path": minmaxfilepath = Path.GetFullPath(lSubstring[1].Trim()); break;
                                    // Only this key accepts an empty value and leaves the property
                                    // null; for the other path keys Path.GetFullPath("") throws,
                                    // which the outer catch turns into a logged error that also
                                    // skips every later line.
                                    case "boundaries_file_path":
                                        if (string.IsNullOrEmpty(lSubstring[1].Trim()))
                                            break;
                                        boundariesFilePath = Path.GetFullPath(lSubstring[1].Trim()); break;
                                    case "forestFilePath": forestFilePath = Path.GetFullPath(lSubstring[1].Trim()); break;
                                    case "forestConfigPath": forestConfigPath = Path.GetFullPath(lSubstring[1].Trim()); break;
                                    case "waterFilePath": waterFilePath = Path.GetFullPath(lSubstring[1].Trim()); break;
                                    case "waterConfigPath": waterConfigPath = Path.GetFullPath(lSubstring[1].Trim()); break;
                                    case "dataFilePath": dataFilePath = Path.GetFullPath(lSubstring[1].Trim()); break;
                                    // An unparsable value falls back to 120 tiles per frame; a
                                    // missing line leaves 0.
                                    case "detail":
                                        int lValueDetail;
                                        if (int.TryParse(lSubstring[1].Trim(), out lValueDetail))
                                            maxTileNbrToLoadPerFrame = lValueDetail;
                                        else
                                        {
                                            Debug.LogError(lFilePath + @": 'detail' field could not be parsed");
                                            maxTileNbrToLoadPerFrame = 120;
                                        }
                                        break;
                                    // The key name itself contains "[1-4]". Parsed values are
                                    // clamped: "6" gives 4 and "0.5" gives 1; an unparsable value
                                    // falls back to 2.
                                    case "finest_LOD_range[1-4]":
                                        float lValueRange;
                                        if (float.TryParse(lSubstring[1].Trim(), out lValueRange))
                                            rangeForFinestLOD = Mathf.Clamp(lValueRange, 1, 4);
                                        else
                                        {
                                            Debug.LogError(lFilePath + @": 'finest_LOD_range' field could not be parsed, leaving default value (2)");
                                            rangeForFinestLOD = 2;
                                        }
                                        break;
                                }
                            }
                            else if (!string.IsNullOrEmpty(lContent[lCpt].Trim()))
                            {
                                Debug.LogError("Syntax error in " + lFilePath + ": " + lContent[lCpt]);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(lFilePath + @" could not be read:");
                Debug.LogError(e.Message);
            }
            isInit = true;
        }

        /// <summary>
        /// Returns null, which the log messages say makes the shader use its own default, when the
        /// key is missing, its Value is null or it does not parse.
        /// </summary>
        public static float? GetSnowGradientLength(){
            JSONNode prop = Config.GetValue(ConfigInfos.terrain_snowGradientLength);
            if (prop == null) return null;
            if(prop.Value == null){ Debug.LogError("snowGradientLength node in config.json has a null Value => using shader default value..."); return null; }
            float v;
            // The JSON stores '.' decimals, but TryParse uses the current culture; with a ','
            // decimal separator "0.5" becomes "0,5" and parses as 0.5.
            if(float.TryParse(prop.Value.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out v)){
                return v;                
            } else {
                Debug.LogError("fields snowGradientLength in config.json was not successfully parsed => using shader default value..."); return null;
            }
            
        }

        public static float? GetSnowHeightThreshold(){
            JSONNode prop = Config.GetValue(ConfigInfos.terrain_snowHeightThreshold);
            if (prop == null) return null;
            if(prop.Value == null){ Debug.LogError("snowHeightThreshold node in config.json has a null Value => using shader default value..."); return null; }

            float v;
            if(float.TryParse(prop.Value.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out v)){
                return v;                
            } else {
                Debug.LogError("fields snowHeightThreshold in config.json was not successfully parsed => using shader default value..."); return null;
            }
        }

        public static float? GetSnowDarkness(){
            JSONNode prop = Config.GetValue(ConfigInfos.terrain_snowDarkness);
            if (prop == null) return null;
            if(prop.Value == null){ Debug.LogError("snowDarkness node in config.json has a null Value => using shader default value..."); return null; }
            float v;
            if(float.TryParse(prop.Value.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out v)){
                return v;                
            } else {
                Debug.LogError("fields snowDarkness in config.json was not successfully parsed => using shader default value..."); return null;
            }
        }

        public static string TerrainFormat { get { return (string)Config.GetValue(ConfigInfos.terrain_format); } }
        /// <summary>
        /// Takes the first two array entries as x and y; there is no fallback, so the key has to be
        /// present.
        /// </summary>
        public static Vector2 TerrainOffset
        {
            get
            {
                JSONNode w = Config.GetValue(ConfigInfos.terrain_offset);
                return new Vector2(w[0].AsFloat, w[1].AsFloat);
            }
        }

        /// <summary>
        /// Needs at least four entries, read as (x, y, z, w); with the key missing or shorter, the
        /// default box from -500 to 500 is used, and extra entries are ignored.
        /// </summary>
        public static Vector4 TerrainLimits {
            get {
                JSONNode w = Config.GetValue(ConfigInfos.terrain_limits);
                if (w != null && w.Count >= 4)
                    return new Vector4(w[0].AsFloat, w[1].AsFloat, w[2].AsFloat, w[3].AsFloat);
                return new Vector4(-500, -500, 500, 500);
            }
        }
    }

    public static class Flux {
        /// <summary>
        /// The key is the flux_urls key followed directly by the language code, e.g. suffix "fr". A
        /// missing key gives an empty list, which makes DataDownloader.DownloadLanguage stop for
        /// that language.
        /// </summary>
        public static List<string> GetDataUrl(string language)
        {
            List<string> urls = new List<string>();
            JSONNode s = Config.GetValue(ConfigInfos.flux_urls, language);
            for (int i = 0; s != null && i < s.Count; i++)
            {
                urls.Add(s[i].Value);
            }
            return urls;
        }

        public static List<string> GetOpenCloseUrl()
        {
            List<string> urls = new List<string>();
            JSONNode s = Config.GetValue(ConfigInfos.flux_openclose_urls);
            if (s != null)
            {
                for (int i = 0; i < s.Count; i++)
                {
                    urls.Add(s[i].Value);
                }
            }
            return urls;
        }
        /// <summary>
        /// Only a missing key falls back to ["fr"]; an empty array yields an empty list, and
        /// DataDownloader.Setup still downloads "fr" first in either case.
        /// </summary>
        public static List<string> GetLanguages()
        {
            List<string> langs = new List<string>();
            JSONNode s = Config.GetValue(ConfigInfos.flux_languages);
            if (s != null)
            {
                for (int i = 0; i < s.Count; i++)
                {
                    langs.Add(s[i]);
                }
            } else {
                langs.Add("fr");
            }
            return langs;
        }
    }

    public static class Camera {
        /// <summary>
        /// The configured distance is multiplied by the coordinate system's Scale, so
        /// BaseApplication must already have its CoordSystem.
        /// </summary>
        public static float POVDist
        {
            get
            {
                float value = Config.GetValue(
                  ConfigInfos.camera_povDistance).AsFloat;
                return value * BaseApplication.GetInstance().CoordSystem.Scale;
            }
        }

        /// <summary>
        /// Unlike the other camera values this uses float.Parse, so the key must exist and hold a
        /// number; '.' is swapped for the culture's decimal separator first, as in the snow
        /// getters.
        /// </summary>
        public static float FarPlane
        {
            get
            {
                return float.Parse(Config.GetValue(
                  ConfigInfos.camera_far).Value.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
            }
        }

        public static float NearPlane
        {
            get
            {
                return float.Parse(Config.GetValue(
                  ConfigInfos.camera_near).Value.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
            }
        }

        public static float MinAltAboveTerrain
        {
            get
            {
                return Config.GetValue(ConfigInfos
                  .camera_minAltitudeAboveTerrain).AsFloat;
            }
        }

        public static float MaxAltAboveTerrain
        {
            get
            {
                return Config.GetValue(
                  ConfigInfos.camera_maxAltitudeAboveTerrain).AsFloat;
            }
        }

        /// <summary>
        /// Read through Utils.Str2Vec3 when the key exists; otherwise the rotation starts at zero.
        /// </summary>
        public static Vector3 InitialRotation
        {
            get
            {
                Vector3 result = Vector3.zero;
                if (Config.ContainsKey(ConfigInfos.camera_rotation.Value))
                {
                    result = Utils.Str2Vec3(Config.GetValue(ConfigInfos.camera_rotation));
                }
                // A zero vector, whether missing or configured as all zeros, is replaced with a
                // 30-degree x rotation, so an explicit (0,0,0) cannot be configured.
                if (result == Vector3.zero)
                {
                    result = new Vector3(30, 0, 0);
                }
                return result;
            }
        }

        /// <summary>
        /// Cache of the converted limit polygons; an empty list means "not computed yet", which
        /// ClearLimits relies on.
        /// </summary>
        static List<List<Vector3>> mLimits =
          new List<List<Vector3>>();
        public static List<List<Vector3>> Limits
        {
            get
            {
                // A configured empty array also leaves the cache empty, so conversion runs again
                // on each read.
                if (mLimits.Count == 0)
                {
                    try
                    {
                        mLimits = Config.ConvertAllPoint(Config.GetValue(
                  ConfigInfos.camera_limit));
                    }
                    catch
                    {
                        // Any failure, including a missing key whose null node throws inside
                        // ConvertAllPoint, gives one square from -5000 to 5000 on x and z, closed
                        // by repeating its first corner.
                        List<Vector3> pts = new List<Vector3>();
                        pts.Add(new Vector3(-5000, 0,-5000));
                        pts.Add(new Vector3(5000, 0,-5000));
                        pts.Add(new Vector3(5000, 0, 5000));
                        pts.Add(new Vector3(-5000, 0, 5000));
                        pts.Add(new Vector3(-5000, 0, -5000));
                        mLimits = new List<List<Vector3>> { pts };
                        UnityEngine.Debug.LogWarning("Default cam limits used");
                    }
                }
                return mLimits;
            }
        }
        /// <summary>
        /// Called by ChangeConfiguration so the next Limits read converts the new file's polygons.
        /// </summary>
        internal static void ClearLimits()
        {
            mLimits.Clear();
        }
    }

    public static class Other
    {
        /// <summary>
        /// Uses SimpleJSON's boolean test on the node, so a missing key returns the built-in
        /// template name.
        /// </summary>
        public static string Template
        {
            get
            {
                JSONNode w = Config.GetValue(ConfigInfos.template);
                if (!w)
                {
                    return "Komura";
                }
                return w.Value;
            }
        }
        public static string Theme
        {
            get
            {
                JSONNode w = Config.GetValue(ConfigInfos.theme);
                if (w != null) return w.Value;
                return "base";
            }
        }

        /// <summary>
        /// Both coordinates are read with AsInt, while WGSWeather below reads floats.
        /// </summary>
        public static GPSCoords TabCoord
        {
            get
            {
                JSONNode w = Config.GetValue(ConfigInfos.coord);
                if (w == null) {
                    return new GPSCoords(0, 0);
                }
                JSONArray a = w.AsArray;
                return new GPSCoords(a[0].AsInt, a[1].AsInt);
            }
        }

        public static float Timeout
        {
            get
            {
                JSONNode w = Config.GetValue(ConfigInfos.timeout);
                if (!w)
                {
                    return 15;
                }
                return w.AsFloat;
            }
        }

        /// <summary>
        /// Casting to int truncates toward zero, so 1920.7 becomes 1920.
        /// </summary>
        public static Vector2Int ScreenResolution
        {
            get
            {
                Vector2 vec = Utils.Str2Vec2(Config.GetValue(ConfigInfos.screenResolution));
                return new Vector2Int(( int ) vec.x, ( int ) vec.y);
            }
        }

        public static bool UseCumulativeHeight
        {
            get
            {
                JSONNode w = Config.GetValue(
                  ConfigInfos.use_cumulative_height);
                return w != null && w.AsBool;
            }
        }
    }

    public static class Modules
    {
        /// <summary>
        /// Expects five ';'-separated fields: label, city, address, comma-separated commune codes,
        /// and a point for Utils.Str2Vec2. A missing key (Split on null) or fewer than five fields
        /// throws, and the catch returns null.
        /// </summary>
        public static SearchAdressInfo GetMobilityHere()
        {
            SearchAdressInfo result = null;

            try
            {
                string[] value = ((string)Config.GetValue(ConfigInfos
                  .mobility_Here)).Split(';');
                string lLabel = value[0];
                string City = value[1];
                string Adresse = value[2];
                string[] COMMUNE_CODE = value[3].Split(',');
                Vector2 CenterPointLambert = Utils.Str2Vec2(value[4]);

                result = new SearchAdressInfo(lLabel, City, Adresse,
                  COMMUNE_CODE, CenterPointLambert, "ADDRESS");
            }
            catch
            {
                result = null;
            }

            return result;
        }

        public static string OfficeMail => (string)Config
          .GetValue(ConfigInfos.office_mail);

        /// <summary>
        /// No null check: the dpt_landmarks key must be present.
        /// </summary>
        public static string[] GetDptLandmarks()
        {
            JSONNode w = Config.GetValue(ConfigInfos.dpt_landmarks);
            string[] Dpts = new string[w.Count];
            for (int i = 0; i < w.Count; ++i)
            {
                Dpts[i] = w[i].Value;
            }
            return Dpts;
        }

        /// <summary>
        /// Returns an empty array when the key is missing, so callers can iterate without a null
        /// test.
        /// </summary>
        public static string[] GetSnowMenuIds()
        {
            JSONNode w = Config.GetValue(ConfigInfos.snow_menus);
            if (w != null)
            {
                string[] SnowMenus = new string[w.Count];
                for (int i = 0; i < w.Count; ++i)
                {
                    SnowMenus[i] = w[i].Value;
                }
                return SnowMenus;
            }
            return new string[0];
        }

        public static GPSCoords WGSWeather
        {
            get
            {
                JSONNode w = Config.GetValue(
                  ConfigInfos.coordWeatherWGS);
                if (w == null)
                {
                    return new GPSCoords(0, 0);
                }
                JSONArray a = w.AsArray;
                return new GPSCoords(a[0].AsFloat, a[1].AsFloat);
            }
        }
        /// <summary>
        /// Try pattern: false with a default GPSCoords when the key is missing, otherwise the first
        /// two entries as integers.
        /// </summary>
        public static bool IsoCoord(out GPSCoords result)
        {
            JSONNode w = Config.GetValue(ConfigInfos.iso_coord);
            if (w == null)
            { 
                result = default(GPSCoords); 
                return false;
            }

            JSONArray a = w.AsArray;
            result = new GPSCoords(a[0].AsInt, a[1].AsInt);
            return true;
        }
        public static bool DefaultCenterForJourneyCoord(out GPSCoords result)
        {
            JSONNode w = Config.GetValue(ConfigInfos.centerForJourney_coord);
            if (w == null)
            {
                result = default(GPSCoords);
                return false;
            }

            JSONArray a = w.AsArray;
            result = new GPSCoords(a[0].AsInt, a[1].AsInt);
            return true;
        }
    }

    /// <summary>
    /// Null or empty means "use the default config.json in streaming assets".
    /// </summary>
    static string mJSonPath = null;
    static private string JsonPath {
        get {
            // Resolved lazily, so passing null or "" to ChangeConfiguration restores the default
            // path on the next read.
            if (string.IsNullOrEmpty(mJSonPath)) {
                mJSonPath = Path.Combine(Application.streamingAssetsPath, @"config/config.json");
            }

            return mJSonPath;
        }
        set { mJSonPath = value; }
    }

    static private JSONObject mConfig = null;
    /// <summary>
    /// Parses the whole file on first access and caches the object. If reading or parsing throws,
    /// mConfig stays null and the next access tries again; a JSON root that is not an object also
    /// leaves it null.
    /// </summary>
    static private JSONObject config {
        get {
            if (mConfig == null) {
                mConfig = JSON.Parse(File.ReadAllText(JsonPath)).AsObject;
            }
            return mConfig;
        }
    }

    /// <summary>
    /// Nothing is read here: the new file is parsed on the next config access. The Terrain
    /// text-file values are not touched.
    /// </summary>
    public static void ChangeConfiguration(string configPath) {
        mConfig = null;// this will cause a reset and new config if read at next loading
        JsonPath = configPath;

        Config.Camera.ClearLimits();
    }

    /// <summary>
    /// Example: a flux_urls key with suffix "fr" looks up key.Value + "fr". Checking ContainsKey
    /// first gives callers a plain null for any absent key.
    /// </summary>
    static private JSONNode GetValue(ConfigInfos key, string suffixe="")
    {
        if (ContainsKey(key.Value+suffixe) == false)
        {
            return null;
        }
        return config[key.Value+suffixe];
    }

    /*
     * Return if current machine is a demo machine or not
     */
    public static bool IsDemoMachine()
    {
        // Stays false on any failure, so a machine without the registry entry is treated as not a
        // demo machine.
        bool result = false;

        // Get current demo status

        RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser;
        try
        {
            // Opened read-only under HKEY_CURRENT_USER; a missing subkey returns null and the next
            // line throws into the empty catch.
            RegistryKey registryForDemo = registryKey.OpenSubKey(
              @"Software\Evlarel\Kelmis", false);
            // ToString lets both a string "1" and a DWORD value of 1 count as demo; any other
            // value, or no value, gives false.
            string lStr = registryForDemo.GetValue("IsDemo")?.ToString();
            registryForDemo.Close();
            result = (lStr == "1");
        }
        catch
        {
            // Nothing to do if the key does not exist
        }
        finally
        {
            registryKey.Close();
        }
        return result;
    }

    private static bool ContainsKey(string key)
    {
        return config[key] != null;
    }

    /// <summary>
    /// Unlike GetValue, the key is used as given with no ConfigInfos lookup, and a missing key
    /// counts as active by default.
    /// </summary>
    public static bool GetModuleActivation(string key, bool defaultValueReturned = true)
    {
        if (ContainsKey(key))
        {
            return config[key].AsBool;
        }
        return defaultValueReturned;
    }

    /// <summary>
    /// The node is an array of polygons; each element becomes one list of world points, in order.
    /// </summary>
    private static List<List<Vector3>> ConvertAllPoint(JSONNode lCoordNode)
    {
        List<List<Vector3>> resultPoints = new List<List<Vector3>>();
        for (int i = 0; i < lCoordNode.Count; ++i)
        {
            resultPoints.Add(ConvertPoint(lCoordNode[i]));
        }
        return resultPoints;
    }

    /// <summary>
    /// Each point is a two-element array whose entries 0 and 1 are passed to GPSCoords in that
    /// order, then all points are converted together by the application's coordinate system.
    /// </summary>
    private static List<Vector3> ConvertPoint(JSONNode lCoordNode)
    {
        ICoordinatesSystem coordSystem = BaseApplication.GetInstance()
          .CoordSystem;
        GPSCoords[] gpsPoints = new GPSCoords[lCoordNode.Count];
        for (int i = 0; i < lCoordNode.Count; ++i)
        {
            gpsPoints[i] = new GPSCoords(lCoordNode[i][0].AsFloat, lCoordNode[i][1].AsFloat);
        }
        return coordSystem.GPSToWorld(gpsPoints).ToList();
    }
}
