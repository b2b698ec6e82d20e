/*
 * Registers one shared set of toolbar commands with the MEF container when the Prism module
 * initializes. ToolbarModule receives the container in its constructor. Initialize adds a single
 * ViewCommands instance as the IViewCommands export, so every later importer of IViewCommands gets
 * that same object. ViewCommands creates its eight composite commands once per instance and
 * exposes them through read-only properties for views and view models to bind or register against.
 * Initialize must run before anything that imports IViewCommands is composed.
 */
using MITEVEX.Interface;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;


using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace MITEVEX.Module.Core
{
    /// <summary>
    /// Exported as a Prism module so the MEF module catalog discovers it and calls Initialize.
    /// </summary>
    [ModuleExport(typeof(ToolbarModule))]
    public class ToolbarModule : IModule
    {
        #region 常量与变量
        /// <summary>
        /// Container the module was composed from, kept so Initialize can add exports to it.
        /// </summary>
        private CompositionContainer _Container;
        #endregion

        #region 构造函数
        [ImportingConstructor]
        public ToolbarModule(CompositionContainer container)
        {
            this._Container = container;
        }
        #endregion

        #region Implementation of IModule

        public void Initialize()
        {
            // ComposeExportedValue adds this one instance under the IViewCommands contract, which
            // is what satisfies imports such as the toolbar view model's constructor. A second
            // registration would give two exports, and MEF rejects a single import that matches
            // more than one.
            this._Container.ComposeExportedValue<IViewCommands>(new ViewCommands());
        }
        #endregion
    }



    /// <summary>
    /// This attribute offers the type under its own contract. Consumers of IViewCommands receive
    /// the instance registered in Initialize instead.
    /// </summary>
    [Export]
    public class ViewCommands:IViewCommands
    {
        /// <summary>
        /// 组合命令
        /// </summary>
        private Microsoft.Practices.Prism.Commands.CompositeCommand _NewCommand = new Microsoft.Practices.Prism.Commands.CompositeCommand(true);
        /// <summary>
        /// Passing true makes the composite monitor registered commands that implement
        /// IActiveAware, so only active ones count toward CanExecute and run on Execute. The same
        /// holds for every command below. Each getter returns its field, so all subscribers share
        /// one instance.
        /// </summary>
        public Microsoft.Practices.Prism.Commands.CompositeCommand NewCommand
        {
            get
            {
                return _NewCommand;
            }
        }
        /// <summary>
        /// 保存命令
        /// </summary>
        private Microsoft.Practices.Prism.Commands.CompositeCommand _SaveCommand = new Microsoft.Practices.Prism.Commands.CompositeCommand(true);
        public Microsoft.Practices.Prism.Commands.CompositeCommand SaveCommand
        {
            get
            {
                return _SaveCommand;
            }
        }
        /// <summary>
        /// 拷贝命令
        /// </summary>
        private Microsoft.Practices.Prism.Commands.CompositeCommand _CopyCommand = new Microsoft.Practices.Prism.Commands.CompositeCommand(true);
        public Microsoft.Practices.Prism.Commands.CompositeCommand CopyCommand
        {
            get
            {
                return _CopyCommand;
            }
        }
        /// <summary>
        /// 提交命令 
        /// </summary>
        private Microsoft.Practices.Prism.Commands.CompositeCommand _SubmitCommand = new Microsoft.Practices.Prism.Commands.CompositeCommand(true);
        /// <summary>
        /// 提交命令
        /// </summary>
        public Microsoft.Practices.Prism.Commands.CompositeCommand SubmitCommand
        {
            get
            {
                return _SubmitCommand;
            }
        }
        /// <summary>
        /// 上传命令
        /// </summary>
        private Microsoft.Practices.Prism.Commands.CompositeCommand _UploadCommand = new Microsoft.Practices.Prism.Commands.CompositeCommand(true);
        public Microsoft.Practices.Prism.Commands.CompositeCommand UploadCommand
        {
            get
            {
                return _UploadCommand;
            }
        }
        /// <summary>
        /// 附件命令
        /// </summary>
        private Microsoft.Practices.Prism.Commands.CompositeCommand _AttachedCommand = new Microsoft.Practices.Prism.Commands.CompositeCommand(true);
        public Microsoft.Practices.Prism.Commands.CompositeCommand AttachedCommand
        {
            get
            {
                return _AttachedCommand;
            }
        }
        /// <summary>
        /// 打印命令
        /// </summary>
        private Microsoft.Practices.Prism.Commands.CompositeCommand _PrintCommand = new Microsoft.Practices.Prism.Commands.CompositeCommand(true);
        public Microsoft.Practices.Prism.Commands.CompositeCommand PrintCommand
        {
            get
            {
                return _PrintCommand;
            }
        }

        /// <summary>
        /// 删除命令
        /// </summary>
        private Microsoft.Practices.Prism.Commands.CompositeCommand _DeleteCommand = new Microsoft.Practices.Prism.Commands.CompositeCommand(true);
        public Microsoft.Practices.Prism.Commands.CompositeCommand DeleteCommand
        {
            get
            {
                return _DeleteCommand;
            }
        }
    }
}
