/*
 * Holds two text settings of a legacy string data type, a base-type exposure value and a size,
 * kept as plain strings with no parsing or checks.
 */
namespace Obtanix.ToolKit.SidBuilder.Specification.Legacy
{
    public class StringDataType
    {
        private string _exposeBaseType;
        private string _size;

       

        public string ExposeBaseType
        {
            get
            {
                return _exposeBaseType;
            }
            set
            {
                _exposeBaseType = value;
            }
        }

        public string Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
            }
        }
    }
}
