/*
 * Unity component that holds a ball prefab reference and three private ball flags; Start has an
 * empty body.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoginManager : MonoBehaviour
{
public GameObject ballPrefab;
private bool isAddBall;
private bool isModifyBall;
private bool isRemoveBall;
void Start()
{
}
}
