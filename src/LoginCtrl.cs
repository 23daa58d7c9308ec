/*
 * Declares an empty class with no members; ServerLogin keeps a field of this type.
 */
using UnityEngine;
using UnityEngine.Networking;

public class LoginCtrl
{
}
