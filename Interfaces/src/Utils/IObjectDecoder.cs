/*
 * Turns an arbitrary object into a decoded string.
 */
namespace Interfaces.Utils
{
    public interface IObjectDecoder
    {
        string DecodeObjData(object obj);
    }
}
