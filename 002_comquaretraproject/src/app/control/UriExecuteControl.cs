/*
 * Turns a URI into an in-game action. For the "ss" scheme, the host picks a popup, store, scene,
 * relogin or message-list handler, and each handler reads its options from the query string. For
 * http and https, the address opens in the in-app web view after a short loading delay. Any other
 * scheme is only logged as a warning. Handlers report through the optional callback with Ok or
 * Cancel, usually once the popup closes or the scene has opened. The full-image popup can follow
 * its own link back into OpenUri, so one URI can chain into another action.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Ext.Collection;
using Ext.Unity3D.Cdn;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.scene;
using com.quaretra.project.app.control.contents;

namespace com.quaretra.project.app.control
{
    public static class UriExecuteControl
    {
        /// <summary>
        /// Result passed to the caller's callback; Cancel is reported when a popup is dismissed
        /// without its confirm button.
        /// </summary>
        public enum URI_RESULT
        {
            Ok = 0,
            Cancel,
        }

        /// <summary>
        /// Handle returned by the most recent full-image load; each OpenFullPopup call replaces it,
        /// and it is set to null when that popup is closed by either button.
        /// </summary>
        private static WWWFile.Result FullPopImageSaveResult;

        public static void OpenUri(Uri uri, Action<URI_RESULT> callback = null)
        {
            var scheme = uri.Scheme.ToLower();
            if (scheme == "ss")
            {
                var type = uri.Host.ToLower();
                switch (type)
                {
                    case "popup1": OpenPopup(uri.Query, callback); break;
                    case "fullpopup1": OpenFullPopup(uri.Query, callback); break;
                    case "store": OpenStorePopup(uri.Query, callback); break;
                    case "signup": OpenSignupPopup(uri.Query, callback); break;
                    case "selectmusic":
                    // Both selectmusic and leaguetip fall through to the same handler, so both
                    // open the music selection scene with the same query handling.
                    case "leaguetip": OpenSelectMusicScene(uri.Query, callback); break;
                    case "inventory": OpenInventoryScene(uri.Query, callback); break;
                    case "cardbook": OpenCardBookScene(uri.Query, callback); break;
                    case "postbox": OpenPostBoxPopup(uri.Query, callback); break;
                    case "relogin": Relogin(uri.Query, callback);break;
                    case "messagelist":
                        LoadingIndicator.Active();
                        // The loading indicator is cleared whatever the response is, and the
                        // caller's callback is not used on this path.
                        MessageControl.GetMessageList(true, (res) => { LoadingIndicator.Complete(); });
                        break;
                }
            }
            else if (scheme == "http" || scheme == "https")
            {
                OpenUrlSafe(uri.ToString(), 0.5f);
                // Ok is reported immediately, before the delayed web view has actually been shown.
                if (callback != null) callback(URI_RESULT.Ok);
            }
            else
            {
                Debug.LogWarning(string.Format("UNKNOWN URI:{0}", uri.ToString()));
            }
        }

        /// <summary>
        /// Shows the loading indicator, waits delay seconds, then hides the indicator and opens the
        /// URL in the web view; this method returns before any of that happens.
        /// </summary>
        public static void OpenUrlSafe(string url, float delay = 1f)
        {
            LoadingIndicator.Active();
            Wait.Active(delay, true, (_) =>
                {
                    LoadingIndicator.Complete();
                    Webview.WebviewManager.Show(url);
                }
            );
        }

        /// <summary>
        /// Builds a one-button notice from the icon, title, msg and btnok query keys. The three
        /// text values go through LocaleControl.TryParseString before display, while the icon value
        /// is used as given.
        /// </summary>
        private static void OpenPopup(string query, Action<URI_RESULT> callback)
        {
            var infos = Ext.String.UriQuery.ExtractKeyValues(query);
            Popup.Params param = new Popup.Params();
            param.icon = infos["icon"];
            param.title = LocaleControl.TryParseString(infos["title"]);
            param.message = LocaleControl.TryParseString(infos["msg"]);
            param.btnOkText = LocaleControl.TryParseString(infos["btnok"]);
            Popup.Open("System/Popup_Notice_1Btn", param
                , (pop, btn) =>
                {
                    if (callback != null) callback(btn.isOk ? URI_RESULT.Ok : URI_RESULT.Cancel);
                });
        }

        /// <summary>
        /// Shows a full-screen image popup whose picture comes from the imageurl key, optionally
        /// backed by a locally stored file named by the file key, and whose confirm button can
        /// follow the link key. The popup opens only after the image load reports back, whether it
        /// succeeded or not.
        /// </summary>
        private static void OpenFullPopup(string query, Action<URI_RESULT> callback)
        {
            string link;
            var infos = Ext.String.UriQuery.ExtractKeyValues(query);
            var imageUrl = infos["imageurl"];
            // The query part of the image URL is handed to the loader separately. When it is null,
            // the network location is created with its second argument true.
            var imageQueryText = Ext.String.UriQuery.ExtractQueryText(imageUrl);

            string fileName;
            string staticPath;
            if (infos.TryGetValue("file", out fileName))
            {
                // Example: file=event01 gives the path PATH_FOLDER_IMAGE followed by
                // "fullpop/event01.i.bytes".
                staticPath = string.Format("{0}fullpop/{1}.i.bytes", AssetControl.PATH_FOLDER_IMAGE, fileName);
            }
            else
            {
                fileName = null;
                staticPath = null;
            }

            // Without a link key, link stays null, so pressing confirm only reports Ok instead of
            // dispatching another URI.
            if (!infos.TryGetValue("link", out link)) link = null;

            // The indicator stays up until onComplete runs, that is, until the image load
            // finishes.
            LoadingIndicator.Active();
            WWWFile.OnResultCallback onComplete = (ret) =>
            {
                LoadingIndicator.Complete();
                var param = new Popup.Params();
                param.useBtnX = true;
                param.btnOkIsImage = true;
                // A failed load still opens the popup, just without a texture.
                param.imageTexture = ret.Value.IsSucceed ? ret.Value.Texture : null;
                param.imageTextureNativeSize = true;

                Popup.Open("System/Popup_Full_Image", param,
                    (pop, btn) =>
                    {
                        FullPopImageSaveResult = null;
                        if (btn.isOk)
                        {
                            // The link is parsed as a new Uri and dispatched through OpenUri, so
                            // the follow-up action decides what callback receives. A malformed
                            // link makes the Uri constructor throw.
                            if (!string.IsNullOrEmpty(link))
                                OpenUri(new Uri(link), callback);
                            else
                            {
                                if (callback != null) callback(URI_RESULT.Ok);
                            }
                        }
                        else
                        {
                            if (callback != null) callback(URI_RESULT.Cancel);
                        }
                    });
            };
            // With a static path, the loader is given both the local file path and a location
            // built from that path and the URL, with ORDER.Auto. Without one, it loads straight
            // from the network URL. Both branches save with the FullPopImage flag and finish in
            // the same onComplete.
            if (!string.IsNullOrEmpty(staticPath))
            {
                FullPopImageSaveResult = WWWFile.LoadFrom_File_or_Location(
                     WWWFile.TYPE.TEXTURE
                   , staticPath
                   , imageQueryText
                   , WWWFile.Location.CreateAuto(staticPath, imageUrl, imageQueryText)
                   , (uint)WWWFile.SAVE_FLAG.FullPopImage
                   , WWWFile.ORDER.Auto
                   , onComplete);
            }
            else
            {
                FullPopImageSaveResult = WWWFile.LoadFrom_Location(WWWFile.TYPE.TEXTURE
                    , WWWFile.Location.CreateNet(imageUrl, (imageQueryText == null))
                    , (uint)WWWFile.SAVE_FLAG.FullPopImage
                    , WWWFile.ORDER.Auto
                    , onComplete);
            }
        }

        /// <summary>
        /// Picks a store tab, records a tracking event and opens the store. The default is the
        /// recommend tab, falling back to diamond when the refreshed recommend list is empty. A
        /// type key then overrides the default case-insensitively; for example, type=GoldStore
        /// selects RhythmPoint with the id shopRhythmPoint. Unrecognised types keep the default.
        /// </summary>
        private static void OpenStorePopup(string query, Action<URI_RESULT> callback)
        {
            var infos = Ext.String.UriQuery.ExtractKeyValues(query);

            var popupType = StorePopup.TYPE.Recommend;
            string tjId = "shopRecommend";
            // The list is refreshed before its count is read, so the fallback reflects current
            // data.
            RecommendStoreControl.UpdateDisplayList();
            if (RecommendStoreControl.DisplayList.Count < 1)
            {
                popupType = StorePopup.TYPE.Diamond;
                tjId = "shopDiamond";
            }
            string t;
            if (infos.TryGetValue("type", out t))
            {
                switch (t.ToLower())
                {
                    case "recommend":
                    case "recommendstore":
                    case "recommendstoredata":
                        popupType = StorePopup.TYPE.Recommend;
                        tjId = "shopRecommend";
                        break;
                    case "cash":
                    case "cashstore":
                    case "cashstoredata":
                    case "diamond":
                    case "diamondstore":
                    case "diamondstoredata":
                        popupType = StorePopup.TYPE.Diamond;
                        tjId = "shopDiamond";
                        break;
                    case "gold":
                    case "goldstore":
                    case "goldstoredata":
                    case "rhythmpoint":
                    case "rhythmpointstore":
                    case "rhythmpointstoredata":
                        popupType = StorePopup.TYPE.RhythmPoint;
                        tjId = "shopRhythmPoint";
                        break;
                    case "ticket":
                    case "ticketstore":
                    case "ticketstoredata":
                    case "playticket":
                    case "playticketstore":
                    case "playticketstoredata":
                    case "headphone":
                    case "headphonestore":
                    case "headphonestoredata":
                        popupType = StorePopup.TYPE.Headphone;
                        tjId = "shopHeadphone";
                        break;
                    case "card":
                    case "cardstore":
                    case "cardstoredata":
                        popupType = StorePopup.TYPE.CardPack;
                        tjId = "shopCard";
                        break;
                    case "cardinvenexpand":
                    case "cardinvenexpandstore":
                    case "cardinvenexpandstoredata":
                        popupType = StorePopup.TYPE.InvenExpand;
                        // An empty id makes the tracking step below skip this tab.
                        tjId = string.Empty;
                        break;
                }
            }
            if (!string.IsNullOrEmpty(tjId))
            {    
                TapjoyControl.TrackEvent("04_flow", tjId, "eventBanner", null, "quantity", 1, null, 0, null, 0);
            }
            // Callback always receives Ok when the store closes; this handler has no Cancel path.
            StoreAssist.Open(popupType, () => { if (callback != null) callback(URI_RESULT.Ok); });
        }

        private static void OpenSignupPopup(string query, Action<URI_RESULT> callback)
        {
            // Maps the sign-up outcome to Ok or Cancel; the query is not used.
            SignUpAssist.Open((isOk) => { if (callback != null) callback(isOk ? URI_RESULT.Ok : URI_RESULT.Cancel); });
        }

        private static void OpenPostBoxPopup(string query, Action<URI_RESULT> callback)
        {
            // Maps the message box popup's closing button to Ok or Cancel; the query is not used.
            MessageAssist.Open((pop, btn) => { if (callback != null) callback(btn.isOk ? URI_RESULT.Ok : URI_RESULT.Cancel); });
        }

        /// <summary>
        /// Sets the forced music code and difficulty from the query, then opens the select-music
        /// scene. If music is missing or does not parse as a short, the forced code is reset to -1.
        /// If difficult is missing or does not parse, the current difficulty is left unchanged.
        /// </summary>
        private static void OpenSelectMusicScene(string query, Action<URI_RESULT> callback)
        {
            var infos = Ext.String.UriQuery.ExtractKeyValues(query);
            if (infos != null)
            {
                string tmpStr;
                if (infos.TryGetValue("music", out tmpStr))
                {
                    short musicCode;
                    if (short.TryParse(tmpStr, out musicCode))
                        GameControl.ForceSelectedMusicCode = musicCode;
                    else
                        GameControl.ForceSelectedMusicCode = -1;
                }
                else
                    GameControl.ForceSelectedMusicCode = -1;
                
                short difficult;
                if (infos.TryGetValue("difficult", out tmpStr))
                {
                    // The parsed number is cast straight to Difficult without a range check.
                    if (short.TryParse(tmpStr, out difficult))
                        GameControl.SelectedDifficult = (client.model.type.Difficult) difficult;
                }
            }
            // The escape-title flag is cleared before the scene switch; the other scene handlers
            // follow the same pattern.
            if (ViewControl.IsEscapeTitle) ViewControl.IsEscapeTitle = false;
            LoadingIndicator.Active();
            SceneControl.OpenScene(SceneControl.SCENE_TYPE.SelectMusic, () => { if (callback != null) callback(URI_RESULT.Ok); });
        }

        private static void OpenInventoryScene(string query, Action<URI_RESULT> callback)
        {
            var infos = Ext.String.UriQuery.ExtractKeyValues(query);
            string teamCode;
            short teamCodeShort;
            // The team filter is applied only when team parses as a short; otherwise the previous
            // SelectedGroupCode stays.
            if (infos != null && infos.TryGetValue("team", out teamCode)  && short.TryParse(teamCode, out teamCodeShort))
            {
                InventoryControl.SelectedGroupCode = teamCodeShort;
            }

            if (ViewControl.IsEscapeTitle) ViewControl.IsEscapeTitle = false;
            LoadingIndicator.Active();
            SceneControl.OpenScene(SceneControl.SCENE_TYPE.Inventory, () => { if (callback != null) callback(URI_RESULT.Ok); });
        }


        private static void OpenCardBookScene(string query, Action<URI_RESULT> callback)
        {
            // The card book is pointed at MyInfo before the scene opens, replacing whatever
            // SharedInfo held.
            CardBookControl.SharedInfo = CardBookControl.MyInfo;

            if (ViewControl.IsEscapeTitle) ViewControl.IsEscapeTitle = false;

            // Unlike the store, this event id is fixed and sent on every call.
            TapjoyControl.TrackEvent("04_flow", "cardBook", "eventBanner", null, "quantity", 1, null, 0, null, 0);
            LoadingIndicator.Active();
            SceneControl.OpenScene(SceneControl.SCENE_TYPE.CardBook, () => { if (callback != null) callback(URI_RESULT.Ok); });
        }

        /// <summary>
        /// Runs an automatic login, then moves to the lobby. On Ok with rewards, the reward popup
        /// is filled and shown first, and the lobby opens after it closes. On Ok with no rewards,
        /// the lobby opens directly. Any other result shows a notice whose button calls
        /// Restart.Open, and callback is never invoked on that path.
        /// </summary>
        private static void Relogin(string query, Action<URI_RESULT> callback)
        {
            LoadingIndicator.Active();
            LoginControl.LoginAuto(
                (result, rewards) =>
                {
                    LoadingIndicator.Complete();
                    switch (result)
                    {
                        case com.quaretra.project.app.control.based.API_RESULT.Ok:
                            {
                                if (rewards != null)
                                {
                                    // Clears any queued rewards so that only this login's rewards
                                    // are shown.
                                    ProvideControl.Clear();
                                    ProvideControl.AddRewards(rewards, string.Empty);
                                    string title = LocaleControl.GetString(30121001);
                                    string desc = LocaleControl.GetString(30122001);
                                    string okDesc = LocaleControl.GetString(30124001);
                                    ProvideControl.AddParams(new ProvideControl.Param(ProvideControl.TYPE.All, title, desc, okDesc));
                                    ProvideControl.Open(
                                        () =>
                                        {
                                            if (ViewControl.IsEscapeTitle) ViewControl.IsEscapeTitle = false;
                                            SceneControl.OpenScene(SceneControl.SCENE_TYPE.Lobby, () => { if (callback != null) callback(URI_RESULT.Ok); });
                                        }
                                        , string.Empty
                                    );
                                }
                                else
                                {
                                    if (ViewControl.IsEscapeTitle) ViewControl.IsEscapeTitle = false;
                                    SceneControl.OpenScene(SceneControl.SCENE_TYPE.Lobby, () => { if (callback != null) callback(URI_RESULT.Ok); });
                                }
                                break;
                            }
                        default:
                            {
                                Popup.Params param = new Popup.Params();
                                param.icon = LocaleControl.GetString(142101001);
                                param.title = LocaleControl.GetString(142102001);
                                param.message = LocaleControl.GetString(142103001);
                                param.btnOkText = LocaleControl.GetString(142104001);
                                Popup.Open("System/Popup_Notice_1Btn", param
                                    , (pop, btn) =>
                                    {
                                        Restart.Open();
                                    });
                                break;
                            }
                    }
                });
        }

    }
}
