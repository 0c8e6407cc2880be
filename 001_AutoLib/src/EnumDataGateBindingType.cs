/*
 * Declares the two binding kinds a data gate can use.
 */
using System.Windows.Forms;

namespace AutoLib
{
    public enum EnumDataGateBindingType
    {
        /// <summary>
        /// Value zero, so the default for unset fields.
        /// </summary>
        NetTcp,
        BasicHttp
    }

}
