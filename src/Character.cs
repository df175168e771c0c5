using UnityEngine;

/// <summary>
/// The example sets the beard at (0.4, -0.6) from the character.
/// </summary>
public class Character : MonoBehaviour
{
    public GameObject beard; //the second push collider follows it
}
