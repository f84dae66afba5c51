/*
 * Outcome codes: zero means success, the others mark unsupported, failed or missing results.
 */
namespace Obtanix.ServiceToolApi {
    public enum ResultCode {
        Successful = 0,
        CommandNotSupported = 126,
        CommandFailed = 127,
        NoResult = 255
    }
}
