/*
 * Exposes Unity's persistent and temporary storage folders and, through Android Java interop, the
 * public Downloads folder, whose path is cached after the first successful lookup.
 */
using UnityEngine;

public static class UnityPath {
    public static string DocumentPath {
        get {
            return Application.persistentDataPath;
        }
    }

    public static string TempPath {
        get {
            return Application.temporaryCachePath;
        }
    }

    static string _PublicDownloadsPath;
    public static string PublicDownloadsPath {
        get {
            try {
                // The Java lookup runs again on each access until a non-empty path has been
                // cached.
                if(string.IsNullOrEmpty(_PublicDownloadsPath)) {
                    AndroidJavaClass enviroment = new AndroidJavaClass("android.os.Environment");
                    string DIRECTORY_DOWNLOADS = enviroment.GetStatic<string>("DIRECTORY_DOWNLOADS");
                    AndroidJavaObject downloadsDirectory = enviroment.CallStatic<AndroidJavaObject>("getExternalStoragePublicDirectory", DIRECTORY_DOWNLOADS);
                    string path = downloadsDirectory.Call<string>("getPath");

                    _PublicDownloadsPath = path;
                }
            }
            catch(System.Exception) {
            }

            // Any exception during the lookup is swallowed, so this returns null until a lookup
            // succeeds.
            return _PublicDownloadsPath;
        }
    }
}
