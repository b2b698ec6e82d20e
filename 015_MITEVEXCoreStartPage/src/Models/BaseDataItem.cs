namespace MITEVEX.Core.StartPage.Models
{
    /// <summary>
    /// 名称/值一项 (用户信息的一行, 区域下拉框的一项). 名称和值相同即相等,
    /// 所以下拉框能选中新建的同一区域.
    /// </summary>
    public class BaseDataItem
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as BaseDataItem;
            return other != null && other.Name == Name && other.Value == Value;
        }

        public override int GetHashCode()
        {
            // A null Name or Value hashes like an empty one, so items equal under Equals always
            // share a hash.
            return (Name ?? string.Empty).GetHashCode() ^ (Value ?? string.Empty).GetHashCode();
        }
    }
}
