/*
 * A call instruction sent by the server: a method path plus its arguments under the JSON key
 * params.
 */
using System;

using Newtonsoft.Json;

namespace com.quaretra.project.client.model.protocol
{
    public class Invoke
    {
        [JsonProperty("method")]
        public String			method;	// class path

        [JsonProperty("params")]
        public Object[]			paramz;	// method args
	}
}
