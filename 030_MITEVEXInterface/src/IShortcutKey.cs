using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;

namespace MITEVEX.Interface
{
    /// <summary>
    /// Binds the key configured under a name to a command, on the main window (Form) or on a
    /// user control; Clear removes the main window's bindings.
    /// </summary>
    public interface IShortcutKey
    {
        bool SetShortcutKey_Form(string Name, CompositeCommand command);

        bool SetShortcutKey_UserControl(string Name, UserControl control, CompositeCommand command);

        void Clear();
    }
}
