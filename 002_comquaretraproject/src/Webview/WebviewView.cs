using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Webview
{
    /// <summary>
    /// The frame around the web view: its title, back and close buttons, and the panel shown when a page
    /// fails to load. A page tells whether it can go back with the messages "canGoBack" and "cannotGoBack".
    /// </summary>
    public class WebviewView : MonoBehaviour, IWebviewView
    {
        [SerializeField]
        private GameObject root;
        [SerializeField]
        private Text title;
        [SerializeField]
        private Button btnBack;
        [SerializeField]
        private Button btnClose;
        [SerializeField]
        private GameObject loadingFail;

        public bool CanGoBack { get; private set; }

        void Awake()
        {
            // The frame shows only with a page.
            SetActiveRoot(false);
        }

        public void SetBtnBackAction(Action action)
        {
            btnBack.onClick.AddListener(() => action());
        }

        public void SetBtnCloseAction(Action action)
        {
            btnClose.onClick.AddListener(() => action());
        }

        public void Init()
        {
            CanGoBack = false;
            btnBack.gameObject.SetActive(false);
            loadingFail.SetActive(false);
        }

        public void SetActiveRoot(bool active)
        {
            root.SetActive(active);
        }

        /// <summary>
        /// The page's "title" names it in the frame.
        /// </summary>
        public void SetViewByQuery(Dictionary<string, string> dict)
        {
            string text;
            title.text = dict.TryGetValue("title", out text) ? Uri.UnescapeDataString(text) : "";
            loadingFail.SetActive(false);
        }

        public void CheckStateLoadingFail()
        {
            loadingFail.SetActive(true);
        }

        public bool CheckStateMessage(string msg)
        {
            switch (msg)
            {
                case "canGoBack": CanGoBack = true; break;
                case "cannotGoBack": CanGoBack = false; break;
                default: return false;
            }

            btnBack.gameObject.SetActive(CanGoBack);
            return true;
        }
    }
}
