// Stand-in for Mono's xsp4 web server, whose Debian build (4.2) fails to start under Mono 6.8
// (TypeLoadException on Mono.Security.Protocol.Tls). It serves one ASP.NET application, as
// "xsp4 --root DIR --port N" does: an HttpListener on 127.0.0.1 inside the application's domain
// hands each request to HttpRuntime. Its assembly must lie in the application's bin folder.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Xsp
{
	public class Server : MarshalByRefObject
	{
		static void Main(string[] args)
		{
			string root = ".";
			string port = "8080";
			for (int i = 0; i < args.Length - 1; i++)
			{
				if (args[i] == "--root") root = args[i + 1];
				if (args[i] == "--port") port = args[i + 1];
			}
			Server server = (Server)ApplicationHost.CreateApplicationHost(typeof(Server), "/", System.IO.Path.GetFullPath(root));
			server.Listen("http://127.0.0.1:" + port + "/");
		}

		public void Listen(string prefix)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Console.WriteLine("Listening on " + prefix);
			while (true)
			{
				Request request = new Request(listener.GetContext());
				HttpRuntime.ProcessRequest(request);
				request.Done.WaitOne();
				request.Context.Response.Close();
			}
		}
	}

	/// <summary>
	/// One request of the listener, as HttpRuntime reads and answers it
	/// </summary>
	public class Request : SimpleWorkerRequest
	{
		public readonly HttpListenerContext Context;
		public readonly ManualResetEvent Done = new ManualResetEvent(false);
		private byte[] _body;

		public Request(HttpListenerContext context)
			: base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
		{
			Context = context;
			MemoryStream body = new MemoryStream();
			context.Request.InputStream.CopyTo(body);
			_body = body.ToArray();
		}

		public override string GetHttpVerbName()
		{
			return Context.Request.HttpMethod;
		}

		public override string GetKnownRequestHeader(int index)
		{
			return Context.Request.Headers[GetKnownRequestHeaderName(index)];
		}

		public override byte[] GetPreloadedEntityBody()
		{
			return _body;
		}

		public override bool IsEntireEntityBodyIsPreloaded()
		{
			return true;
		}

		public override void SendStatus(int statusCode, string statusDescription)
		{
			Context.Response.StatusCode = statusCode;
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
		}

		public override void SendUnknownResponseHeader(string name, string value)
		{
			if (name == "Content-Length")
				Context.Response.ContentLength64 = long.Parse(value);
			else if (name != "Transfer-Encoding" && name != "Keep-Alive")
				Context.Response.AppendHeader(name, value);
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			Context.Response.OutputStream.Write(data, 0, length);
		}

		public override void EndOfRequest()
		{
			Done.Set();
		}
	}
}
