// Stand-in for MvvmCross 4 (MvvmCross.Core): application, view models with navigation, commands, property change.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.IoC;

namespace MvvmCross.Core.ViewModels
{
	public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
	{
		bool raiseOnUserInterfaceThread = true;

		public event PropertyChangedEventHandler PropertyChanged;

		public IMvxMainThreadDispatcher Dispatcher
		{
			get { IMvxMainThreadDispatcher dispatcher; return Mvx.TryResolve(out dispatcher) ? dispatcher : null; }
		}

		public void ShouldAlwaysRaiseInpcOnUserInterfaceThread(bool value)
		{
			raiseOnUserInterfaceThread = value;
		}

		public void RaisePropertyChanged<T>(Expression<Func<T>> property)
		{
			var member = property.Body as MemberExpression ?? (MemberExpression)((UnaryExpression)property.Body).Operand;
			RaisePropertyChanged(member.Member.Name);
		}

		public void RaisePropertyChanged(string propertyName = "")
		{
			var args = new PropertyChangedEventArgs(propertyName);
			var dispatcher = raiseOnUserInterfaceThread ? Dispatcher : null;
			if (dispatcher != null)
				dispatcher.RequestMainThreadAction(() => PropertyChanged?.Invoke(this, args));
			else
				PropertyChanged?.Invoke(this, args);
		}

		public virtual void RaiseAllPropertiesChanged()
		{
			RaisePropertyChanged(string.Empty);
		}
	}

	public interface IMvxViewModel
	{
		void Start();
	}

	public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
	{
		public virtual void Start() { }

		protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null) where TViewModel : IMvxViewModel
		{
			return Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(TViewModel), parameterValuesObject));
		}
	}

	public class MvxViewModelRequest
	{
		public MvxViewModelRequest(Type viewModelType, object parameterValuesObject)
		{
			ViewModelType = viewModelType;
			ParameterValues = new Dictionary<string, object>();
			if (parameterValuesObject != null)
				foreach (var property in parameterValuesObject.GetType().GetProperties())
					ParameterValues[property.Name] = property.GetValue(parameterValuesObject);
		}

		public Type ViewModelType { get; }
		public IDictionary<string, object> ParameterValues { get; }
	}

	public interface IMvxViewModelLoader
	{
		IMvxViewModel LoadViewModel(MvxViewModelRequest request);
	}

	// Constructs the view model through IoC, calls its Init by parameter names, then Start.
	public class MvxViewModelLoader : IMvxViewModelLoader
	{
		public IMvxViewModel LoadViewModel(MvxViewModelRequest request)
		{
			var viewModel = (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);
			foreach (var init in request.ViewModelType.GetMethods().Where(m => m.Name == "Init"))
			{
				var parameters = init.GetParameters();
				init.Invoke(viewModel, parameters.Select(p => ReadParameter(p, request.ParameterValues)).ToArray());
			}
			viewModel.Start();
			return viewModel;
		}

		static object ReadParameter(ParameterInfo parameter, IDictionary<string, object> values)
		{
			object value;
			if (!values.TryGetValue(parameter.Name, out value) || value == null)
				return parameter.HasDefaultValue ? parameter.DefaultValue : (parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null);
			var type = Nullable.GetUnderlyingType(parameter.ParameterType) ?? parameter.ParameterType;
			if (type.IsInstanceOfType(value))
				return value;
			return type.IsEnum ? Enum.Parse(type, value.ToString()) : Convert.ChangeType(value, type);
		}
	}

	public class MvxCommand : ICommand
	{
		readonly Action execute;
		readonly Func<bool> canExecute;

		public MvxCommand(Action execute, Func<bool> canExecute = null)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		/// <summary>
		/// Never raised here; MvvmCross's MvxCommand raises it through RaiseCanExecuteChanged,
		/// which this class lacks.
		/// </summary>
		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter = null) { return canExecute == null || canExecute(); }
		public void Execute(object parameter) { if (CanExecute(parameter)) execute(); }
	}

	public interface IMvxApplication
	{
		void Initialize();
	}

	public interface IMvxAppStart
	{
		void Start(object hint = null);
	}

	public class MvxAppStart<TViewModel> : MvxViewModel, IMvxAppStart where TViewModel : IMvxViewModel
	{
		public void Start(object hint = null) { ShowViewModel<TViewModel>(hint); }
	}

	public abstract class MvxApplication : IMvxApplication
	{
		public virtual void Initialize() { }

		protected IEnumerable<Type> CreatableTypes()
		{
			return GetType().GetTypeInfo().Assembly.CreatableTypes();
		}

		protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
		{
			Mvx.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
		}
	}
}

namespace MvvmCross.Core.Views
{
	public interface IMvxViewDispatcher : IMvxMainThreadDispatcher
	{
		bool ShowViewModel(MvvmCross.Core.ViewModels.MvxViewModelRequest request);
	}
}
