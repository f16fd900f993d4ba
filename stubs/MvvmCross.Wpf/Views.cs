// Stands in for MvvmCross.Wpf (MvvmCross.Wpf.Views): the view base class and a presenter that shows one view at a time.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Exceptions;

namespace MvvmCross.Wpf.Views
{
	public class MvxWpfView : UserControl
	{
		public IMvxViewModel ViewModel
		{
			get { return DataContext as IMvxViewModel; }
			set { DataContext = value; }
		}
	}

	public interface IMvxWpfViewPresenter
	{
		void Present(MvxViewModelRequest request);
	}

	// For each request: the view named like the view model (XViewModel -> XView) in the program's assembly,
	// with the view model loaded through MvxViewModelLoader, becomes the content of the main window.
	public class MvxSimpleWpfViewPresenter : IMvxWpfViewPresenter
	{
		readonly ContentControl contentControl;

		public MvxSimpleWpfViewPresenter(ContentControl contentControl)
		{
			this.contentControl = contentControl;
		}

		public void Present(MvxViewModelRequest request)
		{
			var viewName = request.ViewModelType.Name.Substring(0, request.ViewModelType.Name.Length - "Model".Length);
			var viewType = (Assembly.GetEntryAssembly() ?? Application.Current.GetType().Assembly).GetTypes()
				.FirstOrDefault(t => t.Name == viewName && typeof(FrameworkElement).IsAssignableFrom(t));
			if (viewType == null)
				throw new MvxException("View not found for {0}", request.ViewModelType.Name);
			var view = (FrameworkElement)Activator.CreateInstance(viewType);
			view.DataContext = new MvxViewModelLoader().LoadViewModel(request);
			contentControl.Content = view;
		}
	}
}
