/*
 * Property attribute that marks a field and stores a tooltip string, which can be read back
 * through Tooltip.
 */
using UnityEngine;

namespace DigitalRuby.FastLineRenderer
{
	public class ReorderableListAttribute : PropertyAttribute
	{
		public string Tooltip { get; private set; }

		public ReorderableListAttribute(string tooltip)
		{
			this.Tooltip = tooltip;
		}
	}
}
