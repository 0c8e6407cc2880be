using NetTools;
using System.ComponentModel.Design;

namespace AutoLib
{
    /// <summary>
    /// Tells the client whether the server has only the older web interface or also the TCP and
    /// HTTP endpoints.
    /// </summary>
    public enum EnumServiceType
    {
        /// <summary>
        /// 旧功能：只有网页接口
        /// </summary>
        OldOnlyWebService,

         /// <summary>
        /// 新功能：支持HTTP和NetTcp
        /// </summary>
        NewNetTcpAndHttp,
    }

}
