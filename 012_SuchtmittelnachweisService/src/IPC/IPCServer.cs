/*
 * An empty public class named IPCServer in the service's IPC namespace.
 */
namespace SuchtmittelnachweisService.IPC
{
    public class IPCServer
    {

    }
}
