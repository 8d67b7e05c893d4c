using UnityEngine;

namespace DigitalRuby.FastLineRenderer
{
	/// <summary>
	/// Add single line tag before class what you want to apply.
	/// </summary>

	public class SingleLineAttribute : PropertyAttribute
	{
		public string Tooltip { get; private set; }	// Custom SingleLine Tooltip

		public SingleLineAttribute(string tooltip)
		{
			this.Tooltip = tooltip;
		}
	}

	/// <summary>
	/// Adds a minimum and maximum to the single-line attribute; the bounds are doubles and are
	/// stored as given, with no check that MinValue is not above MaxValue.
	/// </summary>
	public class SingleLineClampAttribute : SingleLineAttribute
	{
		public double MinValue { get; private set; }	// Custom Slider Min Value
		public double MaxValue { get; private set; }	// Custom Slider Max Value

		public SingleLineClampAttribute(string tooltip, double minValue, double maxValue) : base(tooltip)
		{
			this.MinValue = minValue;
			this.MaxValue = maxValue;
		}
	}
}
