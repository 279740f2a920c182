/*
 * Keeps the player's options in Unity PlayerPrefs, so each property reads or writes storage
 * directly and values persist between sessions with no cached copy. An unset key falls back to its
 * default: 0 for sync and calibration, false for low quality, -1 for quality.
 */
using UnityEngine;
using UnityEngine.UI;
using com.quaretra.project.app.view;

namespace com.quaretra.project.app
{
    public static class Setting
    {
        /// <summary>
        /// Nothing here limits Calibration to CALI_MIN..CALI_MAX; its setter stores whatever value
        /// it is given.
        /// </summary>
        public const float CALI_MIN = -0.2f;
        public const float CALI_MAX = 0.2f;
        public static int NoteSync
        {
            get
            {
                return PlayerPrefs.GetInt("setting_sync", 0);
            }
            set
            {
                PlayerPrefs.SetInt("setting_sync", value);
            }
        }
        public static float Calibration
        {
            get
            {
                return PlayerPrefs.GetFloat("setting_cali", 0f);
            }
            set
            {
                PlayerPrefs.SetFloat("setting_cali", value);
            }
        }
        public static bool IsLowQuality
        {
            get
            {
                // Only a stored 1 reads as true, so any other stored integer counts as false.
                return PlayerPrefs.GetInt("setting_lowq", 0) == 1;
            }
            set
            {
                PlayerPrefs.SetInt("setting_lowq", value ? 1 : 0);
            }
        }
        public static int Quality
        {
            get
            {
                return PlayerPrefs.GetInt("setting_quality", -1);
            }
            set
            {
                PlayerPrefs.SetInt("setting_quality", value);
            }
        }
    }
}
