/*
 * Downloads files into per-kind cache folders under the application directory and names each
 * cached file after the last path segment of its URL. A request for a file that is already on disk
 * with a nonzero length calls back at once. Otherwise callbacks for the same path are collected
 * under a lock, so only the first request starts a download. The download runs on a worker thread
 * into a matching temp folder and is then moved into place, after which every queued callback gets
 * the path, or null on failure. BlobDownloader keeps one instance per user and adds bearer-token
 * headers, while CdnDownloader is one shared instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Threading.Tasks;

namespace Desktop
{
	abstract class Downloader
	{
		/// <summary>
		/// Receives the requested URL and the cached file path, or null as the path when the
		/// download failed.
		/// </summary>
		internal delegate void Delegate(string url, string path);
		private readonly object _lock = new object();
		/// <summary>
		/// Keyed by final file path. A key exists exactly while a download for that path is in
		/// progress, and its list holds every caller waiting on it.
		/// </summary>
		private readonly Dictionary<string, List<Delegate>> _pathToDelegates = new Dictionary<string, List<Delegate>>();
		private readonly string _subfolder;
		private readonly string _tmpSubfolder;

		internal Downloader(string subfolder, string tmpSubfolder)
		{
			_subfolder = subfolder;
			_tmpSubfolder = tmpSubfolder;
			MkDir (_subfolder);
			MkDir (_tmpSubfolder);
		}

		static void MkDir(string subfolder)
		{
			var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, subfolder);
			if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
		}

		public string GetFilePath(string url)
		{
			return GetFilePath (_subfolder, url);
		}

		/// <summary>
		/// Resolves against the application's base directory; Check.True throws when the combined
		/// path ends up outside the folder.
		/// </summary>
		string GetFilePath(string subfolder, string url)
		{
			var dir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, subfolder));
			var path = Path.GetFullPath(Path.Combine(dir, GetFileHash(url)));
			Check.True(path.StartsWith(dir));
			return path;
		}

		/// <summary>
		/// The query and fragment are not part of Segments, so URLs that differ only there map to
		/// the same cache file.
		/// </summary>
		public static string GetFileHash(string url)
		{
			return new Uri(url).Segments.Last();
		}

		static void Trace(string message)
		{
		}

		protected virtual WebClient CreateWebClient()
		{
			return IoUtils.CreateWebClient();
		}

		protected abstract Uri MangleUrl(string url);

		public void DownloadFileAsync(string url, Delegate callback)
		{
			callback = callback ?? delegate { };

			string path = GetFilePath (_subfolder, url);

			FileInfo info = new FileInfo(path);
			// A zero-length file is taken as left over from an interrupted download and is removed
			// before a new one starts.
			if (info.Exists && info.Length > 0)
			{
				Trace("Already downloaded " + url + ", calling delegate.");
				callback(url, path);
				return;
			}
			else if (info.Exists)
			{
				Logging.Exception(new Exception("Deleting orphaned temp file for " + url + "."));
				info.Delete();
			}

			lock (_lock)
			{
				// A second caller for the same path only joins the list, and the first caller's
				// download will invoke it.
				if (_pathToDelegates.ContainsKey(path))
				{
					_pathToDelegates[path].Add(callback);
					Trace("Already downloading " + url + ", queueing delegate.");
					return;
				}
				_pathToDelegates[path] = new List<Delegate> { callback };
			}

			DoDownloadFileAsync(url, path);
		}

		/// <summary>
		/// Errors inside the worker are caught there and only recorded, so nothing escapes this
		/// async void method. A WebException counts as expected and is only traced; any other
		/// exception is logged.
		/// </summary>
		async void DoDownloadFileAsync(string url, string path)
		{
			var webClient = CreateWebClient();
			string tmpPath = GetFilePath(_tmpSubfolder, url);

			Exception infoException = null;
			Exception warnException = null;
			await Task.Run(() =>
				{
					Trace("Downloading " + url + " to " + tmpPath + ".");
					try
					{
						webClient.DownloadFile(url, tmpPath);
						Trace("Renaming " + tmpPath + " to " + path + ".");
						File.Move(tmpPath, path);
					}
					catch (WebException ex)
					{
						infoException = ex;
					}
					catch (NotSupportedException ex)
					{
						warnException = ex;
					}
					catch (Exception ex)
					{
						warnException = ex;
					}
					finally {
						webClient.Dispose();
					}
				});
			var success = true;

			if (infoException != null)
			{
				success = false;
				Trace("Error downloading " + url + ": " + infoException.Message);
			}

			if (warnException != null)
			{
				success = false;
				Logging.Exception(warnException);
			}

			// A file at the final path after a failure, or an empty one, is deleted so that a
			// later request downloads again instead of returning a bad cache hit.
			FileInfo info = new FileInfo(path);
			if (info.Exists)
			{
				if (!success || info.Length == 0)
				{
					Logging.Exception(new Exception("success: " + success + " length: " + info.Length));
					info.Delete();
					success = false;
				}
			}
			// A temp file is left only when the move did not happen; deleting it means a failed
			// download leaves nothing behind.
			FileInfo infoTmp = new FileInfo(tmpPath);
			if (infoTmp.Exists) infoTmp.Delete();

			List<Delegate> callbacks;
			// Taking and removing the list together under the lock means a caller arriving after
			// this point either starts a new download or finds the finished file.
			lock (_lock)
			{
				callbacks = _pathToDelegates[path];
				_pathToDelegates.Remove(path);
			}

			// Callbacks run outside the lock.
			foreach (var callback in callbacks)
			{
				Trace("Calling delegate for " + url + ".");
				callback(url, success ? path : null);
			}
		}
	}

	class BlobDownloader : Downloader
	{
		private static readonly object Lock = new object();
		private static readonly Dictionary<string, BlobDownloader> Instances = new Dictionary<string, BlobDownloader>();
		private readonly Syncer _syncer;

		private BlobDownloader(Syncer syncer):
			base(
				Path.Combine("blobs", syncer.User.UserId),
				Path.Combine("blobsTmp", syncer.User.UserId))
		{
			_syncer = syncer;
		}

		/// <summary>
		/// One instance per user id, created on the first request. A later syncer for the same user
		/// is ignored, so the headers always read the token from the first syncer's user.
		/// </summary>
		public static BlobDownloader GetInstance(Syncer syncer)
		{
			lock (Lock)
			{
				if (!Instances.ContainsKey(syncer.User.UserId))
				{
					Instances[syncer.User.UserId] = new BlobDownloader(syncer);
				}
				return Instances[syncer.User.UserId];
			}
		}

		protected override Uri MangleUrl(string url)
		{
			Check.True(Host.IsWebBlobUrl(url));
			return new Uri(WebUrlToApiUrl(url));
		}

		/// <summary>
		/// Takes the last two path segments as thread id and hash and carries over the s query
		/// value. Example: /x/T1/H2?s=abc becomes ApiBaseUrl + /2/blob/T1/H2?s=abc. Returns null
		/// when there are fewer than two segments.
		/// </summary>
		public static string WebUrlToApiUrl(string webBlobUrl)
		{
			Check.True(Host.IsWebBlobUrl(webBlobUrl));
			var uri = new Uri(webBlobUrl);
			var pieces = uri.AbsolutePath.Substring(1).Split('/');
			if (pieces.Length < 2)
			{
				return null;
			}
			var threadId = pieces[pieces.Length - 2];
			var hash = pieces[pieces.Length - 1];
			string secretPath = null;
			if (uri.Query.Length > 0)
			{
				var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
				secretPath = query.Get("s");
			}
			return GetApiBlobUrl(threadId, secretPath, hash);
		}

		public static string GetApiBlobUrl(string threadId, string secretPath, string hash)
		{
			var apiBlobUrl = string.IsNullOrEmpty(secretPath)
				? string.Format("{0}/2/blob/{1}/{2}", Host.ApiBaseUrl, threadId, hash)
				: string.Format("{0}/2/blob/{1}/{2}?s={3}", Host.ApiBaseUrl, threadId, hash, secretPath);
			Check.True(Host.IsApiBlobUrl(apiBlobUrl));
			return apiBlobUrl;
		}

		protected override WebClient CreateWebClient()
		{
			var webClient = base.CreateWebClient();
			webClient.Headers.Add("Authorization", string.Format ("Bearer {0}", _syncer.User.AuthToken));
			webClient.Headers.Add("User-Agent", Build.GetMiscUserAgent());
			webClient.Headers.Add("X-Jaltetra-Device-Version", DeviceVersion.Instance().GetDeviceVersion());
			return webClient;
		}
	}

	class CdnDownloader : Downloader
	{
		private static readonly CdnDownloader Instance = new CdnDownloader();

		public static CdnDownloader GetInstance()
		{
			return Instance;
		}

    	public CdnDownloader() : base("cdn", "cdnTmp")
    	{ }

		protected override Uri MangleUrl(string url)
		{
			Check.True(Host.IsCdnUrl(url));
			return new Uri(url + "#noloop");
		}
	}
}
