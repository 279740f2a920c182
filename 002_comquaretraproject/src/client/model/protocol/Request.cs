/*
 * Outgoing call envelope serialized with the JSON keys class, method and params, carrying its
 * arguments as a keyed Hashtable.
 */
using System;
using System.Collections;

using Newtonsoft.Json;

namespace com.quaretra.project.client.model.protocol
{
    public class Request
    {
		[JsonProperty("class")]
        public String			clazz	{ get; set; } // class path

        [JsonProperty("method")]
        public String			method	{ get; set; } // method name

        [JsonProperty("params")]
        public Hashtable		paramz	{ get; set; } // method args
    }
}
