/*
 * Plain data holder for one server entry's addresses, ports, identity and status, with no
 * behaviour of its own.
 */
using UnityEngine;

public class ServerInfo
{
    public string addr;
    public string iconDownloadAddr;
    public string iconUploadAddr;
    public string name;
    public int port;
    public int serverId;
    public bool wasDefaultServer;
    public string cdnAddr;
    public string chatAddr;
    /// <summary>
    /// Kept as a string, unlike port, so callers must parse it before use.
    /// </summary>
    public string chatPort;
    public string securityDllDownloadAddr;
    public int status;
}
