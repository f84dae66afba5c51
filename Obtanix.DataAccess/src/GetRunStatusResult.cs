/*
 * Callback signature that carries a session request result and an isControlling flag.
 */
namespace Obtanix.DataAccess
{
    public delegate void GetRunStatusResult(SessionRequestResult result, bool isControlling);
}
