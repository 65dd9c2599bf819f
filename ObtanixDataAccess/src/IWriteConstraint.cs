/*
 * Describes a limit on values written to a parameter: a minimum and maximum, a validity check for
 * a candidate value, and readiness reported through IsReady and WriteConstraintReady.
 */
using System.Globalization;
using Obtanix.Sid;


namespace Obtanix.DataAccess
{
    public delegate bool WriteConstraintReadyDelegate();

    public interface IWriteConstraint
    {
        void Dispose();
        TextValue Minimum { get; }
        TextValue Maximum { get; }
		string ToString( string numberFormat, CultureInfo cultureInfo );
		string ToString();
        bool IsValid( TextValue value );
        bool IsReady();
        event WriteConstraintReadyDelegate WriteConstraintReady;
	}
}
