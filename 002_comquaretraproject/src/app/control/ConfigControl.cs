/*
 * Reads typed game settings from the GameConfigData table, with one GetSafe overload per result
 * type. The type of the default argument picks the overload, so pass 5L, not 5, to get a long.
 * Each overload finds the record by casting the GameConfig key to short and returns the field that
 * matches the requested type. For numbers and colours it falls back to a related field with a
 * cast. Otherwise it logs a warning and returns the default, and exceptions thrown during the
 * lookup or conversion are caught and turned into the default as well.
 */
using System;

using UnityEngine;

using Ext.Unity3D;

using com.quaretra.project.client.model.asset;
using com.quaretra.project.client.model.type;
using com.quaretra.project.client.storage;

namespace com.quaretra.project.app.control {

    public static class ConfigControl {

        /// <summary>
        /// Prefers integerValue. A record holding only a float is truncated toward zero, so 2.9
        /// gives 2 and -2.9 gives -2.
        /// </summary>
        public static int GetSafe(int defaultValue, GameConfig key) {
            try {
                // The enum key is narrowed to short to match the storage key type. A null record
                // means there is no row for that key.
                GameConfigData data = Storage<short, GameConfigData>.Find((short)key);
                if (data != null) {
                    if (data.integerValue.HasValue) {
                        return data.integerValue.Value;
                    } else if (data.floatValue.HasValue) {
                        int value = (int)data.floatValue.Value;
                        return value;
                    } else {
                        Debug.LogWarningFormat(
                            "GameConfigData.integerValue.HasValue = false\nGameConfigData.floatValue.HasValue = false\nkey : {0}, defaultValue : {1}",
                            key, defaultValue
                        );
                    }
                } else {
                    Debug.LogWarningFormat(
                        "GameConfigData = null\nkey : {0}, defaultValue : {1}",
                        key, defaultValue
                    );
                }
            } catch(Exception e) {
                // Also catches failures from the storage lookup itself, so a broken table yields
                // defaultValue instead of an exception.
                Debug.LogWarning(e);
            }
            return defaultValue;
        }


        /// <summary>
        /// Same priority as the int overload. An integer value widens to long without loss, while a
        /// float value is truncated toward zero.
        /// </summary>
        public static long GetSafe(long defaultValue, GameConfig key) {
            try {
                GameConfigData data = Storage<short, GameConfigData>.Find((short)key);
                if (data != null) {
                    if (data.integerValue.HasValue) {
                        return data.integerValue.Value;
                    } else if (data.floatValue.HasValue) {
                        long value = (long)data.floatValue.Value;
                        return value;
                    } else {
                        Debug.LogWarningFormat(
                            "GameConfigData.integerValue.HasValue = false\nGameConfigData.floatValue.HasValue = false\nkey : {0}, defaultValue : {1}",
                            key, defaultValue
                        );
                    }
                } else {
                    Debug.LogWarningFormat(
                        "GameConfigData = null\nkey : {0}, defaultValue : {1}",
                        key, defaultValue
                    );
                }
            } catch(Exception e) {
                Debug.LogWarning(e);
            }
            return defaultValue;
        }


        /// <summary>
        /// Both branches narrow to short. In the default unchecked context an integer outside
        /// -32768..32767 wraps instead of failing, e.g. 40000 becomes -25536.
        /// </summary>
        public static short GetSafe(short defaultValue, GameConfig key) {
            try {
                GameConfigData data = Storage<short, GameConfigData>.Find((short)key);
                if (data != null) {
                    if (data.integerValue.HasValue) {
                        return (short)data.integerValue.Value;
                    } else if (data.floatValue.HasValue) {
                        short value = (short)data.floatValue.Value;
                        return value;
                    } else {
                        Debug.LogWarningFormat(
                            "GameConfigData.integerValue.HasValue = false\nGameConfigData.floatValue.HasValue = false\nkey : {0}, defaultValue : {1}",
                            key, defaultValue
                        );
                    }
                } else {
                    Debug.LogWarningFormat(
                        "GameConfigData = null\nkey : {0}, defaultValue : {1}",
                        key, defaultValue
                    );
                }
            } catch(Exception e) {
                Debug.LogWarning(e);
            }
            return defaultValue;
        }


        /// <summary>
        /// Reverses the numeric priority: floatValue first and integerValue only as a fallback, so
        /// a record holding both answers with its float.
        /// </summary>
        public static float GetSafe(float defaultValue, GameConfig key) {
            try {
                GameConfigData data = Storage<short, GameConfigData>.Find((short)key);
                if (data != null) {
                    if (data.floatValue.HasValue) {
                        return data.floatValue.Value;
                    } else if (data.integerValue.HasValue) {
                        // Large integers lose precision here, because float represents integers
                        // exactly only up to 16777216.
                        float value = (float)data.integerValue.Value;
                        return value;
                    } else {
                        Debug.LogWarningFormat(
                            "GameConfigData.floatValue.HasValue = false\nGameConfigData.integerValue.HasValue = false\nkey : {0}, defaultValue : {1}",
                            key, defaultValue
                        );
                    }
                } else {
                    Debug.LogWarningFormat(
                        "GameConfigData = null\nkey : {0}, defaultValue : {1}",
                        key, defaultValue
                    );
                }
            } catch(Exception e) {
                Debug.LogWarning(e);
            }
            return defaultValue;
        }


