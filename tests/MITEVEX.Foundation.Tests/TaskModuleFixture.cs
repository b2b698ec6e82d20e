using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.SW.Event.Task;
using MITEVEX.Interface;
using MITEVEX.Task;

namespace MITEVEX.Foundation.Tests
{
    /// <summary>The module 040 depends on (013's CommunicationHandler is another part).</summary>
    [ModuleExport("CommunicationHandler", typeof(CommunicationHandlerModule))]
    public class CommunicationHandlerModule : IModule
    {
        public void Initialize() { }
    }

    /// <summary>Like 015's StartPageModule: depends on "MITEVEX.Task".</summary>
    [ModuleExport(typeof(StartPageLikeModule), DependsOnModuleNames = new[] { "MITEVEX.Task" })]
    public class StartPageLikeModule : IModule
    {
        public void Initialize() { }
    }

    /// <summary>Starts 040 as the client does: MEF catalog, module manager Run, TaskModule.Initialize.</summary>
    public class TaskModuleFixture
    {
        public TaskModuleFixture()
        {
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(TaskModule).Assembly),
                new TypeCatalog(typeof(MefModuleManager), typeof(CommunicationHandlerModule), typeof(StartPageLikeModule)));
            var container = new CompositionContainer(catalog);
            // Run initializes the modules in dependency order; the job manager is taken only after
            // that.
            container.GetExportedValue<IModuleManager>().Run();
            JobManager = container.GetExportedValue<IJobManager>();
        }

        public IJobManager JobManager { get; private set; }
    }

    /// <summary>A job as 016 builds one: its callback runs Execute and reports Completed.</summary>
    public class CountingJob : Job
    {
        public int Runs;

        public CountingJob(Schedule schedule)
        {
            Schedule = schedule;
            // Each due run calls Execute, and the callback reports Completed to the manager.
            Callback = () => { Execute(); return JobStatus.Completed; };
        }

        protected override void ToExecute()
        {
            // The manager runs jobs on its own thread while the test reads Runs.
            Interlocked.Increment(ref Runs);
        }

        /// <summary>
        /// Polls every 100 ms and checks the condition at least once; returns false once the
        /// deadline has passed.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
