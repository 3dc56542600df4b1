// Part of VsHost, which stands in for Visual Studio to host the package on Mono.
namespace QuavaNex.VisualStudio.Stubs
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using Castle.DynamicProxy;

    /// <summary>
    /// Stands in for Visual Studio's objects behind its large interfaces: a proxy of the interfaces
    /// answers each member with the public method of the same name and parameters on a host object.
    /// A member that the host object lacks is one the package does not call; it throws.
    /// </summary>
    public sealed class Answerer : IInterceptor
    {
        private static readonly ProxyGenerator _generator = new ProxyGenerator();
        private readonly object _target;

        private Answerer(object target)
        {
            _target = target;
        }

        /// <summary>
        /// A proxy of T and the other interfaces, answered by the target.
        /// </summary>
        public static T Create<T>(object target, params Type[] others)
        {
            return (T)_generator.CreateInterfaceProxyWithoutTarget(typeof(T), others, new Answerer(target));
        }

        public void Intercept(IInvocation invocation)
        {
            var method = invocation.Method;
            var types = method.GetParameters().Select(p => p.ParameterType).ToArray();
            var answer = _target.GetType().GetMethod(method.Name, BindingFlags.Public | BindingFlags.Instance, null, types, null);
            if (answer == null)
                throw new NotSupportedException("VsHost: " + method.DeclaringType.Name + "." + method.Name + " is not answered");
            var arguments = invocation.Arguments;
            try
            {
                invocation.ReturnValue = answer.Invoke(_target, arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            for (var i = 0; i < types.Length; i++)
            {
                if (types[i].IsByRef)
                    invocation.SetArgumentValue(i, arguments[i]);
            }
        }
    }
}
