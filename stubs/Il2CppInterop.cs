/*
 * Stand-in for Il2CppInterop, which bridges managed code and the game's IL2CPP runtime. Here the
 * game's delegates and types are managed ones, so a conversion keeps the same target and method.
 */
namespace Il2CppInterop.Runtime;

public static class DelegateSupport
{
    public static T ConvertDelegate<T>(Delegate @delegate) where T : Delegate =>
        (T)Delegate.CreateDelegate(typeof(T), @delegate.Target, @delegate.Method);
}

public static class Il2CppType
{
    /// <returns>The type that GameObject.AddComponent takes.</returns>
    public static Type From(Type type) => type;
}
