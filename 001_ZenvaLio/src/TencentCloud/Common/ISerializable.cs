/*
 * Declares a contract for types that render themselves as one string through Serialize.
 */
namespace TencentCloud.Common
{
    public interface ISerializable
    {
        string Serialize();
    }
}
