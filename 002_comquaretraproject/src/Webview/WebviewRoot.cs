/*
 * Drives one native web view on this GameObject. Show adds a WebViewObject component on first use,
 * rewrites the URI's query and loads it, and Hide takes it down again. WebviewView supplies the
 * frame, buttons and state checks. WebviewManager supplies the protocol whose names are registered
 * with the web view and used to decode page messages. CallFromJS passes decoded data to the
 * WebviewCustom created in Awake, and keepUri remembers the last rewritten address for ShowRetry.
 */
using UnityEngine;
using System;
using System.Text;
using Ext.String;

namespace Webview
{
    public class WebviewRoot : MonoBehaviour
    {
        [SerializeField]
        private WebviewView wvView;
        public WebviewView WvView { get { return wvView; } set { wvView = value; } }

        private WebViewObject wvObject;
        private IWebviewCustom wvCustom;

        private string keepUri;

        private Action onHide = null;

        /// <summary>
        /// Registers this root with WebviewManager and wires the view's back and close buttons to
        /// Back and Hide; with no wvView assigned, the buttons stay unbound.
        /// </summary>
        void Awake()
        {
            wvCustom = new WebviewCustom();
            WebviewManager.SetRoot(this);

            if (wvView != null)
            {
                wvView.SetBtnBackAction(Back);
                wvView.SetBtnCloseAction(Hide);
            }
        }

        void OnDestroy()
        {
            keepUri = null;
            onHide = null;
        }

        /// <summary>
        /// False until a web view object exists; after that it reports the object's current
        /// visibility.
        /// </summary>
        public bool IsShow
        {
            get
            {
                if (wvObject == null)
                    return false;

                return wvObject.GetVisibility();
            }
        }

        public bool CanGoBack
        {
            get
            {
                if (wvView == null)
                    return false;

                return wvView.CanGoBack;
            }
        }
        
        public void Show(string uri, Action onHide = null)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return;
            }

            // The web view is created only on first use or after Hide destroyed it, and the view's
            // Init runs first each time.
            if (wvObject == null)
            {
                wvView.Init();
                CreateWebViewObject();
            }

            // Each Show replaces any earlier hide callback, even with null.
            this.onHide = onHide;
            // The rewritten URI is stored so ShowRetry can reload it without rewriting the query
            // again.
            keepUri = LoadURI(uri);

            wvObject.LoadURL(keepUri);
            wvView.SetActiveRoot(true);
            wvObject.SetVisibility(true);
        }

        public void ShowRetry()
        {
            // Does nothing until a Show has stored an address.
            if (string.IsNullOrEmpty(keepUri))
            {
                return;
            }

            if (wvObject == null)
            {
                wvView.Init();
                CreateWebViewObject();
            }

            wvObject.LoadURL(keepUri);
            wvView.SetActiveRoot(true);
            wvObject.SetVisibility(true);
        }

        public void Back()
        {
            if (wvObject == null)
                return;

            // Back navigation goes to the native object as the "back" action string.
            wvObject.EtcAction("back");
        }

        public void Hide()
        {
            // The view frame is hidden even when no web view object exists.
            wvView.SetActiveRoot(false);

            if (wvObject == null)
                return;

            wvObject.SetVisibility(false);

            // onHide is kept after it runs, so a later Hide with a live web view calls it again.
            if (onHide != null)
            {
                onHide();
            }

            // If the callback made the web view visible again, for example through Show or
            // ShowRetry, the object is kept. Otherwise the component is destroyed and dropped, so
            // the next Show builds a fresh one.
            if (wvObject.GetVisibility())
                return;

            Destroy(wvObject);
            wvObject = null;
        }

        public void CallOnError(string message)
        {
            // The message text is ignored; only the view's loading-failure state is updated.
            wvView.CheckStateLoadingFail();
        }

        public void CallFromJS(string message)
        {
            // The view gets the first chance at the message; if it handles it, no protocol data is
            // processed.
            if (wvView.CheckStateMessage(message))
                return;

            var info = UriQuery.Parse(message);

            var keyValues = info.keyValues;
            var nameList = WebviewManager.GetProtocol().nameList;

            // Names are checked in the protocol's nameList order. Every name present whose value
            // decodes to a non-null array is passed on, so one message can lead to several
            // ProcessUriData calls.
            for (int i = 0; i < nameList.Count; ++i)
            {
                string data;
                if (keyValues.TryGetValue(nameList[i], out data) == false)
                    continue;

                var dataArray = WebviewManager.GetProtocol().ThatToStringArray(data, nameList[i]);
                if (dataArray == null)
                    continue;

                wvCustom.ProcessUriData(this, dataArray);
            }
        }

        private void CreateWebViewObject()
        {
            wvObject = gameObject.AddComponent<WebViewObject>();
            
            // The web view is sized to the full real screen resolution.
            int width = (int)ScreenEx.Real.x;
            int height = (int)ScreenEx.Real.y;

            wvObject.Init_Ext(
                width,
                height,
                WebviewManager.GetProtocol().nameList.ToArray(),
                null,
                null,
                true
            );

            // One margin is 64 scaled by ScreenEx.Ratio, so a ratio of 1.5 gives 96; the other
            // margins are zero.
            wvObject.SetMargins_Ext(width, height, 0, (int)(64f * ScreenEx.Ratio), 0, 0);
        }

        private string LoadURI(string uri)
        {
            var info = UriQuery.Parse(uri, true);
            var keyValues = info.keyValues;

            // The view configures itself from the query before any parameter is rewritten.
            wvView.SetViewByQuery(keyValues);

            string req;
            // A req=data parameter is replaced with the login data encoded by the protocol under
            // ss_protocol_unity; all other values are kept.
            if (keyValues.TryGetValue("req", out req) && req == "data")
                keyValues["req"] = WebviewManager.GetProtocol().StringArrayToThat(wvCustom.GetLoginData(), "ss_protocol_unity");

            StringBuilder sb = new StringBuilder(info.headText);

            // Rebuilds the address as headText, then "?", then key=value pairs joined with "&", in
            // the dictionary's enumeration order and with no escaping. For example, head H with
            // a=1 and b=2 gives H?a=1&b=2, and no parameters give just H.
            var enumerator = keyValues.GetEnumerator();
            if (enumerator.MoveNext())
            {
                var current = enumerator.Current;
                sb.Append("?").Append(current.Key).Append("=").Append(current.Value);
            }
            while (enumerator.MoveNext())
            {
                var current = enumerator.Current;
                sb.Append("&").Append(current.Key).Append("=").Append(current.Value);
            }

            return sb.ToString();
        }

        public void SetCustomAction(string[] nameArray, Action action)
        {
            // wvCustom is set in Awake, so these calls do nothing before Awake has run.
            if (wvCustom == null)
                return;

            wvCustom.SetCustomAction(nameArray, action);
        }

        public void DelCustomAction(string[] nameArray)
        {
            if (wvCustom == null)
                return;

            wvCustom.DelCustomAction(nameArray);
        }
    }
}
