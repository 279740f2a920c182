/*
 * Drives the in-game message box. Open first runs the help flow for the message state. When that
 * finishes, it fetches the message list, saves it for the client and opens a list popup built from
 * MessageControl.DisplayList. The popup calls back into the private handlers to receive all
 * attachments, receive or delete one message, or open a message's detail popup. Those handlers
 * hide the popup while a server call runs, then fetch the list again and rebuild the popup's data
 * from MessageControl, whose DisplayList and Map are the state every handler reads. One static
 * instance owns the handlers until Close clears it.
 */
using com.quaretra.project.app.control;
using com.quaretra.project.app.control.based;
using com.quaretra.project.app.control.contents;
using com.quaretra.project.app.view;
using com.quaretra.project.app.view.popup;
using com.quaretra.project.app.view.sub;
using com.quaretra.project.client.model.type;
using Ext.String;
using Ext.Unity3D.Cdn;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace com.quaretra.project.app.scene
{
    public class MessageAssist
    {
        /// <summary>
        /// Created on the first Open and reused by later opens until Close resets it; the popup
        /// handlers are bound to this object's methods.
        /// </summary>
        private static MessageAssist Instance = null;

        /// <summary>
        /// The optional callback is handed to Popup.Open for the list popup, not to the help flow.
        /// </summary>
        public static void Open(Popup.OnResultCallback callback = null)
        {
            if (Instance == null)
            {
                Instance = new MessageAssist();
            }

            // The list request and popup only start once HelpAssist invokes this completion
            // callback.
            HelpAssist.Open(HelpControl.STATE.Message,
            () => {
                Instance.Start(callback);
            });
        }

        public static void Close()
        {
            Instance = null;
        }

        /// <summary>
        /// A failed list request only completes the loading indicator, so no popup opens and the
        /// callback is never passed on.
        /// </summary>
        private void Start(Popup.OnResultCallback callback)
        {
            LoadingIndicator.ActiveWithSmooth();
            MessageControl.GetMessageList(true, (API_RESULT result) =>
            {
                LoadingIndicator.Complete();
                if (result != API_RESULT.Ok)
                {
                    return;
                }
                // The list is saved for the client before the params are read from MessageControl,
                // the same order UpdateMessage keeps.
                MessageControl.MessageListSaveForClient();
                MessageListPopup.Params popParam = MessageDataToMessageParam();
                Popup.Open("Custom/Popup_Message_List", popParam, callback);
            });
        }

        /// <summary>
        /// Builds a fresh params object with one item per DisplayList entry, so index i of
        /// itemParamsArray matches index i of DisplayList; an empty list gives a zero-length array.
        /// The four click handlers are bound to this instance, so every rebuild reconnects them.
        /// </summary>
        private MessageListPopup.Params MessageDataToMessageParam()
        {
            MessageListPopup.Params popParam = new MessageListPopup.Params();
            popParam.icon = LocaleControl.GetString(70401001);
            popParam.title = LocaleControl.GetString(70402001);
            popParam.emptyText = LocaleControl.GetString(70403009);
            popParam.noticeText = LocaleControl.GetString(70403008);
            popParam.receiptText = LocaleControl.GetString(70504002);
            popParam.isReceipt = MessageControl.HasReceipt();
            popParam.itemParamsArray = new MessageItem.Params[MessageControl.DisplayList.Count];
            popParam.onClickedAllReceiptHandler = this.OnMessageItemAllReceipt;
            popParam.onClickedItemReceiptHandler = this.OnMessageItemReceipt;
            popParam.onClickedItemDeleteHandler = this.OnMessageItemDelete;
            popParam.onClickedItemDetailHandler = this.OnMessageItemDetail;
            DateTime currentTime = TimeControl.CurrentTime;
            var displayList = MessageControl.DisplayList;
            for (int i = 0; i < displayList.Count; i++)
            {
                MessageControl.Data msg = displayList[i];
                MessageItem.Params itemParam = new MessageItem.Params();
                itemParam.objectId = msg.ObjectID;
                itemParam.type = (int)msg.Type;
                itemParam.expiredTime = msg.ExpiredTime;
                // Gift messages format the sender into a localized template. Locale messages keep
                // a numeric string key in Subject, which int.Parse turns into a locale id and
                // throws on if it is not numeric. Any other message shows its Subject as stored.
                if (msg.IsGiftMsg)
                {
                    itemParam.subject = string.Format(LocaleControl.GetString(70204001), msg.Sender);
                }
                else
                {
                    if (msg.IsLocale)
                    {
                        itemParam.subject = LocaleControl.GetString(int.Parse(msg.Subject));
                    }
                    else
                    {
                        itemParam.subject = msg.Subject;
                    }
                }
                // The sender line is either the manager text or a template with the sender name
                // inserted, followed by the shared arrive-from suffix.
                StringBuilder textBuilder = new StringBuilder(1024);
                if (msg.IsManagerSend)
                {
                    textBuilder.Append(LocaleControl.GetString(70403006));
                }
                else
                {
                    textBuilder.AppendFormat(LocaleControl.GetString(70605001), msg.Sender);
                }
                string arriveFrom = LocaleControl.GetString(70403005);
                itemParam.sender = textBuilder.Append(arriveFrom).ToString();
                itemParam.isReceipt = msg.IsReceipt;
                itemParam.daysText = LocaleControl.GetString(70403001);
                itemParam.hoursText = LocaleControl.GetString(70403002);
                itemParam.minutesText = LocaleControl.GetString(70403003);
                itemParam.secondsText = LocaleControl.GetString(70403004);
                itemParam.expiredText = LocaleControl.GetString(70403007);
                // Returns the live current time on each call rather than the currentTime captured
                // above, so each item can count down its expiry while the popup stays open.
                itemParam.timeFunc = () => {
                    return TimeControl.CurrentTime;
                };
                popParam.itemParamsArray[i] = itemParam;
            }
            return popParam;
        }

        /// <summary>
        /// When nothing is left to receive, this only refreshes the list. Otherwise it hides the
        /// popup, takes every attachment in one server call and shows the reward screen.
        /// </summary>
        private void OnMessageItemAllReceipt(MessageListPopup messagePopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            bool hasReceipt = MessageControl.HasReceipt();
            if (!hasReceipt)
            {
                this.UpdateMessage(messagePopup);
                return;
            }

            messagePopup.Hide();
            LoadingIndicator.Active();
            MessageControl.TakeAttachmentAll((API_RESULT result, List<ProvideControl.Data> items) =>
            {
                LoadingIndicator.Complete();
                if (result != API_RESULT.Ok)
                {
                    return;
                }

                // A successful call that returns no items is treated as a full inventory. The
                // notice reopens the popup without refetching the list.
                if (items.Count < 1)
                {
                    //----------------------------------------------------
                    // 인벤토리 가득참
                    //----------------------------------------------------
                    ViewControl.OpenInventoryFullPopup(() => {
                        messagePopup.Show();
                    });

                    return;
                }
                // Clear comes first so rewards from an earlier claim are not shown again; the
                // rewards and the display param are then queued for ProvideControl.Open.
                ProvideControl.Clear();
                ProvideControl.AddRewards(items, string.Empty);
                string title = LocaleControl.GetString(70601001);
                string subTitle = LocaleControl.GetString(70602001);
                string btn = LocaleControl.GetString(70604001);
                ProvideControl.AddParams(new ProvideControl.Param(ProvideControl.TYPE.All, title, subTitle, btn, null));
                // After the reward screen closes, the list popup returns and the list is fetched
                // again so received messages show their new state.
                ProvideControl.Open(()=> {
                    messagePopup.Show();
                    this.UpdateMessage(messagePopup);
                }, string.Empty);
            });
        }

        /// <summary>
        /// Refetches and saves the list. When messagePopup is null, only the stored MessageControl
        /// data is refreshed, which is how the contents popup uses it.
        /// </summary>
        private void UpdateMessage(MessageListPopup messagePopup=null)
        {
            LoadingIndicator.Active();
            MessageControl.GetMessageList(true, (API_RESULT result) =>
            {
                LoadingIndicator.Complete();
                if (result != API_RESULT.Ok)
                {
                    return;
                }
                MessageControl.MessageListSaveForClient();
                if (messagePopup != null)
                {
                    messagePopup.SetData(this.MessageDataToMessageParam());
                }
            });
        }

        /// <summary>
        /// Receives one message's attachment by its objectId from MessageControl.Map. An expired
        /// message skips the server and only rebuilds the list from current data.
        /// </summary>
        private void OnMessageItemReceipt(long objectId, MessageListPopup messagePopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            DateTime currentTime = TimeControl.CurrentTime;
            MessageControl.Data msgData = MessageControl.Map[objectId];
            if (!msgData.IsExpired(currentTime))
            {
                //----------------------------------------------------
                // 인벤토리 확인하기
                //----------------------------------------------------
                if (msgData.IsCardProvideItem && msgData.Quantity != null &&
                    (InventoryControl.CardMap.Count + msgData.Quantity) > UserControl.CardInvenMaxCount) 
                {
                    // Reached when the message gives cards with a known Quantity and they would
                    // overflow the card inventory. For example, 98 cards + 3 against a maximum of
                    // 100 gives 101 > 100, so the inventory-full notice is shown instead of a
                    // server call. A null Quantity skips this check.
                    messagePopup.Hide();
                    ViewControl.OpenInventoryFullPopup(() => {
                        messagePopup.Show();
                    });
                    return;
                }

                messagePopup.Hide();
                LoadingIndicator.Active();
                // The message's IsInvenFullMsg flag is sent along with its id.
                MessageControl.TakeAttachment(msgData.IsInvenFullMsg, msgData.ObjectID, (API_RESULT result, List<ProvideControl.Data> items) =>
                {
                    LoadingIndicator.Complete();
                    if (result != API_RESULT.Ok)
                    {
                        return;
                    }
                    ProvideControl.Clear();
                    ProvideControl.AddRewards(items, string.Empty);
                    string title = LocaleControl.GetString(70601001);
                    string subTitle = LocaleControl.GetString(70602001);
                    string btn = LocaleControl.GetString(70604001);
                    ProvideControl.AddParams(new ProvideControl.Param(ProvideControl.TYPE.All, title, subTitle, btn, null));
                    ProvideControl.Open(()=> {
                        messagePopup.Show();
                        this.UpdateMessage(messagePopup);
                    }, string.Empty); 
                });
            }
            else
            {
                // Expired: the list is rebuilt locally so the item shows its expired state.
                messagePopup.SetData(this.MessageDataToMessageParam());
            }
        }

        /// <summary>
        /// Deletes a live message on the server, then refetches the list. On failure the popup
        /// stays hidden and only the loading indicator completes.
        /// </summary>
        private void OnMessageItemDelete(long objectId, MessageListPopup messagePopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            DateTime currentTime = TimeControl.CurrentTime;
            MessageControl.Data msgData = MessageControl.Map[objectId];
            if (!msgData.IsExpired(currentTime))
            {
                messagePopup.Hide();
                LoadingIndicator.Active();
                MessageControl.Delete(msgData.ObjectID, (result) =>
                {
                    LoadingIndicator.Complete();
                    if (result != API_RESULT.Ok)
                    {
                        return;
                    }
                    messagePopup.Show();
                    this.UpdateMessage(messagePopup);
                });
            }
            else
            {
                messagePopup.SetData(this.MessageDataToMessageParam());
            }
        }

        /// <summary>
        /// Opens the detail popup for a live message. The text comes from a localized template for
        /// gifts, from a locale id parsed out of Description, or from JSON in Description via
        /// ReadJSON, which also gives the image path and URI. An empty Description leaves all three
        /// null.
        /// </summary>
        private void OnMessageItemDetail(long objectId, MessageListPopup messagePopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            DateTime currentTime = TimeControl.CurrentTime;
            MessageControl.Data msgData = MessageControl.Map[objectId];
            if (!msgData.IsExpired(currentTime))
            {
                WWWFile.DownloadPath imageDownloadPath = null;
                Uri imageURI = null;
                string message = null;
                if (msgData.IsGiftMsg)
                {
                    message = LocaleControl.GetString(70203001);
                }
                else
                {
                    if (msgData.IsLocale)
                    {
                        message = LocaleControl.GetString(int.Parse(msgData.Description));
                    }
                    else if (!string.IsNullOrEmpty(msgData.Description))
                    {
                        MessageControl.ReadJSON(msgData.ObjectID, msgData.Description, out imageDownloadPath, out imageURI, out message);
                    }
                }
                // The one image path is preloaded before the contents popup opens, and the popup
                // is built inside the completion callback.
                List<WWWFile.DownloadPath> imageDownloadPathList = new List<WWWFile.DownloadPath>();
                imageDownloadPathList.Add(imageDownloadPath);
                messagePopup.Hide();
                LoadingIndicator.Active();
                AssetControl.PreloadTexture(imageDownloadPathList, () => {
                    LoadingIndicator.Complete();
                    MessageContentsPopup.Params popParam = new MessageContentsPopup.Params();
                    popParam.icon = LocaleControl.GetString(70501001);
                    popParam.title = LocaleControl.GetString(70502001);
                    popParam.receiptText = LocaleControl.GetString(70504001);
                    popParam.imageDownloadPath = imageDownloadPath;
                    popParam.imageURI = imageURI;
                    popParam.objectID = msgData.ObjectID;
                    popParam.expiredTime = msgData.ExpiredTime;
                    popParam.isReceipt = msgData.IsReceipt;
                    popParam.OnClickedReceiptHandler = this.OnMessageContentsItemReceipt;
                    popParam.OnClickedImageHandler = this.OnMessageDetailItemImage;
                    popParam.isGift = msgData.IsGiftMsg; // 선물함인가요?
                    // Gift messages get a quantity, defaulting to 0 when Quantity is null. The
                    // switch picks the gift type and a localized amount text for three categories;
                    // any other category leaves giftFormat null.
                    if (msgData.IsGiftMsg) 													//  선물함 이면 ! (메세지에 선물함이 도착했을때만 나오는 경우가 존재합니다)
                    {
                        popParam.quantity = (msgData.Quantity != null) ? msgData.Quantity.Value : 0;
                        string giftFormat = null;
                        switch (msgData.ProvideItem)
                        {
                            case ItemCategory.RHYTHM_POINT:
                                popParam.giftType = MessageContentsPopup.GiftType.RHYTHM_POINT;
                                giftFormat = string.Format(LocaleControl.GetString(10700119), popParam.quantity.ToCommaSeparatedStringI(3));
                                break;
                            case ItemCategory.HEADPHONE:
                                popParam.giftType = MessageContentsPopup.GiftType.HEADPHONE;
                                giftFormat = string.Format(LocaleControl.GetString(10700125), popParam.quantity.ToCommaSeparatedStringI(3));
                                break;
                            case ItemCategory.CARD_PACK_PREMIUM:
                                popParam.giftType = MessageContentsPopup.GiftType.CARD_PACK_PREMIUM;
                                giftFormat = string.Format(LocaleControl.GetString(10700134), popParam.quantity.ToCommaSeparatedStringI(3));
                                break;
                        }
                        // The gift template receives the amount text as {0}, the sender as {1} and
                        // the description as {2}.
                        message = string.Format(message, giftFormat, msgData.Sender, msgData.Description);
                    }
                    popParam.message = message;
                    // Whatever button closes the contents popup, the list popup returns and is
                    // rebuilt from the data in MessageControl, without a new fetch.
                    Popup.Open("Custom/Popup_Message_Contents", popParam, (Popup pop, Popup.Result btn) => {
                        messagePopup.Show();
                        messagePopup.SetData(this.MessageDataToMessageParam());
                    });
                });
            }
            else
            {
                messagePopup.SetData(this.MessageDataToMessageParam());
            }
        }

        /// <summary>
        /// Receives from inside the contents popup with the same card-inventory check as the list
        /// handler.
        /// </summary>
        private void OnMessageContentsItemReceipt(long objectId, MessageContentsPopup contentsPopup)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            DateTime currentTime = TimeControl.CurrentTime;
            MessageControl.Data msgData = MessageControl.Map[objectId];
            if (!msgData.IsExpired(currentTime))
            {
                //----------------------------------------------------
                // 인벤토리 확인하기
                //----------------------------------------------------
                if (msgData.IsCardProvideItem && msgData.Quantity!=null &&
                    (InventoryControl.CardMap.Count + msgData.Quantity) > UserControl.CardInvenMaxCount) 
                {
                    contentsPopup.Hide();
                    ViewControl.OpenInventoryFullPopup(() => {
                        contentsPopup.Show();
                    });
                    return;
                }

                contentsPopup.Hide();
                LoadingIndicator.Active();
                MessageControl.TakeAttachment(msgData.IsInvenFullMsg, msgData.ObjectID, (API_RESULT result, List<ProvideControl.Data> items) =>
                {
                    LoadingIndicator.Complete();
                    if (result != API_RESULT.Ok)
                    {
                        return;
                    }
                    ProvideControl.Clear();
                    ProvideControl.AddRewards(items, string.Empty);
                    string title = LocaleControl.GetString(70601001);
                    string subTitle = LocaleControl.GetString(70602001);
                    string btn = LocaleControl.GetString(70604001);
                    ProvideControl.AddParams(new ProvideControl.Param(ProvideControl.TYPE.All, title, subTitle, btn, null));
                    ProvideControl.Open(()=> {
                        // UpdateMessage gets null because the list popup is not refreshed here;
                        // only the stored data is refetched before the contents popup is marked
                        // received and shown again.
                        this.UpdateMessage(null);
                        contentsPopup.ReceiptComplete();
                        contentsPopup.Show();
                    }, string.Empty);
                });
            }
            else
            {
                // Expired: a one-button notice is shown, and after it closes the contents popup is
                // marked received and closed.
                contentsPopup.Hide();
                Popup.Params popParam = new Popup.Params();
                popParam.icon = LocaleControl.GetString(70301001);
                popParam.title = LocaleControl.GetString(70302001);
                popParam.message = LocaleControl.GetString(70303001);
                popParam.btnOkText = LocaleControl.GetString(70304001);
                Popup.Open("System/Popup_Notice_1Btn", popParam, (Popup pop, Popup.Result btn) => {
                    contentsPopup.ReceiptComplete();
                    contentsPopup.Close();
                });
            }
        }

        /// <summary>
        /// Hides the contents popup while the URI is opened and shows it again once
        /// UriExecuteControl reports a result.
        /// </summary>
        private void OnMessageDetailItemImage(Uri uri, MessageContentsPopup pop)
        {
            SoundFx.Play(AssetControl.SOUND_SELECT);
            pop.Hide();
            UriExecuteControl.OpenUri(uri, (result) =>
            {
                pop.Show();
            });
        }
    }
}
