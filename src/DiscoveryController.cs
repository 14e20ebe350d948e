using Infinias.EAC.RuleAction.Discovery;

namespace Dranetia.DigitalSentry
{
    /// <summary>
    /// Implements the RADL GET/discovery method for this rule action plugin
    /// </summary>
	public class DiscoveryController : ControllerBase<DiscoveryController>
	{
		/// <summary>
		/// Begin and end discovery do nothing, so this controller never adds devices. Clone goes
		/// through the base copy constructor.
		/// </summary>
		public DiscoveryController() : base()
		{
		}
		
		public DiscoveryController(DiscoveryController controller) : base(controller)
		{
		}

      public override object Clone()
      {
         return new DiscoveryController(this);
      }
		#region DeviceDiscovery
		public override void BeginDiscoverDevice()
		{
		}
		public override void EndDiscoverDevice()
		{
		}
		#endregion
	}
}
