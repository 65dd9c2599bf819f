/*
 * Parameterless delegate, so its handlers receive neither a sender nor event arguments.
 */
namespace Obtanix.ToolKit.SidBuilder.Wizard
{
  public delegate void CheckChangedEventHandler( );
}
