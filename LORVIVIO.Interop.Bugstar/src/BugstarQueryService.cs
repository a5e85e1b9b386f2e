/*
 * Runs REST queries against the Bugstar service and returns the body either as a stream or as
 * parsed XML. Each request is built by CreateQueryWebRequest, which adds the application headers
 * and lets the injected authenticator attach credentials before anything is sent. The synchronous
 * and async paths both write a UTF-8 body for POST or PUT. Both buffer the whole response in
 * memory, rewind it, and convert HTTP failures through ThrowBugstarSpecificExceptionIfKnown. The
 * XML methods are built on top of RunQuery and RunQueryAsync.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Net;
using LORVIVIO.Interop.Bugstar.Authentication;
using LORVIVIO.Interop.Bugstar.Extensions;

namespace LORVIVIO.Interop.Bugstar
{
	public sealed class BugstarQueryService : IBugstarQueryService
	{
		#region Constants
		/// <summary>
		/// Context tag passed to DebugCtx and ErrorCtx so these log lines can be told apart from
		/// others.
		/// </summary>
		private const string LogCtx = "Bugstar REST";
		/// <summary>
		/// Chunk size in bytes for the copy loop in RunQueryWithXmlResult.
		/// </summary>
		private const int ResponseStreamBufferSize = 4096;
		#endregion // Constants

		#region Private Member Data
		private readonly IBugstarAuthenticator _authenticator;
		private readonly ILog _log;
		#endregion // Private Member Data

		#region Properties
		/// <summary>
		/// ContentServer (Attachments) URL
		/// </summary>
		public Uri AttachmentService { get; }

		public bool IsReadOnly { get; set; }

		/// <summary>
		/// Web REST service URL
		/// </summary>
		public Uri RESTService { get; }
		#endregion // Properties

		/// <param name="restService">REST service URL.</param>
		/// <param name="attachmentService">ContentService (Attachments) URL.</param>
		public BugstarQueryService(Uri restService, Uri attachmentService, IBugstarAuthenticator authenticator, ILog log)
		{
			_authenticator = authenticator ?? throw new ArgumentNullException(nameof(authenticator));
			_log = log ?? throw new ArgumentNullException(nameof(log));
			RESTService = restService ?? throw new ArgumentNullException(nameof(restService));
			AttachmentService = attachmentService ?? throw new ArgumentNullException(nameof(attachmentService));
		}

		/// <summary>
		/// Validate authenticated connection
		/// </summary>
		public bool IsValidConnection()
		{
			// Reports only whether the authenticator currently holds credentials; no request is
			// sent.
			return _authenticator.IsAuthenticated();
		}

		/// <summary>
		/// Run query
		/// </summary>
		/// <param name="query"></param>
		public Stream RunQuery(IRestQuery query)
		{
			try
			{
				_log.DebugCtx(LogCtx, "{0} [{1}]", query.QueryUri, query.Method);
				
				// Only logs when a ping to the host fails; the query still runs either way.
				query.QueryUri.LogServerAvailability(_log);

				Uri uri = query.QueryUri;

				_log.Message("Executing rest query: {0}.", uri);

				try
				{
					// Authentication is applied here, before any body is written, so an
					// authenticator that logs in on demand does so before the request stream is
					// opened.
					HttpWebRequest httpWebRequest = CreateQueryWebRequest(query, uri);

					httpWebRequest.EnableCorrectSecurityProtocols();

					// A body is sent only for POST or PUT with non-null Data; other methods go out
					// with no body at all.
					if (query.Method == RequestMethod.POST || query.Method == RequestMethod.PUT)
					{
						if (query.Data != null)
						{
							byte[] bytes = System.Text.Encoding.UTF8.GetBytes(query.Data);

							httpWebRequest.ContentType = query.ContentType;
							// ContentLength is the UTF-8 byte count, not the string length: "é" is
							// one char but two bytes.
							httpWebRequest.ContentLength = bytes.Length;

							Stream stream = httpWebRequest.GetRequestStream();
							stream.Write(bytes, 0, bytes.Length);
							stream.Close();
						}
					}

					// Read the response stream and create seekable memory stream
					MemoryStream responseStream = new MemoryStream();
					// Copying into a MemoryStream lets the network stream be disposed here, while
					// the caller gets a fully read, seekable copy.
					using (Stream stream = httpWebRequest.GetResponse().GetResponseStream())
					{
						if (stream != null)
						{
							stream.CopyTo(responseStream);
						}
					}
					// Rewinds so the caller reads from the first byte instead of from the end,
					// where CopyTo left the position.
					responseStream.Position = 0;

					return responseStream;
				}
				catch (WebException ex)
				{
					// Throws a more specific exception for known status codes or a DNS failure.
					// Otherwise it returns, and the original WebException is rethrown and then
					// wrapped below.
					ex.ThrowBugstarSpecificExceptionIfKnown(RESTService);

					throw;
				}
			}
			catch (BugstarException)
			{
				// Exceptions that are already BugstarException pass through unchanged.
				throw;
			}
			catch (Exception ex)
			{
				// Any other failure, including a rethrown WebException, is wrapped with the
				// original kept as the inner exception.
				throw new BugstarException("Bugstar encountered an error retrieving the Query", ex);
			}
		}

		/// <summary>
		/// Execute query async; returns a Stream.
		/// </summary>
		/// <param name="query"></param>
		public async Task<Stream> RunQueryAsync(IRestQuery query)
		{
			try
			{
				// Unlike RunQuery, this path does not ping the host before sending the request.
				_log.DebugCtx(LogCtx, "{0} [{1}]", query.QueryUri, query.Method);

				Uri uri = query.QueryUri;
				
				try
				{
					HttpWebRequest request = CreateQueryWebRequest(query, uri);
					request.EnableCorrectSecurityProtocols();
					if (query.Method == RequestMethod.POST || query.Method == RequestMethod.PUT)
					{
						if (query.Data != null)
						{
							byte[] bytes = System.Text.Encoding.UTF8.GetBytes(query.Data);
							request.ContentType = query.ContentType;
							request.ContentLength = bytes.Length;

							using (Stream dataStream = request.GetRequestStream())
							{
								// ConfigureAwait(false) lets the continuation run on any thread,
								// so the method does not depend on the caller's synchronization
								// context.
								await dataStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
							};
						}
					}

					// Buffered and rewound the same way as in RunQuery.
					MemoryStream responseStream = new MemoryStream();
					using (WebResponse response = await request.GetResponseAsync().ConfigureAwait(false))
					using (Stream dataStream = response.GetResponseStream())
					{
						if (dataStream != null)
						{
							await dataStream.CopyToAsync(responseStream).ConfigureAwait(false);
						}
					}
					responseStream.Position = 0;

					return responseStream;
				}
				catch (WebException ex)
				{
					ex.ThrowBugstarSpecificExceptionIfKnown(RESTService);

					throw;
				}
			}
			catch (BugstarException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new BugstarException("Bugstar encountered an error retrieving the Query", ex);
			}
		}

		/// <summary>
		/// Returns an XML Document from a Bugstar query.
		/// </summary>
		/// <param name="query"></param>
		public XDocument RunQueryWithXmlResult(IRestQuery query)
		{
			try
			{
				// RunQuery already returns a rewound MemoryStream, so the loop below copies those
				// bytes into a second buffer before parsing.
				using (Stream stream = RunQuery(query))
				{
					if (stream == null)
					{
						_log.ErrorCtx(LogCtx, "Failed to read back XML data.");
						return null;
					}

					// Convert the stream into a seekable memory stream.
					using (MemoryStream memoryStream = new MemoryStream())
					{
						byte[] buffer = new byte[ResponseStreamBufferSize];
						// Reads until Read returns 0, writing only bytesRead bytes on each pass so
						// a short final chunk adds no stale buffer data.
						for (int bytesRead; (bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0;)
							memoryStream.Write(buffer, 0, bytesRead);

						memoryStream.Seek(0, SeekOrigin.Begin);

						return XDocument.Load(memoryStream);
					}
				}
			}
			catch (Exception ex)
			{
				// Catches everything, including a BugstarException from RunQuery, so callers of
				// this method always receive a generic BugstarException with the specific one as
				// the inner exception.
				throw new BugstarException("Bugstar encountered an error retrieving the XML Query", ex);
			}
		}

		/// <summary>
		/// Async Version: Runs the query and returns the XML document
		/// </summary>
		/// <param name="query"></param>
		public async Task<XDocument> RunQueryWithXmlResultAsync(IRestQuery query)
		{

			try
			{
				using (Stream stream = await RunQueryAsync(query).ConfigureAwait(false))
				{
					// XDocument.Load reads from the current position, which RunQueryAsync has
					// already reset to 0.
					return XDocument.Load(stream);
				}
			}
			catch (BugstarException)
			{
				// Unlike the synchronous version, a BugstarException from RunQueryAsync reaches
				// the caller unwrapped.
				throw;
			}
			catch (Exception ex)
			{
				throw new BugstarException("Bugstar encountered an error retrieving the XML Query", ex);
			}
		}

		/// <summary>
		/// Create the query's web request.
		/// </summary>
		/// <param name="query"></param>
		/// <param name="uri"></param>
		private HttpWebRequest CreateQueryWebRequest(IRestQuery query, Uri uri)
		{
			// WebRequest.Create picks the handler by URI scheme; the cast to HttpWebRequest
			// requires an http or https URI.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
			request.Method = query.Method.ToString();

			request.AddApplicationHeaders();
			_authenticator.AddAuthentication(request);

			return request;
		}
	}
} // LORVIVIO.Interop.Bugstar namespace
