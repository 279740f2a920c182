/*
 * Contracts between a web view and the game: one side supplies login data, handles URI parts and
 * registers named actions, while the view wires its back and close buttons, toggles its root,
 * builds itself from query pairs and checks load states.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System;

namespace Webview
{
    public interface IWebviewCustom
    {
        string[] GetLoginData();
        void ProcessUriData(WebviewRoot root, string[] uriArray);
        void SetCustomAction(string[] nameArray, Action action);
        void DelCustomAction(string[] nameArray);
    }

    public interface IWebviewView
    {
        void SetBtnBackAction(Action action);
        void SetBtnCloseAction(Action action);
        void Init();
        void SetActiveRoot(bool active);
        void SetViewByQuery(Dictionary<string, string> dict);

        void CheckStateLoadingFail();
        bool CheckStateMessage(string msg);
    }
}
