using System;
using System.Collections.Generic;
using UnityEngine;

namespace Webview
{
    /// <summary>
    /// Opens pages in the web view of the first scene's WebviewRoot, which registers itself on Awake and is kept
    /// across scenes (a restart's new one replaces it), and holds the
    /// protocol in which the game and its pages pass string arrays.
    /// </summary>
    public static class WebviewManager
    {
        /// <summary>
        /// A string array passed as one query value: each item escaped, the items joined by ','.
        /// </summary>
        public class Protocol
        {
            public readonly List<string> nameList = new List<string> { "ss_protocol_unity" };

            public string StringArrayToThat(string[] array, string name)
            {
                if (array == null || nameList.Contains(name) == false)
                    return null;

                return string.Join(",", Array.ConvertAll(array, Uri.EscapeDataString));
            }

            /// <summary>
            /// null for a name that is no protocol of the game, or for no data.
            /// </summary>
            public string[] ThatToStringArray(string data, string name)
            {
                if (string.IsNullOrEmpty(data) || nameList.Contains(name) == false)
                    return null;

                return Array.ConvertAll(data.Split(','), Uri.UnescapeDataString);
            }
        }

        private static readonly Protocol protocol = new Protocol();
        private static WebviewRoot root;

        public static void SetRoot(WebviewRoot root)
        {
            if (WebviewManager.root && WebviewManager.root != root)
                UnityEngine.Object.Destroy(WebviewManager.root.gameObject);
            WebviewManager.root = root;
            UnityEngine.Object.DontDestroyOnLoad(root.gameObject);
        }

        public static Protocol GetProtocol()
        {
            return protocol;
        }

        /// <summary>
        /// onHide is called when the page is closed.
        /// </summary>
        public static void Show(string url, Action onHide = null)
        {
            if (root == null)
            {
                Debug.LogWarningFormat("Webview: no root to show {0}", url);
                return;
            }

            root.Show(url, onHide);
        }
    }
}
