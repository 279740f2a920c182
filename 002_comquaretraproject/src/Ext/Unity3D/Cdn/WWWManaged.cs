using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Ext.Unity3D.Cdn
{
	/// <summary>
	/// CDN 의 이미지를 WWWFile 로 (설치된 것이 있으면 파일에서) 읽어 RawImage 에 건다.
	/// 한 RawImage 에 새로 걸면 앞서 건 것이 나중에 끝나도 쓰이지 않는다.
	/// </summary>
	public static class WWWManaged
	{
		/// <summary>
		/// 읽은 텍스처를 걸기 전에 고친다. 돌려준 텍스처가 걸린다.
		/// </summary>
		public delegate Texture2D OnPostProcess(Texture2D texture);

		static readonly Dictionary<RawImage, object> Requests = new Dictionary<RawImage, object>();

		/// <summary>
		/// completed 이면 다 읽을 때까지 image 를 끄고, 아니면 그동안 defaultTexture 를 보인다.
		/// 다 읽으면 image 를 켜고 읽은 텍스처를 (실패하면, 또는 경로가 없으면 defaultTexture 를) 걸며, nativeSize 이면 그 크기로
		/// 맞춘 뒤 succeed 에 성공 여부를 알린다.
		/// </summary>
		public static void SetCdnTexture(this RawImage image, WWWFile.DownloadPath photoPath, Texture2D defaultTexture = null, Action<bool> succeed = null, bool completed = true, bool nativeSize = true, OnPostProcess postProcess = null)
		{
			if (completed)
			{
				image.enabled = false;
			}
			else
			{
				image.texture = defaultTexture;
				image.enabled = true;
			}

			var request = new object();
			Requests[image] = request;
			if (null == photoPath)
			{
				Set(image, null, defaultTexture, succeed, nativeSize, postProcess, request);
				return;
			}

			var location = photoPath.Locations();
			WWWFile.OnResultCallback callback = result => Set(image, result, defaultTexture, succeed, nativeSize, postProcess, request);
			if (null == photoPath.FilePath())
				WWWFile.LoadFrom_Location(WWWFile.TYPE.TEXTURE, location, 0, WWWFile.ORDER.Auto, callback);
			else
				WWWFile.LoadFrom_File_or_Location(WWWFile.TYPE.TEXTURE, photoPath.FilePath(), photoPath.Version(), location, 0, WWWFile.ORDER.Auto, callback);
		}

		/// <summary>
		/// request 가 image 에 마지막으로 건 것이면 결과를 건다. result 가 null 이면 (경로가 없으면) 실패다.
		/// </summary>
		static void Set(RawImage image, WWWFile.Result result, Texture2D defaultTexture, Action<bool> succeed, bool nativeSize, OnPostProcess postProcess, object request)
		{
			object last;
			if (!Requests.TryGetValue(image, out last) || last != request)
				return;

			Requests.Remove(image);
			if (!image)
				return;

			var texture = null != result ? result.Value.Texture : null;
			if (texture && null != postProcess)
				texture = postProcess(texture);

			image.texture = texture ? texture : defaultTexture;
			image.enabled = true;
			if (nativeSize && image.texture)
				image.SetNativeSize();

			if (null != succeed)
				succeed(null != result && result.Value.IsSucceed);
		}
	}
}
