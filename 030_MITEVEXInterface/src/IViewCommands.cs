using Microsoft.Practices.Prism.Commands;

namespace MITEVEX.Interface
{
    /// <summary>
    /// The toolbar's shared commands that views register their own commands into.
    /// </summary>
    public interface IViewCommands
    {
        CompositeCommand NewCommand { get; }

        CompositeCommand SaveCommand { get; }

        CompositeCommand CopyCommand { get; }

        CompositeCommand SubmitCommand { get; }

        CompositeCommand UploadCommand { get; }

        CompositeCommand AttachedCommand { get; }

        CompositeCommand PrintCommand { get; }

        CompositeCommand DeleteCommand { get; }
    }
}
