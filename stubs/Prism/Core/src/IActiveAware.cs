// Stand-in for Prism Microsoft.Practices.Prism.IActiveAware (used by CompositeCommand activity monitoring).
using System;

namespace Microsoft.Practices.Prism
{
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}
