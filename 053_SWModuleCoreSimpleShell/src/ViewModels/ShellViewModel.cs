using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Mvvm;

namespace SW.Module.Core.SimpleShell.ViewModels
{
    /// <summary>
    /// 主窗体的标题和背景图 (图片的pack URI, 如 /SW.Module.Core.SimpleShell;component/main_backgroud_w.jpg).
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShellViewModel : BindableBase
    {
        private string title;
        private string imageSource;

        public string Title
        {
            get { return title; }
            // SetProperty raises PropertyChanged only when the value changes. The name string must
            // match the property, or bindings never update.
            set { SetProperty(ref title, value, "Title"); }
        }

        public string ImageSource
        {
            get { return imageSource; }
            set { SetProperty(ref imageSource, value, "ImageSource"); }
        }
    }
}
