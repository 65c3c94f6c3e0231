/*
 * Shared base that gives death animations a StageManager reference to read the board from.
 */
using UnityEngine;

public class DeathAnimBase : MonoBehaviour {
    public StageManager stage;
}
