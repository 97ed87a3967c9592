/*
 * Wraps an HttpWebRequest so a game loop can run HTTP transfers in the background and receive
 * results as events on its own thread. The constructor creates the underlying request at once, so
 * headers and ranges can be set before Send starts a thread-pool task. That task writes progress,
 * the response, the status and any error message into fields guarded by _lock. The static
 * ProcessActiveRequests polls every registered request, copies those fields under the lock, raises
 * the events outside it, and removes the request once it is done, aborted or failed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Diagnostics;
using Brivizo.Text;

namespace Brivizo
{
	public class HttpRequest
	{
		#region Declarations

		/// <summary>
		/// Progress is a byte count; ContentLength comes from the response length for downloads and
		/// from the request's ContentLength for uploads.
		/// </summary>
		public class ProgressEventInfo
		{
			public int Progress;
			public int ContentLength;
		}

		public class FinishedEventInfo
		{
			public bool Aborted;
			public bool Error;
		}

		public class AbortEventInfo
		{ }

		public class ErrorEventInfo
		{
			public int StatusCode;
			public string StatusDesc;
			public string Message;
		}

		/// <summary>
		/// Only one member is filled, chosen by the request's ResponseType; the other stays null.
		/// </summary>
		public class ResponseData
		{
			public BinaryData? Binary;
			public string? Text;

			public override string ToString()
			{
				if (this.Text != null) return this.Text;
				if (this.Binary != null) return this.Binary.ToString();
				return base.ToString();
			}
		}

		public delegate void ProgressHandler(HttpRequest request, ProgressEventInfo info);

		public delegate void FinishedHandler(HttpRequest request, FinishedEventInfo info);

		public delegate void AbortHandler(HttpRequest request, AbortEventInfo info);

		public delegate void ErrorHandler(HttpRequest request, ErrorEventInfo info);

		public enum RequestType
		{
			GET,
			POST,
			PUT,
			DELETE,
		}

		public enum ResponseType
		{
			Binary,
			Text,
		}
		#endregion

		public event ProgressHandler? OnProgress;
		public event ProgressHandler? OnUploadProgress;
		public event FinishedHandler? OnFinish;
		public event FinishedHandler? OnUploadComplete;
		public event AbortHandler? OnAbort;
		public event ErrorHandler? OnError;

		/// <summary>
		/// Guards every field shared between the background transfer task and
		/// ProcessActiveRequests.
		/// </summary>
		private object _lock = new object();

        #region Fields
		private HttpRequest.RequestType requestType;
		private HttpRequest.ResponseType responseType;
		private string url;
		private HttpRequest.ResponseData response;
		private const int bufferSize = 4096;
		/// <summary>
		/// Progress fields are written at most once per 10 ms of transfer time, which keeps lock
		/// traffic low; the final byte count is always written when the loop ends.
		/// </summary>
		private static readonly TimeSpan minProgressTime = TimeSpan.FromMilliseconds(10);
		/// <summary>
		/// Send adds to this list and ProcessActiveRequests removes from it, and the list itself is
		/// not guarded by _lock.
		/// </summary>
		private static List<HttpRequest> activeRequests = new List<HttpRequest>();

		private HttpWebRequest request;
		private int progress;
		/// <summary>
		/// Holds the last value handed to OnProgress; an event is raised only when progress has
		/// grown past it.
		/// </summary>
		private int lastProgress;
		private int contentLength = -1;
		private bool done;
		private bool aborted;
		private int uploadProgress;
		private int lastUploadProgress;
		private bool uploadDone;
		/// <summary>
		/// uploadDone stays true after the upload, so this flag is what limits OnUploadComplete to
		/// a single call.
		/// </summary>
		private bool onUploadCalled;
		private string? errorMessage;
		private int statusCode;
		private string statusDesc;
		#endregion

		#region In Zero
		public HttpRequest(HttpRequest.RequestType requestType, HttpRequest.ResponseType responseType, string url)
		{
			this.requestType = requestType;
			this.url = url;
			this.responseType = responseType;

			Open();
		}
		#endregion

		#region Methods
		private void Open()
		{
			_Open();
		}

		public void Abort()
		{
			_Abort();
		}

		public void Send()
		{
			_Send();
		}

		/// <summary>
		/// Content-Length goes through the int overload, so it lands in request.ContentLength;
		/// ProcessActiveRequests also reads it back as the upload total.
		/// </summary>
		public void Send(BinaryData data, string contentType)
		{
			this.SetHeader("Content-Length", data.Length);
			this.SetHeader("Content-Type", contentType);

			_Send(data);
		}

		/// <summary>
		/// HttpWebRequest rejects Content-Length through its Headers collection, so that header is
		/// set on the typed property; other names are formatted invariantly and take the string
		/// path.
		/// </summary>
		public void SetHeader(string name, int value)
		{
			if (name == "Content-Length")
			{
				request.ContentLength = value;
			}
			else
			{
				this.SetHeader(name, value.ToStringInvariant());
			}
		}

		/// <summary>
		/// Date and If-Modified-Since must use the typed properties, so the value is cast to
		/// DateTime for them; any other name is sent as value.ToString().
		/// </summary>
		public void SetHeader(string name, UtcDate value)
		{
			if (name == "Date")
			{
				request.Date = (DateTime)value;
			}
			else if (name == "If-Modified-Since")
			{
				request.IfModifiedSince = (DateTime)value;
			}
			else
			{
				this.SetHeader(name, value.ToString());
			}
		}

		public void AddRange(int from, int? to = null)
		{
			this.AddRange("bytes", from, to);
		}

		/// <summary>
		/// For example, AddRange(0, 499) asks for bytes 0 through 499, while AddRange(500) asks for
		/// everything from byte 500 on; a negative end is refused, but from is passed on unchecked.
		/// </summary>
		public void AddRange(string type, int from, int? to = null)
		{
			if (to.HasValue && to.Value < 0) throw new System.ArgumentException("Value must be positive or null", "to");

			if (to.HasValue)
			{
				request.AddRange(type, from, to.Value);
			}
			else
			{
				request.AddRange(type, from);
			}
		}

		public void SetHeader(string name, string value)
		{
			_SetHeader(name, value);
		}

		#endregion

		#region Methods Internal

		#region State Processing
		/// <summary>
		/// Walks the list backwards so RemoveAt does not skip the next entry. Each request is
		/// snapshotted inside the lock and its handlers run outside it, so the worker task is not
		/// held up while they run.
		/// </summary>
		public static void ProcessActiveRequests()
		{
			for (var a = activeRequests.Count - 1; a >= 0; a--)
			{
				var request = activeRequests[a];

				// -1 and false mean "nothing new on this pass" for the values below.
				int progress = -1;
				int contentLength = -1;
				bool done = false;
				bool aborted = false;
				int uploadProgress = -1;
				int uploadContentLength = -1;
				bool uploadDone = false;
				int statusCode = 0;
				string? statusDesc = null;
				string? errorMessage = null;

				lock (request._lock)
				{
					if (request.progress > request.lastProgress)
					{
						request.lastProgress = request.progress;
						progress = request.progress;
						contentLength = request.contentLength;
					}

					if (request.uploadProgress > request.lastUploadProgress)
					{
						request.lastUploadProgress = request.uploadProgress;
						uploadProgress = request.uploadProgress;
						uploadContentLength = (int)request.request.ContentLength;
					}

					done = request.done;
					// True on exactly one pass: the first after the upload ends.
					uploadDone = request.uploadDone && !request.onUploadCalled;
					aborted = request.aborted;
					errorMessage = request.errorMessage;
					statusCode = request.statusCode;
					statusDesc = request.statusDesc;
				}

				// Events fire in a fixed order: upload progress, upload complete, download
				// progress, abort, error, finish.
				if (uploadProgress > -1)
				{
					request.OnUploadProgress?.Invoke(request, new ProgressEventInfo() { Progress = uploadProgress, ContentLength = uploadContentLength });
				}

				if (uploadDone)
				{
					lock (request._lock)
					{
						request.onUploadCalled = true;
					}

					request.OnUploadComplete?.Invoke(request, new FinishedEventInfo() { Aborted = aborted, Error = errorMessage != null });
				}

				if (progress > -1) request.OnProgress?.Invoke(request, new ProgressEventInfo() { Progress = progress, ContentLength = contentLength });

				if (aborted) request.OnAbort?.Invoke(request, new AbortEventInfo());

				if (errorMessage != null) request.OnError?.Invoke(request, new ErrorEventInfo() { Message = errorMessage, StatusCode = statusCode, StatusDesc = statusDesc! });

				// OnFinish fires once, because the request leaves the list in the same step; Error
				// is true whenever an error message was recorded.
				if (done || aborted || errorMessage != null)
				{
					request.OnFinish?.Invoke(request, new FinishedEventInfo() { Aborted = aborted, Error = errorMessage != null });
					activeRequests.RemoveAt(a);
				}
			}
		}
		#endregion
		#region Intrinsics
		private void _Open()
		{
			this.request = (HttpWebRequest)WebRequest.Create(url);
			// The enum name becomes the HTTP method, e.g. RequestType.PUT gives "PUT".
			this.request.Method = this.requestType.ToString();
		}

		/// <summary>
		/// The aborted flag takes effect at the next ProcessActiveRequests pass, which raises
		/// OnAbort and OnFinish for a request still in the list.
		/// </summary>
		private void _Abort()
		{
			lock (_lock)
			{
				this.request.Abort();
				this.aborted = true;
			}
		}

		private void _Send()
		{
			// Not awaited; SendAsync catches its own exceptions and records them in errorMessage
			// for the poller.
			_ = Task.Run(() => SendAsync());
			activeRequests.Add(this);
		}

		/// <summary>
		/// Buffers the whole body in memory, then stores the final count, the response and done
		/// inside one lock, so the poller sees all three together.
		/// </summary>
		private async Task SendAsync()
		{

			try
			{
				var response = await request.GetResponseAsync();

				lock(_lock)
				{
					// A response without a length reports -1 here.
					contentLength = (int)response.ContentLength;
				}

				var buffer = new byte[bufferSize];

				using (var stream = response.GetResponseStream())
				{
					Stopwatch timer = new Stopwatch();
					timer.Start();
					using (var outStream = new MemoryStream())
					{
						int bytesRead;

						while ((bytesRead = await stream.ReadAsync(buffer,0,bufferSize)) > 0)
						{
							outStream.Write(buffer,0,bytesRead);

							// Elapsed time adds up across reads, e.g. several reads that arrive
							// within 10 ms leave progress unchanged until the 10 ms mark is
							// reached.
							if (timer.Elapsed >= minProgressTime)
							{
								timer.Reset();
								lock (_lock)
								{
									progress = (int)outStream.Position;
								}
								timer.Start();
							}
						}

						await outStream.FlushAsync();

						var rsp = new ResponseData()
						{
							Text = responseType == ResponseType.Text ? UTF8.FromBinaryData(new BinaryData(outStream.ToArray()), true) : null,
							Binary = responseType == ResponseType.Binary ? new BinaryData(outStream.ToArray()) : null,
						};

						lock (_lock)
						{
							progress = (int)outStream.Position;
							this.response = rsp;
							done = true;
						}
					}
				}

				response.Close();
			}
			catch (WebException e)
			{
				var errRsp = ((HttpWebResponse)e.Response);
				if (errRsp != null)
				{
					lock(_lock)
					{
						statusCode = (int)errRsp.StatusCode;
						statusDesc = errRsp.StatusDescription;
						errorMessage = statusCode.ToStringInvariant() + " " + statusDesc;
					}
				}
				else
				{
					lock(_lock)
					{
						errorMessage = e.Message ?? "";
					}
				}
			}
			catch (Exception e)
			{
				lock(_lock)
				{
					errorMessage = e.Message ?? "";
				}
			}
		}

		private void _Send(BinaryData data)
		{
			// With buffering off and chunked sending, bytes leave as they are written, so upload
			// progress follows what was actually sent.
			request.AllowWriteStreamBuffering = false;
			request.SendChunked = true;

			_ = Task.Run(() => SendAsync(data));

			activeRequests.Add(this);
		}

		/// <summary>
		/// Streams the body in 4096-byte blocks, marks uploadDone, then reuses SendAsync() to read
		/// the response, so one request reports upload progress and then download progress.
		/// </summary>
		private async Task SendAsync(BinaryData data)
		{
			try
			{
				var buffer = new byte[bufferSize];
				using (var stream = await request.GetRequestStreamAsync())
				{
					// The interface cast exposes the underlying byte array, which the MemoryStream
					// reads from.
					var arr = ((IBinaryDataDotNet)data).Data;

					Stopwatch timer = new Stopwatch();
					timer.Start();

					using (var outStream = new MemoryStream(arr))
					{
						int bytesRead;

						while ((bytesRead = await outStream.ReadAsync(buffer, 0, bufferSize)) > 0)
						{
							await stream.WriteAsync(buffer, 0, bytesRead);

							if (timer.Elapsed >= minProgressTime)
							{
								timer.Reset();
								lock (_lock)
								{
									this.uploadProgress = (int)outStream.Position;
								}
								timer.Start();
							}
						}

						lock (_lock)
						{
							uploadProgress = (int)outStream.Position;
							this.uploadDone = true;
						}
					}
				}

				await SendAsync();
			}
			catch (WebException e)
			{
				var errRsp = ((HttpWebResponse)e.Response);
				if (errRsp != null)
				{
					lock(_lock)
					{
						statusCode = (int)errRsp.StatusCode;
						statusDesc = errRsp.StatusDescription;
						errorMessage = statusCode.ToStringInvariant() + " " + statusDesc;
					}
				}
				else
				{
					lock(_lock)
					{
						errorMessage = e.Message ?? "";
					}
				}
			}
			catch (Exception e)
			{
				lock(_lock)
				{
					errorMessage = e.Message ?? "";
				}
			}
		}

		/// <summary>
		/// These headers are exposed as typed HttpWebRequest properties and refused by the Headers
		/// collection; any other name is written to Headers, replacing an earlier value.
		/// </summary>
		private void _SetHeader(string name, string value)
		{
			switch (name)
			{
				case "Accept":
					request.Accept = value;
					break;
				case "Connection":
					request.Connection = value;
					break;
				case "Content-Type":
					request.ContentType = value;
					break;
				case "Expect":
					request.Expect = value;
					break;
				case "Host":
					request.Host = value;
					break;
				case "Referer":
					request.Referer = value;
					break;
				case "Transfer-Encoding":
					request.TransferEncoding = value;
					break;
				case "User-Agent":
					request.UserAgent = value;
					break;
				default:
					request.Headers[name] = value;
					break;
			}
		}
		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Null until the transfer completes; read it after OnFinish reports no error.
		/// </summary>
		public HttpRequest.ResponseData Response
		{
			get { return this.response; }
		}

		#endregion
	}
}
