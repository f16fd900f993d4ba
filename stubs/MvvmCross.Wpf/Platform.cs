// Stands in for MvvmCross.Wpf (MvvmCross.Wpf.Platform): the setup and the dispatcher over the WPF Dispatcher.
using System;
using System.Linq;
using System.Windows.Threading;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.Plugins;
using MvvmCross.Wpf.Views;

namespace MvvmCross.Wpf.Platform
{
	public class MvxWpfViewDispatcher : IMvxViewDispatcher
	{
		readonly Dispatcher dispatcher;
		readonly IMvxWpfViewPresenter presenter;

		public MvxWpfViewDispatcher(Dispatcher dispatcher, IMvxWpfViewPresenter presenter)
		{
			this.dispatcher = dispatcher;
			this.presenter = presenter;
		}

		public bool RequestMainThreadAction(Action action)
		{
			if (dispatcher.CheckAccess())
				action();
			else
				dispatcher.BeginInvoke(action);
			return true;
		}

		public bool ShowViewModel(MvxViewModelRequest request)
		{
			return RequestMainThreadAction(() => presenter.Present(request));
		}
	}

	public abstract class MvxWpfSetup
	{
		readonly Dispatcher uiThreadDispatcher;
		readonly IMvxWpfViewPresenter presenter;

		protected MvxWpfSetup(Dispatcher uiThreadDispatcher, IMvxWpfViewPresenter presenter)
		{
			this.uiThreadDispatcher = uiThreadDispatcher;
			this.presenter = presenter;
		}

		public virtual void Initialize()
		{
			MvxTrace.Initialize(CreateDebugTrace());
			var dispatcher = new MvxWpfViewDispatcher(uiThreadDispatcher, presenter);
			Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
			Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);
			foreach (var type in GetType().Assembly.GetTypes().Where(t => typeof(IMvxBootstrapAction).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters))
				((IMvxBootstrapAction)Activator.CreateInstance(type)).Run();
			var app = CreateApp();
			Mvx.RegisterSingleton(app);
			app.Initialize();
		}

		protected abstract IMvxApplication CreateApp();

		protected virtual IMvxTrace CreateDebugTrace()
		{
			return null;
		}
	}
}
