/*
 * Receives a changed write constraint as a ready-to-display string rather than a structured value.
 */
namespace Obtanix.ToolKit
{
    public interface IWriteConstraintChangeService
    {
        void WriteConstraintChanged( string displayableWriteConstraint );
    }
}
