/*
 * Keeps an in-memory copy of the player's mailbox messages and drives the server calls around it.
 * GetMessageList first pulls notice messages. Then, at most once per RefreshTime unless forced, it
 * fetches the message list and calls Open. Open rebuilds Map from storage, flags newly appeared
 * inventory-full messages against the previous Map, builds the expiry-filtered DisplayList and
 * sets IsNewMark by comparing against IDs saved in Prefs. MessageListSaveForClient writes the
 * current IDs back to Prefs, so IDs seen before a save no longer raise the new mark. Map,
 * DisplayList and IsOpened are shared static state that Close resets.
 */
using Ext.Collection.AntiGC;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace com.quaretra.project.app.control.contents
{
    public class MessageControl
    {
        private const string CLASSNAME = "MessageControl";

        /// <summary>
        /// Minimum gap, in seconds, between unforced message-list fetches; 300 gives a five-minute
        /// window.
        /// </summary>
        public static int RefreshTime = 300;  // [sec]
        /// <summary>
        /// Unity time (UnityEngine.Time.time) after which GetMessageList_Step_2 may fetch again; it
        /// starts at 0 and is pushed to now + RefreshTime after each successful fetch.
        /// </summary>
        private static float MessageRefreshTime = 0;

        #region MessageListCompare
        /// <summary>
        /// Number of message IDs persisted under the keys msg_0 to msg_{count-1}; reads 0 when
        /// nothing was saved.
        /// </summary>
        private static int MessageCount
        {
            get {
                return UserControl.Prefs.GetInt("msg_count", 0);
            }
            set {
                UserControl.Prefs.SetInt("msg_count", value, false);
            }
        }

        /// <summary>
        /// Returns the saved ID at that index as a string; MessageListCompare parses it back to a
        /// long.
        /// </summary>
        private static string GetMessageID(int index)
        {
            return UserControl.Prefs.GetString(string.Format("msg_{0}", index));
        }

        /// <summary>
        /// IDs are stored as their decimal string form, e.g. 1234 is written as "1234".
        /// </summary>
        private static void SetMessageID(int index, long key)
        {
            UserControl.Prefs.SetString(string.Format("msg_{0}", index), key.ToString(), false);
        }

        /// <summary>
        /// Used to drop slots beyond the new count when fewer IDs are saved than before.
        /// </summary>
        private static void DeleteMessageID(int index)
        {
            UserControl.Prefs.DeleteKey(string.Format("msg_{0}", index));
        }
        #endregion

        /// <summary>
        /// Wraps a server message and reads its fields through from the raw object, except Subject
        /// and Description, which are computed once in the constructor.
        /// </summary>
        public class Data
        {
            private client.model.account.Message Raw {
                get;
                set;
            }

            public Data(client.model.account.Message raw)
            {
                Raw = raw;

                // A subject containing this marker is treated as a locale key: when found, the
                // first key.Length characters are dropped, e.g. "Locale@9" becomes "9", and
                // IsLocale is set.
                string key = "Locale@";
                IsLocale = false;

                int subject_index = SubjectRaw.IndexOf(key);
                if(subject_index != -1)
                {
                    IsLocale = true;
                    Subject = SubjectRaw.Substring(key.Length);
                }
                else
                {
                    Subject = SubjectRaw;
                }

                // The description gets the same treatment independently, so a marker in only the
                // description still sets IsLocale.
                int desc_index = DescriptionRaw.IndexOf(key);
                if(desc_index != -1)
                {
                    IsLocale = true;
                    Description = DescriptionRaw.Substring(key.Length);
                }
                else
                {
                    Description = DescriptionRaw;
                }
            }

            public long ObjectID
            {
                get { 
                    return Raw.objectID; 
                }
            }
            
            public client.model.type.ItemCategory? ProvideItem
            {
                get { 
                    return Raw.provideItem;
                }
            }
            
            public int? Quantity
            {
                get { 
                    return Raw.quantity; 
                }
            }
            
            public string Sender
            {
                get { 
                    return Raw.sender; 
                }
            }

            public client.model.type.MessageType Type
            {
                get { 
                    return Raw.type; 
                }
            }

            private string SubjectRaw
            {
                get { 
                    return Raw.subject; 
                }
            }
                
            private string DescriptionRaw
            {
                get { 
                    return Raw.description; 
                }
            }
            
            public string Subject
            {
                get;
                private set;
            }

            public string Description
            {
                get; 
                private set;
            }
                
            /// <summary>
            /// The setter writes through to the raw message object, so a status change is seen by
            /// anything else holding that object.
            /// </summary>
            public client.model.type.MessageStatus Status
            {
                get { 
                    return Raw.status; 
                }
                set { 
                    Raw.status = value;
                }
            }
                
            /// <summary>
            /// expiredAt is in milliseconds and is converted on every read.
            /// </summary>
            public System.DateTime ExpiredTime
            {
                get { 
                    return Raw.expiredAt.MsToDateTime(); 
                }
            }

            /// <summary>
            /// Compared against the raw subject, so it still matches after the constructor has
            /// stripped the marker from Subject.
            /// </summary>
            public bool IsInvenFullMsg 
            { 
                get
                {
                    return(SubjectRaw == "Locale@1");
                }
            }

            public bool IsGiftMsg 
            { 
                get
                {
                    return (SubjectRaw == "Locale@9");
                }
            }
			
            /// <summary>
            /// 보낸 플레이어가 없는 메시지는 운영자가 보낸 것.
            /// </summary>
            public bool IsManagerSend
            {
                get { return string.IsNullOrEmpty(Sender); }
            }

            /// <summary>
            /// True only when the message carries both an item category and a quantity.
            /// </summary>
            public bool IsReceipt 
            { 
                get
                {
                    return ProvideItem.HasValue && Quantity.HasValue;
                }
            }
			
            /// <summary>
            /// True only for the four card pack categories; false when no item is attached.
            /// </summary>
            public bool IsCardProvideItem
            {
                get
                {
                    bool isCard = false;

                    if (ProvideItem.HasValue)
                    {
                        switch (ProvideItem.Value)
                        {
                        case com.quaretra.project.client.model.type.ItemCategory.CARD_PACK_NORMAL:
                        case com.quaretra.project.client.model.type.ItemCategory.CARD_PACK_PREMIUM:
                        case com.quaretra.project.client.model.type.ItemCategory.CARD_PACK_SPECIAL:
                        case com.quaretra.project.client.model.type.ItemCategory.CARD_PACK_EVENT:
                            isCard = true;
                            break;
                        default:
                            break;
                        }
                    }

                    return isCard;
                }
            }

            public bool IsLocale 
            { 
                get;
                set; 
            }

            /// <summary>
            /// Inclusive: a message whose expiry equals now counts as expired and is left out of
            /// DisplayList.
            /// </summary>
            public bool IsExpired(System.DateTime now)
            {
                return(ExpiredTime <= now);
            }
        }

        /// <summary>
        /// Set by Open and cleared by Close; Find and UpdateDisplayList check it before touching
        /// Map.
        /// </summary>
        public static bool IsOpened
        {
            get; 
            private set; 
        }

        /// <summary>
        /// isFullMessage is used only when there is no previous Map to diff against.
        /// </summary>
        public static void Open(bool isFullMessage)
        {
            // Captured before Close, which nulls Map; the old map is needed to tell which message
            // IDs are new.
            var backup_map = MessageControl.Map;

            MessageControl.Close();
            MessageControl.IsOpened = true;

            MessageControl.IsNewInventoryFullMessage = false;
            MessageControl.Map = new Dictionary<long, MessageControl.Data>(16);
            // Every stored message is wrapped and keyed by ObjectID; Dictionary.Add throws if two
            // stored messages share an ID.
            foreach (var raw in client.storage.Storage<long, client.model.account.Message>.Values)
            {
                var server = new MessageControl.Data(raw);
                MessageControl.Map.Add(server.ObjectID, server);
            }

            System.Collections.Generic.List<MessageControl.Data> NewMessageList = null;
            // Example: old map {1, 2} and storage now {1, 2, 3} give NewMessageList [message 3].
            // If message 3 is an inventory-full message, the flag is set.
            if(null != backup_map)
            {
                NewMessageList = new System.Collections.Generic.List<MessageControl.Data>();
                foreach(var data in MessageControl.Map)
                {
                    if(false == backup_map.ContainsKey(data.Key))
                    {
                        NewMessageList.Add(data.Value);
                    }
                }
            }

            if (null != NewMessageList) {
                foreach (MessageControl.Data one in NewMessageList)
                {
                    if(one.IsInvenFullMsg)
                    {
                        MessageControl.IsNewInventoryFullMessage = true;
                        break;
                    }
                }
            }
            else{
                // With no previous map there is nothing to compare with, so the caller-supplied
                // flag decides.
                MessageControl.IsNewInventoryFullMessage = isFullMessage;
            }

            // Order matters: Map must be filled before both the display list and the new-mark
            // comparison read it.
            MessageControl.UpdateDisplayList();

            MessageControl.MessageListCompare();
        }

        /// <summary>
        /// Returns null when the mailbox is closed or the ID is not in Map.
        /// </summary>
        public static MessageControl.Data Find(long id)
        {
            if (MessageControl.IsOpened)
            {
                Data result = null;
                if(MessageControl.Map.TryGetValue(id, out result))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing when not opened; otherwise drops Map and DisplayList so stale data isn't
        /// read.
        /// </summary>
        public static void Close()
        {
            if (MessageControl.IsOpened)
            {
                MessageControl.IsOpened = false;
                MessageControl.Map = null;
                MessageControl.DisplayList = null;
            } 
        }

        //============= 메시지 관련 데이터 property ===========//
        public static Dictionary<long, Data> Map
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Non-expired messages from Map, newest ObjectID first; rebuilt by UpdateDisplayList.
        /// </summary>
        public static FastArray<Data> DisplayList
        {
            get;
            private set;
        }

        /// <summary>
        /// True when Map contains an ID not found among the IDs last saved to Prefs.
        /// </summary>
        public static bool IsNewMark
        {
            get; 
            set;
        }

        /// <summary>
        /// Set by Open when a newly appeared message is an inventory-full message.
        /// </summary>
        public static bool IsNewInventoryFullMessage
        {
            get;
            set;
        }

        //============= 메시지 관련 데이터 메소드 ===========//
        public static void UpdateDisplayList()
        {
            // Capacity is Map.Count, the upper bound; expired messages are skipped, so the list
            // may end up shorter.
            if (MessageControl.IsOpened)
            {
                var now = TimeControl.CurrentTime;

                var count = MessageControl.Map.Count;
                MessageControl.DisplayList = new FastArray<Data>(count);

                foreach(var data in MessageControl.Map.Values)
                {
                    var expired = data.IsExpired(now);
                    if (false == expired)
                    {
                        MessageControl.DisplayList.Add(data);
                    }
                }

                // Sorts by ObjectID descending, so IDs 5, 9, 7 display as 9, 7, 5.
                MessageControl.DisplayList.Sort(
                    (Data l, Data r) =>
                    {
                        if(l.ObjectID < r.ObjectID)
                        {
                            return 1;
                        }
                        else if(l.ObjectID > r.ObjectID)
                        {
                            return -1;
                        }
                        else{
                            return 0;
                        }
                    }
                );
            }
           
        }

        /// <summary>
        /// The next unforced fetch is allowed once Time.time passes now + RefreshTime; e.g. a fetch
        /// at time 100 blocks unforced fetches until 400.
        /// </summary>
        static void ResetMessageRefreshTime()
        {
            MessageRefreshTime = UnityEngine.Time.time + MessageControl.RefreshTime;
        }
    
        /// <summary>
        /// Re-checks expiry against the current time because DisplayList may have been built
        /// earlier and entries may have expired since. Returns true at the first live message with
        /// an attachment.
        /// </summary>
        public static bool HasReceipt()
        {
        	var now = TimeControl.CurrentTime;

            for (int index=0; index<MessageControl.DisplayList.Count; index++)
        	{
                var data = DisplayList[index];
                if(false == data.IsExpired(now) && data.IsReceipt)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Example: saved IDs {3, 5} and Map keys {3, 5, 8} set IsNewMark because 8 is unsaved,
        /// while Map keys {3} alone leave it false. With nothing saved, any message at all sets it.
        /// </summary>
        public static void MessageListCompare()
        {
            IsNewMark = false;
            
            int count = MessageCount;
            if (0 < count)
            {
                var list = new System.Collections.Generic.List<long>();
                for (int i=0; i<count; ++i) {
                    list.Add(long.Parse(GetMessageID(i)));
                }

                foreach (long id in Map.Keys) {
                    bool contains = list.Contains(id);
                    if(false == contains) {
                        IsNewMark = true;
                        break;
                    }
                }
            }
            else if(0 < Map.Count) {
                IsNewMark = true;
            }
        }

        /// <summary>
        /// Writes Map keys to msg_0, msg_1 and onward in dictionary order, then deletes leftover
        /// slots; going from 5 saved to 3 deletes msg_3 and msg_4. The count is written last.
        /// </summary>
        public static void MessageListSaveForClient()
        {
            int index = 0;
            
            foreach (long id in Map.Keys) {
                SetMessageID(index++, id);
            }

            int beforeCount = MessageCount;
            if(index < beforeCount)
            {
                for(int i=index; i<beforeCount; ++i)
                {
                    DeleteMessageID(i);
                }
            }
            MessageCount = index;
        }

        static string ConvertEncoding(string src, Encoding destEnc)
        {
            var src_bytes = Encoding.ASCII.GetBytes(src);
            var dest_bytes = Encoding.Convert(Encoding.ASCII, destEnc, src_bytes);

            var dest = destEnc.GetString(dest_bytes);
            return dest;
        }
            
        /// <summary>
        /// Parses text as a JSON object. The link and image path are read only when "image" is
        /// non-empty, and "text" becomes the body.
        /// </summary>
        public static void ReadJSON(long objectID, string text, out Ext.Unity3D.Cdn.WWWFile.DownloadPath imageDownloadPath, out System.Uri imageLink, out string bodyText)
        {

            imageDownloadPath = null;
            imageLink = null;
            bodyText = null;

            try
            {
                var hashTable = JsonConvert.DeserializeObject<System.Collections.Hashtable>(text);
                if (!string.IsNullOrEmpty(hashTable["image"].ToString()))
                {
                    if(!string.IsNullOrEmpty(hashTable["href"].ToString()))
                        imageLink = new System.Uri(hashTable["href"].ToString());

                    if(!string.IsNullOrEmpty(hashTable["src"].ToString()))
                        imageDownloadPath = AssetPathControl.ToImagePath(hashTable["src"].ToString(), AssetPathControl.PATH_FOLDER_IMAGE_MESSAGE, objectID.ToString());
                }

                if (!string.IsNullOrEmpty(hashTable["text"].ToString()))
                {
                    bodyText = hashTable["text"].ToString();
                }
            }
            catch (System.Exception)
            {
                // Any failure, including non-JSON text or a missing key whose null value can't be
                // converted with ToString, falls back to the whole text as the body. Values
                // assigned before the failure are kept.
                bodyText = text;
            }
        }

        //============= delegate 메소드 정의 ===========//
        public delegate void TakeAttachmentCallback(based.API_RESULT result, List<ProvideControl.Data> list);


        /// <summary>
        /// Asks the server to take one message's attachment. On success, the returned provides
        /// become ProvideControl data and go to TakeAttachment_Step2; on failure, the callback gets
        /// Except with a null list.
        /// </summary>
        public static void TakeAttachment(bool isInvenFullMsg, long objectID, TakeAttachmentCallback callback)
        {
            client.command.PostBox.takeAttachment(
                (client.Client.NetworkHandler handle, System.Collections.Generic.List<client.model.account.RecentProvide> list) =>
                {
                    if (handle.isSucceed)
                    {
                        var providelist = ProvideControl.CreateList(list);
                        TakeAttachment_Step2(providelist, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(based.API_RESULT.Except, null);
                        }
                    }

                }, objectID);
        }

        /// <summary>
        /// Same flow as TakeAttachment, but for all messages at once.
        /// </summary>
        public static void TakeAttachmentAll(TakeAttachmentCallback callback)
        {
            client.command.PostBox.takeAttachmentAll(
                (client.Client.NetworkHandler handle, System.Collections.Generic.List<client.model.account.RecentProvide> list) =>
                {
                    if (handle.isSucceed)
                    {
                        var providelist = ProvideControl.CreateList(list);
                        TakeAttachment_Step2(providelist, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(based.API_RESULT.Except, null);
                        }
                    }
                });
        }

        /// <summary>
        /// Reports the provides to TapjoyContentsControl, then registers them with the card book;
        /// the caller's callback fires only after that registration answers.
        /// </summary>
        private static void TakeAttachment_Step2(System.Collections.Generic.List<ProvideControl.Data> provideList, TakeAttachmentCallback callback)
        {
            TapjoyContentsControl.SendProvideList(provideList, "normal", "message");
            CardBookControl.RegistWithProvideList(provideList, 
                (based.API_RESULT result) =>
                {
                    switch (result)
                    {
                    case based.API_RESULT.Ok:
                    // Invalid from the card book is treated as success, so the caller still gets
                    // Ok with the provide list.
                    case based.API_RESULT.Invalid:
                        if (callback != null)
                        {
                            callback(based.API_RESULT.Ok, provideList);
                        }
                        break;
                    default:
                        if (callback != null)
                        {
                            callback(based.API_RESULT.Except, null);
                        }
                        break;
                    }

                }, string.Empty);
        }

        /// <summary>
        /// Maps the server result to Ok or Except; Map and DisplayList are not changed here.
        /// </summary>
        public static void Delete(long objectID, System.Action<based.API_RESULT> callback)
        {
            client.command.PostBox.delete(
                (client.Client.NetworkHandler handle) =>
                {
                    if (handle.isSucceed)
                    {
                        if (callback != null)
                        {
                            callback(based.API_RESULT.Ok);
                        }
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(based.API_RESULT.Except);
                        }
                    }

                }, objectID);
        }

        /// <summary>
        /// Notice messages are pulled first, and the message-list step runs only if that succeeds.
        /// </summary>
        public static void GetMessageList(bool isForce, System.Action<based.API_RESULT> callback)
        {
            client.command.PostBox.pullNoticeMessage(
              (client.Client.NetworkHandler handle) =>
                {
                    if (handle.isSucceed)
                    {
                        GetMessageList_Step_2(isForce, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(based.API_RESULT.Except);
                        }
                    }
                }
            );
        }

        private static void GetMessageList_Step_2(bool isForce, System.Action<based.API_RESULT> callback)
        {
            // Skips the fetch within RefreshTime seconds of the last successful one unless forced.
            bool isRefreshTime = (MessageRefreshTime < UnityEngine.Time.time);
            if (isRefreshTime || isForce)
            {
                client.command.PostBox.getMessageList(
                    (client.Client.NetworkHandler handle) => 
                    {
                        if (handle.isSucceed)
                        {
                            MessageControl.ResetMessageRefreshTime();

                            // client.Client.isNewMessage is handed to Open for the no-previous-map
                            // case, then cleared so it is used once.
                            MessageControl.Open(client.Client.isNewMessage);
                            client.Client.isNewMessage = false;

                            if (callback != null)
                            {
                                callback(based.API_RESULT.Ok);
                            }
                        }
                        else
                        {
                            if (callback != null)
                            {
                                callback(based.API_RESULT.Except);
                            }
                        }

                    });
            }
            else
            {
                // The throttled case reports Ok without fetching, so the caller keeps the current
                // Map.
                if (callback != null)
                {
                    callback(based.API_RESULT.Ok);
                }
            }
        }
    }
}
