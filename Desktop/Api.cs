/*
 * Wraps three version-2 service API calls made with WebClient: exporting a document as a file
 * type, uploading a local file as a new document, and uploading a diagnostic file. Each builds its
 * URL from ApiBaseUrl, adds the same bearer-token and device headers, and starts an asynchronous
 * transfer whose result arrives in a completion handler. A WebException or NotSupportedException
 * thrown while starting is reported through the caller's callback instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Desktop
{
	class Api
	{
		/// <summary>
		/// The secret path is appended first as s, then Strings.AddQueryString adds the extra
		/// arguments. Example: pdf/D1 with secret abc gives ApiBaseUrl + /2/pdf/D1?s=abc, followed
		/// by any extra arguments.
		/// </summary>
		private static string UrlForApiCall(string apiCall,
			string secretPath = null, Dictionary<string, string> extraArgs = null)
		{
			string target = (secretPath == null) ?
						apiCall : String.Format("{0}?s={1}", apiCall, secretPath);
			return Host.ApiBaseUrl + "/2/" + Strings.AddQueryString(target, extraArgs);
		}

		private static void AddAuthorizationAndDeviceHeaders(WebClient client, string authToken)
		{
			client.Headers.Add("Authorization", string.Format("Bearer {0}", authToken));
			client.Headers.Add("User-Agent", Build.GetMiscUserAgent());
			client.Headers.Add("X-Jaltetra-Device-Version", DeviceVersion.Instance().GetDeviceVersion());
		}

		/// <summary>
		/// The outcome of the download reaches only completedCallback, which gets the raw WebClient
		/// event with the bytes or the error. callback is invoked only when starting the request
		/// throws.
		/// </summary>
		public static void ConvertToFileType(string authToken, string filetype, string documentId,
			string secretPath, Dictionary<string, string> extraArgs,
			DownloadDataCompletedEventHandler completedCallback,
			Action<bool, string> callback)
		{
			try
			{
				using (var client = IoUtils.CreateWebClient())
				{
					// The export endpoint for tex is named latex; every other type is used as the
					// path segment unchanged.
					var real_filetype = (filetype == "tex") ? "latex" : filetype;
					Uri url = new Uri(UrlForApiCall(real_filetype + "/" + documentId, secretPath, extraArgs));

					AddAuthorizationAndDeviceHeaders(client, authToken);

					client.DownloadDataCompleted += completedCallback;
					client.DownloadDataAsync(url);
				}
			}
			catch (WebException ex)
			{
				callback(false, "File export downloading " + documentId + " failed: " + ex.Message);
			}
			catch (NotSupportedException ex)
			{
				callback(false, "File export downloading " + documentId + " failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Empty paths, paths that do not parse as a Uri (such as relative ones) and non-file URIs
		/// are rejected before any network work, each through callback with a null result. On
		/// completion callback gets either the response bytes and null, or null and a message.
		/// </summary>
		public static void ImportFile(string authToken, string filePath, string folderId,
			Action<byte[], string> callback)
		{
			if (String.IsNullOrEmpty(filePath))
			{
				callback(null, "Empty file path.");
				return;
			}

			Uri fileUri;
			try
			{
				fileUri = new Uri(filePath);
			}
			catch (UriFormatException)
			{
				callback(null, "Invalid file name: " + filePath);
				return;
			}

			if (!fileUri.Scheme.Equals(Uri.UriSchemeFile))
			{
				callback(null, "Cannot import non-local file: " + filePath);
				return;
			}

			try
			{
				using (var client = IoUtils.CreateWebClient())
				{
					var extraArgs = new Dictionary<string, string>
					{
						{ "folder_id", String.IsNullOrEmpty(folderId) ? "" : folderId },
						{ "source", "" },
						{ "api", "2" }
					};
					Uri url = new Uri(UrlForApiCall("upload-new-document", null, extraArgs));

					AddAuthorizationAndDeviceHeaders(client, authToken);

					client.UploadFileCompleted += delegate(object sender, UploadFileCompletedEventArgs e)
					{
						if (e.Cancelled || e.Error != null)
						{
							callback(null, "Failure uploading to Jaltetra");
						}
						else
						{
							callback(e.Result, null);
						}
					};
					client.UploadFileAsync(url, "POST", filePath);
				}
			}
			catch (WebException ex)
			{
				callback(null, ex.Message);
			}
			catch (NotSupportedException ex)
			{
				callback(null, ex.Message);
			}
		}

		/// <summary>
		/// Check.True throws on an empty path instead of calling back. callback gets null on
		/// success or an error message on failure.
		/// </summary>
		public static void UploadDiagnostic(string authToken, string filePath, Action<string> callback)
		{
			Check.True(!String.IsNullOrEmpty(filePath));
			try
			{
				using (var client = IoUtils.CreateWebClient())
				{
					var extraArgs = new Dictionary<string, string> { { "api", "2" } };
					Uri url = new Uri(UrlForApiCall("win-diagnostic", null, extraArgs));

					AddAuthorizationAndDeviceHeaders(client, authToken);

					client.UploadFileCompleted += delegate(object sender, UploadFileCompletedEventArgs e)
					{
						if (e.Cancelled || e.Error != null)
						{
							callback("Failure uploading to Jaltetra");
						}
						else
						{
							callback(null);
						}
					};
					client.UploadFileAsync(url, "POST", filePath);
				}
			}
			catch (WebException ex)
			{
				callback(ex.Message);
			}
			catch (NotSupportedException ex)
			{
				callback(ex.Message);
			}
		}
	}
}
