/*
 * Stores values in PlayerPrefs under keys scoped to the current GeneralData.Public_id, while still
 * reading keys written without that scope. Save writes objects as JSON that is deflate-compressed
 * and Base64-encoded, and Load reverses these steps. Load first tries the scoped key, then a
 * prefixed key without the id, and last a plain key that holds a BinaryFormatter payload read
 * through SavedDataBinder. The int, bool and string setters write the scoped key and delete the
 * plain key, and their getters read the scoped key first. Save and Load both take a listMethod
 * flag that turns on embedded JSON type names.
 */
using UnityEngine;

[System.Serializable]
public class playerPrefsLoadSave
{
    /// <summary>
    /// Old saves hold BinaryFormatter payloads, which PlayerPrefs leaves open to editing. They are
    /// read only as the game's own types, plain values, and the lists, dictionaries and arrays of
    /// these, so a changed save cannot make the formatter build any other type.
    /// </summary>
    public class SavedDataBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// The formatter calls this for every type named in the payload. A name that cannot be
        /// resolved, or that is not allowed, throws SerializationException. That ends the whole
        /// Deserialize call, and Load's outer catch turns it into null.
        /// </summary>
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            System.Type type = System.Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !Allowed(type))
            {
                throw new System.Runtime.Serialization.SerializationException("Type not allowed in saved data: " + typeName);
            }
            return type;
        }

        static bool Allowed(System.Type type)
        {
            // Array elements and generic arguments are checked recursively. For example,
            // Dictionary<string, List<int>> passes only because string, List<int> and int each
            // pass.
            if (type.IsArray)
            {
                return Allowed(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                System.Type definition = type.GetGenericTypeDefinition();
                System.Type[] arguments = type.GetGenericArguments();
                // A dictionary's payload also names its keys' default comparer.
                bool comparer = arguments.Length == 1 && type.Assembly == typeof(object).Assembly &&
                    typeof(System.Collections.Generic.EqualityComparer<>).MakeGenericType(arguments).IsAssignableFrom(type);
                // Any other generic definition is refused before its arguments are checked.
                if (definition != typeof(System.Collections.Generic.List<>) && definition != typeof(System.Collections.Generic.Dictionary<,>) &&
                    definition != typeof(System.Collections.Generic.KeyValuePair<,>) && !comparer)
                {
                    return false;
                }
                return System.Array.TrueForAll(arguments, Allowed);
            }
            // Every type declared in this class's assembly is allowed, along with primitives,
            // enums, string, decimal, DateTime and TimeSpan.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(System.DateTime) ||
                type == typeof(System.TimeSpan) || type.Assembly == typeof(playerPrefsLoadSave).Assembly;
        }
    }

    public static string GetKeyNameUsingPublicID(string keyName)
    {
        // Example: key "settings" with Public_id "abc" becomes E3CT_MD5_settings_abc.
        return "E3CT_MD5_" + keyName + "_" + GeneralData.Public_id;
    }

    public static void DeleteKeyWithPublicID(string keyName)
    {
        string key = GetKeyNameUsingPublicID(keyName);
        if (UnityEngine.PlayerPrefs.HasKey(key))
        {
            UnityEngine.PlayerPrefs.DeleteKey(key);
        }
    }

    public static void Save<T>(string keyName, T data, bool listMethod = false) where T : class
    {
        try
        {
            if (data == null)
            {
                return;
            }

            // Nothing is written when Public_id is empty, or when it is null and
            // devVersion_NoInternet is false. The error is logged only for a logged-in user.
            if((GeneralData.devVersion_NoInternet == false && GeneralData.Public_id == null) || GeneralData.Public_id == string.Empty)
            {
                if(GeneralData.LoggedIn)
			        Debug.LogError("public_id is null so can't save data");
                return;
            }

            Newtonsoft.Json.JsonSerializerSettings tempSettings = null;
            if (listMethod == true)
            {
                // TypeNameHandling.Auto writes a $type entry wherever the runtime type differs
                // from the declared type. This lets lists of derived objects be read back as their
                // own types.
                tempSettings =
                new Newtonsoft.Json.JsonSerializerSettings()
                {
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };
            }
            else
            {
                tempSettings =
                new Newtonsoft.Json.JsonSerializerSettings()
                {
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };
            }
            if(tempSettings == null)
            {
                Debug.Log("settings is null");
                return;
            }
            var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(data, tempSettings);
            if (jsonData != null)
            {
                var compressedStr = CompressString(jsonData);
                if (compressedStr != null)
                {
                    // The compressed bytes are Base64-encoded because PlayerPrefs stores them as a
                    // string.
                    string tempStr = System.Convert.ToBase64String(compressedStr);
                    string key = GetKeyNameUsingPublicID(keyName);
                    UnityEngine.PlayerPrefs.SetString(key, tempStr);
                }
                else
                {
                    Debug.Log("compressedStr is null");
                }
            }
            else
            {
                Debug.Log("jsonData is null");
            }
                
            // After the write, any plain key of the same name is deleted.
            if (UnityEngine.PlayerPrefs.HasKey(keyName) == true)
            {
                UnityEngine.PlayerPrefs.DeleteKey(keyName);
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log("Oops Save<T> exception " + ex.Message + " Key = " + keyName);
            throw ex;
        }
    }
    public static void DeleteKey(string keyName)
    {
        string key = GetKeyNameUsingPublicID(keyName);
        UnityEngine.PlayerPrefs.DeleteKey(key);

        // All three key forms are removed: the scoped key, the prefixed key without the id, and
        // the plain key.
        key = "E3CT_MD5_" + keyName;
        UnityEngine.PlayerPrefs.DeleteKey(key);

        UnityEngine.PlayerPrefs.DeleteKey(keyName);
    }

    public static T Load<T>(string keyName, bool listMethod, bool useWebGL = false) where T : class
    {
        try
        {
            T loaded = null;
            // The scoped key is read first. On WebGL builds without useWebGL, it is the only key
            // read, and a missing value returns null.
            string compressedData = UnityEngine.PlayerPrefs.GetString(GetKeyNameUsingPublicID(keyName), string.Empty);
            if (GeneralData.IsWebGLBuild==false || useWebGL)
            {
                if (compressedData == string.Empty)
                {
                    compressedData = UnityEngine.PlayerPrefs.GetString("E3CT_MD5_" + keyName, string.Empty);
                }
            }

            if (compressedData == string.Empty)
            {
                if (GeneralData.IsWebGLBuild == true && useWebGL==false)
                {
                    return null;
                }
                string data = UnityEngine.PlayerPrefs.GetString(keyName, string.Empty);
                if (data == string.Empty)
                {
                    return null;
                }
                // The plain key holds Base64 BinaryFormatter bytes. If the result is not a T, the
                // as cast returns null.
                System.IO.MemoryStream mem = new System.IO.MemoryStream(System.Convert.FromBase64String(data));
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bf.Binder = new SavedDataBinder();
                return bf.Deserialize(mem) as T;
            }

           var uncompressedStr = string.Empty;
            try
            {
                var byteArray = System.Convert.FromBase64String(compressedData);
                uncompressedStr = UncompressString(byteArray);
            }
            catch(System.Exception ex)
            {
                // Text that is not valid Base64, or that fails to decompress, logs an error and
                // returns null.
                Debug.LogError("keyname = " + keyName + " - error = " + ex.Message);
                return null;
            }

            Newtonsoft.Json.JsonSerializerSettings tempSettings = null;
            if (listMethod == true)
            {
                tempSettings =
                new Newtonsoft.Json.JsonSerializerSettings()
                {
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };
            }
            else
            {
                tempSettings =
                new Newtonsoft.Json.JsonSerializerSettings()
                {
                    ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace,
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };
            }
            try
            {
                loaded = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(uncompressedStr,tempSettings);
            }
            catch(System.Exception ex)
            {
				// A JSON error logs the whole decompressed text and returns null.
				Debug.LogError("playerPresLoadSave Exception " + keyName + " " + uncompressedStr + " " + ex.Message);
                loaded = null;
            }
            return loaded;
        }
        catch (System.Exception ex)
        {
            // Any other failure, including a type refused by SavedDataBinder, is logged and
            // returns null.
            Debug.LogError("keyname = " + keyName + " - error = " + ex.Message);
            return null;
        }
    }

    // RETURNS Byte Array of Compressed String
    public static byte[] CompressString(string s)
    {
        using (var memoryStream = new System.IO.MemoryStream())
        {
            System.IO.Stream stream;
            // Raw deflate at the highest compression level. UncompressString reads the same format
            // back.
            stream = new BestHTTP.Decompression.Zlib.DeflateStream(memoryStream, BestHTTP.Decompression.Zlib.CompressionMode.Compress, BestHTTP.Decompression.Zlib.CompressionLevel.BestCompression);
            BestHTTP.Decompression.Zlib.ZlibBaseStream.CompressString(s, stream);
            return memoryStream.ToArray();
        }
    }

    // RETURNS String result of Uncompressed Byte Array
    public static string UncompressString(byte[] compressed)
    {
        using (var msInput = new System.IO.MemoryStream(compressed))
        {
            System.IO.Stream stream;
            stream = new BestHTTP.Decompression.Zlib.DeflateStream(msInput, BestHTTP.Decompression.Zlib.CompressionMode.Decompress);
            return BestHTTP.Decompression.Zlib.ZlibBaseStream.UncompressString(compressed, stream);
        }
    }

    // call this to save bool/int values (32 bit) for a licence that have a public_id associated
    public static bool SetBool(string keyName, bool value)
    {
        if (UnityEngine.PlayerPrefs.HasKey(keyName))
        {
            UnityEngine.PlayerPrefs.DeleteKey(keyName);
        }
        // GetBool later reads this scoped key with GetInt and treats only 1 as true.
        return PlayerPrefsX.SetBool(GetKeyNameUsingPublicID(keyName), value);
    }

    // call this to get bool/int values (32 bit) for a licence that have a public_id associated
    public static bool GetBool(string keyName)
    {
        string key = GetKeyNameUsingPublicID(keyName);
        if (UnityEngine.PlayerPrefs.HasKey(key))
        {
            return UnityEngine.PlayerPrefs.GetInt(key) == 1;
        }
        // If neither key exists, GetInt returns 0, so the result is false.
        return UnityEngine.PlayerPrefs.GetInt(keyName) == 1;
    }

    // call this to save bool/int values (32 bit) for a licence that have a public_id associated
    public static void SetInt(string keyName, int value)
    {
        if (UnityEngine.PlayerPrefs.HasKey(keyName))
        {
            UnityEngine.PlayerPrefs.DeleteKey(keyName);
        }
        UnityEngine.PlayerPrefs.SetInt(GetKeyNameUsingPublicID(keyName), value);
    }

    // call this to get bool/int values (32 bit) for a licence that have a public_id associated
    public static int GetInt(string keyName, int defaultValue = 0)
    {
        string key = GetKeyNameUsingPublicID(keyName);
        // Reads the scoped key first, then the plain key, and falls back to defaultValue.
        if (UnityEngine.PlayerPrefs.HasKey(key))
        {
            return UnityEngine.PlayerPrefs.GetInt(key);
        }
        if (UnityEngine.PlayerPrefs.HasKey(keyName))
        {
            return UnityEngine.PlayerPrefs.GetInt(keyName);
        }
        return defaultValue;
    }

    public static bool HasKey( string keyName)
    {
        string key = GetKeyNameUsingPublicID(keyName);
        // Returns true when either the scoped key or the plain key exists. The prefixed key
        // without the id is not checked.
        if (UnityEngine.PlayerPrefs.HasKey(key))
        {
            return true;
        }
        else
        {
            return UnityEngine.PlayerPrefs.HasKey( keyName);
        }
    }

    public static string GetString(string keyName, string defaultValue = null)
    {
        string key = GetKeyNameUsingPublicID(keyName);
        if (UnityEngine.PlayerPrefs.HasKey(key))
        {
            return UnityEngine.PlayerPrefs.GetString(key);
        }
        if (UnityEngine.PlayerPrefs.HasKey(keyName))
        {
            return UnityEngine.PlayerPrefs.GetString(keyName);
        }
        return defaultValue;
    }

    // call this to save string values for a licence that have a public_id associated
    public static void SetString(string keyName, string value)
    {
        // Deleting the plain key first leaves only the scoped form, which GetString reads before
        // the plain one.
        if (UnityEngine.PlayerPrefs.HasKey(keyName))
        {
            UnityEngine.PlayerPrefs.DeleteKey(keyName);
        }
        UnityEngine.PlayerPrefs.SetString(GetKeyNameUsingPublicID(keyName), value);
    }
}
