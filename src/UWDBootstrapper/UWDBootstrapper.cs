using System;
using System.Threading;
using BootstrapperUX.Models;
using BootstrapperUX.Models.InstallerHandlers;
using CommonUtils.OsCommandLine;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUX
{
    public abstract class UWDBootstrapper : BootstrapperApplication
    {
        private readonly ManualResetEvent m_done = new ManualResetEvent(false);

        public UWDInstallBundle Model { get; protected set; }

        protected abstract void InitializeModel(CommandLineParser cmdParser);

        protected override void Run()
        {
            Log.Engine = Engine;
            InitializeModel(new CommandLineParser(Command.GetCommandLineArgs()));
            Model.LoadConfiguration();
            if (Model.Result != InstallBundleResult.EXIT_APP)
            {
                // Burn answers Detect, Plan and Apply through the callbacks below, on its own thread.
                Engine.Detect();
                m_done.WaitOne();
            }
            if (!string.IsNullOrEmpty(Model.ResultMessage))
            {
                Log.Error(Model.ResultMessage);
            }
            Engine.Quit((int)Model.ReturnCode);
        }

        protected override void OnDetectBegin(DetectBeginEventArgs e)
        {
            Model.IsInstalled = e.Installed;
            base.OnDetectBegin(e);
        }

        protected override void OnDetectComplete(DetectCompleteEventArgs e)
        {
            base.OnDetectComplete(e);
            if (Model.EvaluateLaunchConditions())
            {
                Engine.Plan(Model.InstallAction);
            }
            else
            {
                m_done.Set();
            }
        }

        protected override void OnPlanPackageBegin(PlanPackageBeginEventArgs e)
        {
            Model.GetInstallEventHandler<InstallPlan>("InstallPlan").PlanPackageBegin(e);
            base.OnPlanPackageBegin(e);
        }

        protected override void OnPlanComplete(PlanCompleteEventArgs e)
        {
            base.OnPlanComplete(e);
            if (e.Status == 0 && Model.Result != InstallBundleResult.FAILED)
            {
                Engine.Apply(IntPtr.Zero);
            }
            else
            {
                m_done.Set();
            }
        }

        protected override void OnApplyComplete(ApplyCompleteEventArgs e)
        {
            Model.GetInstallEventHandler<InstallApply>("InstallApply").ApplyCompleteBegin(e);
            base.OnApplyComplete(e);
            m_done.Set();
        }
    }
}
