// A stand-in for the game's update server (the host behind https://game.example/updaterequest/...).
// Usage: UpdateServer <port> <folder>
// Listens on http://127.0.0.1:<port>/ and answers
//   GET /updaterequest/versions  with <folder>/versions.json (Content-Type: application/json)
//   GET /updaterequest/cards     with <folder>/Decks.csv     (Content-Type: text/plain)
//   GET /updaterequest/talents   with <folder>/Talents.csv   (Content-Type: text/plain)
// A file <folder>/content-type, when present, gives the versions reply's Content-Type instead (its text,
// trimmed, when not empty), to try a server that answers with a wrong one. An empty file is served as an empty reply.
// A missing file, any other path or any other method answers 404. The files are read fresh on every
// request, so a test can change them while the server runs. It runs until it is killed (or Ctrl+C).
using System;
using System.IO;
using System.Net;

public static class Program
{
	public static int Main(string[] args)
	{
		int port;
		if (args.Length != 2 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
		{
			Console.Error.WriteLine("Usage: UpdateServer <port> <folder>");
			return 2;
		}
		string folder = Path.GetFullPath(args[1]);

		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("Update server listening on http://127.0.0.1:" + port + "/ serving " + folder);

		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			try
			{
				Answer(context, folder);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Request failed: " + e.Message);
				try { context.Response.Abort(); } catch (Exception) { }
			}
		}
	}

	static void Answer(HttpListenerContext context, string folder)
	{
		HttpListenerResponse response = context.Response;
		string file = null, contentType = null;
		if (context.Request.HttpMethod == "GET")
		{
			switch (context.Request.Url.AbsolutePath.TrimEnd('/'))
			{
				case "/updaterequest/versions": file = "versions.json"; contentType = "application/json"; break;
				case "/updaterequest/cards": file = "Decks.csv"; contentType = "text/plain"; break;
				case "/updaterequest/talents": file = "Talents.csv"; contentType = "text/plain"; break;
			}
		}

		byte[] body;
		if (file != null && File.Exists(Path.Combine(folder, file)))
		{
			body = File.ReadAllBytes(Path.Combine(folder, file));
			response.StatusCode = 200;
			response.ContentType = contentType;
			string custom = file == "versions.json" && File.Exists(Path.Combine(folder, "content-type")) ? File.ReadAllText(Path.Combine(folder, "content-type")).Trim() : "";
			if (custom != "") response.ContentType = custom;
		}
		else
		{
			body = System.Text.Encoding.UTF8.GetBytes("Not found");
			response.StatusCode = 404;
			response.ContentType = "text/plain";
		}
		response.ContentLength64 = body.Length;
		response.OutputStream.Write(body, 0, body.Length);
		response.OutputStream.Close();
		Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " -> " + response.StatusCode);
	}
}
