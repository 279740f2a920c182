/*
 * Server response whose Param text is decoded with VELRANEXCipher and parsed into a Hashtable only
 * when result or code is first read. After that the table is reused and the code is cached.
 */
using System;
using System.Collections;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VELRANEX.Cipher;

namespace com.quaretra.project.client.model.protocol
{
    public class Response
    {
		public const int Response_Code_Unsetting = -99999;

		[JsonProperty("Param")]
		private String resultStr = null;
		
		private Hashtable resultHash = null;

        public object result
		{ 
			get {
				if(resultHash != null)
					return resultHash["Result"];

				if(resultStr == null)
					return null;

				resultParse();
				return resultHash["Result"];
			}
			// Only null is acted on: it clears the raw text, the parsed table and the cached code.
			// Any other value is ignored.
			set {
				if(value != null)
					return;

				resultStr = null;
				resultHash = null;
				Code = Response_Code_Unsetting;
			}
		}

        private int Code = Response_Code_Unsetting;

        public int code
        {
            get {
				// -99999 means no code is cached yet. With no raw text, that same value is what
				// the getter returns.
				if(Code != Response_Code_Unsetting)
					return Code;

				if(resultStr == null)
					return Response_Code_Unsetting;

				resultParse();
				Code = Int32.Parse(resultHash["Code"].ToString());
				return Code;

			}
			set { Code = value; }
		}

		private void resultParse()
		{
			string	decoded = VELRANEXCipher.decode(resultStr);
			object	tokened = JsonConvert.DeserializeObject(decoded);

			resultHash = ((JObject)tokened).ToObject<Hashtable>();
		}

        [JsonProperty("invoke")]
        public Invoke[]			invoke;

        [JsonProperty("errors")]
        public Hashtable		Errors;

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this, Formatting.Indented).ToString();
		}
	}
}
