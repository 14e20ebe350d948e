using Infinias.EAC.RuleAction.Rule;
using Infinias.EAC.RuleAction.Discovery;
using Infinias.EAC.WebSerializer;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using HttpServer.MVC.Controllers;
using Infinias.EAC.RuleAction.WebServerPlugin;

namespace Dranetia.DigitalSentry
{
   /// <summary>
   /// The host finds this plugin through the IWebServerPlugin export named "DranetiaDS".
   /// </summary>
   [Export("DranetiaDS", typeof(IWebServerPlugin))]
   public class DranetiaDS : IWebServerPlugin //Interface for Server web plugins
   {
		private List<RequestController> _controllers;

      public DranetiaDS()
      {
         //Initialize all web server request controllers we are going to respond to 
         _controllers = new List<RequestController>();
         _controllers.Add(new DiscoveryController());
         _controllers.Add(new DsconnexController());
      }

      /// <summary>
      /// Returns the list itself, not a copy. The controllers are built once per plugin instance.
      /// </summary>
      public IList<RequestController> Controllers
      {
         get { return _controllers; }
      }
   }
}
