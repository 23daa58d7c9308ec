using UnityEngine;

/// <summary>
/// 客户端配置表挂载在Mono节点上的引用
/// </summary>
public class ClientDataBaseMono : MonoBehaviour
{
}
