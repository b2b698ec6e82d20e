namespace MITEVEX.Module.Core.Login.Models
{
    /// <summary>
    /// Config\setting.xml 的内容 (Data_Setting.getData).
    /// </summary>
    public class Model_Setting
    {
    }
}
