/*
 * Exported dynamic bag with no members of its own; all values live in DynamicObjectBase's
 * dictionary, where unknown names read as an empty string.
 */
using System.ComponentModel.Composition;
using System.Dynamic;

namespace MITEVEX.Module.Core
{
    /// <summary>
    /// 这是一个独立资料类（弱类型）
    /// 多代理客户端模块资料读取类
    /// 系统资讯，联系方式，展会资讯等均是以一个表格形式读取然后通过绑定资料視圖之类的形势加载的方式
    /// 系统資料使用的已经不是传统的强类型（例如原代理项目中的DataLayerModuleProxy,DataLayerModuleWHat）
    /// 因此需要设计一个以弱类型实现的动态数据类库.s
    /// </summary>
    [Export]
    public class Systems : DynamicObjectBase
    {

        public Systems() : base(true)
        {

        }

    }
}
