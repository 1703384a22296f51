using UnityEngine;

// the players' input; PlayerSetup shows its buttons
public class PlayerInput : MonoBehaviour
{
}
