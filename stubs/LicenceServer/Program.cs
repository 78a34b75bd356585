// Licence server stand-in. The licensing web services (RegistrationService.asmx: Register, RequestTrial,
// Unregister; AuthenticationService.asmx: Authenticate) are outside and can't be had here. This plain
// stand-in listens on 127.0.0.1 at the port given on its command line, prints every call it receives and
// answers each one with a SOAP 1.1 fault: it always refuses. It runs until it is ended (Ctrl+C).
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;

namespace LicenceServer
{
	static class Program
	{
		static int Main(string[] args)
		{
			int port;
			if (args.Length != 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: mono LicenceServer.exe PORT");
				return 1;
			}

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			Console.WriteLine("Licence server stand-in listening on http://127.0.0.1:{0}/ (refuses every call)", port);

			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string body;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}
				string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
				string operation = action.Substring(action.LastIndexOf('/') + 1);
				Console.WriteLine("{0} {1} SOAPAction: {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, action);
				Console.WriteLine(body);

				string fault = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
					+ "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault>"
					+ "<faultcode>soap:Client</faultcode>"
					+ "<faultstring>" + SecurityElement.Escape("Licence server stand-in refuses " + operation) + "</faultstring>"
					+ "<detail />"
					+ "</soap:Fault></soap:Body></soap:Envelope>";
				byte[] bytes = Encoding.UTF8.GetBytes(fault);
				context.Response.StatusCode = 500;
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}
	}
}
