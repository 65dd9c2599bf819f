using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Obtanix.ToolKit.Design;


namespace Obtanix.ToolKit.LineStyles
{
    /// <summary>
    /// Describes the properties associated with a LineStyle object
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(SerializableLineStyleTypeConverter))]
    public class SerializableLineStyle
    {
        /// <summary>
        /// Only the enum value is stored. The dash patterns live in a static table rebuilt in each
        /// process.
        /// </summary>
        private readonly LineStyle _lineStyle;
        [NonSerialized]
        private static IDictionary<LineStyle, double[]> _lineStyleMap;

        #region Constructors and Destructor
        /// <summary>
        /// Initializes static member of the <see cref="SerializableLineStyle"/> class.
        /// </summary>
        static SerializableLineStyle()
        {
            // WPF dash arrays count in multiples of pen thickness. For example {2, 2} is a dash
            // two thicknesses long and then a gap of two. A zero-length dash, as in {0, 2}, shows
            // only through the pen's dash caps.
            _lineStyleMap = new Dictionary<LineStyle, double[]>();
            _lineStyleMap.Add(LineStyle.Solid, new double[] { });
            _lineStyleMap.Add(LineStyle.Dash, new double[] { 2, 2});
            _lineStyleMap.Add(LineStyle.Dot, new double[] { 0, 2});
            _lineStyleMap.Add(LineStyle.DashDot, new double[] { 2, 2, 0, 2});
            _lineStyleMap.Add(LineStyle.DashDotDot, new double[] { 2, 2, 0, 2, 0, 2});
            _lineStyleMap.Add(LineStyle.LongDash, new double[] { 10, 5});
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableLineStyle"/> class.
        /// </summary>
        public SerializableLineStyle() 
            : this(LineStyle.Solid)
        {
        }

        public SerializableLineStyle(SerializableLineStyle lineStyle) 
            : this(lineStyle._lineStyle)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableLineStyle"/> class.
        /// </summary>
        /// <param name="lineStyle">The line style.</param>
        public SerializableLineStyle(LineStyle lineStyle)
        {
            this._lineStyle = lineStyle;
        }
        #endregion



        public DashStyle WpfDashStyle
        {
            get
            {
                // Every LineStyle value needs an entry in the map, or the indexer throws
                // KeyNotFoundException. A new DashStyle with offset 0 is built on each call.
                return new DashStyle(_lineStyleMap[this._lineStyle], 0);
            }
        }

        #region Public Methods
        /// <summary>
        /// Returns a <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
        /// </returns>
        public override string ToString()
        {
            return this._lineStyle.ToString();
        }
        #endregion
    }
}
