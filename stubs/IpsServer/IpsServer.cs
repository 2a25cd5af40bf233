// Stand-in for the IP-Symcon server, which is not rebuilt here: a small JSON-RPC endpoint at
// http://127.0.0.1:PORT/api/ behind a Basic login (wrong login: 401). Start: mono IpsServer.exe PORT USER PASSWORD
// It prints each call it takes and answers SetValueFloat(id, value) with true, recording each as a change (an id
// outside 10000..59999 gets an error, as for a variable that does not exist), and
// IPS_GetSnapshotChanges(timeStamp) with the changes after that time stamp; any other method gets an error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace IpsServer
{
    class Program
    {
        static void Main(string[] args)
        {
            string login = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(args[1] + ":" + args[2]));
            var changes = new List<Dictionary<string, object>>();
            var js = new JavaScriptSerializer();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/api/");
            listener.Start();
            Console.WriteLine("IpsServer listening on http://127.0.0.1:" + args[0] + "/api/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                if (context.Request.Headers["Authorization"] != login)
                {
                    context.Response.StatusCode = 401;
                    context.Response.Close();
                    continue;
                }

                var call = (Dictionary<string, object>)js.DeserializeObject(new StreamReader(context.Request.InputStream).ReadToEnd());
                string method = (string)call["method"];
                object[] parameters = (object[])call["params"];
                Console.WriteLine(method + "(" + string.Join(",", parameters.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture))) + ")");

                var answer = new Dictionary<string, object> { { "jsonrpc", "2.0" }, { "id", call["id"] } };
                if (method == "SetValueFloat" && (int)parameters[0] >= 10000 && (int)parameters[0] <= 59999)
                {
                    changes.Add(new Dictionary<string, object> { { "Message", 10603 }, { "SenderID", parameters[0] }, { "TimeStamp", changes.Count + 1 }, { "Data", parameters[1] } });
                    answer["result"] = true;
                }
                else if (method == "SetValueFloat")
                    answer["error"] = new Dictionary<string, object> { { "code", -32603 }, { "message", "Variable #" + parameters[0] + " existiert nicht" } };
                else if (method == "IPS_GetSnapshotChanges")
                    answer["result"] = changes.Where(change => (int)change["TimeStamp"] > (int)parameters[0]).ToArray();
                else
                    answer["error"] = new Dictionary<string, object> { { "code", -32601 }, { "message", "Method not found" } };

                byte[] body = Encoding.UTF8.GetBytes(js.Serialize(answer));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
