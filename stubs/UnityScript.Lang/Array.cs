// Stand-in for UnityScript.Lang.Array, the UnityScript runtime's growable list; no registry serves it.
// Only the members that the scripts call.
using System.Collections;

namespace UnityScript.Lang
{
    public class Array : CollectionBase
    {
        public int length
        {
            get { return Count; }
        }

        public object this[int index]
        {
            get { return InnerList[index]; }
            set { InnerList[index] = value; }
        }

        public void Add(object value)
        {
            InnerList.Add(value);
        }

        public int Push(object value)
        {
            InnerList.Add(value);
            return Count;
        }

        // An Array holds any value, null too; CollectionBase would refuse null on RemoveAt.
        protected override void OnValidate(object value)
        {
        }
    }
}
