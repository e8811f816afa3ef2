/*
 * Contract for returning a copy of type T; the dictionary types return a plain Dictionary.
 */
namespace ClassLibraryPlugin
{
    public interface IDeepClonable<T>
    {
        T CreateDeepCopy();
    }
}
