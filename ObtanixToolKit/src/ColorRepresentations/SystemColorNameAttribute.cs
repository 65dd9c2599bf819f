using System;
using System.Drawing;

namespace Obtanix.ToolKit.ColorRepresentations
{
	/// <summary>
	/// Attributes for properties to declare their "System Color Name"
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class SystemColorNameAttribute : Attribute
	{
		/// <summary>
		/// Any KnownColor is accepted, not only system colours.
		/// </summary>
		private KnownColor _color;
		
		/// <summary>
		/// Creates a "system color name" attribute
		/// </summary>
		/// <param name="color"></param>
		public SystemColorNameAttribute(KnownColor color){ _color = color; }

		/// <summary>
		/// Returns the color from the attribute
		/// </summary>
		public KnownColor Color { get{ return _color; } }

		/// <summary>
		/// Returns the string representation of the attribute
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Gives the enum name, for example "ControlText" for KnownColor.ControlText.
			return _color.ToString();
		}
	}
}
