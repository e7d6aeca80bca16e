// Plain stand-in for the SOA back end, which cannot be had: an HTTP server on 127.0.0.1 that
// reads a RequestPacket (BinaryFormatter) from any path, answers it from seed.json through Backend,
// and writes back a ResponsePacket (BinaryFormatter). Usage: mono SoaBackend.exe PORT [seed.json]
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Newtonsoft.Json;
using Zenberex.BelreMex.Contract.Data;

namespace SoaBackend
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
            string seedFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            Seed seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedFile));
            string baseUrl = "http://127.0.0.1:" + port + "/";
            Backend backend = new Backend(seed, baseUrl);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Console.WriteLine("SoaBackend listening on " + baseUrl + " (seed " + seedFile + ")");

            BinaryFormatter formatter = new BinaryFormatter();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Stopwatch watch = Stopwatch.StartNew();
                string line = context.Request.Url.AbsolutePath;
                ResponsePacket response;
                try
                {
                    RequestPacket request = (RequestPacket)formatter.Deserialize(context.Request.InputStream);
                    line += " " + request;
                    response = backend.Handle(request);
                }
                catch (Exception ex)
                {
                    response = new ResponsePacket(-500, "服务端异常:" + ex.Message);
                }
                response.ElapsedTime = watch.ElapsedMilliseconds;
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + line.Replace("\r", "\\r").Replace("\n", "\\n")
                    + " -> " + response.State + " " + response.Message);

                MemoryStream body = new MemoryStream();
                formatter.Serialize(body, response);
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body.GetBuffer(), 0, (int)body.Length);
                context.Response.Close();
            }
        }
    }
}
