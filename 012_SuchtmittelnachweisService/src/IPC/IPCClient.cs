/*
 * An empty public class named IPCClient in the service's IPC namespace.
 */
using SuchtmittelnachweisService.DAL;
using System.IO.Pipes;

namespace SuchtmittelnachweisService.IPC
{
    public class IPCClient
    {

    }
}
