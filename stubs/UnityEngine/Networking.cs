// Stand-in for Unity's web access: UnityEngine.Networking.UnityWebRequest (with DownloadHandler and
// UnityWebRequestAsyncOperation), UnityEngine.WWW and UnityEngine.WWWForm. Requests run in the
// background on one shared HttpClient (30 s timeout); http:// and file:// URLs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] _data;

        public byte[] data { get { return _data; } }
        public string text { get { return _data == null ? "" : Encoding.UTF8.GetString( _data ); } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request shares this 30-second limit. Unity's UnityWebRequest has no timeout unless
        /// its timeout property is set.
        /// </summary>
        private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds( 30 ) };

        private HttpContent _content;
        private volatile bool _isDone;
        internal string _reason;

        public UnityWebRequest() { }

        public UnityWebRequest( string url, string method )
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        /// <summary>
        /// Stored only: nothing in Run reads it, so transfers never change with it.
        /// </summary>
        public bool chunkedTransfer { get; set; }
        /// <summary>
        /// Every request gets a download handler, even one built with the bare constructors.
        /// Unity's constructors without handler arguments leave downloadHandler null.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public long responseCode { get; private set; }
        public string error { get; private set; }
        internal bool isNetworkError { get; private set; }
        internal bool isHttpError { get; private set; }
        public bool isDone { get { return _isDone; } }

        public static UnityWebRequest Get( string uri ) { return new UnityWebRequest( uri, "GET" ); }

        /// <summary>POST as application/x-www-form-urlencoded.</summary>
        public static UnityWebRequest Post( string uri, Dictionary<string, string> formFields )
        {
            return new UnityWebRequest( uri, "POST" ) { _content = new FormUrlEncodedContent( formFields ) };
        }

        /// <summary>POST as multipart/form-data when the form holds binary data, else urlencoded.</summary>
        public static UnityWebRequest Post( string uri, WWWForm formData )
        {
            return new UnityWebRequest( uri, "POST" ) { _content = formData.CreateContent() };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Interlocked.Increment( ref Player._pendingRequests );
            // The request finishes on a thread-pool thread, so isDone can flip between frames
            // rather than at a frame boundary as in Unity. Player._pendingRequests is raised
            // before the task starts and lowered only after the operation is marked done.
            Task.Run( async () =>
            {
                await Run();
                operation._isDone = true;
                Interlocked.Decrement( ref Player._pendingRequests );
            } );
            return operation;
        }

        private async Task Run()
        {
            try
            {
                if ( url != null && url.StartsWith( "file://", StringComparison.OrdinalIgnoreCase ) )
                {
                    string path = LocalPath( url );
                    if ( !File.Exists( path ) )
                    {
                        Fail( "Couldn't open file " + path );
                        return;
                    }
                    downloadHandler._data = await File.ReadAllBytesAsync( path );
                    responseCode = 200;
                    return;
                }
                using ( HttpRequestMessage request = new HttpRequestMessage( new HttpMethod( method ), url ) )
                {
                    request.Content = _content;
                    using ( HttpResponseMessage response = await s_client.SendAsync( request ) )
                    {
                        downloadHandler._data = await response.Content.ReadAsByteArrayAsync();
                        responseCode = ( long )response.StatusCode;
                        _reason = response.ReasonPhrase;
                        if ( responseCode >= 400 )
                        {
                            isHttpError = true;
                            error = "HTTP/1.1 " + responseCode + " " + _reason;
                        }
                    }
                }
            }
            catch ( TaskCanceledException )
            {
                Fail( "Request timeout" );
            }
            catch ( HttpRequestException )
            {
                Fail( "Cannot connect to destination host" );
            }
            catch ( Exception e )
            {
                Fail( e.Message );
            }
            finally
            {
                _isDone = true;
            }
        }

        private void Fail( string message )
        {
            isNetworkError = true;
            error = message;
            responseCode = 0;
        }

        internal static string LocalPath( string url )
        {
            string raw = url.Substring( "file://".Length );
            if ( File.Exists( raw ) )
                return raw;
            return Uri.UnescapeDataString( raw );
        }

        /// <summary>
        /// Only the posted form content is disposed. A request still running goes on, whereas
        /// Unity's Dispose aborts it and releases its handlers.
        /// </summary>
        public void Dispose()
        {
            _content?.Dispose();
        }
    }
}

