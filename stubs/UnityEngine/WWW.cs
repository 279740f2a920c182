// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm, doing real HTTP transfers in the background.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly StringBuilder body = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (body.Length > 0) body.Append('&');
			body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		}

		public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }
	}

	/// <summary>One HTTP transfer: a GET, or a POST when there is post data. isDone turns true when it ends.</summary>
	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		readonly Task task;
		byte[] body;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			responseHeaders = new Dictionary<string, string>();
			var message = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null) message.Content = new ByteArrayContent(postData);
			if (headers != null)
			{
				foreach (var h in headers)
				{
					if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
						message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			}
			task = Send(message);
		}

		async Task Send(HttpRequestMessage message)
		{
			try
			{
				using (var response = await http.SendAsync(message).ConfigureAwait(false))
				{
					// Only the status line is kept in this stub; Unity's responseHeaders also
					// holds the response's own headers.
					responseHeaders["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.GetBaseException().Message;
			}
		}

		public bool isDone { get { return task.IsCompleted; } }

		public string error { get; private set; }

		public Dictionary<string, string> responseHeaders { get; private set; }

		public byte[] bytes { get { return isDone && body != null ? body : new byte[0]; } }

		/// <summary>
		/// Does nothing in this stub; Unity's Dispose aborts a transfer that is still running.
		/// </summary>
		public void Dispose() { }
	}
}
