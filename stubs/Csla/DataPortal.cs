// Stand-in for CSLA .NET: the local data portal. It runs the business object's
// DataPortal_XYZ method in-process, choosing the overload by the criteria's type.
// [Transactional] marks the methods CSLA would run in a TransactionScope; the
// procedures behind them only read, and this portal runs them without one.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Csla
{
    public static class DataPortal
    {
        public static T Fetch<T>(object criteria)
        {
            T obj = (T)Activator.CreateInstance(typeof(T), true);
            Invoke(obj, "DataPortal_Fetch", criteria);
            return obj;
        }

        public static T Execute<T>(T command) where T : CommandBase
        {
            Invoke(command, "DataPortal_Execute", null);
            return command;
        }

        public static void Delete(object criteria)
        {
            // as in CSLA, the criteria class is nested in the class of the object it deletes
            object obj = Activator.CreateInstance(criteria.GetType().DeclaringType, true);
            Invoke(obj, "DataPortal_Delete", criteria);
        }

        private static void Invoke(object target, string methodName, object criteria)
        {
            MethodInfo best = null;
            foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (method.Name != methodName || parameters.Length != (criteria == null ? 0 : 1) ||
                    (criteria != null && !parameters[0].ParameterType.IsInstanceOfType(criteria)))
                {
                    continue;
                }
                if (best == null || (criteria != null && best.GetParameters()[0].ParameterType.IsAssignableFrom(parameters[0].ParameterType)))
                {
                    best = method;
                }
            }
            if (best == null)
            {
                throw new NotSupportedException(target.GetType().Name + " has no " + methodName + " for " + (criteria == null ? "no criteria" : criteria.GetType().Name));
            }
            try
            {
                best.Invoke(target, criteria == null ? null : new[] { criteria });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }

    public enum TransactionalTypes
    {
        EnterpriseServices,
        TransactionScope,
        Manual
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TransactionalAttribute : Attribute
    {
        public TransactionalAttribute(TransactionalTypes transactionType)
        {
            TransactionType = transactionType;
        }

        public TransactionalTypes TransactionType { get; private set; }
    }
}