namespace UnityEngine
{
    /// <summary>Form fields for a POST; binary data makes it multipart/form-data.</summary>
    public class WWWForm
    {
        private sealed class Field
        {
            public string Name;
            public string Value;
            public byte[] Data;
            public string FileName;
            public string MimeType;
        }

        private readonly List<Field> _fields = new List<Field>();
        private bool _containsFiles;

        public void AddField( string fieldName, string value ) { _fields.Add( new Field { Name = fieldName, Value = value ?? "" } ); }
        public void AddField( string fieldName, int i ) { AddField( fieldName, i.ToString() ); }

        public void AddBinaryData( string fieldName, byte[] contents, string fileName = null, string mimeType = null )
        {
            _containsFiles = true;
            _fields.Add( new Field { Name = fieldName, Data = contents ?? new byte[ 0 ], FileName = fileName ?? fieldName + ".dat", MimeType = mimeType ?? "application/octet-stream" } );
        }

        internal HttpContent CreateContent()
        {
            if ( !_containsFiles )
            {
                List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
                foreach ( Field f in _fields )
                    pairs.Add( new KeyValuePair<string, string>( f.Name, f.Value ) );
                return new FormUrlEncodedContent( pairs );
            }
            MultipartFormDataContent multipart = new MultipartFormDataContent();
            foreach ( Field f in _fields )
            {
                HttpContent part;
                ContentDispositionHeaderValue disposition = new ContentDispositionHeaderValue( "form-data" ) { Name = "\"" + f.Name + "\"" };
                if ( f.Data != null )
                {
                    part = new ByteArrayContent( f.Data );
                    part.Headers.ContentType = new MediaTypeHeaderValue( f.MimeType );
                    disposition.FileName = "\"" + f.FileName + "\"";
                }
                else
                    part = new StringContent( f.Value, Encoding.UTF8 );
                part.Headers.ContentDisposition = disposition;
                multipart.Add( part );
            }
            return multipart;
        }
    }

    /// <summary>Downloader that a coroutine can yield on: it waits until the download is done.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest _request;

        public WWW( string url )
        {
            _request = UnityWebRequest.Get( url );
            _request.SendWebRequest();
        }

        public WWW( string url, WWWForm form )
        {
            _request = UnityWebRequest.Post( url, form );
            _request.SendWebRequest();
        }

        public string url { get { return _request.url; } }
        public bool isDone { get { return _request.isDone; } }
        /// <summary>
        /// Jumps straight from 0 to 1 when the download finishes. Unity reports fractional progress
        /// while bytes arrive.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public override bool keepWaiting { get { return !isDone; } }
        public byte[] bytes { get { return isDone ? _request.downloadHandler.data ?? new byte[ 0 ] : new byte[ 0 ]; } }
        public string text { get { return isDone ? _request.downloadHandler.text : ""; } }

        /// <summary>Null on success; the transport error, or "404 Not Found" style for HTTP errors.</summary>
        public string error
        {
            get
            {
                if ( !isDone )
                    return null;
                if ( _request.isHttpError )
                    return _request.responseCode + " " + _request._reason;
                return _request.error;
            }
        }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D( 2, 2 );
                LoadImageIntoTexture( t );
                return t;
            }
        }

        public void LoadImageIntoTexture( Texture2D texture )
        {
            if ( !texture.LoadImage( bytes ) )
                Debug.LogError( "WWW: the downloaded data of " + url + " is not an image" );
        }

        public void Dispose() { _request.Dispose(); }
    }
}
