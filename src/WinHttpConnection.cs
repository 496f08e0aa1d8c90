/*
 * Presents a blocking HTTP connection built on HttpWebRequest's asynchronous API. openInputStream
 * and openOutputStream start BeginGetResponse or BeginGetRequestStream, then block on a shared
 * ManualResetEvent until the matching callback, running on another thread, stores the stream and
 * sets the event. Both must be called off the UI thread, and getResponseCode opens the input
 * stream itself when no response is held yet. close releases the response and both streams and
 * clears m_initialized, after which the open methods and getResponseCode throw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO;
using System.Net;
using System.Threading;
using bambino.common.app;
namespace CSPlatform.impl
{
    public class WinHttpConnection : bambino.common.app.IHttpConnection
    {
        /// <summary>
        /// Wait limit in milliseconds, used only when m_timeouts is true.
        /// </summary>
        private const int TIMEOUT = 10000;
        private const string CONTENT_TYPE_HEADER = "Content-Type";
        private const string ACCEPT_HEADER = "Accept";
        private const string USER_AGENT_HEADER = "User-Agent";
        private const string CONTENT_LENGTH_HEADER = "Content-Length";
        private const string GET_METHOD = "GET";

        private ManualResetEvent m_callbackReceivedEvent;
        private HttpWebRequest m_request;
        private HttpWebResponse m_response;
        private System.IO.Stream m_requestStream;
        private System.IO.Stream m_responseStream;
        private bool m_initialized;
        private bool m_timeouts=false;
        /// <summary>
        /// Non-null while an asynchronous call is pending; the callbacks clear them, and a second
        /// open during that time throws.
        /// </summary>
        private IAsyncResult m_openInputReq = null;
        private IAsyncResult m_openOutputReq = null;

        public WinHttpConnection(string url, int mode, bool timeouts)
        {
            // Created unsignalled and shared by both open methods, each of which resets it before
            // starting its request.
            m_callbackReceivedEvent = new ManualResetEvent(false);
            m_initialized = true;
            try
            {
                m_request = (HttpWebRequest)WebRequest.Create(url);
            }
            catch (Exception)
            {
                // An invalid URL leaves the object uninitialized: setters then do nothing, getters
                // return null or -1, and the open methods throw.
                m_initialized = false;
            }

            if (m_initialized && m_request != null)
            {
                // Turning off read buffering lets the response stream be handed over before the
                // whole body has been downloaded.
                m_request.AllowReadStreamBuffering = false;
            }
        }

        public virtual void setRequestMethod(String method)
        {
            if (m_initialized && m_request != null)
            {
                m_request.Method = method;
            }
        }

        public virtual int getResponseCode()
        {
            if (!m_initialized)
            {
                throw new System.IO.IOException("Underlying object not initialized");
            }

            // Reading the status performs the request lazily; an HTTP error status still yields a
            // response, because the input callback takes it from the WebException.
            if (m_response == null) 
            {
                openInputStream();
            }

            if (m_response != null)
            {
                return (int)m_response.StatusCode;
            }
            else
            {
                throw new System.IO.IOException("Connection failed");
            }
        }

        public virtual long getLength()
        {
            if (m_initialized && m_response != null)
            {
                // -1 is also returned before a response is held; the long content length is
                // narrowed to int here.
                return (int)m_response.ContentLength;
            }
            return -1;
        }


        public virtual String getRequestProperty(String key)
        {
            if (m_initialized && m_request != null)
            {
                return m_request.Headers[key];
            }
            return null;
        }

        public virtual void setRequestHeader(String key, String value) 
        {
            if (m_initialized && m_request != null) 
            {
                // User-Agent and Content-Length are dropped, and Content-Type is skipped for GET.
                // Content-Type and Accept are set through typed properties, as HttpWebRequest
                // restricts them in its Headers collection; any other key is set in Headers.
                switch (key)
                {
                    case USER_AGENT_HEADER:
                    case CONTENT_LENGTH_HEADER:
                        break;
                    case CONTENT_TYPE_HEADER:
                        if (GET_METHOD.Equals(m_request.Method))
                        {
                            break;
                        }
                        m_request.ContentType = value;
                        break;
                    case ACCEPT_HEADER:
                        m_request.Accept = value;
                        break;
                    default:
                        m_request.Headers[key] = value;
                        break;
                }
            }
        }

        public virtual void close()
        {
            if (!m_initialized)
            {
                return;
            }
            // Cleared first, so a second close returns at once and later opens fail.
            m_initialized = false;
            if (m_response != null)
            {
                m_response.Close();
                m_response = null;
            }
            if (m_requestStream != null)
            {
                m_requestStream.Close();
                m_requestStream = null;
            }
            if (m_responseStream != null)
            {
                m_responseStream.Close();
                m_responseStream = null;
            }
        }
        /// <summary>
        /// Blocks until the response arrives, so it is refused on the UI thread, where the wait
        /// would stall the interface. A second call returns a new wrapper over the same stream. If
        /// the callback got no response, this throws.
        /// </summary>
        public virtual InputStream openInputStream()
        {
            if (!UISynchronizationContext.Instance.InvokeRequired)
            {
                throw new System.IO.IOException("HttpConnection cannot be initialized from the UI thread");
            }
            if (!m_initialized)
            {
                throw new System.IO.IOException("Underlying object not initialized");
            }
            // Once the stream is held, further calls wrap it again without starting a new request.
            if (m_responseStream != null)
            {
                return new InputStream(m_responseStream);
            }
            if (m_openInputReq != null)
            {
                throw new System.IO.IOException("Only one async request at a time alowed");
            }
            // The event may still be set from an earlier call, so it is reset before the request
            // starts.
            m_callbackReceivedEvent.Reset();
            try
            {
                m_openInputReq = m_request.BeginGetResponse(new AsyncCallback(InitInputStreamCallback), this);
                // With m_timeouts true, the wait gives up after TIMEOUT (10 seconds) and throws;
                // otherwise it waits for the callback with no limit.
                if (m_timeouts)
                {
                    if (!m_callbackReceivedEvent.WaitOne(TIMEOUT))
                    {
                        throw new System.IO.IOException("TimeOut");
                    }
                }
                else
                {
                    m_callbackReceivedEvent.WaitOne();
                }
                if (m_responseStream == null)
                {
                    throw new System.IO.IOException("Connection failed");
                }
                return new InputStream(m_responseStream);
            }
            catch (WebException)
            {
                // A WebException thrown while starting the request is rethrown as an IOException.
                throw new System.IO.IOException("Connection timeout");
            }
        }
        public virtual OutputStream openOutputStream()
        {
            if (!UISynchronizationContext.Instance.InvokeRequired)
            {
                throw new System.IO.IOException("HttpConnection cannot be initialized from the UI thread");
            }
            if (!m_initialized)
            {
                throw new System.IO.IOException("Underlying object not initialized");
            }
            if (m_requestStream != null)
            {
                return new OutputStream(m_requestStream);
            }
            if (m_openOutputReq != null)
            {
                throw new System.IO.IOException("Only one async request at a time alowed");
            }
            m_callbackReceivedEvent.Reset();
            try
            {
                // Same handshake as openInputStream, but using the request-stream callback.
                m_openOutputReq = m_request.BeginGetRequestStream(new AsyncCallback(InitOutputStreamCallback), this);
                if (m_timeouts)
                {
                    if (!m_callbackReceivedEvent.WaitOne(TIMEOUT))
                    {
                        throw new System.IO.IOException("Connection Not Initilized");
                    }
                }
                else
                {
                    m_callbackReceivedEvent.WaitOne();
                }
                if (m_requestStream == null)
                {
                    throw new System.IO.IOException("Connection failed");
                }
                return new OutputStream(m_requestStream);
            }
            catch (WebException)
            {
                throw new System.IO.IOException("Connection timeout");
            }
        }

        /// <summary>
        /// Runs on a network thread. Errors leave the stream null; the opener throws. The finally
        /// block always clears the pending marker and releases the waiter, so the opener never
        /// hangs on an exception.
        /// </summary>
        private void InitOutputStreamCallback(IAsyncResult asyncResult)
        {

            // AsyncState is the connection passed as state to the Begin call.
            WinHttpConnection me = (WinHttpConnection)asyncResult.AsyncState;
            try
            {
                me.m_requestStream = me.m_request.EndGetRequestStream(asyncResult);
            }
            catch (WebException)
            {
            }
            catch (System.Exception)
            {
            }
            finally
            {
                me.m_openOutputReq = null;
                me.m_callbackReceivedEvent.Set();
            }
        }

        private void InitInputStreamCallback(IAsyncResult asyncResult)
        {
            WinHttpConnection me = (WinHttpConnection)asyncResult.AsyncState;
            try
            {
                // EndGetResponse throws on HTTP error statuses; the response comes with the
                // exception, so its status and body are kept.
                me.m_response = (HttpWebResponse)me.m_request.EndGetResponse(asyncResult);
                // The stream is taken on the callback thread, so the waiting opener only has to
                // test m_responseStream.
                me.m_responseStream = me.m_response.GetResponseStream();
            }
            catch (WebException e)
            {
                me.m_response = (HttpWebResponse)e.Response;
                if (me.m_response != null)
                {
                    me.m_responseStream = me.m_response.GetResponseStream();
                }
            }
            catch (System.Exception)
            {
            }

            finally
            {
                me.m_openInputReq = null;
                me.m_callbackReceivedEvent.Set();
            }

        }
    }
}