        /// <summary>
        /// The float field is widened, so its stored binary value shows through: 0.1f reads back as
        /// about 0.100000001490116, not 0.1.
        /// </summary>
        public static double GetSafe(double defaultValue, GameConfig key) {
            try {
                GameConfigData data = Storage<short, GameConfigData>.Find((short)key);
                if (data != null) {
                    if (data.floatValue.HasValue) {
                        return data.floatValue.Value;
                    } else if (data.integerValue.HasValue) {
                        double value = (double)data.integerValue.Value;
                        return value;
                    } else {
                        Debug.LogWarningFormat(
                            "GameConfigData.floatValue.HasValue = false\nGameConfigData.integerValue.HasValue = false\nkey : {0}, defaultValue : {1}",
                            key, defaultValue
                        );
                    }
                } else {
                    Debug.LogWarningFormat(
                        "GameConfigData = null\nkey : {0}, defaultValue : {1}",
                        key, defaultValue
                    );
                }
            } catch(Exception e) {
                Debug.LogWarning(e);
            }
            return defaultValue;
        }


        /// <summary>
        /// An empty stored string counts as missing and is never returned. Only defaultValue can
        /// come back empty or null.
        /// </summary>
        public static string GetSafe(string defaultValue, GameConfig key) {
            try {
                GameConfigData data = Storage<short, GameConfigData>.Find((short)key);
                if (data != null) {
                    if (!string.IsNullOrEmpty(data.stringValue)) {
                        return data.stringValue;
                    } else {
                        Debug.LogWarningFormat(
                            "GameConfigData.stringValue = null or empty\nkey : {0}, defaultValue : {1}",
                            key, defaultValue
                        );
                    }
                } else {
                    Debug.LogWarningFormat(
                        "GameConfigData = null\nkey : {0}, defaultValue : {1}",
                        key, defaultValue
                    );
                }
            } catch(Exception e) {
                Debug.LogWarning(e);
            }
            return defaultValue;
        }


        /// <summary>
        /// Only booleanValue is consulted. Numeric and string fields are not converted to bool.
        /// </summary>
        public static bool GetSafe(bool defaultValue, GameConfig key) {
            try {
                GameConfigData data = Storage<short, GameConfigData>.Find((short)key);
                if (data != null) {
                    if (data.booleanValue.HasValue) {
                        return data.booleanValue.Value;
                    } else {
                        Debug.LogWarningFormat(
                            "GameConfigData.booleanValue.HasValue = false\nkey : {0}, defaultValue : {1}",
                            key, defaultValue
                        );
                    }
                } else {
                    Debug.LogWarningFormat(
                        "GameConfigData = null\nkey : {0}, defaultValue : {1}",
                        key, defaultValue
                    );
                }
            } catch(Exception e) {
                Debug.LogWarning(e);
            }
            return defaultValue;
        }


        /// <summary>
        /// A colour may be stored as an integer or as a hexadecimal string. The integer wins when
        /// both are present.
        /// </summary>
        public static Color32 GetSafe(Color32 defaultValue, GameConfig key) {
            try {
                GameConfigData data = Storage<short, GameConfigData>.Find((short)key);
                if (data != null) {
                    if (data.integerValue.HasValue) {
                        // The integer is reinterpreted as uint before ToColor32, so under
                        // unchecked conversion a negative value keeps its bit pattern (-1 becomes
                        // 0xFFFFFFFF).
                        return ((uint)data.integerValue.Value).ToColor32();
                    } else if (!string.IsNullOrEmpty(data.stringValue)) {
                        // Parses the text in base 16. Text that is not valid hex throws
                        // FormatException, and a value wider than 32 bits throws
                        // OverflowException. Both are caught below and give defaultValue.
                        return Convert.ToUInt32(data.stringValue, 16).ToColor32();
                    } else {
                        Debug.LogWarningFormat(
                            "GameConfigData.integerValue.HasValue = false\nGameConfigData.stringValue = null or empty\nkey : {0}, defaultValue : {1}",
                            key, defaultValue
                        );
                    }
                } else {
                    Debug.LogWarningFormat(
                        "GameConfigData = null\nkey : {0}, defaultValue : {1}",
                        key, defaultValue
                    );
                }
            } catch(Exception e) {
                Debug.LogWarning(e);
            }
            return defaultValue;
        }

    }

}
