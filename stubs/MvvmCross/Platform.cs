// Stand-in for MvvmCross 4 (MvvmCross.Platform): IoC container with constructor injection, trace, dispatcher, converters, plugins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Platform
{
	public static class Mvx
	{
		static readonly object locker = new object();
		static readonly Dictionary<Type, Func<object>> registrations = new Dictionary<Type, Func<object>>();

		public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
		{
			lock (locker) registrations[typeof(TInterface)] = () => instance;
		}

		public static void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
		{
			lock (locker) registrations[typeof(TInterface)] = () => IocConstruct(typeof(TType));
		}

		public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
		{
			RegisterLazySingleton(typeof(TInterface), () => IocConstruct(typeof(TType)));
		}

		public static void RegisterLazySingleton(Type interfaceType, Func<object> constructor)
		{
			var lazy = new Lazy<object>(constructor);
			lock (locker) registrations[interfaceType] = () => lazy.Value;
		}

		public static bool CanResolve(Type type)
		{
			lock (locker) return registrations.ContainsKey(type);
		}

		public static T Resolve<T>() where T : class
		{
			return (T)Resolve(typeof(T));
		}

		public static object Resolve(Type type)
		{
			Func<object> factory;
			// A missing registration throws InvalidOperationException here, where MvvmCross throws
			// its MvxIoCResolveException.
			lock (locker)
				if (!registrations.TryGetValue(type, out factory))
					throw new InvalidOperationException("Failed to resolve type " + type.FullName);
			return factory();
		}

		public static bool TryResolve<T>(out T resolved) where T : class
		{
			resolved = null;
			if (!CanResolve(typeof(T)))
				return false;
			resolved = Resolve<T>();
			return resolved != null;
		}

		public static T IocConstruct<T>() where T : class
		{
			return (T)IocConstruct(typeof(T));
		}

		public static object IocConstruct(Type type)
		{
			foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
			{
				var parameters = ctor.GetParameters();
				if (parameters.All(p => CanResolve(p.ParameterType)))
					return ctor.Invoke(parameters.Select(p => Resolve(p.ParameterType)).ToArray());
			}
			throw new InvalidOperationException("Failed to construct " + type.FullName + ": missing dependencies");
		}

		public static void Trace(string format, params object[] args) { MvxTrace.Trace(MvxTraceLevel.Diagnostic, format, args); }
		public static void Trace(MvxTraceLevel level, string format, params object[] args) { MvxTrace.Trace(level, format, args); }
		public static void Warning(string format, params object[] args) { MvxTrace.Trace(MvxTraceLevel.Warning, format, args); }
		public static void Error(string format, params object[] args) { MvxTrace.Trace(MvxTraceLevel.Error, format, args); }
	}
}

namespace MvvmCross.Platform.Platform
{
	public enum MvxTraceLevel
	{
		Diagnostic,
		Warning,
		Error
	}

	public interface IMvxTrace
	{
		void Trace(MvxTraceLevel level, string tag, Func<string> message);
		void Trace(MvxTraceLevel level, string tag, string message);
		void Trace(MvxTraceLevel level, string tag, string message, params object[] args);
	}

	public static class MvxTrace
	{
		public static IMvxTrace Instance { get; private set; }

		public static void Initialize(IMvxTrace trace) { Instance = trace; }

		public static void Trace(MvxTraceLevel level, string format, params object[] args) { TaggedTrace(level, "mvx", format, args); }
		public static void Error(string format, params object[] args) { Trace(MvxTraceLevel.Error, format, args); }

		public static void TaggedTrace(MvxTraceLevel level, string tag, string format, params object[] args)
		{
			if (Instance != null)
				Instance.Trace(level, tag, format, args);
			else
				System.Diagnostics.Debug.WriteLine(level + " " + tag + ": " + (args.Length == 0 ? format : string.Format(format, args)));
		}
	}
}

namespace MvvmCross.Platform.Core
{
	public interface IMvxMainThreadDispatcher
	{
		bool RequestMainThreadAction(Action action);
	}
}

namespace MvvmCross.Platform.Exceptions
{
	public class MvxException : Exception
	{
		public MvxException(string message, params object[] args) : base(string.Format(message, args)) { }
	}
}

namespace MvvmCross.Platform.Converters
{
	public interface IMvxValueConverter
	{
		object Convert(object value, Type targetType, object parameter, CultureInfo culture);
		object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
	}

	public abstract class MvxValueConverter : IMvxValueConverter
	{
		public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
		public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
	}

	public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) { return Convert((TFrom)value, targetType, parameter, culture); }
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { return ConvertBack((TTo)value, targetType, parameter, culture); }
		protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
		protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
	}
}

namespace MvvmCross.Platform.Plugins
{
	public interface IMvxPluginLoader
	{
		void EnsureLoaded();
	}

	public interface IMvxBootstrapAction
	{
		void Run();
	}

	public class MvxPluginBootstrapAction<TPluginLoader> : IMvxBootstrapAction where TPluginLoader : IMvxPluginLoader, new()
	{
		public virtual void Run() { new TPluginLoader().EnsureLoaded(); }
	}
}

namespace MvvmCross.Platform.IoC
{
	public class ServiceTypeAndImplementationTypePair
	{
		public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
		{
			ServiceTypes = serviceTypes;
			ImplementationType = implementationType;
		}

		public List<Type> ServiceTypes { get; }
		public Type ImplementationType { get; }
	}

	public static class MvxTypeExtensions
	{
		public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
		{
			return assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructors().Any());
		}

		// A type is left out when it is one of the given types or implements one of them, so that registrations made elsewhere stay.
		public static IEnumerable<Type> Except(this IEnumerable<Type> types, params Type[] except)
		{
			return types.Where(t => !except.Any(e => e.IsAssignableFrom(t)));
		}

		public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
		{
			return types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));
		}

		public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
		{
			return types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));
		}

		public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
		{
			foreach (var pair in pairs)
			{
				var lazy = new Lazy<object>(() => Mvx.IocConstruct(pair.ImplementationType));
				foreach (var serviceType in pair.ServiceTypes)
					Mvx.RegisterLazySingleton(serviceType, () => lazy.Value);
			}
		}
	}
}
