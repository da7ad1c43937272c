// Stand-in for Boo.Lang.Runtime, the Boo runtime that compiled UnityScript calls; no registry serves it.
// Only the members that the scripts call, binding by reflection; it knows nothing of UnityEngine.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        const BindingFlags InstanceMembers = BindingFlags.Public | BindingFlags.Instance;
        const BindingFlags StaticMembers = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        // An object is true unless it is null, false, zero, empty or says so through its own bool conversion.
        public static bool ToBool(object value)
        {
            if (value == null) return false;
            if (value is bool flag) return flag;
            if (value is string text) return text.Length > 0;
            if (IsNumber(value)) return Convert.ToDouble(value) != 0;
            MethodInfo conversion = value.GetType().GetMethods(StaticMembers).FirstOrDefault(m =>
                m.Name == "op_Implicit" && m.ReturnType == typeof(bool) && Accepts(m.GetParameters()[0].ParameterType, value));
            return conversion == null || (bool)conversion.Invoke(null, new[] { value });
        }

        public static object GetProperty(object target, string name)
        {
            if (target == null) throw new NullReferenceException("Object reference not set to an instance of an object (" + name + ")");
            PropertyInfo property = target.GetType().GetProperty(name, InstanceMembers);
            if (property != null) return Unwrap(() => property.GetValue(target, null));
            FieldInfo field = target.GetType().GetField(name, InstanceMembers);
            if (field != null) return field.GetValue(target);
            throw new MissingMemberException(target.GetType().Name, name);
        }

        public static object SetProperty(object target, string name, object value)
        {
            if (target == null) throw new NullReferenceException("Object reference not set to an instance of an object (" + name + ")");
            PropertyInfo property = target.GetType().GetProperty(name, InstanceMembers);
            if (property != null)
            {
                Unwrap(() => { property.SetValue(target, Coerce(value, property.PropertyType), null); return null; });
                return value;
            }
            FieldInfo field = target.GetType().GetField(name, InstanceMembers);
            if (field == null) throw new MissingMemberException(target.GetType().Name, name);
            field.SetValue(target, Coerce(value, field.FieldType));
            return value;
        }

        public static object Coerce(object value, Type toType)
        {
            if (value == null || toType.IsInstanceOfType(value)) return value;
            if (IsNumber(value) && (toType.IsPrimitive || toType.IsEnum)) return toType.IsEnum ? Enum.ToObject(toType, value) : Convert.ChangeType(value, toType);
            MethodInfo conversion = Conversion(value.GetType(), value, toType) ?? Conversion(toType, value, toType);
            if (conversion == null) throw new InvalidCastException("Cannot cast " + value.GetType().Name + " to " + toType.Name);
            return conversion.Invoke(null, new[] { value });
        }

        public static bool EqualityOperator(object lhs, object rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs == null || rhs == null)
            {
                // A reference type may say that it equals null (a destroyed engine object does).
                object other = lhs ?? rhs;
                if (other.GetType().IsValueType) return false;
                MethodInfo equality = Operator("op_Equality", lhs, rhs);
                return equality != null && (bool)equality.Invoke(null, new[] { lhs, rhs });
            }
            if (IsNumber(lhs) && IsNumber(rhs)) return Convert.ToDouble(lhs) == Convert.ToDouble(rhs);
            MethodInfo op = Operator("op_Equality", lhs, rhs);
            return op != null ? (bool)op.Invoke(null, new[] { Coerce(lhs, op.GetParameters()[0].ParameterType), Coerce(rhs, op.GetParameters()[1].ParameterType) }) : lhs.Equals(rhs);
        }

        // The "in" operator: whether the container holds an element equal to the item.
        public static bool op_Member(object item, object container)
        {
            if (container == null) return false;
            foreach (object element in (IEnumerable)container)
                if (EqualityOperator(item, element)) return true;
            return false;
        }

        public static string op_Addition(string lhs, string rhs) { return lhs + rhs; }
        public static string op_Addition(string lhs, object rhs) { return lhs + rhs; }
        public static string op_Addition(object lhs, string rhs) { return lhs + rhs; }

        public static object Invoke(object target, string name, object[] args)
        {
            if (target == null) throw new NullReferenceException("Object reference not set to an instance of an object (" + name + ")");
            MethodInfo method = target.GetType().GetMethods(InstanceMembers).FirstOrDefault(m => m.Name == name && Fits(m, args));
            if (method == null) throw new MissingMethodException(target.GetType().Name, name);
            ParameterInfo[] parameters = method.GetParameters();
            object[] coerced = args.Select((a, i) => Coerce(a, parameters[i].ParameterType)).ToArray();
            return Unwrap(() => method.Invoke(target, coerced));
        }

        // Numbers combine as C# would; other operands through their own op_ methods.
        public static object InvokeBinaryOperator(string operatorName, object lhs, object rhs)
        {
            if (IsNumber(lhs) && IsNumber(rhs))
            {
                dynamic a = lhs, b = rhs;
                switch (operatorName)
                {
                    case "op_Addition": return a + b;
                    case "op_Subtraction": return a - b;
                    case "op_Multiply": return a * b;
                    case "op_Division": return a / b;
                    case "op_Modulus": return a % b;
                    case "op_LessThan": return a < b;
                    case "op_LessThanOrEqual": return a <= b;
                    case "op_GreaterThan": return a > b;
                    case "op_GreaterThanOrEqual": return a >= b;
                    case "op_Equality": return a == b;
                    case "op_Inequality": return a != b;
                }
            }
            MethodInfo op = Operator(operatorName, lhs, rhs);
            if (op == null) throw new InvalidOperationException(operatorName + " is not defined for " + lhs + " and " + rhs);
            ParameterInfo[] parameters = op.GetParameters();
            return Unwrap(() => op.Invoke(null, new[] { Coerce(lhs, parameters[0].ParameterType), Coerce(rhs, parameters[1].ParameterType) }));
        }

        static MethodInfo Operator(string name, object lhs, object rhs)
        {
            foreach (object owner in new[] { lhs, rhs })
            {
                if (owner == null) continue;
                MethodInfo found = owner.GetType().GetMethods(StaticMembers).FirstOrDefault(m => m.Name == name && Fits(m, new[] { lhs, rhs }));
                if (found != null) return found;
            }
            return null;
        }

        static MethodInfo Conversion(Type owner, object value, Type toType)
        {
            return owner.GetMethods(StaticMembers).FirstOrDefault(m =>
                (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == toType && Accepts(m.GetParameters()[0].ParameterType, value));
        }

        static bool Fits(MethodInfo method, object[] args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            return parameters.Length == args.Length && parameters.Select((p, i) => Accepts(p.ParameterType, args[i])).All(ok => ok);
        }

        static bool Accepts(Type type, object value)
        {
            if (value == null) return !type.IsValueType;
            return type.IsInstanceOfType(value) || (IsNumber(value) && type.IsPrimitive && type != typeof(bool));
        }

        static bool IsNumber(object value)
        {
            return value is int || value is float || value is double || value is long || value is short || value is byte || value is uint || value is ulong || value is decimal;
        }

        // Reflection wraps what the called member throws; pass on the original exception.
        static object Unwrap(Func<object> call)
        {
            try { return call(); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }
    }
}
