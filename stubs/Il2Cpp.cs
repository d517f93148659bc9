// Stand-in for the Il2Cpp bridge (Il2CppInterop and Il2CppSystem): managed arrays and delegates in place of the game's own.
using System;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T>
    {
        internal readonly T[] Items;
        /// <summary>
        /// Keeps the given array itself; Il2CppInterop copies it into new il2cpp memory instead.
        /// </summary>
        public Il2CppStructArray(T[] items) => Items = items;
        public int Length => Items.Length;
        public T this[int index] => Items[index];
    }
}

namespace Il2CppInterop.Runtime
{
    public static class DelegateSupport
    {
        public static T ConvertDelegate<T>(Delegate d) where T : Il2CppSystem.Delegate, new() => new T { Inner = d };
    }
}

namespace Il2CppSystem
{
    public class Object
    {
        public T Cast<T>() where T : Object => (T)this;
    }

    public class Delegate : Object
    {
        internal System.Delegate Inner;

        public static Delegate Combine(Delegate a, Delegate b)
        {
            var d = (Delegate)Activator.CreateInstance(a.GetType());
            d.Inner = System.Delegate.Combine(a.Inner, b.Inner);
            return d;
        }
    }

    public class Action<T> : Delegate
    {
        public void Invoke(T obj) => ((System.Action<T>)Inner)?.Invoke(obj);
    }
}
