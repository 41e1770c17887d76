/*
 * Sends a form-encoded HTTP POST in the background and reports the outcome through events.
 * Parameters gather in two parallel lists. SendPost starts a thread that only begins the
 * asynchronous request. The request-stream callback writes the parameters. The response callback
 * stores the body text in Response and raises DataLoadedSuccess, or raises DataLoadedFailure if
 * anything in either callback throws. Both events are raised on a network callback thread, not on
 * the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace JalvoLor.Utils {
    /// <summary>
    /// class for POST request on remote URL
    /// </summary>
    public class RemoteURLRequest {

        /// <summary>
        /// Subscribers receive the response wrapped in a MemoryStream.
        /// </summary>
        public event EventHandler<RemotePictureLoadedEventArgs> DataLoadedSuccess;
        public event Action DataLoadedFailure;

        private string url;
        /// <summary>
        /// Kept parallel to paramNames, so index i pairs a name with its value; duplicate names are
        /// kept and sent twice.
        /// </summary>
        private List<string> paramNames;
        private List<string> paramValues;

        public string Response { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="url">the URL to contact</param>
        public RemoteURLRequest(string url) {
            this.url = url;
            paramNames = new List<string>();
            paramValues = new List<string>();
        }

        /// <summary>
        /// Add a parameter for the URL request
        /// </summary>
        /// <param name="name">parameter name</param>
        /// <param name="value">parameter value</param>
        public void AddParameter(string name, string value) {
            // Adding to both lists together keeps them the same length, which the loop that builds
            // the body relies on.
            paramNames.Add(name);
            paramValues.Add(value);
        }

        /// <summary>
        /// Add a parameter for the URL request
        /// </summary>
        /// <param name="name">parameter name</param>
        /// <param name="value">parameter value</param>
        public void AddParameter(string name, int value) {
            AddParameter(name, value.ToString());
        }

        /// <summary>
        /// Add a parameter for the URL request
        /// </summary>
        /// <param name="name">parameter name</param>
        /// <param name="value">parameter value</param>
        public void AddParameter(string name, float value) {
            // Written with the invariant culture, so 1.5 is sent as "1.5" on a French device too.
            AddParameter(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Send the POST request to the URL
        /// </summary>
        public void SendPost() {
            // As a background thread, it does not keep the process alive. It ends as soon as the
            // request has been started.
            var thread = new Thread(SendPostThreadFunc) {
                Name = "URLRequest_For_" + url,
                IsBackground = true
            };
            thread.Start();
        }

        /// <summary>
        /// Function performing the POST request on dedicated thread
        /// </summary>
        private void SendPostThreadFunc() {
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            // Returns at once; the request body is written later in the callback, on another
            // thread.
            webRequest.BeginGetRequestStream(GetRequestStreamCallback, webRequest);
        }

        /// <summary>
        /// Callback function when webrequest completed
        /// </summary>
        /// <param name="asynchronousResult"></param>
        private void GetRequestStreamCallback(IAsyncResult asynchronousResult) {
            try {
                // get the parameters for the POST request
                var webRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                var postStream = webRequest.EndGetRequestStream(asynchronousResult);
                // parameters splitted by "&"
                var data = "";
                for (int i = 0; i < paramNames.Count; i++) {
                    // The separator goes only between pairs, so a=1 and b=x become "a=1&b=x"; with
                    // no parameters, the body is empty. Names and values are form-encoded, so
                    // "a b&c" is sent as "a+b%26c".
                    if (i > 0) data += "&";
                    data += WebUtility.UrlEncode(paramNames[i]) + "=" + WebUtility.UrlEncode(paramValues[i]);
                }
                // encode into UTF-8
                var byteArray = Encoding.UTF8.GetBytes(data);
                postStream.Write(byteArray, 0, byteArray.Length);
                // close the openned stream
                postStream.Close();
                // send the POST request handling data as UTF-8
                webRequest.BeginGetResponse(GetResponseCallback, webRequest);
            } catch (Exception) {
                // opening or writing the request stream failed, e.g. with no network
                if (DataLoadedFailure != null) {
                    DataLoadedFailure();
                }
            }
        }

        /// <summary>
        /// Called when POST response is ready
        /// </summary>
        /// <param name="asynchronousResult">the POST response</param>
        private void GetResponseCallback(IAsyncResult asynchronousResult) {
            // Failures while opening or writing the request stream raise DataLoadedFailure in
            // GetRequestStreamCallback.
            HttpWebResponse httpWebResponse = null;
            try {
                // retrieve the webrequest object from HttpWebRequest
                var webRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                // Create the request's response.
                httpWebResponse = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult);
                // Create the response Stream from network
                var stream = httpWebResponse.GetResponseStream();
                // read the stream
                var streamReader = new StreamReader(stream);
                // read the content of the file UTF-8 encoded
                {
                    // Reads the whole body once into memory: its text is exposed through Response,
                    // and the same bytes, rewound, are handed on as Data.
                    var memoryStream = new MemoryStream(ReadToEnd(streamReader.BaseStream));
                    Response = new StreamReader(memoryStream).ReadToEnd();
                    memoryStream.Position = 0;
                    // close local streamreader and stream
                    stream.Close();
                    streamReader.Close();
                    // close web response
                    httpWebResponse.Close();
                    // raise the loading success event if there are any subscribers for this
                    if (DataLoadedSuccess != null)
                    {
                        // The event is raised only after the streams and the response are closed.
                        DataLoadedSuccess(this, new RemotePictureLoadedEventArgs(memoryStream));
                    }
                }
            } catch (Exception) {
                // closing the response also closes its stream
                if (httpWebResponse != null) httpWebResponse.Close();
                // raise the loading error event if there are any subscribers for this
                if (DataLoadedFailure != null) {
                    // Any error, including the WebException that EndGetResponse throws for an
                    // error status, ends here; subscribers get no detail about the cause.
                    DataLoadedFailure();
                }
            }
        }

        /// <summary>
        /// Read a HTTP result from stream into a bye array
        /// </summary>
        /// <param name="stream">the result stream in which to read</param>
        /// <returns>a byte array containing the result contents</returns>
        private byte[] ReadToEnd(System.IO.Stream stream) {
            // Reads a stream into an array of exactly its length, doubling a working buffer from
            // 4096 bytes as needed; a seekable stream is read from its start.
            long originalPosition = 0;

            if (stream.CanSeek) {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                // Each Read fills only the space that is still free, so earlier bytes are never
                // overwritten.
                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0) {
                    totalBytesRead += bytesRead;

                    // A full buffer may mean the end or more data, so one extra byte is probed.
                    // For exactly 4096 bytes the probe returns -1, and the next Read asks for 0
                    // bytes, which ends the loop. For 5000 bytes the probe finds data, the buffer
                    // grows to 8192, and the total becomes 4097.
                    if (totalBytesRead == readBuffer.Length) {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1) {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // Trims the unused tail; for example, 5000 bytes in an 8192-byte buffer are copied
                // into a new 5000-byte array.
                if (readBuffer.Length != totalBytesRead) {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            } finally {
                if (stream.CanSeek) {
                    // Runs in finally, so the original position comes back even when a read
                    // throws.
                    stream.Position = originalPosition;
                }
            }
        }
    }
}
