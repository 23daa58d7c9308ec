/// <summary>
/// Normal is 0, so an unset BulletType defaults to it.
/// </summary>
public enum BulletType
{
    Normal = 0,/*通常的子弹，谁打到谁*/
    ChuanJia = 1,/*可穿透的子弹*/
}
