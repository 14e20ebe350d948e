// Stand-in for the rule-action server's plug-in contract, plug-in configuration, serializer and
// RADL description types (Infinias.EAC.*). Only what the plug-in and the server stand-in use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using HttpServer.MVC.Controllers;
using Infinias.EAC.RuleAction.Discovery;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Infinias.EAC.RuleAction.WebServerPlugin
{
	/// <summary>What a plug-in exports: the controllers whose routes the server serves.</summary>
	public interface IWebServerPlugin
	{
		IList<RequestController> Controllers { get; }
	}

	/// <summary>The attributes of the root element of an XML file in the plug-in's folder.</summary>
	public class Configuration
	{
		readonly XElement _root;

		public Configuration(RequestController controller, string fileName)
		{
			_root = XDocument.Load(Path.Combine(Path.GetDirectoryName(controller.GetType().Assembly.Location), fileName)).Root;
		}

		public string this[string name]
		{
			get
			{
				var lAttribute = _root.Attribute(name);
				return lAttribute == null ? null : lAttribute.Value;
			}
		}
	}
}

namespace Infinias.EAC.WebSerializer
{
	public enum SerializeFormat { Json }

	public class WebSerializer
	{
		/// <summary>JSON, or XML when format is "xml" (the root named after the value's type).</summary>
		public string Serialize(object value, string format)
		{
			var lJson = JsonConvert.SerializeObject(value, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
			if (!string.Equals(format, "xml", StringComparison.OrdinalIgnoreCase))
				return lJson;
			return JsonConvert.DeserializeXNode(lJson, value.GetType().Name.Split('`')[0]).ToString();
		}

		/// <summary>Names match case-insensitively, strings convert to the property types, and a
		/// single value is taken for a list property.</summary>
		public T Deserialize<T>(string text, SerializeFormat format)
		{
			var lInput = JObject.Parse(text);
			foreach (var lProperty in typeof(T).GetProperties().Where(p => typeof(System.Collections.IList).IsAssignableFrom(p.PropertyType)))
			{
				var lToken = lInput.GetValue(lProperty.Name, StringComparison.OrdinalIgnoreCase);
				if (lToken != null && lToken.Type != JTokenType.Array)
					lToken.Replace(new JArray(lToken));
			}
			return lInput.ToObject<T>();
		}
	}
}

namespace Infinias.EAC.RuleAction.Rule
{
	/// <summary>A controller's rule-action methods, as GetRadl describes them.</summary>
	public class RadlDescription
	{
		public string Name { get; set; }
		public List<RadlMethodDescription> Methods { get; set; }
	}

	public class RadlMethodDescription
	{
		public int Method { get; set; }
		public string Description { get; set; }
		public string Verb { get; set; }
		public string Path { get; set; }
		public List<string> FixedArguments { get; set; }
		public List<RadlArgumentDescription> Arguments { get; set; }
	}

	public class RadlArgumentDescription
	{
		public string Name { get; set; }
		public string Parameter { get; set; }
		public bool Required { get; set; }
		public bool Multiple { get; set; }
		public string Description { get; set; }
		public List<NameValuePair> Values { get; set; }
		public string Uri { get; set; }
	}
}
