using System;
using System.Globalization;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// This structure represents a parameter value sample. This structure could be restrictive to double
    /// values when it's also insteresting to log enumerations and so on.  
    /// A sample always have a time and a value.
    /// </summary>
    public struct ParameterValueSample : IEquatable<ParameterValueSample>
    {
        /// <summary>An invalid value.</summary>
        public static readonly ParameterValueSample Invalid = new ParameterValueSample( DateTime.MaxValue, double.NaN );

        private DateTime _time;
        private double _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterValueSample"/> struct.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="value">The value.</param>
        public ParameterValueSample( DateTime time, double value )
        {
            _time = time;
            _value = value;
        }

        /// <summary>
        /// Returns true if the value is not invalid.
        /// </summary>
        public bool HasValue
        {
            get { return !double.IsNaN( _value ); }
        }

        /// <summary>
        /// Returns true if the sample is the invalid state.
        /// </summary>
        public bool IsInvalid
        {
            // Invalid is the maximum time with NaN, so a sample with NaN and any other time has no
            // value but is not invalid.
            get { return Equals( Invalid ); }
        }

        /// <summary>
        /// Gets or sets the sample time.
        /// </summary>
        /// <value>The time.</value>
        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        /// <summary>
        /// Gets or sets the sample value.
        /// </summary>
        /// <value>The value.</value>
        public double Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Returns a boolean indicating whether this instance is equal to a specified object.
        /// </summary>
        /// <returns>
        /// true if obj  is a <see cref="ParameterValueSample"/>  that has the same value as this instance; otherwise, false.
        /// </returns>
        /// <param name="obj">
        /// An <see cref="T:System.Object"></see> to compare with this instance.
        /// </param>
        public override bool Equals( object obj )
        {
            // Boxed samples compare through the typed Equals, so a boxed Invalid still matches
            // Invalid.
            return obj is ParameterValueSample && Equals( (ParameterValueSample)obj );
        }

        /// <summary>
        /// Returns the  hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer hash code.
        /// </returns>
        public override int GetHashCode()
        {
            // Equality tests time and value, so hashing must give equal samples the same code;
            // keep it in step if Equals changes.
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns a text showing the sample time and value.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"></see> containing the time and the value.
        /// </returns>
        public override string ToString()
        {
            // Uses the current culture, so the time and decimal format follow the user's settings
            // and are not meant for parsing.
            return string.Format( CultureInfo.CurrentCulture, "{{Time={0}, Value={1}}}", _time, _value );
        }

        /// <summary>
        /// Returns a boolean indicating whether this instance is equal to a
        /// specified instance.
        /// </summary>
        /// <returns>
        /// true if the objects are the same; otherwise, false.
        /// </returns>
        /// <param name="other">
        /// A <see cref="ParameterValueSample"/> to compare with
        /// this instance.
        /// </param>
        public bool Equals( ParameterValueSample other )
        {
            // NaN never equals NaN under ==, so two samples that both have NaN at the same time
            // count as equal; this is what lets IsInvalid find Invalid.
            return other._time == _time && ( other._value == _value || double.IsNaN( _value ) && double.IsNaN( other._value ) );
        }
  
    }
}
