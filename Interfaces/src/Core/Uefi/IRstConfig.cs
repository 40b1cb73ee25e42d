/*
 * Exposes the ModeSwitch and RemapEnable flags of an RST config, alongside its read-only raw byte
 * Value.
 */
namespace Interfaces.Core.Uefi
{
    public interface IRstConfig
    {
        bool ModeSwitch { get; set; }
        bool RemapEnable { get; set; }
        byte Value { get; }
    }
}
