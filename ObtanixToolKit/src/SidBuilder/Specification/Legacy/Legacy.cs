/*
 * Plain data holders. A specification pairs a replaceable header with a list of data items, and a
 * bit-vector type pairs a base-type string with a list of bit value strings. Each list is created
 * with its owner and exposed through a getter only, so callers fill it in place rather than
 * replace it.
 */
using System.Collections.Generic;

namespace Obtanix.ToolKit.SidBuilder.Specification.Legacy
{
    public class ServiceInterfaceDefinitionSpecification {

        /// <summary>
        /// Starts as a fresh header, so Header is non-null unless a caller assigns null.
        /// </summary>
        private ServiceInterfaceDefinitionSpecificationHeader _header = new ServiceInterfaceDefinitionSpecificationHeader();

        private List<DataItem> _dataItem = new List<DataItem>();

        public ServiceInterfaceDefinitionSpecification() {
        }

        public ServiceInterfaceDefinitionSpecificationHeader Header {
            get {
                return this._header;
            }
            set {
                this._header = value;
            }
        }

        public List<DataItem> DataItem {
            get {
                return this._dataItem;
            }
        }
    }

    public class BitVectorDataType {

        private string _exposeBaseType;

        private List<string> _bitValues = new List<string>();

        public string ExposeBaseType {
            get {
                return this._exposeBaseType;
            }
            set {
                this._exposeBaseType = value;
            }
        }

        public List<string> BitValues {
            get {
                return this._bitValues;
            }
        }
    }
}
