/*
 * Sends JSON-RPC 2.0 calls to an IPS server's /api/ endpoint as HTTP POST requests with Basic
 * authentication, and maps the replies onto small property classes through JavaScriptSerializer.
 * IPS_Request and IPS_RequestAsync send any method with caller-built params and return the reply's
 * result, or the string "IPS Comm. Fault" when anything throws. IPS_MessageSink polls
 * IPS_GetSnapshotChanges and keeps the last returned TimeStamp in an instance field, so repeated
 * calls on the same object continue from there. MSValidData reports whether the latest poll
 * returned entries.
 */
using System;
using System.Net; 
using System.IO;
using System.Web.Script.Serialization;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Text;

#pragma warning disable

namespace DHTLogger
{
    /// <summary>
    /// Deserialization target for a single-call reply. JavaScriptSerializer fills these properties
    /// from the JSON keys result, id and jsonrpc, so the property names must keep matching those
    /// keys.
    /// </summary>
    public class IPS_Request_Response
    {
        private object myresult;
        private object myid;
        private string myjsonrpc;

        public object result
        {
            get { return myresult; }
            set { myresult = value; }
        }
        public object id
        {
            get { return myid; }
            set { myid = value; }
        }
        public string jsonrpc
        {
            get { return myjsonrpc; }
            set { myjsonrpc = value; }
        }
    }

    /// <summary>
    /// One element of the IPS_GetSnapshotChanges result array; IPS_MessageSink reads only TimeStamp
    /// from it.
    /// </summary>
    public class IPS_Result
    {
        private int myMessage;
        private int mySenderID;
        private int myTimeStamp;
        private object myData;

        public int Message
        {
            get { return myMessage; }
            set { myMessage = value; }
        }
        public int SenderID
        {
            get { return mySenderID; }
            set { mySenderID = value; }
        }
        public int TimeStamp
        {
            get { return myTimeStamp; }
            set { myTimeStamp = value; }
        }
        public object Data
        {
            get { return myData; }
            set { myData = value; }
        }
    }

    /// <summary>
    /// Deserialization target for a snapshot-changes reply, whose result is an array of IPS_Result
    /// entries.
    /// </summary>
    public class IPS_SnapShot
    {
        private IPS_Result[] myresult;
        private object myid;
        private string myjsonrpc;

        public IPS_Result[] result
        {
            get { return myresult; }
            set { myresult = value; }
        }
        public object id
        {
            get { return myid; }
            set { myid = value; }
        }
        public string jsonrpc
        {
            get { return myjsonrpc; }
            set { myjsonrpc = value; }
        }
    }

    public class IPS_JSONRPC
    {
	    /// <summary>
	    /// Cursor for IPS_MessageSink. It starts at the int default of 0, so the first poll sends
	    /// [0], and each non-empty reply overwrites it.
	    /// </summary>
	    public int TimeStamp;
	    /// <summary>
	    /// True only after a poll that returned at least one entry.
	    /// </summary>
	    public bool MSValidData;
		
	    public object IPS_Request(string IPS_IP, string IPS_PORT, string IPS_User, string IPS_Password, string IPS_Method, string IPS_Params, bool SSL)
	    {
            WebRequest request;
		    WebResponse response;
		    string s;
            string url;
            string json;
            string results;
            StreamWriter stream_out;
            StreamReader stream_in;
            JavaScriptSerializer js = new JavaScriptSerializer();
            IPS_Request_Response responsedata;

            // SSL changes only the scheme. Host and port are inserted unchanged between it and
            // "/api/".
            if (SSL)
                url = "https://" + IPS_IP + ":" + IPS_PORT + "/api/";
            else
                url = "http://" + IPS_IP + ":" + IPS_PORT + "/api/";

            // The Basic credential is the Base64 of "user:password" encoded with Encoding.Default,
            // so any non-ASCII characters are encoded with the platform's default code page.
            s = IPS_User + ":" + IPS_Password;
		    s = System.Convert.ToBase64String (System.Text.Encoding.Default.GetBytes(s));

		    request = WebRequest.Create(url);
		    // IPS Login mit Webfront User und Password
		    request.Headers.Set("Authorization", "Basic " + s);
		    // JSON-RPC POST Methode
		    request.Method = "Post";

		    // JSON-RPC Datenpaket zum IPS Server
		    json = "{"+ '"' + "jsonrpc" + '"' + ":" + '"' + "2.0" + '"' + "," + '"' + "method" + '"' + ":" + '"' + IPS_Method + '"' + "," + '"' + "params" + '"' + ":[" + IPS_Params + "]," + '"' + "id" + '"' + ":" + '"' + "null" + '"' + "}";

		    // For method SetValueFloat and params "57407,23.4", the body built above is
		    // {"jsonrpc":"2.0","method":"SetValueFloat","params":[57407,23.4],"id":"null"}.
		    // IPS_Params goes in unquoted and unescaped, so the caller must supply JSON-ready
		    // values.
		    try
		    {
                stream_out = new StreamWriter(request.GetRequestStream());
                stream_out.Write(json);
                // Closing the writer closes the request stream, which has to happen before
                // GetResponse.
                stream_out.Close();

                response = request.GetResponse();
                stream_in = new StreamReader(response.GetResponseStream());
                results = stream_in.ReadToEnd();
                stream_in.Close();
                response.Close();
                
                // Only result is returned to the caller; id and jsonrpc are dropped.
                responsedata = js.Deserialize<IPS_Request_Response>(results);
                return responsedata.result;
            }
            catch (Exception)
		    {
	            // Any exception yields this fixed string in place of result, whether from a
	            // connection failure, a WebException that GetResponse throws for an error status,
	            // or an unparsable reply.
	            return "IPS Comm. Fault";
            }
	    }

