/*
 * Pairs a recommended store code with a purchase count, read from the JSON keys recommendStoreCode
 * and buyCnt.
 */
using System;

using Newtonsoft.Json;

namespace com.quaretra.project.client.model.account
{
    public class RecommendBuyCount
    {
        [JsonProperty("recommendStoreCode")]
        public System.Int16		code;				// 추천상품테이블의 키값

        [JsonProperty("buyCnt")]
        public long			buyCount;			// 구매수량
    }
}
