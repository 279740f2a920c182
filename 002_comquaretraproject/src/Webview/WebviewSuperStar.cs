using System;
using System.Collections.Generic;
using UnityEngine;
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.contents;

namespace Webview
{
    /// <summary>
    /// The game side of the web view: the login data a page asks for, and the custom actions that a page's
    /// messages name.
    /// </summary>
    public class WebviewSuperStar : IWebviewCustom
    {
        private readonly Dictionary<string, Action> customActions = new Dictionary<string, Action>();

        /// <summary>
        /// The player's id, nickname and language code, for a page that asks with "req=data".
        /// </summary>
        public string[] GetLoginData()
        {
            return new string[] { UserControl.ObjectID.ToString(), UserControl.Nickname ?? "", LocaleControl.LanguageCode.ToString() };
        }

        /// <summary>
        /// A page's message names a custom action by its whole array.
        /// </summary>
        public void ProcessUriData(WebviewRoot root, string[] uriArray)
        {
            Action action;
            if (customActions.TryGetValue(ToKey(uriArray), out action))
            {
                action();
                return;
            }

            Debug.LogWarningFormat("Webview: no action for {0}", ToKey(uriArray));
        }

        public void SetCustomAction(string[] nameArray, Action action)
        {
            customActions[ToKey(nameArray)] = action;
        }

        public void DelCustomAction(string[] nameArray)
        {
            customActions.Remove(ToKey(nameArray));
        }

        private static string ToKey(string[] nameArray)
        {
            return string.Join("/", nameArray);
        }
    }
}
