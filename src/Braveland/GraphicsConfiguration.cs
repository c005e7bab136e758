/*
 * Extends the platform tag set with "world-retina" on screens at least 800 pixels tall.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Braveland
{
	public class GraphicsConfiguration : PPGraphicsConfiguration
	{
		public GraphicsConfiguration()
		{
		}
		
		public bool isWorldRetina
		{
			// A 1080-pixel screen qualifies; a 768-pixel screen does not.
			get { return Screen.height >= 800; }
		}
		
		/// <summary>
		/// Must add the same count that FillPlatformTags adds tags, so both use the same
		/// isWorldRetina check.
		/// </summary>
		public override int CountPlatformTags()
		{
			return base.CountPlatformTags() + (isWorldRetina ? 1 : 0);
		}
		
		public override void FillPlatformTags(List<string> tags)
		{
			base.FillPlatformTags(tags);
			
			if (isWorldRetina)
				tags.Add("world-retina");
		}
	}
}
