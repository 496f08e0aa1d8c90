using CSPlatform;

namespace bambino.common.app
{
    /// <summary>
    /// A blocking HTTP connection to one URL.
    /// </summary>
    public interface IHttpConnection
    {
        void setRequestMethod(string method);
        int getResponseCode();
        long getLength();
        string getRequestProperty(string key);
        void setRequestHeader(string key, string value);
        void close();
        InputStream openInputStream();
        OutputStream openOutputStream();
    }
}
