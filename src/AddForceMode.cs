 /// <summary>
 /// Defines two force modes, NewForce as 1 and AddForce as 2, leaving 0 unnamed.
 /// </summary>
 public enum AddForceMode
{
    NewForce = 1,
    AddForce = 2,
}
