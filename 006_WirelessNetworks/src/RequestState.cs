using System.IO;
using System.Net;
using System.Text;

namespace WirelessNetworks
{
    /// <summary>
    /// The state handed through the asynchronous web calls: the request, its response and stream,
    /// the read buffer and the text read so far.
    /// </summary>
    public class RequestState
    {
        public HttpWebRequest request;
        public HttpWebResponse response;
        public Stream streamResponse;
        public byte[] BufferRead = new byte[CNetworkDevice.BUFFER_SIZE];
        public StringBuilder requestData = new StringBuilder();
    }
}
