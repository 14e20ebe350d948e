// Stand-in for the server's web-server library (HttpServer.*): the request that a controller sees,
// its query and form input, basic authorization, and the router that maps a verb and path to a
// controller method. Only what the plug-in and the server stand-in use.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using HttpServer.MVC.Controllers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HttpServer
{
	public class HttpRequest
	{
		public HttpRequest(string method, string path, HttpInput queryString, HttpInput form, NameValueCollection headers)
		{
			Method = method;
			Path = path;
			QueryString = queryString;
			Form = form;
			Headers = headers;
		}

		public string Method { get; private set; }
		public string Path { get; private set; }
		public HttpInput QueryString { get; private set; }
		public HttpInput Form { get; private set; }
		public NameValueCollection Headers { get; private set; }
	}

	public class HttpInputItem
	{
		public HttpInputItem(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }
		public string Value { get; private set; }
	}

	/// <summary>Query or form input: name=value pairs, a name may repeat.</summary>
	public class HttpInput
	{
		readonly List<KeyValuePair<string, string>> _items;

		public HttpInput(string urlEncoded)
		{
			_items = (urlEncoded ?? "").Split('&').Where(p => p.Length > 0).Select(p => p.Split(new[] { '=' }, 2))
				.Select(p => new KeyValuePair<string, string>(Decode(p[0]), p.Length > 1 ? Decode(p[1]) : "")).ToList();
		}

		/// <summary>An absent name gives an item whose Value is empty.</summary>
		public HttpInputItem this[string name]
		{
			get
			{
				var lItem = _items.FirstOrDefault(i => string.Equals(i.Key, name, StringComparison.OrdinalIgnoreCase));
				return new HttpInputItem(name, lItem.Value ?? "");
			}
		}

		/// <summary>As JSON: one property a name, a string for one value and an array for several.</summary>
		public string ToString(bool asJson)
		{
			if (!asJson)
				return string.Join("&", _items.Select(i => Uri.EscapeDataString(i.Key) + "=" + Uri.EscapeDataString(i.Value)));
			var lObject = new JObject();
			foreach (var lGroup in _items.GroupBy(i => i.Key, StringComparer.OrdinalIgnoreCase))
				lObject[lGroup.Key] = lGroup.Count() == 1 ? (JToken)lGroup.First().Value : new JArray(lGroup.Select(i => i.Value));
			return lObject.ToString(Formatting.None);
		}

		static string Decode(string text)
		{
			return Uri.UnescapeDataString(text.Replace('+', ' '));
		}
	}
}

namespace HttpServer.Headers
{
	public class AuthorizationHeader
	{
		/// <summary>Reads "Basic base64(user:password)"; anything else gives empty credentials.</summary>
		public AuthorizationHeader(string value)
		{
			User = Password = string.Empty;
			if (value == null || !value.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
				return;
			var lPair = Encoding.UTF8.GetString(Convert.FromBase64String(value.Substring(6).Trim())).Split(new[] { ':' }, 2);
			User = lPair[0];
			Password = lPair.Length > 1 ? lPair[1] : string.Empty;
		}

		public string User { get; private set; }
		public string Password { get; private set; }
	}
}

namespace HttpServer.MVC.Controllers
{
	public abstract class RequestController
	{
		public HttpRequest Request { get; set; }

		public abstract object Clone();
	}
}

namespace HttpServer.MVC.Routing
{
	/// <summary>
	/// Maps a request to a controller method: the controller's namespace as path, its name without
	/// "Controller", then the rest of the path, so POST /Dranetia/DigitalSentry/Dsconnex/Create/Progress
	/// runs PostDsconnexCreateProgress (case-insensitive) on a clone of the registered controller.
	/// </summary>
	public class Router
	{
		public const string NotFoundPage = "<html><head><title>404 Not Found</title></head><body><h1>404 Not Found</h1></body></html>";
		readonly List<RequestController> _controllers = new List<RequestController>();

		public void Add(RequestController controller)
		{
			_controllers.Add(controller);
		}

		public static string ControllerName(Type controllerType)
		{
			return Regex.Replace(controllerType.Name, "Controller$", "");
		}

		public static string PathOf(Type controllerType)
		{
			return "/" + controllerType.Namespace.Replace('.', '/') + "/" + ControllerName(controllerType);
		}

		/// <summary>The path of a route method, its verb in verb; null for a method that is no route.</summary>
		public static string RouteOf(MethodInfo method, out string verb)
		{
			var lMatch = Regex.Match(method.Name, "^(Get|Put|Post|Delete)" + ControllerName(method.ReflectedType) + "(.*)$");
			verb = lMatch.Groups[1].Value.ToUpperInvariant();
			return lMatch.Success ? PathOf(method.ReflectedType) + Regex.Replace(lMatch.Groups[2].Value, "([A-Z])", "/$1") : null;
		}

		/// <summary>Answers the HTTP status; body gets the page or data.</summary>
		public int Handle(HttpRequest request, out string body)
		{
			foreach (var lController in _controllers)
			{
				var lType = lController.GetType();
				var lPrefix = PathOf(lType);
				if (!request.Path.StartsWith(lPrefix, StringComparison.OrdinalIgnoreCase) || (request.Path.Length > lPrefix.Length && request.Path[lPrefix.Length] != '/'))
					continue;
				var lName = request.Method + ControllerName(lType) + request.Path.Substring(lPrefix.Length).Replace("/", "");
				var lMethod = lType.GetMethods().FirstOrDefault(m => string.Equals(m.Name, lName, StringComparison.OrdinalIgnoreCase) && m.ReturnType == typeof(string) && m.GetParameters().Length == 0);
				if (lMethod == null)
					continue;
				var lClone = (RequestController)lController.Clone();
				lClone.Request = request;
				try
				{
					body = (string)lMethod.Invoke(lClone, null);
				}
				catch (TargetInvocationException e)
				{
					body = e.InnerException.Message;
					return 500;
				}
				return body == NotFoundPage ? 404 : 200;
			}
			body = NotFoundPage;
			return 404;
		}
	}
}
