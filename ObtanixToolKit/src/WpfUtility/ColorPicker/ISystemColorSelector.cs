/*
 * Reports whether a system colour is selected and which one, as SerializableColor.
 */
namespace Obtanix.ToolKit.WpfUtility.ColorPicker
{
	using Obtanix.ToolKit.ColorRepresentations;

	public interface ISystemColorSelector
	{
		bool IsSystemColorSelected { get; }

		SerializableColor SystemColor { get; }
    }
}
