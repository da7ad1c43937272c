// Stand-in for UnityScript.Lang's runtime services and built-ins; no registry serves them.
// Only the members that the scripts call, binding by reflection; it knows nothing of UnityEngine.
using System;
using System.Collections;
using Boo.Lang.Runtime;

namespace UnityScript.Lang
{
    public static class UnityRuntimeServices
    {
        public static object Invoke(object target, string name, object[] args, Type scriptBaseType)
        {
            return RuntimeServices.Invoke(target, name, args);
        }

        public static IEnumerator GetEnumerator(object collection)
        {
            if (collection is IList list) return new ListEnumerator(list);
            return ((IEnumerable)collection).GetEnumerator();
        }

        // Writes a changed element back into the list being enumerated.
        public static void Update(IEnumerator enumerator, object newValue)
        {
            if (enumerator is ListEnumerator listEnumerator) listEnumerator.list[listEnumerator.index] = newValue;
        }

        public static void PropagateValueTypeChanges(ValueTypeChange[] changes)
        {
            foreach (ValueTypeChange change in changes)
                change.Propagate();
        }

        public abstract class ValueTypeChange
        {
            public object Target;
            public object Value;

            internal abstract void Propagate();
        }

        // A value type taken out of a member and changed goes back into that member.
        public class MemberValueTypeChange : ValueTypeChange
        {
            public string Member;

            public MemberValueTypeChange(object target, string member, object value)
            {
                Target = target;
                Member = member;
                Value = value;
            }

            internal override void Propagate()
            {
                if (Value is ValueType) RuntimeServices.SetProperty(Target, Member, Value);
            }
        }

        class ListEnumerator : IEnumerator
        {
            internal readonly IList list;
            internal int index = -1;

            public ListEnumerator(IList list)
            {
                this.list = list;
            }

            public object Current
            {
                get { return list[index]; }
            }

            public bool MoveNext()
            {
                return ++index < list.Count;
            }

            public void Reset()
            {
                index = -1;
            }
        }
    }

    public static class UnityBuiltins
    {
        // Throws on anything that is not a whole number.
        public static int parseInt(string value)
        {
            return int.Parse(value);
        }
    }
}
