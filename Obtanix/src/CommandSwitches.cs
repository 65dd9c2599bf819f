/*
 * Delegate shapes for switch handlers that receive the switch name with either a parameter array
 * or one parameter.
 */
namespace Obtanix
{
	public delegate void ListSwitchHandler(string commandSwitch, string[] parameters);

	public delegate void SimpleSwitchHandler(string commandSwitch, string parameter);
}