        /// <summary>
        /// Builds the same request as IPS_Request. Only the request stream is obtained
        /// asynchronously; the response is fetched and read with blocking calls.
        /// </summary>
        public async Task<object> IPS_RequestAsync(string IPS_IP, string IPS_PORT, string IPS_User, string IPS_Password, string IPS_Method, string IPS_Params, bool SSL)
        {
            WebRequest request;
            WebResponse response;
            string s;
            string url;
            string json;
            string results;
            StreamReader stream_in;
            JavaScriptSerializer js = new JavaScriptSerializer();
            IPS_Request_Response responsedata;

            if (SSL)
                url = "https://" + IPS_IP + ":" + IPS_PORT + "/api/";
            else
                url = "http://" + IPS_IP + ":" + IPS_PORT + "/api/";
            
            s = IPS_User + ":" + IPS_Password;
            s = System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(s));

            request = WebRequest.Create(url);
            // IPS Login mit Webfront User und Password
            request.Headers.Set("Authorization", "Basic " + s);
            // JSON-RPC POST Methode
            request.Method = "Post";

            // JSON-RPC Datenpaket zum IPS Server
            json = "{" + '"' + "jsonrpc" + '"' + ":" + '"' + "2.0" + '"' + "," + '"' + "method" + '"' + ":" + '"' + IPS_Method + '"' + "," + '"' + "params" + '"' + ":[" + IPS_Params + "]," + '"' + "id" + '"' + ":" + '"' + "null" + '"' + "}";

            try
            {
                // Disposing the writer at the end of the using block closes the request stream
                // before GetResponse.
                using (StreamWriter writer = new StreamWriter(await request.GetRequestStreamAsync()))
                {
                    writer.Write(json);
                }

                response = request.GetResponse();
                stream_in = new StreamReader(response.GetResponseStream());
                results = stream_in.ReadToEnd();
                stream_in.Close();
                response.Close();

                responsedata = js.Deserialize<IPS_Request_Response>(results);
                return responsedata.result;
            }
            catch (Exception)
            {
                return "IPS Comm. Fault";
            }
        }

        /// <summary>
        /// Each call asks only for changes after the stored TimeStamp and advances that cursor on
        /// success. The result is the IPS_Result array, or null.
        /// </summary>
        public object IPS_MessageSink(string IPS_IP, string IPS_PORT, string IPS_User, string IPS_Password, bool SSL)
        {
            WebRequest request;
            WebResponse response;
            string s;
            string url;
            string json;
            string results;
            StreamWriter stream_out;
            StreamReader stream_in;
            JavaScriptSerializer js = new JavaScriptSerializer();
            IPS_SnapShot responsedata;

            if (SSL)
                url = "https://" + IPS_IP + ":" + IPS_PORT + "/api/";
            else
                url = "http://" + IPS_IP + ":" + IPS_PORT + "/api/";
           
            s = IPS_User + ":" + IPS_Password;
            s = System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(s));

            request = WebRequest.Create(url);
            // IPS Login mit Webfront User und Password
            request.Headers.Set("Authorization", "Basic " + s);
            // JSON-RPC POST Methode
            request.Method = "Post";

            // JSON-RPC Datenpaket zum IPS Server
            json = "{" + '"' + "jsonrpc" + '"' + ":" + '"' + "2.0" + '"' + "," + '"' + "method" + '"' + ":" + '"' + "IPS_GetSnapshotChanges" + '"' + "," + '"' + "params" + '"' + ":[" + TimeStamp + "]," + '"' + "id" + '"' + ":" + '"' + "null" + '"' + "}";

            // The params array holds the current TimeStamp field, e.g. [0] on the first call.
            try
            {
                stream_out = new StreamWriter(request.GetRequestStream());
                stream_out.Write(json);
                stream_out.Close();

                response = request.GetResponse();
                stream_in = new StreamReader(response.GetResponseStream());
                results = stream_in.ReadToEnd();
                stream_in.Close();
                response.Close();

                // Ergebnisdaten ins Array speichern (Data.result.????)
                responsedata = js.Deserialize<IPS_SnapShot>(results);

                // Für die nächste Abfrage immer kleinsten letzten Wert merken und übergeben
                if (responsedata.result.Length > 0)
                {
	                MSValidData = true;
                    // The last element's TimeStamp becomes the next cursor. For example, entries
                    // stamped 100 and 105 make the next call send [105].
                    TimeStamp = responsedata.result[responsedata.result.Length - 1].TimeStamp;
                    return responsedata.result;
                }
                else
                {
	                // An empty array gives false and null and leaves TimeStamp unchanged, so the
	                // next poll repeats the same cursor.
	                MSValidData = false;
	                return null;
                }
                            
            }
            catch (Exception)
            {
	            // Any exception, including a reply whose result is null, gives false and null with
	            // TimeStamp unchanged.
	            MSValidData = false;
	            return null;
            }

        }

        /// <summary>
        /// Matches the RemoteCertificateValidationCallback signature and accepts a server
        /// certificate only when there are no SslPolicyErrors.
        /// </summary>
        private bool AcceptCert(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
	        return errors == SslPolicyErrors.None;
        }
    }
}
